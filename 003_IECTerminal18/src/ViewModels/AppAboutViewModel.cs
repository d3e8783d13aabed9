/*
 * Gathers the text for an About screen when the view model is built. The sources are this
 * assembly's metadata attributes, the file version of the assembly that defines IEC, localized
 * resource strings and the licensed company from the container's AppLicense. Each value is written
 * once through a property setter, whose change notification lets bound views pick it up.
 */
using System;
using System.ComponentModel.Composition;
using System.Reflection;
using Caliburn.Micro;
using IECTerminal18.Properties;
using Ralvenor.Comms.IEC62056P21;

namespace IECTerminal18.ViewModels
{
    /// <summary>
    /// Exported to MEF under its concrete type, so the container resolves it by requesting
    /// AppAboutViewModel itself.
    /// </summary>
    [Export(typeof(AppAboutViewModel))]
    public sealed class AppAboutViewModel : Screen
    {
        #region Construction
        public AppAboutViewModel()
        {
            // Each attribute read here must be declared on this application's assembly, since
            // GetCustomAttribute returns null when it is absent and the member access below would
            // then fail.
            var attrTitle = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            var attrCopyRight = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute));
            var attrCompany = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute));
            var attrProduct = (AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute));
            var attrDescription = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyDescriptionAttribute));
            var attrFileVersion = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyFileVersionAttribute));
            // Reads the version from the assembly that defines IEC rather than this one, so the
            // driver library's own file version is shown beside the application's.
            var attrFileVersionLib = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetAssembly(typeof(IEC)), typeof(AssemblyFileVersionAttribute));

			// Resolved from the shared Caliburn.Micro container, so AppLicense must be registered
			// before this constructor runs; its company follows the localized prefix after one
			// space.
			var license = (AppLicense)IoC.GetInstance(typeof(AppLicense), null);
            Registered = string.Format("{0} {1}", Resources.ShellViewModel_RegisteredFor, license.License.LicenseValue.Company);

            Title = attrTitle.Title;
            Company = attrCompany.Company;
            Product = attrProduct.Product;
            Description = Resources.AppAboutViewModel_Description;
            Version = "Version " + attrFileVersion.Version;
			VersionIEC = Resources.AppAboutViewModel_DriverVersion + ": " + attrFileVersionLib.Version;
			Copyright = attrCopyRight.Copyright;
			// DisplayName is the Screen property Caliburn.Micro uses as the caption of the hosting
			// window.
			DisplayName = Resources.AppAboutViewModel_DisplayName;
        }
        #endregion //Construction

        private string _Title;
        public string Title { 
			get { return _Title; }
			set
			{
				// Notification is raised only when the value actually changes; every setter below
				// uses the same check.
				if (_Title != value)
				{
					_Title = value;
					NotifyOfPropertyChange(() => Title);
				}
			}
		}
        private string _Company;
        public string Company { 
			get { return _Company; }
			set
			{
				if (_Company != value)
				{
					_Company = value;
					NotifyOfPropertyChange(() => Company);
				}
			}
		}
        private string _Product;
        public string Product { 
			get { return _Product; }
			set
			{
				if (_Product != value)
				{
					_Product = value;
					NotifyOfPropertyChange(() => Product);
				}
			}
		}
        private string _Description;
        public string Description { 
			get { return _Description; }
			set
			{
				if (_Description != value)
				{
					_Description = value;
					NotifyOfPropertyChange(() => Description);
				}
			}
		}
        private string _Version;
        public string Version { 
			get { return _Version; }
			set
			{
				if (_Version != value)
				{
					_Version = value;
					NotifyOfPropertyChange(() => Version);
				}
			}
		}
        private string _VersionIEC;
        public string VersionIEC { 
			get { return _VersionIEC; }
			set
			{
				if (_VersionIEC != value)
				{
					_VersionIEC = value;
					NotifyOfPropertyChange(() => VersionIEC);
				}
			}
		}
        private string _Registered;
        public string Registered { 
			get { return _Registered; }
			set
			{
				if (_Registered != value)
				{
					_Registered = value;
					NotifyOfPropertyChange(() => Registered);
				}
			}
		}
        private string _Functionality;
        public string Functionality { 
			get { return _Functionality; }
			set
			{
				if (_Functionality != value)
				{
					_Functionality = value;
					NotifyOfPropertyChange(() => Functionality);
				}
			}
		}
        private string _LibraryVersion;
        public string LibraryVersion { 
			get { return _LibraryVersion; }
			set
			{
				if (_LibraryVersion != value)
				{
					_LibraryVersion = value;
					NotifyOfPropertyChange(() => LibraryVersion);
				}
			}
		}
        private string _Copyright;
        public string Copyright { 
			get { return _Copyright; }
			set
			{
				if (_Copyright != value)
				{
					_Copyright = value;
					NotifyOfPropertyChange(() => Copyright);
				}
			}
		}
    }
}
