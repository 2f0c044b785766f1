/*
 * Builds and opens an email draft that carries a zip bundle. WriteEml writes a multipart MIME .eml
 * file into the output folder with the attachment base64-encoded. OpenBestEffort first tries a
 * Simple MAPI compose dialog. If that fails it opens the .eml file with the shell, and if that
 * also fails it opens a mailto link that has no attachment. It returns a sentence describing which
 * route worked.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace BravaVio.Probe.Reporting;

internal static class EmailDraft
{
    public static string WriteEml(string outputDir, string baseName, string to, string subject, string body, string attachmentPath)
    {
        // The file name comes only from baseName, so a second call with the same base name
        // overwrites the earlier draft.
        var emlPath = Path.Combine(outputDir, baseName + "-email-draft.eml");
        // A fresh GUID in "N" format (32 hex digits) makes it very unlikely that the boundary
        // string appears inside the body or the base64 text.
        var boundary = "ffb-probe-" + Guid.NewGuid().ToString("N");
        var fileName = Path.GetFileName(attachmentPath);
        // The whole attachment is read into memory. If the file is missing, this throws before
        // anything is written.
        var bytes = File.ReadAllBytes(attachmentPath);
        var base64 = Convert.ToBase64String(bytes);

        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"To: {to}");
        sb.AppendLine($"Subject: {subject}");
        sb.AppendLine($"Date: {DateTimeOffset.Now:R}");
        sb.AppendLine("MIME-Version: 1.0");
        sb.AppendLine($"Content-Type: multipart/mixed; boundary=\"{boundary}\"");
        sb.AppendLine();
        sb.AppendLine($"--{boundary}");
        sb.AppendLine("Content-Type: text/plain; charset=utf-8");
        sb.AppendLine("Content-Transfer-Encoding: 8bit");
        sb.AppendLine();
        sb.AppendLine(body);
        sb.AppendLine();
        sb.AppendLine($"--{boundary}");
        // The part is always labelled application/zip, whatever the attachment's actual extension
        // is.
        sb.AppendLine($"Content-Type: application/zip; name=\"{fileName}\"");
        sb.AppendLine("Content-Transfer-Encoding: base64");
        sb.AppendLine($"Content-Disposition: attachment; filename=\"{fileName}\"");
        sb.AppendLine();
        // Base64 text is split into lines of at most 76 characters, the MIME line limit. For
        // example, 200 characters become lines of 76, 76 and 48.
        for (var offset = 0; offset < base64.Length; offset += 76)
            sb.AppendLine(base64.Substring(offset, Math.Min(76, base64.Length - offset)));
        // The boundary followed by "--" closes the multipart body.
        sb.AppendLine($"--{boundary}--");

        File.WriteAllText(emlPath, sb.ToString(), System.Text.Encoding.UTF8);
        return emlPath;
    }

    public static string OpenBestEffort(string to, string subject, string body, string attachmentPath, string emlPath)
    {
        try
        {
            var mapiResult = SimpleMapi.OpenCompose(to, subject, body, attachmentPath);
            // MAPISendMail returns 0 when the message is sent and 1 when the user cancels. Any
            // other code, or an exception such as the DLL being unavailable, falls through to the
            // .eml route.
            if (mapiResult is 0 or 1)
            {
                return mapiResult == 0
                    ? "Opened an email compose window with the bundle attached."
                    : "Email compose window was opened and then cancelled.";
            }
        }
        catch
        {
            // Fall back below. This is intentionally best-effort.
        }

        try
        {
            // With UseShellExecute, the .eml file opens in whatever application is associated with
            // that file type.
            Process.Start(new ProcessStartInfo(emlPath) { UseShellExecute = true });
            return "Opened an .eml draft with the bundle attached. If it opens read-only, forward it or attach the zip manually.";
        }
        catch
        {
            // A mailto link cannot carry an attachment, so the bundle path is appended to the body
            // text. Each part is percent-escaped separately.
            var mailto = "mailto:" + Uri.EscapeDataString(to)
                + "?subject=" + Uri.EscapeDataString(subject)
                + "&body=" + Uri.EscapeDataString(body + Environment.NewLine + Environment.NewLine + "Bundle path: " + attachmentPath);
            // If this last attempt throws, the exception reaches the caller.
            Process.Start(new ProcessStartInfo(mailto) { UseShellExecute = true });
            return "Opened a basic email draft. Attach the zip bundle path shown in the message.";
        }
    }

    /// <summary>
    /// A minimal P/Invoke wrapper around the Simple MAPI MAPISendMail call, which opens the system
    /// mail client's compose window.
    /// </summary>
    private static class SimpleMapi
    {
        /// <summary>
        /// MapiLogonUi lets MAPI prompt for a logon if one is needed. MapiDialog shows the compose
        /// window instead of sending the message directly.
        /// </summary>
        private const int MapiLogonUi = 0x00000001;
        private const int MapiDialog = 0x00000008;
        /// <summary>
        /// Recipient class 1 marks a primary "To" recipient.
        /// </summary>
        private const int MapiTo = 1;

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi, EntryPoint = "MAPISendMail")]
        private static extern int MAPISendMail(IntPtr session, IntPtr uiParam, ref MapiMessage message, int flags, int reserved);

        public static int OpenCompose(string to, string subject, string body, string attachmentPath)
        {
            var recip = new MapiRecipDesc
            {
                recipClass = MapiTo,
                name = to,
                address = "SMTP:" + to,
            };
            // A position of -1 tells MAPI not to place the attachment at a character position
            // inside the body text.
            var file = new MapiFileDesc
            {
                position = -1,
                path = attachmentPath,
                name = Path.GetFileName(attachmentPath),
            };
            var recipPtr = IntPtr.Zero;
            var filePtr = IntPtr.Zero;
            try
            {
                // The recipient and file descriptors are copied to unmanaged memory because the
                // message refers to them by pointer. The message itself is marshalled through the
                // ref parameter.
                recipPtr = Marshal.AllocHGlobal(Marshal.SizeOf<MapiRecipDesc>());
                filePtr = Marshal.AllocHGlobal(Marshal.SizeOf<MapiFileDesc>());
                Marshal.StructureToPtr(recip, recipPtr, false);
                Marshal.StructureToPtr(file, filePtr, false);
                var message = new MapiMessage
                {
                    subject = subject,
                    noteText = body,
                    recipCount = 1,
                    recips = recipPtr,
                    fileCount = 1,
                    files = filePtr,
                };
                return MAPISendMail(IntPtr.Zero, IntPtr.Zero, ref message, MapiDialog | MapiLogonUi, 0);
            }
            finally
            {
                // DestroyStructure releases the unmanaged strings that StructureToPtr created, and
                // then the block itself is freed. The zero checks cover an allocation that throws
                // before both pointers are assigned.
                if (recipPtr != IntPtr.Zero)
                {
                    Marshal.DestroyStructure<MapiRecipDesc>(recipPtr);
                    Marshal.FreeHGlobal(recipPtr);
                }
                if (filePtr != IntPtr.Zero)
                {
                    Marshal.DestroyStructure<MapiFileDesc>(filePtr);
                    Marshal.FreeHGlobal(filePtr);
                }
            }
        }

        /// <summary>
        /// Sequential layout means field order and types must match the native Simple MAPI structs
        /// exactly. Reordering fields here or in the two structs below breaks the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }
    }
}
