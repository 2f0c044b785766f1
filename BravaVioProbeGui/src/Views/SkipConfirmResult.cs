/*
 * Three skip confirmation outcomes, with Cancelled kept apart from No.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Threading;

namespace BravaVio.Probe.Gui.Views
{
    internal enum SkipConfirmResult { Yes, No, Cancelled }
}
