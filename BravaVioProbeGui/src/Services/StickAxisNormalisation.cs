using System;

namespace BravaVio.Probe.Gui.Services;

internal static class StickAxisNormalisation
{
    /// <summary>
    /// Maps a raw evdev value within [min, max] onto -1..1 with the middle of the range at 0.
    /// Values outside the range are clamped; a range with max &lt;= min gives 0.
    /// </summary>
    public static double Normalise(int raw, int min, int max)
    {
        if (max <= min) return 0;
        var clamped = Math.Clamp((long)raw, min, max);
        return (clamped - min) * 2.0 / ((long)max - min) - 1.0;
    }
}
