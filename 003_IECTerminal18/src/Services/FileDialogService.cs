/*
 * Wraps the folder-browser, open-file and save-file dialogs behind IFileDialogService, which is
 * exported for composition with the application folder service injected. Each method shows a modal
 * dialog and returns the chosen path, or an empty string when the user cancels. The folder dialogs
 * start in the application folder, built from an empty subfolder name, unless a usable start path
 * is given. The file dialogs build their filter from a map of extension to description.
 */
using IECTerminal18.Interfaces;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using WPFFolderBrowser;

namespace IECTerminal18.Services
{
    [Export(typeof(IFileDialogService))]
    public class FileDialogService : IFileDialogService
    {
        private IAppFolder _AppFolder;

        [ImportingConstructor]
        public FileDialogService(IAppFolder appFolder)
        {
            _AppFolder = appFolder;
        }

        public string GetFolderName(string startPath, string title)
        {
            WPFFolderBrowserDialog openFolderDialog = new WPFFolderBrowserDialog();

            openFolderDialog.InitialDirectory = _AppFolder.BuildFullFolderName(string.Empty);

            if (!String.IsNullOrEmpty(startPath)
                && System.IO.Directory.Exists(startPath))
            {
                openFolderDialog.InitialDirectory = startPath;                
            }

            openFolderDialog.Title = title;

            // ShowDialog returns a nullable bool, so only an explicit true counts as confirmation;
            // false or null falls through to the empty result.
            if (openFolderDialog.ShowDialog() == true)
            {
                return openFolderDialog.FileName;
            }

            return String.Empty;
        }

        public string GetCommonFolderName(string startPath, string title)
        {
            WPFFolderBrowserDialog openFolderDialog = new WPFFolderBrowserDialog();

            openFolderDialog.InitialDirectory = _AppFolder.BuildFullFolderName(string.Empty);

            // A rooted path that exists is used as given; anything else is treated as relative to
            // the application folder.
            if (System.IO.Path.IsPathRooted(startPath) 
                && System.IO.Directory.Exists(startPath))
            {
                openFolderDialog.InitialDirectory = startPath;
            }
            else
            {
                // relative path
                string folderPath =  System.IO.Path.GetFullPath(
                    System.IO.Path.Combine(
                        openFolderDialog.InitialDirectory, startPath ?? string.Empty));

                // Path.Combine throws on null, hence the null fallback above; an empty start path
                // resolves to the application folder itself. A resolved path that does not exist
                // leaves the default in place.
                if (System.IO.Directory.Exists(folderPath))
                {
                    openFolderDialog.InitialDirectory = folderPath;                    
                }
            }

            openFolderDialog.Title = title;

            if (openFolderDialog.ShowDialog() == true)
            {
                return openFolderDialog.FileName;
            }

            return string.Empty;
        }


        public string OpenFile(string initDirectory, Dictionary<string, string> extensions, string title)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = initDirectory;
            // Keys.First throws on an empty dictionary, so callers must pass at least one
            // extension; the first key enumerated becomes the default extension.
            openFileDialog.DefaultExt = extensions.Keys.First();
            openFileDialog.Filter = CreateFilter(extensions);
            openFileDialog.ValidateNames = true;
            openFileDialog.Title = title;

            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog.FileName;
            }
            return string.Empty;
        }


        public string SaveFile(string initDirectory, Dictionary<string, string> extensions, string title)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = initDirectory;
            saveFileDialog.DefaultExt = extensions.Keys.First();
            saveFileDialog.Filter = CreateFilter(extensions);
            saveFileDialog.ValidateNames = true;
            saveFileDialog.Title = title;

            if (saveFileDialog.ShowDialog() == true)
            {
                return saveFileDialog.FileName;
            }
            return string.Empty;
        }

        private string CreateFilter(Dictionary<string, string> fileTypes)
        {
            StringBuilder result = new StringBuilder();
            foreach (var item in fileTypes.Keys)
            {
                // Example: the key txt with the description Text gives Text(*.txt)|*.txt| so each
                // pair adds a description part and a pattern part.
                result.AppendFormat("{0}(*.{1})|*.{1}|", fileTypes[item], item);
            }
            // An all-files entry always closes the filter, and it has no trailing separator.
            result.AppendFormat("{0}(*.{1})|*.{1}", Properties.Resources.FileDialogService_FilterAllFiles, "*");
            return result.ToString();
        }
    }
}
