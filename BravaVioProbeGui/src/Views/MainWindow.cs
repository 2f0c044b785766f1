/*
 * Builds a code-only window where the user enters a device id as hex VID:PID, starts a live stick
 * readout through an ILiveStickPoller, and can skip or re-run the test. StartTest parses the id,
 * requests autocentering, starts the poller and reports whether it became active. Each AxisSampled
 * callback rewrites the axis text. The skip button awaits ConfirmSkipDialog, and closing the
 * window disposes the poller.
 */
using System.Globalization;
using System.Runtime.Versioning;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using BravaVio.Probe.Gui.Services;

namespace BravaVio.Probe.Gui.Views;

/// <summary>Live stick readout for one device, with autocenter on start and the skip dialog.</summary>
[SupportedOSPlatform("linux")]
internal sealed class MainWindow : Window
{
    /// <summary>
    /// One poller serves the window's whole lifetime, and StartTest may call Start on it again; the
    /// tests read this field by name through reflection.
    /// </summary>
    private readonly ILiveStickPoller _poller = new LinuxLiveStickPoller();
    private readonly TextBox _deviceBox;
    private readonly TextBlock _axesText;
    private readonly TextBlock _statusText;

    public MainWindow()
    {
        Title = "BravaVio Probe";
        Width = 520;
        SizeToContent = SizeToContent.Height;
        Background = new SolidColorBrush(Color.Parse("#0F1318"));
        Classes.Add("probe-v2");

        _deviceBox = new TextBox { Watermark = "VID:PID in hex, e.g. 346E:0004", MinWidth = 220 };

        var startBtn = new Button { Content = "Start", MinWidth = 100, HorizontalContentAlignment = HorizontalAlignment.Center };
        startBtn.Classes.Add("primary");
        startBtn.Click += (_, _) => StartTest();

        _axesText = new TextBlock
        {
            Text = "X 0.000   Y 0.000",
            FontSize = 18,
            FontWeight = FontWeight.Light,
            Foreground = new SolidColorBrush(Color.Parse("#E6EAF0")),
            Margin = new Thickness(0, 18, 0, 10),
        };
        _statusText = new TextBlock
        {
            Text = "Enter the device as VID:PID and press Start.",
            FontSize = 14,
            Foreground = new SolidColorBrush(Color.Parse("#A0A8B4")),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 22),
        };

        var skipBtn = new Button { Content = "Skip this test", MinWidth = 140, HorizontalContentAlignment = HorizontalAlignment.Center };
        skipBtn.Classes.Add("ghost");
        skipBtn.Click += async (_, _) =>
        {
            // Any result other than Yes or No leaves the poller and the status unchanged.
            switch (await ConfirmSkipDialog.ShowAsync(this))
            {
                case SkipConfirmResult.Yes:
                    _poller.Stop();
                    _statusText.Text = "Test skipped.";
                    break;
                case SkipConfirmResult.No:
                    StartTest();
                    // StartTest has just written its own status, so this prefixes it, giving for
                    // example "Test re-run from the start. No input device with id 346E:0004 was
                    // found."
                    _statusText.Text = "Test re-run from the start. " + _statusText.Text;
                    break;
            }
        };

        // Invariant culture keeps a period as the decimal separator, and three decimals print -0.5
        // as "X -0.500".
        _poller.AxisSampled += (x, y) =>
            _axesText.Text = string.Format(CultureInfo.InvariantCulture, "X {0:0.000}   Y {1:0.000}", x, y);

        var inputRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        inputRow.Children.Add(_deviceBox);
        inputRow.Children.Add(startBtn);

        var stack = new StackPanel { Margin = new Thickness(28, 24) };
        stack.Children.Add(inputRow);
        stack.Children.Add(_axesText);
        stack.Children.Add(_statusText);
        stack.Children.Add(skipBtn);
        Content = stack;

        Closed += (_, _) => _poller.Dispose();
    }

    private void StartTest()
    {
        var parts = (_deviceBox.Text ?? string.Empty).Trim().Split(':');
        // The id needs exactly one colon and two hex fields that fit in 16 bits: "346E" has one
        // part, "346E:zz" isn't hex, and "12345:1" overflows ushort. An invalid id returns without
        // touching the poller.
        if (parts.Length != 2 ||
            !ushort.TryParse(parts[0], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var vid) ||
            !ushort.TryParse(parts[1], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var pid))
        {
            _statusText.Text = "Enter the device as VID:PID in hex, e.g. 346E:0004.";
            return;
        }

        // Autocenter is requested before polling starts, and its return value is ignored, so the
        // status depends only on the poller.
        LinuxAutocenter.TrySet(vid, pid);
        _poller.Start(vid, pid);
        // X4 fixes the case and width, so "346e:4" is shown as 346E:0004.
        var id = $"{vid:X4}:{pid:X4}";
        _statusText.Text = _poller.IsActive
            ? $"Reading the stick of {id}."
            : $"No input device with id {id} was found.";
    }
}
