/*
 * Builds display text for device names: a known vendor and product ID pair overrides the reported
 * name, and any other name is cleaned up for display.
 */
using System.Linq;

namespace BravaVio.Probe.Reporting;

internal static class DisplayText
{
    private static readonly Dictionary<string, string> KnownNames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["045e:001b"] = "Microsoft SideWinder Force Feedback 2",
        ["046d:c281"] = "Logitech WingMan Force",
        ["046d:c283"] = "Logitech WingMan Force 3D",
        ["046d:c285"] = "Logitech WingMan Strike Force 3D",
        ["046d:c287"] = "Logitech G940 Flight System Joystick",
        ["ffff:2055"] = "VPforce Rhino",
    };

    public static string DeviceName(string raw) => Sanitize(raw);

    public static string DeviceName(string raw, int vendorId, int productId)
    {
        // Both IDs are formatted as four lowercase hex digits, so vendor 0x46D with product 0xC281
        // gives "046d:c281", which matches a dictionary key.
        var id = $"{vendorId:x4}:{productId:x4}";
        return KnownNames.TryGetValue(id, out var known) ? known : Sanitize(raw);
    }

    private static string Sanitize(string raw)
    {
        // Names with fewer than two visible characters, such as a single letter padded with
        // spaces, get the placeholder instead.
        if (string.IsNullOrWhiteSpace(raw) || raw.Count(c => !char.IsControl(c) && !char.IsWhiteSpace(c)) < 2)
            return "(unnamed DirectInput device)";

        // Control characters are replaced with '?' rather than dropped, and only after that is the
        // result trimmed.
        return new string(raw.Select(c => char.IsControl(c) ? '?' : c).ToArray()).Trim();
    }
}
