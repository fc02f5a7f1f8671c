/*
 * Maps license state to Visibility for one-way bindings: the ConverterParameter names one module
 * as a string or several as a string[], and the result is Visible as soon as any source reports
 * any non-empty name licensed, otherwise Collapsed. Sources are tried in order: the running
 * Application if it implements ILicenseModuleCheck, the bound value itself, the value as a
 * sequence of ILicenseModuleCheck, and the value as a sequence of ILicenseCheck whose items also
 * implement ILicenseModuleCheck.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using DisplayBoard.Core.License;

namespace DisplayBoardServer.Converter {
    public class LicenseToVisibilityConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {

            ILicenseModuleCheck LicenseCheck = Application.Current as ILicenseModuleCheck;

            // The application-wide check comes first, so a module licensed there shows the element
            // whatever the bound value is; a null parameter never yields Visible. Example:
            // parameter {"", "X"} skips the empty entry and is Visible if X is licensed.
            if (LicenseCheck != null && parameter != null) {                
                if (parameter is string[]) {
                    foreach (string p in (string[])parameter) {
                        if (!string.IsNullOrEmpty(p) && LicenseCheck.IsModuleLicensed(p)) {
                            return Visibility.Visible;
                        }
                    }
                } else if (parameter is string && !string.IsNullOrEmpty((string)parameter) && LicenseCheck.IsModuleLicensed((string)parameter)) {
                    return Visibility.Visible;
                }
            }

            ILicenseModuleCheck moduleCheck = value as ILicenseModuleCheck;
            if (moduleCheck != null && parameter != null) {
                if (parameter is string[]) {
                    foreach (string p in (string[])parameter) {
                        if (!string.IsNullOrEmpty(p) && moduleCheck.IsModuleLicensed(p)) {
                            return Visibility.Visible;
                        }
                    }
                } else if (parameter is string && !string.IsNullOrEmpty((string)parameter) && moduleCheck.IsModuleLicensed((string)parameter)) {
                    return Visibility.Visible;
                }
            }

            IEnumerable<ILicenseModuleCheck> moduleChecks = value as IEnumerable<ILicenseModuleCheck>;
            if (moduleChecks != null) {
                foreach (ILicenseModuleCheck check in moduleChecks) {
                    if (parameter != null) {
                        if (parameter is string[]) {
                            foreach (string p in (string[])parameter) {
                                if (!string.IsNullOrEmpty(p) && check.IsModuleLicensed(p)) {
                                    return Visibility.Visible;
                                }
                            }
                        } else if (parameter is string && !string.IsNullOrEmpty((string)parameter) && check.IsModuleLicensed((string)parameter)) {
                            return Visibility.Visible;
                        }
                    }
                }
            }

            // Covers sequences typed as the base ILicenseCheck; items without module support are
            // skipped.
            IEnumerable<ILicenseCheck> checks = value as IEnumerable<ILicenseCheck>;
            if (checks != null) {
                foreach (ILicenseCheck check in checks) {
                    ILicenseModuleCheck ModuleCheck = check as ILicenseModuleCheck;
                    if (ModuleCheck != null && parameter != null) {
                        if (parameter is string[]) {
                            foreach (string p in (string[])parameter) {
                                if (!string.IsNullOrEmpty(p) && ModuleCheck.IsModuleLicensed(p)) {
                                    return Visibility.Visible;
                                }
                            }
                        } else if (parameter is string && !string.IsNullOrEmpty((string)parameter) && ModuleCheck.IsModuleLicensed((string)parameter)) {
                            return Visibility.Visible;
                        }
                    }
                }
            }

            // Also the result for a parameter of any other type, such as an int, or for a null or
            // unrelated value.
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Conversion runs one way only; a binding that writes back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }

    }
}
