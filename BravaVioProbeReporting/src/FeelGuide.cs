/*
 * Produces plain-language hints that tell a tester what a force-feedback effect should feel like.
 * ForLiveEffect takes the effect class from the low byte of the effect's type flags, or guesses it
 * from the name when that byte is zero. It then picks a hint, and periodic and condition classes
 * are refined again by name keywords. The other methods choose hints for polarity, two-axis and
 * bridge steps by keyword, and ResponseHint and QuickPicks offer sample answers.
 */
namespace BravaVio.Probe.Reporting;

internal static class FeelGuide
{
    public static string ForLiveEffect(EffectInfo effect, int directionDeg)
    {
        var name = effect.Name;
        // Only the low byte selects the class. For example, flags of 0x0103 give 3, which selects
        // the periodic hint.
        var effectClass = effect.TypeFlags & 0xFF;
        // When the low byte is zero, keywords in the name decide the class. If the name matches
        // nothing either, the class stays 0 and the generic hint is used.
        if (effectClass == 0)
            effectClass = InferEffectClass(name);

        // Only the constant-force class, 1, includes the DirectInput direction in its text.
        return effectClass switch
        {
            1 => $"A steady pull for about 5 seconds. Type the physical direction it pulled, such as back, forward, left, or right. DirectInput direction is {directionDeg} degrees.",
            2 => "A pull that changes strength over the 5 second test. It may feel like a slow sweep or a growing shove.",
            3 => PeriodicExpectation(name),
            4 => ConditionExpectation(name),
            5 => "Custom force data. Many devices report this but ordinary probes may skip it.",
            _ => "A short force-feedback effect. Describe anything the stick did, even if it only jerked once.",
        };
    }

    public static string ForPolarityStep(int directionDegrees, string label)
    {
        return $"A steady pull for about 5 seconds. Ignore the DirectInput label ({directionDegrees} degrees, {label}) and type the physical direction the stick moved.";
    }

    public static string ForTwoAxisConstant()
    {
        return "A diagonal pull using both X and Y motors at the same time. Type the diagonal you felt, or say if it only moved on one axis.";
    }

    public static string ForTwoAxisDiagnostic(string label, string shape)
    {
        // Checks run in order: a "cartesian" shape wins over any label, and a label containing
        // "post" marks the pull run after an earlier test. Everything else is treated as the
        // baseline.
        if (shape.Contains("cartesian", StringComparison.OrdinalIgnoreCase))
            return "A diagonal pull. After it stops, the following normal pull should still feel healthy.";

        if (label.Contains("post", StringComparison.OrdinalIgnoreCase))
            return "A normal one-direction pull. This checks whether the previous test left the driver in a degraded state.";

        return "A normal one-direction pull used as a baseline.";
    }

    public static string ForBridgeAction(string label, string slot, string operation)
    {
        // Label, slot and operation are joined and lowercased so that a keyword in any of them
        // counts. The first matching branch wins, so "spring rumble" gets the spring hint.
        var key = (label + " " + slot + " " + operation).ToLowerInvariant();
        if (key.Contains("spring"))
            return "The stick should feel centered and springy. Gently move it away from center if you do not feel anything at rest.";
        if (key.Contains("runway") || key.Contains("rumble"))
            return "A clear vibration or rumble, like rough pavement.";
        if (key.Contains("touchdown") || key.Contains("thump"))
            return "A short thump or pulse. It may be brief.";
        if (key.Contains("constant") || key.Contains("pitch"))
            return "A steady pull for a couple of seconds. Type the direction or whether it felt weak/slow.";
        if (key.Contains("gain") || key.Contains("autocenter"))
            return "No stick motion expected; this is a driver setting check.";
        return "Describe anything the stick did. If it did nothing, type nothing.";
    }

    public static string ResponseHint => "Good answers are short physical descriptions: back, forward-left, strong spring, weak rumble, one jerk, or nothing.";

    /// <summary>
    /// Keywords are tested in order, and "saw" also matches longer names such as "sawtooth".
    /// </summary>
    private static string PeriodicExpectation(string name)
    {
        var lower = name.ToLowerInvariant();
        if (lower.Contains("sine")) return "A smooth repeated vibration or rocking motion for about 5 seconds.";
        if (lower.Contains("square")) return "A sharper on/off vibration or repeated tapping for about 5 seconds.";
        if (lower.Contains("triangle")) return "A repeated back-and-forth motion, usually smoother than square but more mechanical than sine.";
        if (lower.Contains("saw")) return "A repeated ramping or buzzing motion. It may feel asymmetric.";
        return "A repeating vibration or oscillation for about 5 seconds.";
    }

    /// <summary>
    /// Returns the same 1 to 5 numbering that the switch in ForLiveEffect uses, or 0 when no
    /// keyword matches. "constant" is checked first, so a name containing both "constant" and
    /// "ramp" counts as class 1.
    /// </summary>
    private static uint InferEffectClass(string name)
    {
        var lower = name.ToLowerInvariant();
        if (lower.Contains("constant")) return 1;
        if (lower.Contains("ramp")) return 2;
        if (lower.Contains("sine") || lower.Contains("square") || lower.Contains("triangle") || lower.Contains("saw")) return 3;
        if (lower.Contains("spring") || lower.Contains("damper") || lower.Contains("inertia") || lower.Contains("friction")) return 4;
        if (lower.Contains("custom")) return 5;
        return 0;
    }

    /// <summary>
    /// Reached only for class 4. A name without a known condition keyword gets the generic
    /// resistance text.
    /// </summary>
    private static string ConditionExpectation(string name)
    {
        var lower = name.ToLowerInvariant();
        if (lower.Contains("spring"))
            return "Spring centering. Gently move the stick: it should push back toward center.";
        if (lower.Contains("damper"))
            return "Damping. Gently move the stick: it should resist motion, like moving through syrup.";
        if (lower.Contains("inertia"))
            return "Inertia. Gently start and stop moving the stick: it may resist changes in motion.";
        if (lower.Contains("friction"))
            return "Friction. Gently move the stick: it may feel heavier or sticky.";
        return "Resistance-style force. Gently move the stick during the test and describe the resistance.";
    }

    /// <summary>
    /// A fixed set of ready-made answers for the tester. The list is built once and shared by every
    /// caller.
    /// </summary>
    public static IReadOnlyList<string> QuickPicks { get; } =
    [
        "Slowly moved back",
        "Slow oscillation",
        "Fast oscillation",
        "Ramping",
        "Buzzing",
        "Damped",
        "Centered",
        "Inertia",
        "Friction",
        "Diagonal",
        "Left",
        "Right",
        "Forward",
        "Backward",
        "Did nothing",
    ];
}
