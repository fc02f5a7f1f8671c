/*
 * Has the same member names and values as MultiTimingLicenseState, from None at 0 to Valid at 4.
 */
namespace norririo.resources
{
    public enum LicenseState
    {
        None,
        Invalid,
        Expired,
        ModuleMissing,
        Valid
    }
}
