/*
 * Tests UpdateDownloader against hand-built UpdateAsset manifests. TryValidateAsset must accept a
 * well-formed https asset under the artifacts path and must name each kind of rejection.
 * DownloadAsync runs against a one-shot HttpListener on loopback, which checks the written file,
 * its SHA-256 verification and a length mismatch.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using BravaVio.Probe.Gui.Updates;
using Xunit;

namespace BravaVio.Probe.Tests;

public class UpdateDownloaderTests
{
    /// <summary>
    /// This is a 64-character hex string, valid in form but not the hash of any payload used here.
    /// </summary>
    private static readonly string Digest = new('a', 64);

    /// <summary>
    /// The defaults form an accepted asset, and each bad case below changes a single argument.
    /// </summary>
    private static UpdateAsset Asset(string filename = "probe-1.2.zip", string? url = null, bool available = true, string? sha = null, long size = 10)
        => new(available, filename, url ?? "https://updates.example/artifacts/" + filename, sha ?? Digest, size);

    [Fact]
    public void TryValidateAsset_accepts_wellformed_and_rejects_each_bad_manifest()
    {
        Assert.True(UpdateDownloader.TryValidateAsset(Asset(), ".zip", out var ok));
        Assert.Equal(string.Empty, ok);

        // Rejections fall into groups matched by message text: a missing or unavailable asset, an
        // unsafe or wrong-extension filename, a malformed digest or zero size, and any URL off the
        // expected https host, default port and artifacts path or carrying a query or fragment.
        var bad = new (UpdateAsset? Asset, string Error)[]
        {
            (null, "no update"),
            (Asset(available: false), "no update"),
            (Asset(filename: "../probe.zip"), "invalid filename"),
            (Asset(filename: "probe.exe"), "invalid filename"),
            (Asset(sha: "abc"), "integrity"),
            (Asset(sha: new string('g', 64)), "integrity"),
            (Asset(size: 0), "integrity"),
            (Asset(url: "http://updates.example/artifacts/probe-1.2.zip"), "outside"),
            (Asset(url: "https://evil.example/artifacts/probe-1.2.zip"), "outside"),
            (Asset(url: "https://updates.example:8443/artifacts/probe-1.2.zip"), "outside"),
            (Asset(url: "https://updates.example/artifacts/probe-1.2.zip?x=1"), "outside"),
            (Asset(url: "https://updates.example/artifacts/probe-1.2.zip#f"), "outside"),
            (Asset(url: "https://updates.example/other/probe-1.2.zip"), "outside"),
            (Asset(url: "not a url"), "outside"),
        };
        foreach (var (asset, error) in bad)
        {
            // The record's ToString identifies which asset failed.
            Assert.False(UpdateDownloader.TryValidateAsset(asset, ".zip", out var message), asset?.ToString());
            Assert.Contains(error, message);
        }
    }

    [Fact]
    public async Task DownloadAsync_writes_file_and_VerifySha256_checks_it()
    {
        var payload = new byte[100_000];
        Random.Shared.NextBytes(payload);
        var url = Serve(payload, payload.LongLength);
        var progress = new List<double>();

        var path = await UpdateDownloader.DownloadAsync(Asset(url: url, size: payload.Length), new Progress<double>(progress.Add), CancellationToken.None);

        Assert.Equal(payload, File.ReadAllBytes(path));
        Assert.Equal("probe-1.2.zip", Path.GetFileName(path));
        // The expected digest is passed as lowercase hex, and a wrong or empty digest must fail.
        Assert.True(UpdateDownloader.VerifySha256(path, Convert.ToHexString(SHA256.HashData(payload)).ToLowerInvariant()));
        Assert.False(UpdateDownloader.VerifySha256(path, Digest));
        Assert.False(UpdateDownloader.VerifySha256(path, ""));
    }

    [Fact]
    public async Task DownloadAsync_rejects_a_length_other_than_the_manifest()
    {
        // The server sends 50 bytes with a matching Content-Length, while the manifest says 60.
        var url = Serve(new byte[50], 50);
        await Assert.ThrowsAsync<InvalidDataException>(
            () => UpdateDownloader.DownloadAsync(Asset(url: url, size: 60), null, CancellationToken.None));
    }

    /// <summary>Serves one GET of the payload from an HttpListener on 127.0.0.1 and returns its URL.</summary>
    private static string Serve(byte[] payload, long contentLength)
    {
        // Binding port 0 lets the system choose a free port, which is then released and handed to
        // HttpListener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Answers a single request with the given Content-Length and payload, then stops the
        // listener; the returned URL always points at the same artifacts file.
        _ = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            context.Response.ContentLength64 = contentLength;
            await context.Response.OutputStream.WriteAsync(payload);
            context.Response.Close();
            listener.Stop();
        });
        return $"http://127.0.0.1:{port}/artifacts/probe-1.2.zip";
    }
}
