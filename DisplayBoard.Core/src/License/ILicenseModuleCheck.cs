/*
 * Declares queries for one module or any of several modules.
 */
using System.Collections.Generic;

namespace DisplayBoard.Core.License
{
    public interface ILicenseModuleCheck
    {
        bool IsModuleLicensed(string module);
        bool IsAnyModuleLicensed(List<string> modules);
    }
}
