/*
 * Resolves the folders and file types the application works with. Fixed folder names and
 * extensions, plus resource-based file type labels, are exposed as properties, and the constructor
 * reads the executing assembly's title, company, product, description, file version and version
 * number. BuildFullFolderName places a folder under the user's Documents folder in a
 * Company\Product\Version tree. ParseFolderFileName splits a user path into folder and file name,
 * using that tree for relative parts. CheckFolders rewrites each folder setting to an existing
 * directory with a trailing backslash before other startup code reads those settings.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using IECTerminal18.Interfaces;
using IECTerminal18.Properties;

namespace IECTerminal18
{
    /// <summary>
    /// Exported to MEF under IAppFolder, so importers get it through the interface.
    /// </summary>
    [Export(typeof(IAppFolder))]
    public class AppFolder : IAppFolder
    {
        public string FolderNameSymbolFiles { get { return "symfiles"; } }
        public string FolderNameScriptFiles { get { return "scripts"; } }
        public string FolderNameDumpFiles { get { return "dumps"; } }
        /// <summary>
        /// Downloads share the dumps folder, so CheckFolders resolves AppDumpFolder and
        /// AppDownloadFolder to the same default directory.
        /// </summary>
        public string FolderNameDownloadFiles { get { return "dumps"; } }
        public string FolderNameConfigFiles { get { return "cfgfiles"; } }
        public string FolderNameResultFiles { get { return "results"; } }
        public string FolderNameLogFiles { get { return "logs"; } }
        public string FolderNameDocFiles { get { return "docs"; } }
        /// <summary>
        /// Dump files and result files both use the txt extension; dumps also accept par and dmp
        /// through the numbered variants, which reuse the same resource label.
        /// </summary>
        public string FileExtDumpFiles { get { return "txt"; } }
        public string FileDesigDumpFiles { get { return  Resources.AppFolder_FileDesigDumpFiles; } }
        public string FileExtDumpFiles1 { get { return "par"; } }
        public string FileDesigDumpFiles1 { get { return Resources.AppFolder_FileDesigDumpFiles; } }
        public string FileExtDumpFiles2 { get { return "dmp"; } }
        public string FileDesigDumpFiles2 { get { return Resources.AppFolder_FileDesigDumpFiles; } }
        public string FileExtConfigFiles { get { return "config_iec"; } }
        public string FileDesigConfigFiles { get { return Resources.AppFolder_FileDesigConfigFiles; } }
        public string FileExtScriptFiles { get { return "script_iec"; } }
        public string FileDesigScriptFiles { get { return Resources.AppFolder_FileDesigScriptFiles; } }
        public string FileExtSymbolFiles { get { return "sym"; } }
        public string FileDesigSymbolFiles { get { return Resources.AppFolder_FileDesigSymbolFiles; } }
        public string FileExtResultFiles { get { return "txt"; } }
        public string FileDesigResultFiles { get { return Resources.AppFolder_FileDesigResultFiles; } }
        public string FileExtLogFiles { get { return "log"; } }
        public string FileDesigLogFiles { get { return Resources.AppFolder_FileDesigLogFiles; } }
 
        /// <summary>
        /// Filled once by the constructor from the executing assembly's attributes; each is null if
        /// the assembly lacks that attribute.
        /// </summary>
        public AssemblyTitleAttribute TitleAttribute { get; private set; }
        public AssemblyCopyrightAttribute CopyrightAttribute { get; private set; }
        public AssemblyCompanyAttribute CompanyAttribute { get; private set; }
        public AssemblyProductAttribute ProductAttribute { get; private set; }
        public AssemblyDescriptionAttribute DescriptionAttribute { get; private set; }
        public AssemblyFileVersionAttribute FileVersionAttribute { get; private set; }
        public string AssemblyVersion { get; private set; }

        public AppFolder()
        {
            this.TitleAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            this.CopyrightAttribute = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute));
            this.CompanyAttribute = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute));
            this.ProductAttribute = (AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute));
            this.DescriptionAttribute = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly (), typeof(AssemblyDescriptionAttribute));
            this.FileVersionAttribute = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyFileVersionAttribute));
            this.AssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public string BuildFullFolderName(string folder)
        {
            //
            // Construct a full path
            //
            string fullFolder = string.Empty;
            if(string.IsNullOrEmpty(folder))
            {
                fullFolder = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), this.CompanyAttribute.Company, ProductAttribute.Product, this.AssemblyVersion));
            }
            fullFolder = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), this.CompanyAttribute.Company, ProductAttribute.Product, this.AssemblyVersion, folder));
            // Ensures the result ends in a backslash, whatever GetFullPath returned.
            if (!fullFolder.EndsWith(@"\"))
            {
                fullFolder += @"\";
            }
            return fullFolder;
        }

        /// <summary>
        /// Adds a trailing backslash only when it is missing; null or empty gives an empty string,
        /// so an unset setting never becomes a lone backslash.
        /// </summary>
        public string AppendFolderSeparator(string folder)
        {
            if(string.IsNullOrEmpty(folder))
            {
                return string.Empty;
            }
            if(folder.EndsWith(@"\"))
            {
                return folder;
            }
            return folder + @"\";
        }

        /// <summary>
        /// Splits a path into a rooted folder ending in a backslash and a file name. A path with no
        /// directory part falls back to .\defaultFolder, and relative folders are placed under the
        /// BuildFullFolderName tree. A path without an extension is treated as a folder: "meter"
        /// with default "scripts" yields (&lt;tree&gt;\scripts\meter\, empty), while
        /// "data\meter.txt" yields (&lt;tree&gt;\data\, meter.txt).
        /// </summary>
        public Tuple<string,string> ParseFolderFileName(string folderFileName, string defaultFolder)
        {
            string folder = Path.GetDirectoryName(folderFileName);
            string fileName = Path.GetFileNameWithoutExtension(folderFileName);
            string ext = Path.GetExtension(folderFileName);

            if (string.IsNullOrEmpty(folder))
            {
                // The .\ prefix keeps the value relative, so the next step still roots it under
                // the application tree.
                folder = ".\\" + defaultFolder;

            }
            // Rooted folders such as C:\x are kept as given; only relative ones are moved under
            // Documents.
            if (Path.IsPathRooted(folder) == false)
            {
                folder = this.BuildFullFolderName(folder);
            }
            if (!folder.EndsWith(@"\"))
            {
                folder += @"\";
            }

            if (string.IsNullOrEmpty(ext))
            {
                folder += fileName;
                if (!folder.EndsWith(@"\"))
                {
                    folder += @"\";
                }                
                return new Tuple<string, string>(folder, string.Empty);
            }
            else
            {
                // The extension stays with the name, so the caller gets a file name ready to
                // append to the folder.
                return new Tuple<string, string>(folder, fileName + ext);
            }
        }

        /// <summary>
        /// Runs the same check for seven folder settings. An empty value, or one naming a directory
        /// that does not exist, is replaced by the default under the BuildFullFolderName tree, and
        /// that default is created if needed. Every value then gets a trailing backslash. A
        /// user-chosen folder that has gone missing is therefore reset to the default rather than
        /// recreated.
        /// </summary>
        public void CheckFolders()
        {
            // Prepare symbol file folder
            if (string.IsNullOrEmpty(Settings.Default.AppSymbolFolder) || Directory.Exists(Settings.Default.AppSymbolFolder) == false)
            {
                // Only the default location is created; the previous setting value is discarded
                // here.
                Settings.Default.AppSymbolFolder = this.BuildFullFolderName(FolderNameSymbolFiles);
                if (Directory.Exists(Settings.Default.AppSymbolFolder) == false)
                {
                    Directory.CreateDirectory(Settings.Default.AppSymbolFolder);
                }
            }
            // Runs on both paths, since a valid user folder may have been stored without the
            // separator.
            Settings.Default.AppSymbolFolder = AppendFolderSeparator(Settings.Default.AppSymbolFolder);
            // Prepare cfg file folder 
            if (string.IsNullOrEmpty(Settings.Default.AppConfigurationFolder) || Directory.Exists(Settings.Default.AppConfigurationFolder) == false)
            {
                Settings.Default.AppConfigurationFolder = this.BuildFullFolderName(FolderNameConfigFiles);
                if (Directory.Exists(Settings.Default.AppConfigurationFolder) == false)
                {
                    Directory.CreateDirectory(Settings.Default.AppConfigurationFolder);
                }
            }
            Settings.Default.AppConfigurationFolder = AppendFolderSeparator(Settings.Default.AppConfigurationFolder);
            // Prepare script file folder
            if (string.IsNullOrEmpty(Settings.Default.AppScriptFolder) || Directory.Exists(Settings.Default.AppScriptFolder) == false)
            {
                Settings.Default.AppScriptFolder = this.BuildFullFolderName(FolderNameScriptFiles);
                if (Directory.Exists(Settings.Default.AppScriptFolder) == false)
                {
                    Directory.CreateDirectory(Settings.Default.AppScriptFolder);
                }
            }
            Settings.Default.AppScriptFolder = AppendFolderSeparator(Settings.Default.AppScriptFolder);
            // Prepare dump file folder
            if (string.IsNullOrEmpty(Settings.Default.AppDumpFolder) || Directory.Exists(Settings.Default.AppDumpFolder) == false)
            {
                Settings.Default.AppDumpFolder = this.BuildFullFolderName(FolderNameDumpFiles);
                if (Directory.Exists(Settings.Default.AppDumpFolder) == false)
                {
                    Directory.CreateDirectory(Settings.Default.AppDumpFolder);
                }
            }
            Settings.Default.AppDumpFolder = AppendFolderSeparator(Settings.Default.AppDumpFolder);
            // Prepare download file folder
            if (string.IsNullOrEmpty(Settings.Default.AppDownloadFolder) || Directory.Exists(Settings.Default.AppDownloadFolder) == false)
            {
                Settings.Default.AppDownloadFolder = this.BuildFullFolderName(FolderNameDownloadFiles);
                if (Directory.Exists(Settings.Default.AppDownloadFolder) == false)
                {
                    Directory.CreateDirectory(Settings.Default.AppDownloadFolder);
                }
            }
            Settings.Default.AppDownloadFolder = AppendFolderSeparator(Settings.Default.AppDownloadFolder);
            // Prepare results file folder
            if (string.IsNullOrEmpty(Settings.Default.AppResultFolder) || Directory.Exists(Settings.Default.AppResultFolder) == false)
            {
                Settings.Default.AppResultFolder = this.BuildFullFolderName(FolderNameResultFiles);
                if (Directory.Exists(Settings.Default.AppResultFolder) == false)
                {
                    Directory.CreateDirectory(Settings.Default.AppResultFolder);
                }
            }
            Settings.Default.AppResultFolder = AppendFolderSeparator(Settings.Default.AppResultFolder);
            // Prepare log file folder
            if (string.IsNullOrEmpty(Settings.Default.AppLogFolder) || Directory.Exists(Settings.Default.AppLogFolder) == false)
            {
                // AppLogFolder set here is the folder the bootstrapper hands to the tracer, so
                // this method must run before tracer setup.
                Settings.Default.AppLogFolder = this.BuildFullFolderName(FolderNameLogFiles);
                if (Directory.Exists(Settings.Default.AppLogFolder) == false)
                {
                    Directory.CreateDirectory(Settings.Default.AppLogFolder);
                }
            }
            Settings.Default.AppLogFolder = AppendFolderSeparator(Settings.Default.AppLogFolder);

        }

    }
}
