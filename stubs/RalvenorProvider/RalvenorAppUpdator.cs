// Stand-in for the maker's app updater (Ralvenor.Std.Libraries.Providers.Updator.RalvenorAppUpdator), which is
// not available here. It has the members MenuMainViewModel calls. There is no update server and no web address:
// it finds no update information and says so.
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Ralvenor.Std.Libraries.Providers.License;

namespace Ralvenor.Std.Libraries.Providers.Updator
{
    public class RalvenorAppUpdator
    {
        private const string Caption = "Update";

        public RalvenorAppUpdator(IWindowManager windowManager)
        {
        }

        /// <summary>
        /// Opens the maker's web page. No web address is known to this build, so the user is told
        /// that instead.
        /// </summary>
        public void OpenWeb()
        {
            MessageBox.Show("No web address is configured in this build.", Caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Fetches the update information for the licence and tells whether there is any. There is
        /// no update server, so there never is; unless silent, the user is told so.
        /// </summary>
        public bool ProcessUpdateInfoDefault(RalvenorLicenseRunTime license, bool silent)
        {
            if (!silent)
            {
                MessageBox.Show("No update information was found: this build has no update server.", Caption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return false;
        }

        /// <summary>
        /// Whether the update information names a newer version than the assembly's; null, as there
        /// is no update information to compare with.
        /// </summary>
        public bool? CompareToNewVersion(Assembly assembly)
        {
            return null;
        }

        /// <summary>
        /// Downloads the update and returns the path of the file to run; there is no update to
        /// download.
        /// </summary>
        public Task<string> Download(string targetFolder)
        {
            return Task.FromException<string>(new InvalidOperationException("No update is available to download: this build has no update server."));
        }
    }
}
