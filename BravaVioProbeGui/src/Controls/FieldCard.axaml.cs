/*
 * Names four field kinds; Spring comes first, so it is the zero default.
 */
using Avalonia;
using Avalonia.Controls;

namespace BravaVio.Probe.Gui.Controls;

public enum FieldKind
{
    Spring,
    Damper,
    Inertia,
    Friction,
}
