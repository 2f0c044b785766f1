/*
 * Names six waveform patterns; Idle comes first, so it is the zero default.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace BravaVio.Probe.Gui.Controls;

public enum WaveformPattern
{
    Idle,
    Rumble,
    Sine,
    Pulse,
    Spring,
    Sawtooth,
}
