namespace BravaVio.Probe.Gui.Updates;

/// <summary>The update manifest's entry for one platform's download.</summary>
public sealed record UpdateAsset(bool Available, string Filename, string UpdateUrl, string Sha256, long SizeBytes);
