using System;
using System.Drawing.Printing;
using System.Printing;
using System.Windows;
using System.Windows.Forms;

namespace IECTerminal18.Printing
{
    public class PrintProcessor
    {
        /// <summary>
        /// Syncs the orientation from the WPF ticket into the WinForms settings, shows the dialog,
        /// and writes the choices back only on OK.
        /// </summary>
        public static void PageSetupDialog(PrintSettings settings)
        {            
            settings.PageSettings.Landscape = (settings.PrintTicket.PageOrientation == PageOrientation.Landscape) ? true : false;
            
            var dialog = new PageSetupDialog
            {
                EnableMetric = true,
                PageSettings = settings.PageSettings
            };

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                settings.PageSettings = dialog.PageSettings;
                settings.PrintTicket.PageOrientation = (settings.PageSettings.Landscape) ? PageOrientation.Landscape : PageOrientation.Portrait;
                settings.PrintTicket.PageMediaSize = ConvertPaperSizeToMediaSize(settings.PageSettings.PaperSize);
            }
        }

        //
        // The PageSetupDialog return width and height of the paper in hundredths of an inch, the value have to be
        // converted to pixel
        //
        private static PageMediaSize ConvertPaperSizeToMediaSize(PaperSize paperSize)
        {
            return new PageMediaSize(ConvertToPx(paperSize.Width), ConvertToPx(paperSize.Height));
        }

        //
        // Convert a value in hundredths of an inch in device indenpendent pixel (1/96 inch per pixel) 
        //
        private static double ConvertToPx(double hundredthsOfInch)
        {
            // Hundredths of an inch times 96/100 gives DIPs, e.g. A4 at 827 x 1169 gives about
            // 793.9 x 1122.2.
            return (hundredthsOfInch) * (0.96) ;
        }
    }
}
