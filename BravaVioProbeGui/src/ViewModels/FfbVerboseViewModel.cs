/*
 * Declares eight state enums; none assigns explicit numbers, so members count up from zero in
 * listed order and each enum's first member is its default.
 */
using BravaVio.Probe.Gui.Services;

namespace BravaVio.Probe.Gui.ViewModels
{
    internal enum DeviceState { None, Scanning, Ok, Warn, Err }

    internal enum SendState { Idle, Sending, Sent, Error }

    internal enum DetectionState { Scanning, Found, NotFound, Error }

    /// <summary>
    /// Same member names as SendState but a separate type, so values do not convert between them
    /// implicitly.
    /// </summary>
    internal enum NotifyState { Idle, Sending, Sent, Error }

    internal enum StepPillKind { None, Default, Done, Live, Warn, Err }

    internal enum LogLineKind { Plain, Header, Probe, PathLine, Warn, Error }

    internal enum RunningState { Connecting, EffectPlaying, AwaitingAnswer, Advancing, Aborting, Finished }

    internal enum ResultKind { Success, Aborted, Crashed, CliMissing }
}
