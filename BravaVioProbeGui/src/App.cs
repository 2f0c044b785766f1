/*
 * Avalonia application class: Initialize selects the dark variant and adds the Fluent theme, and
 * once the framework is ready a desktop lifetime gets a MainWindow.
 */
using System.Runtime.Versioning;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using BravaVio.Probe.Gui.Views;

namespace BravaVio.Probe.Gui;

[SupportedOSPlatform("linux")]
internal sealed class App : Application
{
    public override void Initialize()
    {
        // The windows paint their own dark background, so the theme's controls are dark too.
        RequestedThemeVariant = ThemeVariant.Dark;
        Styles.Add(new FluentTheme());
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Under any other lifetime no window is created here.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.MainWindow = new MainWindow();
        base.OnFrameworkInitializationCompleted();
    }
}
