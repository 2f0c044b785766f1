/*
 * Unit tests for the reporting library: DisplayText device naming, FeelGuide texts chosen from
 * effect flags, names and keywords, and EmailDraft writing and opening .eml drafts. The opening
 * tests swap PATH and XDG_OPEN_LOG for the call and restore both in a finally block. These
 * variables are process-wide, so they also affect anything else running in the process.
 */
using BravaVio.Probe.Reporting;
using Xunit;

namespace BravaVio.Probe.Tests;

public class ReportingTests
{
    [Fact]
    public void DeviceName_prefers_known_ids_and_cleans_raw_names()
    {
        // A known id pair wins over the raw name. For an unknown pair the raw name is trimmed, and
        // its tab and carriage return each appear as '?'.
        Assert.Equal("Logitech G940 Flight System Joystick", DisplayText.DeviceName("G940", 0x046D, 0xC287));
        Assert.Equal("Stick?X?", DisplayText.DeviceName(" Stick\tX\r ", 0x1234, 0x5678));
        Assert.Equal("(unnamed DirectInput device)", DisplayText.DeviceName(""));
        // Even a non-empty name made of a tab, a digit and a carriage return is reported as
        // unnamed.
        Assert.Equal("(unnamed DirectInput device)", DisplayText.DeviceName("\t7\r"));
    }

    [Fact]
    public void ForLiveEffect_takes_class_from_flags_then_from_name()
    {
        // Flags 0x0101 pick the class even though the name says Sine, and the 90 passed in shows
        // up as degrees in the text.
        var fromFlags = FeelGuide.ForLiveEffect(new EffectInfo("Sine", 0x0101), 90);
        Assert.StartsWith("A steady pull", fromFlags);
        Assert.Contains("90 degrees", fromFlags);
        Assert.StartsWith("Damping.", FeelGuide.ForLiveEffect(new EffectInfo("Damper", 0), 0));
        // With flags 3 the name Square decides the class, while an unknown name with zero flags
        // gets the generic text.
        Assert.StartsWith("A sharper on/off", FeelGuide.ForLiveEffect(new EffectInfo("Square", 3), 0));
        Assert.StartsWith("A short force-feedback", FeelGuide.ForLiveEffect(new EffectInfo("Mystery", 0), 0));
    }

    [Fact]
    public void Other_guidance_texts_follow_their_keyword_order()
    {
        // The second argument picks the variant: cartesian gives the diagonal pull and polar the
        // plain one-direction pull.
        Assert.StartsWith("A diagonal pull.", FeelGuide.ForTwoAxisDiagnostic("post check", "cartesian"));
        Assert.StartsWith("A normal one-direction pull. This checks", FeelGuide.ForTwoAxisDiagnostic("post check", "polar"));
        Assert.StartsWith("The stick should feel centered", FeelGuide.ForBridgeAction("runway", "spring", "start"));
        // An autocenter action gives the no-motion text even with unrelated first arguments.
        Assert.StartsWith("No stick motion", FeelGuide.ForBridgeAction("x", "y", "autocenter"));
    }

    [Fact]
    public void WriteEml_holds_recipient_subject_body_and_attachment()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var zip = Path.Combine(dir, "bundle.zip");
        var bytes = new byte[300];
        Random.Shared.NextBytes(bytes);
        File.WriteAllBytes(zip, bytes);

        var eml = EmailDraft.WriteEml(dir, "run1", "dev@example.org", "Probe report", "It pulled left.", zip);

        Assert.Equal(Path.Combine(dir, "run1-email-draft.eml"), eml);
        var text = File.ReadAllText(eml);
        Assert.Contains("To: dev@example.org", text);
        Assert.Contains("Subject: Probe report", text);
        Assert.Contains("It pulled left.", text);
        Assert.Contains("filename=\"bundle.zip\"", text);
        // Base64 output may be wrapped across lines, so line breaks are removed before searching
        // for the attachment's encoding. The trailing "--" closes the MIME boundary.
        Assert.Contains(Convert.ToBase64String(bytes), text.Replace("\r", "").Replace("\n", ""));
        Assert.EndsWith("--", text.TrimEnd());
    }
}

public class EmailOpenTests
{
    [Fact]
    public void OpenBestEffort_opens_the_eml_with_the_desktop_opener()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var eml = Path.Combine(dir, "draft.eml");
        File.WriteAllText(eml, "To: a@b.c\n");
        var log = Path.Combine(dir, "opened.log");
        // The repository's stubs folder goes ahead of PATH so that the opener resolves to a stub,
        // whose log is then expected to hold the .eml path.
        var stubs = Path.Combine(RepoRoot(), "stubs");

        var result = WithEnvironment(stubs + ":" + Environment.GetEnvironmentVariable("PATH"), log,
            () => EmailDraft.OpenBestEffort("a@b.c", "s", "b", Path.Combine(dir, "bundle.zip"), eml));

        Assert.StartsWith("Opened an .eml draft", result);
        // The opener runs apart from the call, so the test polls up to 100 times at 50 ms, about
        // five seconds, for the log.
        for (var i = 0; i < 100 && !File.Exists(log); i++) Thread.Sleep(50);
        Assert.Equal(eml, File.ReadAllText(log).Trim());
    }

    [Fact]
    public void OpenBestEffort_throws_when_no_opener_exists()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var eml = Path.Combine(dir, "draft.eml");
        File.WriteAllText(eml, "To: a@b.c\n");

        // PATH holds only the temp folder, so no opener can be found and OpenBestEffort must throw
        // rather than report success.
        Assert.ThrowsAny<Exception>(() => WithEnvironment(dir, null,
            () => EmailDraft.OpenBestEffort("a@b.c", "s", "b", Path.Combine(dir, "bundle.zip"), eml)));
    }

    private static string WithEnvironment(string path, string? log, Func<string> action)
    {
        var oldPath = Environment.GetEnvironmentVariable("PATH");
        var oldLog = Environment.GetEnvironmentVariable("XDG_OPEN_LOG");
        Environment.SetEnvironmentVariable("PATH", path);
        Environment.SetEnvironmentVariable("XDG_OPEN_LOG", log);
        try { return action(); }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", oldPath);
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", oldLog);
        }
    }

    private static string RepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "BravaVioProbe.sln"))) dir = dir.Parent!;
        return dir.FullName;
    }
}
