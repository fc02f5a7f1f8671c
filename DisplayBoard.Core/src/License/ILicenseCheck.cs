/*
 * Declares a single check that reports the current license state.
 */
namespace DisplayBoard.Core.License
{
    public interface ILicenseCheck
    {
        LicenseState CheckLicense();
    }
}
