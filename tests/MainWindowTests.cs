/*
 * Headless UI tests for MainWindow. TestApp runs the real App on Avalonia's headless platform, and
 * each test opens a window, types into its single TextBox and raises Click on buttons found by
 * their content. The status is read back from the logical tree, and the poller is read through
 * reflection.
 */
using System.Reflection;
using System.Runtime.Versioning;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BravaVio.Probe.Gui;
using BravaVio.Probe.Gui.Services;
using BravaVio.Probe.Gui.Views;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(BravaVio.Probe.Tests.TestApp))]

namespace BravaVio.Probe.Tests;

[SupportedOSPlatform("linux")]
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

[SupportedOSPlatform("linux")]
public class MainWindowTests
{
    [AvaloniaFact]
    public void Start_needs_a_wellformed_id_and_reports_a_missing_device()
    {
        var window = Open();
        Assert.True(window.IsVisible);

        // Each case is malformed: an empty string, no colon, a non-hex field, and a VID above
        // 0xFFFF.
        foreach (var text in new[] { "", "346E", "346E:zz", "12345:1" })
        {
            Box(window).Text = text;
            Click(ButtonOf(window, "Start"));
            Assert.StartsWith("Enter the device as VID:PID in hex", Status(window));
            Assert.False(Poller(window).IsActive);
        }

        // This is a well-formed short lowercase id; the expected message relies on no such device
        // being attached.
        Box(window).Text = "346e:4";
        Click(ButtonOf(window, "Start"));
        Assert.Equal("No input device with id 346E:0004 was found.", Status(window));
        window.Close();
    }

    [AvaloniaFact]
    public void Skip_dialog_yes_skips_and_no_reruns_the_test()
    {
        var window = Open();
        Box(window).Text = "346E:0004";

        AnswerSkipDialog(window, "Yes — skip this test");
        Assert.Equal("Test skipped.", Status(window));

        AnswerSkipDialog(window, "No — run it again");
        Assert.Equal("Test re-run from the start. No input device with id 346E:0004 was found.", Status(window));
        window.Close();
    }

    private static MainWindow Open()
    {
        var window = new MainWindow();
        window.Show();
        return window;
    }

    private static void AnswerSkipDialog(MainWindow window, string answer)
    {
        Click(ButtonOf(window, "Skip this test"));
        // The click handler is async, so running queued jobs lets it open the dialog before the
        // owned windows are checked.
        Dispatcher.UIThread.RunJobs();
        var dialog = Assert.IsType<ConfirmSkipDialog>(Assert.Single(window.OwnedWindows));
        Click(ButtonOf(dialog, answer));
        // This lets the awaited ShowAsync resume, so the handler can update the status after the
        // dialog has closed.
        Dispatcher.UIThread.RunJobs();
        Assert.Empty(window.OwnedWindows);
    }

    private static Button ButtonOf(Window window, string content)
        => window.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, content));

    private static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    private static TextBox Box(Window window) => window.GetVisualDescendants().OfType<TextBox>().Single();

    /// <summary>
    /// The status text is the last TextBlock placed directly in the window's StackPanel, after the
    /// axis readout.
    /// </summary>
    private static string? Status(Window window) => window.GetLogicalDescendants().OfType<TextBlock>().Last(t => t.Parent is StackPanel).Text;

    /// <summary>
    /// This reads the private _poller field by name, so renaming that field breaks the helper.
    /// </summary>
    private static ILiveStickPoller Poller(MainWindow window)
        => (ILiveStickPoller)typeof(MainWindow).GetField("_poller", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(window)!;
}
