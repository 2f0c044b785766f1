namespace BravaVio.Probe.Reporting;

/// <summary>A force-feedback effect as reported by the device: its name and type flags.</summary>
internal sealed record EffectInfo(string Name, uint TypeFlags);
