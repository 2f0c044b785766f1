/*
 * Console demo of the reporting library. Given a recipient, an attachment path and an output
 * folder, it prints a device name and a feel guide, writes an .eml draft into the folder and
 * prints the outcome of opening it. A wrong argument count exits with 2.
 */
using BravaVio.Probe.Reporting;

if (args.Length != 3)
{
    Console.Error.WriteLine("usage: <recipient> <attachment path> <output folder>");
    return 2;
}

var (to, attachment, outputDir) = (args[0], args[1], args[2]);
var device = DisplayText.DeviceName("G940", 0x046D, 0xC287);
var feel = FeelGuide.ForLiveEffect(new EffectInfo("Spring", 0), 0);
Console.WriteLine($"Device: {device}");
Console.WriteLine($"Feel guide: {feel}");

Directory.CreateDirectory(outputDir);
var subject = $"Probe report: {device}";
var body = $"Device: {device}{Environment.NewLine}Expected feel: {feel}";
var emlPath = EmailDraft.WriteEml(outputDir, "probe-report", to, subject, body, attachment);
Console.WriteLine($"Draft written: {emlPath}");
Console.WriteLine(EmailDraft.OpenBestEffort(to, subject, body, attachment, emlPath));
return 0;
