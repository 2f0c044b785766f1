/*
 * Names five vector variants; Constant comes first, so it is the zero default.
 */
using Avalonia;
using Avalonia.Controls;

namespace BravaVio.Probe.Gui.Controls;

public enum VectorVariant
{
    Constant,
    RampUp,
    RampDown,
    Sweep,
    HoldRelease,
}
