/*
 * Streams a Linux evdev device's X and Y absolute-axis positions to the UI. Start finds the device
 * by vendor and product id and reads each axis's range. It then hands the open descriptor to a
 * background thread, which reads batches of events, normalises the latest X and Y against those
 * ranges and posts them to AxisSampled on the Avalonia UI thread. Stop cancels the thread, waits
 * briefly, and closes any descriptor it still holds. Start calls Stop first, so a restart replaces
 * the earlier session.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using Avalonia.Threading;

namespace BravaVio.Probe.Gui.Services;

/// <summary>
/// Reads EV_ABS ABS_X/ABS_Y via libc read() on a dedicated listener thread and
/// dispatches UI updates to <see cref="AxisSampled"/> on the Avalonia UI thread.
/// </summary>
[SupportedOSPlatform("linux")]
internal sealed class LinuxLiveStickPoller : ILiveStickPoller, IDisposable
{
    private int       _fd = -1;
    /// <summary>
    /// Volatile because the poll thread clears it on a read error while IsActive reads it from
    /// other threads.
    /// </summary>
    private volatile bool _running;
    private CancellationTokenSource? _cts;
    private Thread?  _thread;
    /// <summary>
    /// Fallback bounds used when a range query fails. They are not reset between starts, so a later
    /// failed query keeps the previous device's bounds.
    /// </summary>
    private int      _xMin, _xMax = 65535;
    private int      _yMin, _yMax = 65535;

    private const int O_RDONLY   = 0x0000;
    private const int O_NONBLOCK = 0x0800;
    private const int O_CLOEXEC  = 0x80000;
    private const int EINTR      = 4;
    private const int EAGAIN     = 11;

    private const ushort EV_ABS  = 0x03;
    private const ushort ABS_X   = 0x00;
    private const ushort ABS_Y   = 0x01;
    private const uint   EVIOCGID = 0x80084502;

    [DllImport("libc", SetLastError = true)]
    private static extern int open(string pathname, int flags);

    [DllImport("libc", SetLastError = true)]
    private static extern int close(int fd);

    [DllImport("libc", SetLastError = true)]
    private static extern nint read(int fd, nint buf, nuint count);

    [DllImport("libc", SetLastError = true)]
    private static extern int ioctl(int fd, uint request, IntPtr arg);

    /// <summary>
    /// Raised on the UI thread with normalised X and Y. When only one axis changed in a batch, the
    /// other carries its last value, or 0 if none has arrived yet.
    /// </summary>
    public event Action<double, double>? AxisSampled;

    public bool IsActive => _running;

    public void Start(int vendorId, int productId)
    {
        Stop();
        try
        {
            var path = FindDevicePath(unchecked((ushort)vendorId), unchecked((ushort)productId));
            if (path is null) return;

            var fd = open(path, O_RDONLY | O_NONBLOCK | O_CLOEXEC);
            if (fd < 0) return;
            // Kept in the field until the thread takes it, so the catch path's Stop closes it if
            // anything below throws.
            _fd = fd;

            ReadAbsRange(fd, ABS_X, ref _xMin, ref _xMax);
            ReadAbsRange(fd, ABS_Y, ref _yMin, ref _yMax);

            _cts     = new CancellationTokenSource();
            _running = true;
            _thread  = new Thread(PollLoop)
            {
                IsBackground = true,
                Name         = "LiveStickPoller",
            };
            _thread.Start(new PollState(fd, _cts.Token));
            _fd = -1; // thread now owns the fd
        }
        catch
        {
            Stop();
        }
    }

    public void Stop()
    {
        _running = false;
        _cts?.Cancel();
        var t = _thread;
        // Waits at most 500 ms for the thread to notice cancellation. The descriptor the thread
        // owns is closed by the thread itself, not here.
        if (t is not null && t.IsAlive) t.Join(500);
        _thread = null;
        if (_fd >= 0)
        {
            close(_fd);
            _fd = -1;
        }
        _cts?.Dispose();
        _cts = null;
    }

    public void Dispose() => Stop();

    // ── Poll thread ──────────────────────────────────────────────────────────

    private void PollLoop(object? state)
    {
        var (fd, ct) = (PollState)state!;
        // The finally closes the descriptor however the loop ends, including on an exception.
        try { PollUntilStopped(fd, ct); }
        finally { close(fd); }
    }

    private void PollUntilStopped(int fd, CancellationToken ct)
    {
        // Room for 32 events of 24 bytes each per read.
        Span<byte> buf = stackalloc byte[768];
        double lastX = 0, lastY = 0;
        bool hasX = false, hasY = false;

        while (!ct.IsCancellationRequested)
        {
            int n;
            unsafe
            {
                fixed (byte* p = buf)
                {
                    n = (int)read(fd, (nint)p, (nuint)buf.Length);
                }
            }

            if (n < 0)
            {
                // The descriptor is non-blocking, so EAGAIN only means no events are waiting, and
                // the loop sleeps 16 ms and retries. Any other error ends the loop and makes
                // IsActive false.
                var err = Marshal.GetLastPInvokeError();
                if (err == EINTR || err == EAGAIN) { Thread.Sleep(16); continue; }
                _running = false;
                return;
            }

            if (n == 0) { Thread.Sleep(16); continue; }

            // A trailing partial event is dropped by the integer division, and only the last X and
            // Y in a batch are kept.
            var count = n / 24;
            for (var i = 0; i < count; i++)
            {
                var off   = i * 24;
                var type  = BitConverter.ToUInt16(buf.Slice(off + 16, 2));
                var code  = BitConverter.ToUInt16(buf.Slice(off + 18, 2));
                var value = BitConverter.ToInt32(buf.Slice(off + 20, 4));

                if (type != EV_ABS) continue;
                if (code == ABS_X) { lastX = NormaliseAxis(value, _xMin, _xMax); hasX = true; }
                else if (code == ABS_Y) { lastY = NormaliseAxis(value, _yMin, _yMax); hasY = true; }
            }

            if (hasX || hasY)
            {
                // Copied into fresh locals so the posted closure keeps this batch's values while
                // the loop goes on changing lastX and lastY.
                var rx = lastX;
                var ry = lastY;
                Dispatcher.UIThread.Post(() => AxisSampled?.Invoke(rx, ry));
                hasX = hasY = false;
            }
        }
    }

    private static double NormaliseAxis(int raw, int min, int max)
        => StickAxisNormalisation.Normalise(raw, min, max);

    // ── evdev helpers ────────────────────────────────────────────────────────

    private static string? FindDevicePath(ushort vid, ushort pid)
    {
        for (var i = 0; i < 100; i++)
        {
            var path = $"/dev/input/event{i}";
            if (!File.Exists(path)) continue;
            var fd = open(path, O_RDONLY | O_NONBLOCK | O_CLOEXEC);
            if (fd < 0) continue;
            try
            {
                if (TryReadDeviceId(fd, out var info) &&
                    info.vendor == vid && info.product == pid)
                    return path;
            }
            finally
            {
                close(fd);
            }
        }
        return null;
    }

    private static unsafe bool TryReadDeviceId(int fd, out (ushort vendor, ushort product) info)
    {
        Span<byte> idBytes = stackalloc byte[8]; // input_id struct: bustype(2)+vendor(2)+product(2)+version(2)
        fixed (byte* p = idBytes)
        {
            if (ioctl(fd, EVIOCGID, (IntPtr)p) < 0)
            {
                info = (0, 0);
                return false;
            }
        }
        info = (
            BitConverter.ToUInt16(idBytes.Slice(2, 2)),   // vendor at offset 2
            BitConverter.ToUInt16(idBytes.Slice(4, 2)));  // product at offset 4
        return true;
    }

    private static unsafe void ReadAbsRange(int fd, ushort axis, ref int min, ref int max)
    {
        // For ABS_X the request is 0x80000000 | 0x180000 | 0x4500 | 0x40 = 0x80184540, and ABS_Y
        // gives 0x80184541.
        var request = EvIocgAbs(axis); // EVIOCGABS(axis)
        Span<byte> abs = stackalloc byte[24]; // struct input_absinfo: value(4)+min(4)+max(4)+fuzz(4)+flat(4)+res(4)
        fixed (byte* p = abs)
        {
            // On failure, min and max keep whatever values they already had.
            if (ioctl(fd, request, (IntPtr)p) < 0) return;
        }
        min = BitConverter.ToInt32(abs.Slice(4, 4));
        max = BitConverter.ToInt32(abs.Slice(8, 4));
    }

    // EVIOCGABS(axis) = _IOR('E', 0x40 + axis, struct input_absinfo)
    // = (2 << 30) | (sizeof(input_absinfo) << 16) | ('E' << 8) | (0x40 + axis)
    // sizeof(input_absinfo) = 24
    private static uint EvIocgAbs(ushort axis)
        => (2u << 30) | (24u << 16) | ('E' << 8) | (0x40u + axis);

    /// <summary>
    /// Bundles the descriptor and token into the single object that Thread.Start passes to
    /// PollLoop.
    /// </summary>
    private sealed record PollState(int Fd, CancellationToken Token);
}
