/*
 * Declares a symbol dialog that view models register with, passing a handler for the chosen
 * SymbolItem; LoadSymbolFile reports success as a bool.
 */
using System;
using IECTerminal18.ViewModels;
using Ralvenor.Comms.IEC62056P21.SymFile.Models;

namespace IECTerminal18.Interfaces
{
    /// <summary>
    /// Symbol dialog service.
    /// </summary>
    public interface ISymbolDialogService
    {
        void Register(CBaseViewModel viewModel, EventHandler<SymbolItem> symbolSelectedHandler);
        void Show(CBaseViewModel sender);
        bool LoadSymbolFile(string symbolFilePathName);
    }
}
