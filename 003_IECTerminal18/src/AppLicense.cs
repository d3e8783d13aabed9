/*
 * Validates the license through the component-model LicenseManager with the attributed provider,
 * keeps the returned runtime license and reports whether the application may run.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using Ralvenor.Std.Libraries.Providers.License;

namespace IECTerminal18
{
    [Guid("507D6852-8390-4E2E-A023-64C8322F26E0")]
    [LicenseProvider(typeof(RalvenorLicenseProvider))]
    [Export(typeof(AppLicense))]
    public class AppLicense
    {
        public RalvenorLicenseRunTime License { get; private set; }

        public bool CheckLicense()
        {
            // Retrieve and validate license
            this.License = (RalvenorLicenseRunTime)LicenseManager.Validate(typeof(AppLicense), this);
            // No license object means validation produced nothing usable, so the check fails.
            if(this.License == null)
            {
                return false;
            }

            if (RalvenorLicenseProvider.LicenseTypes.Trial == this.License.LicenseValue.LicType)
            {
                string info = string.Format("This is a fully featured trial version." + "\n" + "No features have been disabled. The only limitation is that the application will expire after {0} days." + "\n" + "After this time you have to purchase a valid license from RALVENOR Engineering AG.", this.License.LicenseValue.ExpirationValue);

                // A trial passes while RemainingValue is zero or more: 0 passes, -1 fails. Every
                // non-trial license type passes without further checks.
                if (this.License.LicenseValue.RemainingValue >= 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

    }
}
