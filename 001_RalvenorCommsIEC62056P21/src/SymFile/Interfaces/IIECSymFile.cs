using System;
using System.Collections.Generic;
using Ralvenor.Comms.IEC62056P21.SymFile.Models;

namespace Ralvenor.Comms.IEC62056P21.SymFile.Interfaces
{
    /// <summary>
    /// Loads symbol files and resolves symbol names into meter addresses.
    /// </summary>
    public interface IIECSymFile
    {
        /// <summary>
        /// Raised with the file name once a symbol file has loaded.
        /// </summary>
        event EventHandler<String> SymbolFileLoadedEvent;

        /// <summary>
        /// Folder path name where symbols file are stored
        /// </summary>
        string SymbolFileFolder { get; set; }
        /// <summary>
        ///  Build symbol Address according to context
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        string BuildSymbolAddress(SymbolItem item);
        /// <summary>
        /// Load a symbol file and put them in the dictionary according to function
        /// if the symbol file is already loaded just return it
        /// </summary>
        /// <param name="symbolPathFileName"></param>
        /// <returns></returns>
        bool LoadSymbolFile(string symbolPathFileName);
        /// <summary>
        /// Load a symbol file in a list
        /// </summary>
        /// <param name="symbolFilePathName"></param>
        /// <returns></returns>
        List<SymbolItem> LoadSymbolList(string symbolFilePathName);
        /// <summary>
        /// Find a symbols according to context
        /// </summary>
        /// <param name="symbolContext"></param>
        /// <param name="symbolName"></param>
        /// <returns></returns>
        SymbolItem FindSymbol(IECSymContext symbolContext, string symbolName);
        /// <summary>
        /// Last loaded symbol file software version
        /// </summary>
        string SoftwareVersion { get; }
        /// <summary>
        /// Last loaded result in a list of symbols 
        /// </summary>
        List<SymbolItem> LastLoadedSymbolList { get; }
        /// <summary>
        /// Last loaded result in a dictionary of symbols keys are function name
        /// </summary>
        Dictionary<string, List<SymbolItem>> SymbolDictionary { get; }
        /// <summary>
        /// Last loaded smc file
        /// </summary>
        string LastLoadedSymbolFile { get; }

    }
}
