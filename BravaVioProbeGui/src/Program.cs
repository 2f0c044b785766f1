/*
 * Entry point that builds an Avalonia app around App, with platform detection and trace logging,
 * and runs it under the classic desktop lifetime.
 */
using System;
using System.Runtime.Versioning;
using Avalonia;

namespace BravaVio.Probe.Gui;

[SupportedOSPlatform("linux")]
internal static class Program
{
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace();
}
