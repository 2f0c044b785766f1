/*
 * Checks an update asset's manifest entry, downloads the file into a fresh temporary folder, and
 * confirms its SHA-256 digest. DownloadAsync does not recheck the filename, URL or size itself, so
 * it relies on TryValidateAsset having passed for the same asset. VerifySha256 then compares the
 * saved file's digest with the one the manifest gives.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace BravaVio.Probe.Gui.Updates;

public static class UpdateDownloader
{
	public static bool TryValidateAsset(UpdateAsset? asset, string requiredExtension, out string error)
	{
		error = string.Empty;
		if (asset is null || !asset.Available)
		{
			error = "This release has no update for the current platform.";
			return false;
		}
		// The name must equal its own Path.GetFileName result, so "dir/x.zip" becomes "x.zip" and
		// is rejected. The extension check ignores case.
		if (string.IsNullOrWhiteSpace(asset.Filename) ||
			!string.Equals(asset.Filename, Path.GetFileName(asset.Filename), StringComparison.Ordinal) ||
			!asset.Filename.EndsWith(requiredExtension, StringComparison.OrdinalIgnoreCase))
		{
			error = "The update manifest contains an invalid filename.";
			return false;
		}
		// A SHA-256 digest is 32 bytes, which is 64 hex characters, and every one of them must be
		// a hex digit.
		if (asset.SizeBytes <= 0 || asset.Sha256.Length != 64 || asset.Sha256.Any(c => !Uri.IsHexDigit(c)))
		{
			error = "The update manifest is missing valid integrity metadata.";
			return false;
		}
		// Authorize the artifact location, not only its basename. A tampered
		// manifest could otherwise redirect an otherwise-valid filename to an
		// attacker-controlled host. Exactly https://<trusted host>/artifacts/<file>
		// is the release-network contract: no alternate scheme, host, userinfo,
		// explicit port, query, fragment, or nested path is acceptable.
		if (!Uri.TryCreate(asset.UpdateUrl, UriKind.Absolute, out Uri? artifactUri) ||
			!string.Equals(artifactUri.Scheme, Uri.UriSchemeHttps, StringComparison.Ordinal) ||
			!string.Equals(artifactUri.Host, "updates.example", StringComparison.OrdinalIgnoreCase) ||
			!artifactUri.IsDefaultPort ||
			!string.IsNullOrEmpty(artifactUri.Query) ||
			!string.IsNullOrEmpty(artifactUri.Fragment) ||
			!string.Equals(Uri.UnescapeDataString(artifactUri.AbsolutePath), "/artifacts/" + asset.Filename, StringComparison.Ordinal))
		{
			error = "The update manifest points outside the trusted FFB-Probe artifact host.";
			return false;
		}
		return true;
	}

	public static async Task<string> DownloadAsync(UpdateAsset asset, IProgress<double>? progress, CancellationToken cancellationToken)
	{
		// A new GUID folder gives each download its own empty directory. FileMode.CreateNew then
		// makes the write fail instead of overwriting an existing file.
		string directory = Path.Combine(Path.GetTempPath(), "ffb-probe-update", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(directory);
		string filePath = Path.Combine(directory, asset.Filename);
		// Redirects are not followed, so a 3xx reply fails at EnsureSuccessStatusCode instead of
		// fetching from a location the validation never saw.
		using var handler = new HttpClientHandler { AllowAutoRedirect = false };
		using var http = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(10) };
		// Reading only the headers first lets the declared length be checked before any of the
		// body is streamed.
		using var response = await http.GetAsync(asset.UpdateUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
		response.EnsureSuccessStatusCode();
		long expected = asset.SizeBytes;
		// This check runs only when the server sends Content-Length. Without that header, the byte
		// count after the loop still catches a mismatch.
		if (response.Content.Headers.ContentLength is long length && length != expected)
		{
			throw new InvalidDataException($"Server returned {length} bytes; the manifest requires {expected}.");
		}
		await using var source = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
		await using var target = new FileStream(filePath, FileMode.CreateNew, FileAccess.Write, FileShare.None, 81920, FileOptions.SequentialScan | FileOptions.Asynchronous);
		var buffer = new byte[81920];
		long completed = 0;
		int read;
		while ((read = await source.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
		{
			await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
			completed += read;
			// For example, 40960 bytes read of 81920 expected reports 0.5. Min keeps the value at
			// 1 if more bytes arrive than expected.
			progress?.Report(Math.Min(1, completed / (double)expected));
		}
		if (completed != expected)
		{
			throw new InvalidDataException($"Downloaded {completed} bytes; the manifest requires {expected}.");
		}
		return filePath;
	}

	public static bool VerifySha256(string filePath, string expectedSha256)
	{
		// An empty expected digest returns false without opening the file.
		if (string.IsNullOrWhiteSpace(expectedSha256))
		{
			return false;
		}

		using FileStream stream = File.OpenRead(filePath);
		byte[] hash = SHA256.HashData(stream);
		// Convert.ToHexString returns uppercase hex, so the comparison ignores case to accept a
		// lowercase manifest digest.
		string actual = Convert.ToHexString(hash);
		return string.Equals(actual, expectedSha256, StringComparison.OrdinalIgnoreCase);
	}
}
