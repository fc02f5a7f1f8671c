/*
 * Plain data models for a layout package: a header with metadata about the stored definition, a
 * definition that lists layout and asset entries, and constants for the fixed entry paths and the
 * file extension. Every type holds only settable properties with no validation, so any field can
 * be left null, zero or false.
 */
using System;
using System.Collections.Generic;

namespace DisplayBoard.Core.LayoutPackages
{
    public sealed class PackageDefinition
    {
        public int FormatVersion { get; set; }

        public string PackageId { get; set; }

        public string ReadablePackageName { get; set; }

        public DateTime CreatedAtUtc { get; set; }

        public string SourceFolderName { get; set; }

        public string PublicKeyFingerprint { get; set; }

        public bool XamlEncrypted { get; set; }

        public List<PackageLayoutEntry> Layouts { get; set; }

        public List<PackageAssetEntry> Assets { get; set; }

        /// <summary>
        /// The empty constructor leaves Layouts and Assets null, FormatVersion zero and
        /// CreatedAtUtc at DateTime.MinValue, so callers must assign the lists before adding
        /// entries.
        /// </summary>
        public PackageDefinition()
        {
        }
    }

    public sealed class PackageLayoutEntry
    {
        public string Name { get; set; }

        public string RelativePath { get; set; }

        public string ContainerPath { get; set; }

        public bool Encrypted { get; set; }

        public string InitializationVector { get; set; }

        public string PlainSha256 { get; set; }

        public string StoredSha256 { get; set; }

        public string Signature { get; set; }
    }

    public sealed class PackageAssetEntry
    {
        public string RelativePath { get; set; }

        public string ContainerPath { get; set; }

        public string StoredSha256 { get; set; }
    }

    public sealed class PackageHeader
    {
        public int FormatVersion { get; set; }

        public DateTime HeaderCreatedAtUtc { get; set; }

        public string DefinitionPath { get; set; }

        public bool DefinitionEncrypted { get; set; }

        public string DefinitionSalt { get; set; }

        public string DefinitionInitializationVector { get; set; }

        public string DefinitionPlainSha256 { get; set; }

        public string DefinitionStoredSha256 { get; set; }

        public string DefinitionSignature { get; set; }

        public string PublicKeyFingerprint { get; set; }

        public string SignatureAlgorithm { get; set; }

        public string EncryptionAlgorithm { get; set; }
    }

    public static class LayoutPackageConstants
    {
        /// <summary>
        /// PackageDefinition and PackageHeader each carry their own FormatVersion, which stays zero
        /// until it is set to this value; nothing ties them to it automatically.
        /// </summary>
        public const int FormatVersion = 1;

        public const string HeaderPath = "package.header.json";

        public const string DefinitionPath = "package.definition.bin";

        /// <summary>
        /// Includes the leading dot, so it can be compared directly with an extension string that
        /// also carries its dot.
        /// </summary>
        public const string FileExtension = ".dibopkg";
    }
}
