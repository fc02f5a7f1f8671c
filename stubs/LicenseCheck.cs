// Stand-in for the licence check. The project holds no licence key, so this check refuses every
// licence: CheckLicense gives Invalid and no module is licensed.
using System.Collections.Generic;
using DisplayBoard.Core.License;

namespace DisplayBoardServer.Licensing
{
    internal sealed class LicenseCheck : ILicenseCheck, ILicenseModuleCheck
    {
        public LicenseState CheckLicense()
        {
            return LicenseState.Invalid;
        }

        public bool IsModuleLicensed(string module)
        {
            return false;
        }

        public bool IsAnyModuleLicensed(List<string> modules)
        {
            return false;
        }
    }
}
