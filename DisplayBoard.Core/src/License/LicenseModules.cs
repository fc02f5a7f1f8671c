/*
 * Defines five module code strings. AllModules gathers all five, and RotationModules three of
 * them. Both arrays are writable static fields that every caller shares.
 */
namespace DisplayBoard.Core.License
{
    public static class LicenseModules
    {
        public const string DIBO = "DIBO";
        public const string Rotation = "DIBOROT";
        public const string ServicePartner = "SSP";
        public const string RulerBoard = "DBRB";
        public const string DradetraService = "SELSER";

        public static string[] AllModules = { DIBO, Rotation, ServicePartner, RulerBoard, DradetraService };
        public static string[] RotationModules = { Rotation, ServicePartner, DradetraService };
    }
}
