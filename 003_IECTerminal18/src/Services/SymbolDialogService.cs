/*
 * Sends registration, symbol-file loading and display requests to the SymbolViewModel, which is
 * fetched from the IoC container on each call. It opens that view model's window through the
 * window manager only when the view model is not already active.
 */
using Caliburn.Micro;
using IECTerminal18.Interfaces;
using IECTerminal18.ViewModels;
using Ralvenor.Comms.IEC62056P21.SymFile.Models;
using System;
using System.Dynamic;
using System.Windows;
using System.ComponentModel.Composition;

namespace IECTerminal18.Services
{
    [Export(typeof(ISymbolDialogService))]
    public class SymbolDialogService: ISymbolDialogService
    {
        private IWindowManager _WindowManager;

        [ImportingConstructor]
        public SymbolDialogService(IWindowManager windowManager)
        {
            _WindowManager = windowManager;
        }

        public void Register(CBaseViewModel viewModel, EventHandler<SymbolItem> symbolSelectedHandler)
        {
            IoC.Get<SymbolViewModel>().Register(viewModel, symbolSelectedHandler);
        }

        public bool LoadSymbolFile(string symbolFilePathName)
        {
            return IoC.Get<SymbolViewModel>().LoadSymbolFile(symbolFilePathName);
        }
        public void Show(CBaseViewModel sender)
        {
            SymbolViewModel symbolViewModel = IoC.Get<SymbolViewModel>();
            // Open the Window if not allready open
            if (!symbolViewModel.IsActive)
            {
                dynamic settings = new ExpandoObject();
                settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
               
                // The first application window is the owner, so the symbol window centres over it.
                settings.Owner = Application.Current.Windows[0];
                // ShowWindow is non-modal, so Show runs right after the window opens; the second
                // argument to Show is false on a first opening and true when the window was
                // already active.
                _WindowManager.ShowWindow(symbolViewModel, null, settings);
                symbolViewModel.Show(sender, false);
            }
            else
                symbolViewModel.Show(sender, true);
        }
   }

}
