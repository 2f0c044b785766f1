/*
 * Builds and shows a modal window asking whether to skip the current test, and returns the user's
 * choice as a SkipConfirmResult. ShowAsync is the only way in, since the constructor is private.
 * It creates the window, awaits ShowDialog on the owner, then reads _result. Each of the two
 * button handlers records its choice in _result and then closes the window, which ends that await.
 */
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace BravaVio.Probe.Gui.Views;

/// <summary>Modal: Yes/No — Yes advances to next test; No stays (retest).</summary>
internal sealed class ConfirmSkipDialog : Window
{
    /// <summary>
    /// Stays Cancelled when the window is closed any way other than the two buttons.
    /// </summary>
    private SkipConfirmResult _result = SkipConfirmResult.Cancelled;

    private ConfirmSkipDialog()
    {
        Title = "Skip this test?";
        Width = 460;
        // Width is fixed at 460 while height follows the content, so the wrapping text blocks
        // decide how tall the dialog gets.
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        CanResize = false;
        ShowInTaskbar = false;
        Background = new SolidColorBrush(Color.Parse("#0F1318"));
        Classes.Add("probe-v2");

        var titleText = new TextBlock
        {
            Text = "Are you sure you want to skip this test?",
            FontSize = 18,
            FontWeight = FontWeight.Light,
            Foreground = new SolidColorBrush(Color.Parse("#E6EAF0")),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 10),
        };

        var body = new TextBlock
        {
            Text = "Yes skips ahead to the next test. No re-runs this one from the start.",
            FontSize = 14,
            Foreground = new SolidColorBrush(Color.Parse("#A0A8B4")),
            TextWrapping = TextWrapping.Wrap,
            LineHeight = 22,
            Margin = new Thickness(0, 0, 0, 22),
        };

        var yesBtn = new Button
        {
            Content = "Yes — skip this test",
            MinWidth = 160,
            HorizontalContentAlignment = HorizontalAlignment.Center,
        };
        yesBtn.Classes.Add("primary");
        yesBtn.Classes.Add("lg");
        yesBtn.Click += (_, _) =>
        {
            // Set before Close so the value is in place when ShowAsync resumes.
            _result = SkipConfirmResult.Yes;
            Close();
        };

        var noBtn = new Button
        {
            Content = "No — run it again",
            MinWidth = 140,
            HorizontalContentAlignment = HorizontalAlignment.Center,
        };
        noBtn.Classes.Add("ghost");
        noBtn.Click += (_, _) =>
        {
            _result = SkipConfirmResult.No;
            Close();
        };

        var buttonRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 12,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        // No is added first so Yes ends up rightmost in the right-aligned row.
        buttonRow.Children.Add(noBtn);
        buttonRow.Children.Add(yesBtn);

        var stack = new StackPanel
        {
            Margin = new Thickness(28, 24),
            Spacing = 0,
        };
        stack.Children.Add(titleText);
        stack.Children.Add(body);
        stack.Children.Add(buttonRow);

        Content = stack;
    }

    public static async Task<SkipConfirmResult> ShowAsync(Window owner)
    {
        var dlg = new ConfirmSkipDialog();
        // Completes only after the window closes, so the _result read next holds the final choice.
        await dlg.ShowDialog(owner);
        return dlg._result;
    }
}
