/*
 * Opens a signed layout package (a ZIP archive) once at construction, where layouts may be
 * encrypted, and then serves its layouts from memory through the shared layout cache. The
 * constructor hashes the whole file to form SourceId and verifies the header and definition. It
 * then decrypts, verifies and stores every listed layout as text, and extracts every asset into a
 * new runtime directory. Any failure deletes that directory and rethrows. After construction the
 * archive is closed, so lookups use only the in-memory dictionaries, and ResolveLayoutKey turns
 * names into the normalized keys that the public methods work with.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using DisplayBoard.Core.LayoutPackages;
using DisplayBoardServer.Render.LayoutPackages;
using BRARETEC.Logging;

namespace DisplayBoardServer.Render.LayoutCache {
	internal sealed class PackageLayoutSource : ILayoutSource {
		/// <summary>
		/// The match starts at x:Class itself, so removing it leaves the whitespace that came
		/// before the attribute.
		/// </summary>
		private static readonly Regex XClassAttribute = new Regex("x:Class=([\"']).*?\\1",
			RegexOptions.Compiled);

		/// <summary>
		/// Used three ways: as the RSA key for signature checks, as the input of the fingerprint
		/// that the header and definition must carry, and as input to the package key derivation.
		/// </summary>
		private const string PackagePublicKeyXml =
			"<RSAKeyValue><Modulus>whiG9y0sgJ/mSQ/FewTKNTSa2sEpfQTMGwH+ph9UL0ZFhf/9VJVLLRfl+/WIXfWR+XSWcx3FF/WzrxoqET6bM0PmBLeGCh8vnZ5UTQYHWjzOe11UVN2Qd98qRayRaH4nZyENdficEVofXXXDKkXouzsfZ4bMSMAX9aip4pWy7F8KJB79Dc839XORIMK7Io9JkxKbQ8XkvmpqFQ5k0aD27SfhvyhFS58i90zcQnwIDswTUhJ93jI3G9f3IINdY6TOp3JdgxWXNseBdlsVwqkFlU/AoYR/p3WVLQge3DQBmAqT3YYrO9S9KapxJ1yWLtnvDy644SrC4MBewNUPNxcIabzOm4yBHk/aH/Qy28S9WhNx5yFjJb7Q/86iq8mp8xmN3K2ySCrlccfnwHmjYZ1u3Gdb3ZlXcKZfIpTTuXV5QitNqTwY/egtcoiy/qyLt8VWYCZWMcLvNDTUdKAWhdS8K8hCH/sRwB3lZT6tjcPn9QARbMYG/AtHh91g7NlblZm8UoORw3q9c7SqWzA86RKf3N7UPqIRGbwcrp8/NX4pkWZIKy5eMgdh/CIE2cnWX2bV2Gop5kVQyP70lcpPGeLPp62qOAxrj+KwWJdCY7jcP7TbmyxzwZsehoSe12vZlH3Pf5k0XzB2RYkWmsncOqNvBRT3ghyxEpWLe2HxAkeJz1E=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		/// <summary>
		/// Definition entries keyed by normalized relative path, ignoring case; two entries that
		/// normalize to the same path make ToDictionary throw and fail construction.
		/// </summary>
		private readonly Dictionary<string, PackageLayoutEntry> layouts;
		/// <summary>
		/// Maps a layout's Name, or its file name when Name is null, to its path key; names shared
		/// by two or more layouts are left out, so those resolve only by path.
		/// </summary>
		private readonly Dictionary<string, string> layoutNames;
		/// <summary>
		/// Decoded layout text per path key, filled once in the constructor; the archive is closed
		/// afterwards, so layouts are never reread from the file.
		/// </summary>
		private readonly Dictionary<string, string> layoutContents;
		private readonly string packageFilePath;
		private readonly byte[] packageKey;

		public PackageLayoutSource(string packageFilePath)
			: this(packageFilePath, null) {
		}

		/// <summary>
		/// log may be null, and every log call is then skipped. A blank path throws
		/// ArgumentNullException and a missing file throws FileNotFoundException.
		/// </summary>
		public PackageLayoutSource(string packageFilePath, LogFile log) {
			if (string.IsNullOrWhiteSpace(packageFilePath))
				throw new ArgumentNullException("packageFilePath");

			this.packageFilePath = Path.GetFullPath(packageFilePath);
			if (!File.Exists(this.packageFilePath))
				throw new FileNotFoundException("Layout package not found.", this.packageFilePath);

			var stopwatch = Stopwatch.StartNew();
			try {
				using (var source = new FileStream(this.packageFilePath, FileMode.Open,
					FileAccess.Read, FileShare.Read)) {
					log?.DoLog(LogLevel.Info, "Package phase hash: " + this.packageFilePath);
					// Hashing reads the stream to its end; the Base64 SHA-256 of the file's bytes
					// becomes SourceId, so two files with identical content share cache entries.
					using (var sha = SHA256.Create())
						SourceId = "package:" + Convert.ToBase64String(sha.ComputeHash(source));

					// Rewinds after hashing so ZipArchive reads the archive from the start.
					source.Position = 0;
					// Created before any extraction, so the catch below has a directory to delete
					// after any later failure.
					WorkDirectory = CreateRuntimeDirectory();
					using (var archive = new ZipArchive(source, ZipArchiveMode.Read)) {
						log?.DoLog(LogLevel.Info, "Package phase definition (" +
							stopwatch.ElapsedMilliseconds + " ms): " + this.packageFilePath);
						var definitionLoad = LoadDefinition(archive);
						Definition = definitionLoad.Definition;
						packageKey = definitionLoad.PackageKey;
						// Must be built after packageKey is set and before LoadLayouts, which
						// iterates this dictionary.
						layouts = (Definition.Layouts ?? new List<PackageLayoutEntry>())
							.ToDictionary(layout => NormalizePackagePath(layout.RelativePath),
								StringComparer.OrdinalIgnoreCase);

						// Example: a/Main.xaml and b/Main.xaml with no Name both group under
						// Main.xaml, so that name is dropped.
						layoutNames = layouts
							.GroupBy(pair => pair.Value.Name ?? Path.GetFileName(pair.Key),
								StringComparer.OrdinalIgnoreCase)
							.Where(group => group.Count() == 1)
							.ToDictionary(group => group.Key, group => group.First().Key,
								StringComparer.OrdinalIgnoreCase);
						log?.DoLog(LogLevel.Info, "Package phase layouts (" +
							stopwatch.ElapsedMilliseconds + " ms): " + this.packageFilePath);
						layoutContents = LoadLayouts(archive);
						log?.DoLog(LogLevel.Info, "Package phase assets (" +
							stopwatch.ElapsedMilliseconds + " ms): " + this.packageFilePath);
						// Runs last; a hash mismatch here can leave a written file behind, which
						// the catch removes along with the whole directory.
						ExtractAssets(archive);
					}
				}

				log?.DoLog(LogLevel.Info, "Package preparation completed in " +
					stopwatch.ElapsedMilliseconds + " ms: " + this.packageFilePath);
			} catch {
				// The instance is never returned on failure, so partly extracted files would
				// otherwise stay on disk.
				DeleteRuntimeDirectory();
				throw;
			}
		}

		public string SourceId { get; private set; }
		public string PackageFilePath {
			get { return packageFilePath; }
		}
		public string WorkDirectory { get; private set; }
		public PackageDefinition Definition { get; private set; }

		/// <summary>
		/// Tries these in order: the normalized path; the path plus .xaml when it has no extension;
		/// a unique name looked up by file name; then a unique name looked up by the raw input. If
		/// none match, it returns the normalized path (with .xaml added), which may not exist.
		/// Example: Main is not a key, Main.xaml is not a key, so it tries layoutNames[Main.xaml],
		/// then layoutNames[Main], and otherwise returns Main.xaml. Blank input is returned
		/// unchanged.
		/// </summary>
		public string ResolveLayoutKey(string layoutName) {
			if (string.IsNullOrWhiteSpace(layoutName))
				return layoutName;

			var normalized = NormalizePackagePath(layoutName);
			if (layouts.ContainsKey(normalized))
				return normalized;

			if (string.IsNullOrWhiteSpace(Path.GetExtension(normalized))) {
				var withExtension = normalized + ".xaml";
				if (layouts.ContainsKey(withExtension))
					return withExtension;
				normalized = withExtension;
			}

			string resolved;
			// A declared Name is stored as it is, so "Main" also finds a layout named "Main".
			return layoutNames.TryGetValue(Path.GetFileName(normalized), out resolved)
				|| layoutNames.TryGetValue(layoutName, out resolved)
				? resolved
				: normalized;
		}

		/// <summary>
		/// Goes through ResolveLayoutKey, so a unique layout name or an extensionless path counts
		/// as existing.
		/// </summary>
		public bool LayoutExists(string layoutKey) {
			return layouts.ContainsKey(ResolveLayoutKey(layoutKey));
		}

		public CachedLayout LoadLayout(string layoutKey) {
			var resolvedLayoutKey = ResolveLayoutKey(layoutKey);
			// Cache entries are keyed by SourceId plus the resolved key; the factory reads only
			// layoutContents, so it works after the archive is closed.
			return LayoutCache.Shared.GetOrAdd(SourceId, resolvedLayoutKey,
				() => LoadLayoutFromPackage(resolvedLayoutKey));
		}

		public void InvalidateLayout(string layoutKey) {
			LayoutCache.Shared.Invalidate(SourceId, ResolveLayoutKey(layoutKey));
		}

		public void InvalidateAll() {
			// Clears everything stored under this SourceId, including entries of any other source
			// opened on a file with identical bytes.
			LayoutCache.Shared.InvalidateSource(SourceId);
		}

		/// <summary>
		/// Compares resolved keys ignoring case, so a unique name and the path it resolves to count
		/// as the same layout.
		/// </summary>
		public bool IsSameLayout(string leftLayoutKey, string rightLayoutKey) {
			return string.Equals(ResolveLayoutKey(leftLayoutKey), ResolveLayoutKey(rightLayoutKey),
				StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Does nothing when WorkDirectory was never set or is already gone; any exception from the
		/// delete is caught and ignored.
		/// </summary>
		public void DeleteRuntimeDirectory() {
			try {
				if (!string.IsNullOrWhiteSpace(WorkDirectory) && Directory.Exists(WorkDirectory))
					Directory.Delete(WorkDirectory, true);
			} catch { }
		}

		/// <summary>
		/// Returns the definition and the key together so the constructor can assign the readonly
		/// packageKey field, which LoadDefinition cannot set itself.
		/// </summary>
		private sealed class DefinitionLoadResult {
			public DefinitionLoadResult(PackageDefinition definition, byte[] packageKey) {
				Definition = definition;
				PackageKey = packageKey;
			}

			public PackageDefinition Definition { get; private set; }
			public byte[] PackageKey { get; private set; }
		}

		/// <summary>
		/// Checks run in this order: header version and key fingerprint; hash of the stored
		/// definition bytes; decryption when flagged; hash of the plain bytes; RSA signature over
		/// the plain bytes; then version and fingerprint again inside the parsed definition. Each
		/// failure throws.
		/// </summary>
		private DefinitionLoadResult LoadDefinition(ZipArchive archive) {
			using (var rsa = new RSACryptoServiceProvider()) {
				rsa.FromXmlString(PackagePublicKeyXml);
				// The fingerprint is the Base64 SHA-256 of the key XML's UTF-8 bytes, compared
				// ordinally with the header and definition values.
				var fingerprint = LayoutPackageCrypto.ComputeSha256Base64(Encoding.UTF8.GetBytes(
					PackagePublicKeyXml));

				var headerBytes = ReadEntryBytes(archive, LayoutPackageConstants.HeaderPath);
				var header = JsonConvert.DeserializeObject<PackageHeader>(Encoding.UTF8.GetString(headerBytes));
				if (header == null || header.FormatVersion != LayoutPackageConstants.FormatVersion)
					throw new InvalidOperationException("Layout package header has an unsupported format version.");
				if (!string.Equals(header.PublicKeyFingerprint, fingerprint, StringComparison.Ordinal))
					throw new InvalidOperationException("Layout package was not built for this DisplayBoard public key.");

				var encryptedDefinitionBytes = ReadEntryBytes(archive, header.DefinitionPath);
				AssertHash(encryptedDefinitionBytes, header.DefinitionStoredSha256, "package definition");
				// Derived from the key XML and the header's salt even when the definition is not
				// encrypted, since layouts may still need the key.
				var packageKey = LayoutPackageCrypto.DerivePackageKey(PackagePublicKeyXml,
					Convert.FromBase64String(header.DefinitionSalt));
				var definitionBytes = header.DefinitionEncrypted
					? LayoutPackageCrypto.DecryptAes(encryptedDefinitionBytes, packageKey,
						Convert.FromBase64String(header.DefinitionInitializationVector))
					: encryptedDefinitionBytes;
				AssertHash(definitionBytes, header.DefinitionPlainSha256, "package definition plain content");
				if (!LayoutPackageCrypto.VerifyData(rsa, definitionBytes, header.DefinitionSignature))
					throw new InvalidOperationException("Layout package definition signature is invalid.");

				var definition = JsonConvert.DeserializeObject<PackageDefinition>(
					Encoding.UTF8.GetString(definitionBytes));
				if (definition == null || definition.FormatVersion != LayoutPackageConstants.FormatVersion)
					throw new InvalidOperationException("Layout package definition has an unsupported format version.");
				if (!string.Equals(definition.PublicKeyFingerprint, fingerprint, StringComparison.Ordinal))
					throw new InvalidOperationException("Layout package definition key fingerprint is invalid.");
				return new DefinitionLoadResult(definition, packageKey);
			}
		}

		private CachedLayout LoadLayoutFromPackage(string layoutKey) {
			var normalized = ResolveLayoutKey(layoutKey);
			string content;
			// The exception names the caller's key, not the resolved one.
			if (!layoutContents.TryGetValue(normalized, out content))
				throw new FileNotFoundException("Layout is not listed in the package definition.", layoutKey);
			return new CachedLayout(SourceId, normalized, content, DateTime.UtcNow);
		}

		/// <summary>
		/// Each layout goes through the same chain as the definition: stored hash, AES decryption
		/// with packageKey and the entry's IV when flagged, plain hash, then signature. Only after
		/// that are the bytes decoded and stripped of x:Class.
		/// </summary>
		private Dictionary<string, string> LoadLayouts(ZipArchive archive) {
			var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			using (var rsa = new RSACryptoServiceProvider()) {
				rsa.FromXmlString(PackagePublicKeyXml);
				foreach (var pair in layouts) {
					var entry = pair.Value;
					var encryptedBytes = ReadEntryBytes(archive, entry.ContainerPath);
					AssertHash(encryptedBytes, entry.StoredSha256, entry.RelativePath);
					var bytes = entry.Encrypted
						? LayoutPackageCrypto.DecryptAes(encryptedBytes, packageKey,
							Convert.FromBase64String(entry.InitializationVector))
						: encryptedBytes;
					AssertHash(bytes, entry.PlainSha256, entry.RelativePath);
					if (!LayoutPackageCrypto.VerifyData(rsa, bytes, entry.Signature))
						throw new InvalidOperationException("Layout signature is invalid: " + entry.RelativePath);
					result.Add(pair.Key, RemoveXClass(ReadTextWithEncodingDetection(bytes)));
				}
			}
			return result;
		}

		/// <summary>
		/// Streams each asset to disk through a CryptoStream, so its SHA-256 is computed while
		/// writing and the asset is never held whole in memory.
		/// </summary>
		private void ExtractAssets(ZipArchive archive) {
			foreach (var asset in Definition.Assets ?? new List<PackageAssetEntry>()) {
				var entry = archive.GetEntry(NormalizePackagePath(asset.ContainerPath));
				if (entry == null)
					throw new FileNotFoundException("Package asset not found.", asset.ContainerPath);

				var target = ResolveSafeRuntimePath(asset.RelativePath);
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				using (var sha = SHA256.Create()) {
					using (var source = entry.Open())
					using (var output = File.Create(target))
					using (var hash = new CryptoStream(output, sha, CryptoStreamMode.Write)) {
						source.CopyTo(hash);
						// Finalizes the hash; sha.Hash is only available after this call.
						hash.FlushFinalBlock();
						if (!string.Equals(Convert.ToBase64String(sha.Hash), asset.StoredSha256, StringComparison.Ordinal))
							throw new InvalidOperationException("Package hash mismatch: " + asset.RelativePath);
					}
				}
			}
		}

		/// <summary>
		/// The root gets a trailing separator so a sibling such as run2 cannot pass the prefix test
		/// for run. Example: ../x.png resolves to a full path outside root and throws.
		/// </summary>
		private string ResolveSafeRuntimePath(string relativePath) {
			var root = Path.GetFullPath(WorkDirectory).TrimEnd(Path.DirectorySeparatorChar,
				Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			var target = Path.GetFullPath(Path.Combine(root,
				NormalizePackagePath(relativePath).Replace('/', Path.DirectorySeparatorChar)));
			if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
				throw new InvalidOperationException("Package entry path escapes runtime directory: " + relativePath);
			return target;
		}

		private static byte[] ReadEntryBytes(ZipArchive archive, string entryPath) {
			// Entry names are normalized the same way as definition paths, so backslashes or a
			// leading slash in the definition still find the entry.
			var entry = archive.GetEntry(NormalizePackagePath(entryPath));
			if (entry == null)
				throw new FileNotFoundException("Package entry not found.", entryPath);
			using (var stream = entry.Open())
			using (var output = new MemoryStream()) {
				stream.CopyTo(output);
				return output.ToArray();
			}
		}

		private static void AssertHash(byte[] bytes, string expectedHash, string displayName) {
			if (!string.Equals(LayoutPackageCrypto.ComputeSha256Base64(bytes), expectedHash, StringComparison.Ordinal))
				throw new InvalidOperationException("Package hash mismatch: " + displayName);
		}

		/// <summary>
		/// Example: a value of space, \layouts\Main.xaml, space becomes /layouts/Main.xaml after
		/// Replace and Trim, then layouts/Main.xaml; null becomes an empty string.
		/// </summary>
		private static string NormalizePackagePath(string path) {
			return (path ?? string.Empty).Replace('\\', '/').Trim().TrimStart('/');
		}

		private static string RemoveXClass(string xaml) {
			if (string.IsNullOrWhiteSpace(xaml))
				return xaml;
			// The non-greedy match stops at the first quote that matches the opening one, so each
			// x:Class="..." or x:Class='...' attribute is removed on its own.
			return XClassAttribute.Replace(xaml, string.Empty);
		}

		private static string ReadTextWithEncodingDetection(byte[] bytes) {
			using (var stream = new MemoryStream(bytes))
			using (var reader = new StreamReader(stream, Encoding.UTF8, true))
				return reader.ReadToEnd();
		}

		private static string CreateRuntimeDirectory() {
			return LayoutPackageRuntime.CreateRuntimeDirectory();
		}
	}
}
