/*
 * Sets the self-centering strength of a Linux evdev input device chosen by vendor and product id.
 * TrySet finds the first /dev/input/event node whose reported id matches, reopens it write-only,
 * writes one EV_FF event whose value is the percent scaled to 0..65535, then closes it. A missing
 * device or failed open just ends the call, and the write's result is not passed back.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace BravaVio.Probe.Gui.Services;

/// <summary>
/// Linux evdev FF_AUTOCENTER (0x61) write via libc write().
/// </summary>
[SupportedOSPlatform("linux")]
internal static class LinuxAutocenter
{
    private const int O_RDONLY   = 0x0000;
    private const int O_WRONLY   = 0x0001;
    private const int O_NONBLOCK = 0x0800;
    private const int O_CLOEXEC  = 0x80000;

    private const ushort EV_FF         = 0x15;
    private const ushort FF_AUTOCENTER = 0x61;
    private const uint   EVIOCGID      = 0x80084502;

    [DllImport("libc", SetLastError = true)]
    private static extern int open(string pathname, int flags);

    [DllImport("libc", SetLastError = true)]
    private static extern int close(int fd);

    [DllImport("libc", SetLastError = true)]
    private static extern int ioctl(int fd, uint request, IntPtr arg);

    [DllImport("libc", SetLastError = true)]
    private static extern nint write(int fd, byte[] buffer, nuint count);

    public static void TrySet(int vendorId, int productId, int percent = 100)
    {
        // The casts are unchecked, so ids above 65535 keep only their low 16 bits, which are the
        // 16-bit fields the kernel reports.
        var path = FindDevicePath(unchecked((ushort)vendorId), unchecked((ushort)productId));
        if (path is null) return;
        var fd = open(path, O_WRONLY | O_NONBLOCK | O_CLOEXEC);
        if (fd < 0) return;
        try
        {
            WriteFfEvent(fd, FF_AUTOCENTER, PercentToUnsigned16(percent));
        }
        finally
        {
            close(fd);
        }
    }

    private static string? FindDevicePath(ushort vid, ushort pid)
    {
        // Probes event0 through event99 in order and returns the first match. Numbers with no node
        // are skipped, and each probe descriptor is closed, including the matching one, so the
        // caller must reopen the path.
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
        Span<byte> idBytes = stackalloc byte[8];
        fixed (byte* p = idBytes)
        {
            if (ioctl(fd, EVIOCGID, (IntPtr)p) < 0)
            {
                info = (0, 0);
                return false;
            }
        }
        // The 8-byte id holds bus type, vendor, product and version as 16-bit fields, so vendor
        // sits at offset 2 and product at offset 4.
        info = (
            BinaryPrimitives.ReadUInt16LittleEndian(idBytes.Slice(2, 2)),
            BinaryPrimitives.ReadUInt16LittleEndian(idBytes.Slice(4, 2)));
        return true;
    }

    private static bool WriteFfEvent(int fd, ushort code, int value)
    {
        // A 24-byte input_event: the first 16 bytes are the timestamp, left zero by the new array,
        // then type, code and a 32-bit value. Returns true only when all 24 bytes were written.
        var data = new byte[24];
        BinaryPrimitives.WriteUInt16LittleEndian(data.AsSpan(16, 2), EV_FF);
        BinaryPrimitives.WriteUInt16LittleEndian(data.AsSpan(18, 2), code);
        BinaryPrimitives.WriteInt32LittleEndian(data.AsSpan(20, 4), value);
        var written = write(fd, data, (nuint)data.Length);
        return written == data.Length;
    }

    private static int PercentToUnsigned16(int percent)
    {
        // Example: 50 gives 65535*50/100 = 32767 after integer division; 150 clamps to 100 and
        // gives 65535; a negative percent gives 0.
        var clamped = Math.Clamp(percent, 0, 100);
        return (ushort)(ushort.MaxValue * clamped / 100);
    }
}
