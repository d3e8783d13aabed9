// Stand-in for the maker's licence provider (Ralvenor.Std.Libraries.Providers.License.RalvenorLicenseProvider),
// which is not available here. It grants no licence: LicenseManager.Validate, as AppLicense.CheckLicense calls it,
// fails with a LicenseException, so the terminal stops at its licence check as it must without a licence.
using System;
using System.ComponentModel;

namespace Ralvenor.Std.Libraries.Providers.License
{
    public class RalvenorLicenseProvider : LicenseProvider
    {
        /// <summary>
        /// Kind of a licence, read from RalvenorLicenseValue.LicType.
        /// </summary>
        public enum LicenseTypes
        {
            Trial
        }

        /// <summary>
        /// Refuses every request: throws a LicenseException where the caller allows exceptions, and
        /// returns null otherwise.
        /// </summary>
        public override System.ComponentModel.License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            if (allowExceptions)
            {
                throw new LicenseException(type, instance, string.Format("No licence is available for {0}: this build has no licence provider.", type.FullName));
            }
            return null;
        }
    }
}
