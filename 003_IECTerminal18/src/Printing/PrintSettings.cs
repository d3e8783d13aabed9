/*
 * Holds the print queue, print ticket and page settings used for printing, starting from the
 * default local print queue and its default ticket.
 */
using System;
using System.Drawing.Printing;
using System.Printing;
using System.Windows.Threading;

namespace IECTerminal18.Printing
{
    public class PrintSettings
    {
        //
        // Constructor
        //
        public PrintSettings()
        {
            //
            // Create and initialize print settings
            //
            this.PrintQueue = LocalPrintServer.GetDefaultPrintQueue();
            this.PrintTicket = this.PrintQueue.DefaultPrintTicket;
            //
            // Set up dotnet page settings
            //
            this.PageSettings = new PageSettings();
            // System.Drawing margins are in hundredths of an inch, so 40 gives 0.4 inch on each
            // side.
            this.PageSettings.Margins = new System.Drawing.Printing.Margins(40, 40, 40, 40);
        }
        //
        // Printer Settings
        //
        public PageSettings     PageSettings { get; set; }
        public PrintQueue       PrintQueue { get; set; }
        public PrintTicket      PrintTicket { get; set; }
        public String           DocumentTitle { get; set; }
    }
}
