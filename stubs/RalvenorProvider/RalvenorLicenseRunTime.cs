// Stand-in for the maker's run-time licence (Ralvenor.Std.Libraries.Providers.License.RalvenorLicenseRunTime),
// which is not available here. It has the members the terminal reads (AppLicense, MefBootstrapper, ShellViewModel,
// AppAboutViewModel, MenuMainViewModel). RalvenorLicenseProvider never issues one, so no instance exists.
namespace Ralvenor.Std.Libraries.Providers.License
{
    public sealed class RalvenorLicenseRunTime : System.ComponentModel.License
    {
        private RalvenorLicenseRunTime()
        {
        }

        public RalvenorLicenseValue LicenseValue { get; }

        public override string LicenseKey
        {
            get { return string.Empty; }
        }

        public override void Dispose()
        {
        }
    }

    /// <summary>
    /// What a licence grants: the licensee, the licensed functionality and, for a trial, its length
    /// and the days left (in days).
    /// </summary>
    public class RalvenorLicenseValue
    {
        public string Company { get; }

        public int Functionality { get; }

        public RalvenorLicenseProvider.LicenseTypes LicType { get; }

        public int ExpirationValue { get; }

        public int RemainingValue { get; }
    }
}
