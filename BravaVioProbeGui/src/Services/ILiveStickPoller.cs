/*
 * Contract for a disposable poller started with vendor and product IDs.
 */
using System;

namespace BravaVio.Probe.Gui.Services;

internal interface ILiveStickPoller : IDisposable
{
    /// <summary>
    /// Raised with two double axis values for each sample.
    /// </summary>
    event Action<double, double> AxisSampled;

    bool IsActive { get; }

    void Start(int vendorId, int productId);

    void Stop();
}
