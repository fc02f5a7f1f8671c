/*
 * Lists license outcomes in declared order, numbered 0 to 4; None is the default zero value.
 */
namespace MultiTiming.Core
{
    public enum MultiTimingLicenseState
    {
        None,
        Invalid,
        Expired,
        ModuleMissing,
        Valid
    }
}
