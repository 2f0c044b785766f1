/*
 * Holds the result of a wheel-base readiness check as immutable records: status with ready and
 * prepare flags, model details, reasons, warnings, blocking programs with how to free them,
 * pending-journal flags and an error message.
 */
using System.Collections.Generic;

namespace BravaVio.Probe.Gui.Services;

internal sealed record MozaReasonInfo(string Code, string Message, bool FixedByPrepare);

internal sealed record MozaProgramInfo(string Name, string HowToFree);

internal sealed record MozaCheckInfo(
    string Status,
    bool Ready,
    bool PrepareAvailable,
    string? Model,
    string? ControlModeName,
    IReadOnlyList<MozaReasonInfo> Reasons,
    IReadOnlyList<MozaReasonInfo> Warnings,
    IReadOnlyList<MozaProgramInfo> BlockedBy,
    bool BridgeJournalPending,
    bool ProbeJournalPending,
    string? Error)
{
    /// <summary>
    /// Gives an error result with empty lists rather than null, so callers can iterate Reasons,
    /// Warnings and BlockedBy without null checks.
    /// </summary>
    public static MozaCheckInfo Failure(string message) => new(
        Status: "error",
        Ready: false,
        PrepareAvailable: false,
        Model: null,
        ControlModeName: null,
        Reasons: System.Array.Empty<MozaReasonInfo>(),
        Warnings: System.Array.Empty<MozaReasonInfo>(),
        BlockedBy: System.Array.Empty<MozaProgramInfo>(),
        BridgeJournalPending: false,
        ProbeJournalPending: false,
        Error: message);
}
