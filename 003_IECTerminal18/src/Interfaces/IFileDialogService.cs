/*
 * Declares folder and file selection dialogs, each taking a start location and a title and
 * returning the chosen path as a string.
 */
using System.Collections.Generic;

namespace IECTerminal18.Interfaces
{
    /// <summary>
    /// Interface for file/folder selection.
    /// </summary>
    public interface IFileDialogService
    {
        string GetFolderName(string startPath, string title);
        string GetCommonFolderName(string startPath, string title);
        /// <summary>
        /// The extensions argument is the same string-to-string dictionary type that AddRange
        /// fills.
        /// </summary>
        string OpenFile(string initDirectory, Dictionary<string, string> extensions, string title);
        string SaveFile(string initDirectory, Dictionary<string, string> extensions, string title);
    }
}
