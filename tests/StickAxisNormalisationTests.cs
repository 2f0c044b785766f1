/*
 * Checks Normalise at both ends, at the midpoint, with clamping on either side, over the full int
 * range, and on empty or inverted ranges.
 */
using BravaVio.Probe.Gui.Services;
using Xunit;

namespace BravaVio.Probe.Tests;

public class StickAxisNormalisationTests
{
    [Fact]
    public void Normalise_maps_range_onto_minus_one_to_one_and_clamps()
    {
        Assert.Equal(-1.0, StickAxisNormalisation.Normalise(0, 0, 1000), 6);
        Assert.Equal(1.0, StickAxisNormalisation.Normalise(1000, 0, 1000), 6);
        Assert.Equal(0.0, StickAxisNormalisation.Normalise(0, -512, 512), 6);
        // For 750 in 0..1000: 750 × 2 / 1000 − 1 = 0.5.
        Assert.Equal(0.5, StickAxisNormalisation.Normalise(750, 0, 1000), 6);
        Assert.Equal(-1.0, StickAxisNormalisation.Normalise(-40, 0, 1000), 6);
        // This range spans 2^32 − 1, which only fits in long arithmetic.
        Assert.Equal(1.0, StickAxisNormalisation.Normalise(int.MaxValue, int.MinValue, int.MaxValue), 6);
        Assert.Equal(1.0, StickAxisNormalisation.Normalise(5000, 0, 1000), 6);
        Assert.Equal(0.0, StickAxisNormalisation.Normalise(7, 100, 100));
        Assert.Equal(0.0, StickAxisNormalisation.Normalise(7, 100, 50));
    }
}
