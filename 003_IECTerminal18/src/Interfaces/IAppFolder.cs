/*
 * Declares the application's folder and file-type layout. It gives a folder name for each file
 * category and an extension and designation string per category. It also exposes the assembly's
 * descriptive attributes and version, and operations to build full folder paths, split combined
 * folder-and-file names and check the folders.
 */
using System;
using System.Reflection;

namespace IECTerminal18.Interfaces
{
    /// <summary>
    /// Interface to manage the application folder.
    /// </summary>
    public interface IAppFolder
    {
        string FolderNameSymbolFiles { get; }
        string FolderNameScriptFiles { get; }
        string FolderNameDumpFiles { get; }
        string FolderNameDownloadFiles { get; }
        string FolderNameConfigFiles { get; }
        string FolderNameResultFiles { get; }
        string FolderNameDocFiles { get; }
        string FolderNameLogFiles { get; }

        string FileExtDumpFiles { get; }
        string FileDesigDumpFiles { get; }
        /// <summary>
        /// Dump files alone carry two further extension and designation pairs, suffixed 1 and 2.
        /// </summary>
        string FileExtDumpFiles1 { get; }
        string FileDesigDumpFiles1 { get; }
        string FileExtDumpFiles2 { get; }
        string FileDesigDumpFiles2 { get; }

        string FileExtConfigFiles { get; }
        string FileDesigConfigFiles { get; }

        string FileExtScriptFiles { get; }
        string FileDesigScriptFiles { get; }

        string FileExtSymbolFiles { get; }
        string FileDesigSymbolFiles { get; }

        string FileExtResultFiles { get; }
        string FileDesigResultFiles { get; }

        string FileExtLogFiles { get; }
        string FileDesigLogFiles { get; }


        AssemblyTitleAttribute TitleAttribute { get; }
        AssemblyCopyrightAttribute CopyrightAttribute { get; }
        AssemblyCompanyAttribute CompanyAttribute { get; }
        AssemblyProductAttribute ProductAttribute { get; }
        AssemblyDescriptionAttribute DescriptionAttribute { get; }
        AssemblyFileVersionAttribute FileVersionAttribute { get; }
        /// <summary>
        /// Unlike the attribute properties above, the version is given as a plain string.
        /// </summary>
        string AssemblyVersion { get; }

        string BuildFullFolderName(string folder);
        /// <summary>
        /// Returns the result as a pair of strings, with a default folder supplied by the caller.
        /// </summary>
        Tuple<string, string> ParseFolderFileName(string folderFileName, string defaultFolder);
        void CheckFolders();
    }
}
