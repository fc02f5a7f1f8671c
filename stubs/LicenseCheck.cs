// Stand-in for the licence check. The project holds no licence key, so this check refuses every
// licence: no module is licensed.
using System.Collections.Generic;
using DisplayBoard.Core.License;

namespace DisplayBoardServer.Licensing
{
    internal sealed class LicenseCheck : ILicenseModuleCheck
    {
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
