using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;

namespace IECTerminal18.Services
{
    /// <summary>
    /// Handles pinting of scripts and results to a printer
    /// </summary>
    [Export(typeof(Interfaces.IPrintingService))]
    public class PrintingService : IECTerminal18.Interfaces.IPrintingService
    {
        // borders and headers
        public static double MarginTop = 50;
        public static double MarginBottom = 50;
        public static double MarginLeft = 72;
        public static double MarginRight = 36;
        public static double HeaderHeight = 30;
        public static double FooterHeight = 30;

        /// <summary>
        /// Sized to the line spacing of the fixed-width font used in ConvertTextDocumentToBlock;
        /// page line counts depend on this value.
        /// </summary>
        private static double LineHeight = 14.055;
        /// <summary>
        /// Long lines are wrapped at this many characters, because the TextBlock does not wrap them
        /// itself.
        /// </summary>
        private static int CharPerLine = 96;
        
        /// <summary>
        /// Creates a fixed document containing the results form the scripts 
        /// </summary>
        /// <param name="editor">Texteditor from which to print the document</param>      
        /// <param name="resultFileName">Result file name</param>
        /// <returns></returns>
        public FixedDocument CreateResultFixedDocument(ICSharpCode.AvalonEdit.TextEditor editor, string resultFileName)
        {
            PrinterSettings printerSettings = new PrinterSettings();
            FixedDocument newDoc = new FixedDocument();
            
            // PrintableArea is in hundredths of an inch; 0.96 turns it into WPF units (1/96 inch).
            newDoc.DocumentPaginator.PageSize = new Size(printerSettings.DefaultPageSettings.PrintableArea.Width * 0.96, printerSettings.DefaultPageSettings.PrintableArea.Height * 0.96);
            // after subtracting the margins and headers and footers..
            int linesPerPage = (int)((newDoc.DocumentPaginator.PageSize.Height - PrintingService.MarginTop - PrintingService.MarginBottom - 
                PrintingService.HeaderHeight - PrintingService.FooterHeight) / LineHeight);

            TextDocument oldDoc = editor.Document;
            TextDocument newTextDoc = new TextDocument();
            int pageNumbers = editor.Document.Lines.Count / linesPerPage;
            // create a new textdoc based on the old. Breaks long lines into several lines depending on CharPerLine
            foreach (DocumentLine line in editor.Document.Lines)
            {
              
                // Ceiling division gives the number of wrapped pieces. A 200-character line gives
                // 3 pieces of 96, 96 and 8; an empty line gives 0 and is kept as a single blank
                // line.
                int count = line.Length / PrintingService.CharPerLine;
                if (line.Length % PrintingService.CharPerLine > 0)
                    count++;

                if (count == 0)
                    newTextDoc.Insert(newTextDoc.TextLength, Environment.NewLine);
                else
                {
                    int i = 0;
                    while (count-- > 0)
                    {
                        newTextDoc.Insert(newTextDoc.TextLength,
                            editor.Document.GetText(line.Offset + i * PrintingService.CharPerLine, Math.Min(PrintingService.CharPerLine, line.Length - i * PrintingService.CharPerLine))
                             + Environment.NewLine);
                        i++;
                    }
                }
            }
            // The editor's document is swapped temporarily so that the highlighter works on the
            // wrapped lines; it is restored after page creation.
            editor.Document = newTextDoc;
            // Ceiling division again, so a partly filled last page still gets its own page.
            pageNumbers = editor.Document.Lines.Count / linesPerPage;
            if (editor.Document.Lines.Count % linesPerPage != 0)
                pageNumbers++;
            for (int i = 0; i < pageNumbers; i++)
            {
                var page = CreateResultPage(editor, i * linesPerPage, resultFileName, newDoc.DocumentPaginator.PageSize, linesPerPage, i + 1, pageNumbers);
                PageContent pageContent = new PageContent();
                ((System.Windows.Markup.IAddChild)pageContent).AddChild(page);
                newDoc.Pages.Add(pageContent);
            }
            // If page creation throws, the editor keeps the wrapped copy, because the restore is
            // not in a finally block.
            editor.Document = oldDoc;
            return newDoc;
        }


        /// <summary>
        /// Creates a fixed document containing the script  
        /// </summary>
        /// <param name="editor">Texteditor from which to print</param>
        /// <param name="scriptFileName">script file name</param>
        /// <returns></returns>
        public FixedDocument CreateScriptFixedDocument(ICSharpCode.AvalonEdit.TextEditor editor, string scriptFileName)
        {
            PrinterSettings printerSettings = new PrinterSettings();
            FixedDocument fixedDoc = new FixedDocument();

            // Same layout as the result document; only the page header differs.
            fixedDoc.DocumentPaginator.PageSize = new Size(printerSettings.DefaultPageSettings.PrintableArea.Width * 0.96, printerSettings.DefaultPageSettings.PrintableArea.Height * 0.96);
            int linesPerPage = (int)((fixedDoc.DocumentPaginator.PageSize.Height - PrintingService.MarginTop - PrintingService.MarginBottom -
                PrintingService.HeaderHeight - PrintingService.FooterHeight) / LineHeight);

            TextDocument oldDoc = editor.Document;
            // create a new textdoc based on the old. Breaks long lines into several lines depending on CharPerLine
            TextDocument newTextDoc = new TextDocument();
            int pageNumbers = editor.Document.Lines.Count / linesPerPage;
           
            foreach (DocumentLine line in editor.Document.Lines)
            {
                int count = line.Length / PrintingService.CharPerLine;
                if (line.Length % PrintingService.CharPerLine > 0)
                    count++;

                if (count == 0)
                    newTextDoc.Insert(newTextDoc.TextLength, Environment.NewLine);
                else
                {
                    int i = 0;
                    while (count-- > 0)
                    {
                        newTextDoc.Insert(newTextDoc.TextLength,
                            editor.Document.GetText(line.Offset + i * PrintingService.CharPerLine, Math.Min(PrintingService.CharPerLine, line.Length - i * PrintingService.CharPerLine))
                             + Environment.NewLine);
                        i++;
                    }
                }
            }
            // Swapped for the same reason as in CreateResultFixedDocument, and restored below it.
            editor.Document = newTextDoc;
            pageNumbers = editor.Document.Lines.Count / linesPerPage;
            if (editor.Document.Lines.Count % linesPerPage != 0)
                pageNumbers++;
            for (int i = 0; i < pageNumbers; i++)
            {
                var page = CreateScriptPage(editor, i * linesPerPage, scriptFileName, fixedDoc.DocumentPaginator.PageSize, linesPerPage, i + 1, pageNumbers);
                PageContent pageContent = new PageContent();
                ((System.Windows.Markup.IAddChild)pageContent).AddChild(page);
                fixedDoc.Pages.Add(pageContent);
            }
            editor.Document = oldDoc;
            return fixedDoc;
        }

        /// <summary>
        /// Creates scriptFixedPage (content, page number, header) to be added to document
        /// </summary>
        /// <param name="editor">editor from which to print</param>
        /// <param name="lineStart">index of first line</param>
        /// <param name="scriptName">script name</param>
        /// <param name="size">size of page to print</param>
        /// <param name="linesPerPage">number of lines to print on page</param>
        /// <param name="pageNumber">current page number</param>
        /// <param name="pageNumbers">pageNumbers</param>        
        /// <returns></returns>
        private FixedPage CreateScriptPage(ICSharpCode.AvalonEdit.TextEditor editor, int lineStart, String scriptName, Size size, int linesPerPage, int pageNumber, int pageNumbers)
        {
            // This may be null when no highlighting is installed, in which case the text is
            // printed plain.
            var highlighter = editor.TextArea.GetService(typeof(IHighlighter)) as IHighlighter;

            FixedPage page = new FixedPage();
            page.Height = size.Height;
            page.Width = size.Width;
            page.Margin = new Thickness(PrintingService.MarginLeft, PrintingService.MarginTop, PrintingService.MarginRight, PrintingService.MarginBottom);

            StackPanel panel = new StackPanel();
            // define a header textblock
            TextBlock headerLine = new TextBlock();
            headerLine.Height = PrintingService.HeaderHeight;
            headerLine.Inlines.Add(new Run("IECTerminal18 - Script: " + scriptName));

            // define a footer textblock
            TextBlock footerLine = new TextBlock();
            footerLine.Inlines.Add(new Run(String.Format("Page {0} of {1}", pageNumber, pageNumbers)));
            footerLine.Height = PrintingService.FooterHeight;
            // convert the text in the textdocument to a textblock.
            TextBlock textBlock = ConvertTextDocumentToBlock(editor.Document, linesPerPage, lineStart, highlighter);
            // The text block gets all the height that is left after the margins, the header and
            // the footer, which keeps the footer at the bottom of the page.
            textBlock.Height = page.Height - page.Margin.Top - page.Margin.Bottom - headerLine.Height - footerLine.Height;

            panel.Children.Add(headerLine);
            panel.Children.Add(textBlock);
            panel.Children.Add(footerLine);
            page.Children.Add(panel);
            return page;
        }

        /// <summary>
        /// Creates result FixedPage (content, page number, header) to be added to document
        /// </summary>
        /// <param name="editor">editor from which to print</param>
        /// <param name="lineStart">index of first line</param>
        /// <param name="resultName">result file name</param>
        /// <param name="size">size of page to print</param>
        /// <param name="linesPerPage">number of lines to print on page</param>
        /// <param name="pageNumber">current page number</param>
        /// <param name="pageNumbers">pageNumbers</param>        
        /// <returns></returns>
        private FixedPage CreateResultPage(ICSharpCode.AvalonEdit.TextEditor editor, int lineStart, String resultName, Size size, int linesPerPage, int pageNumber, int pageNumbers)
        {
            var highlighter = editor.TextArea.GetService(typeof(IHighlighter)) as IHighlighter;

            FixedPage page = new FixedPage();
            page.Height = size.Height;
            page.Width = size.Width;
            page.Margin = new Thickness(PrintingService.MarginLeft, PrintingService.MarginTop, PrintingService.MarginRight, PrintingService.MarginBottom);

            StackPanel panel = new StackPanel();
            // define a header textblock
            TextBlock headerLine = new TextBlock();
            headerLine.Height = PrintingService.HeaderHeight;
            // The header shows the date of printing, not the date of the result file; resultName
            // is not printed.
            headerLine.Inlines.Add(new Run(String.Format("IECTerminal18 - Results               {0}", DateTime.Now.ToLongDateString())));

            // define a footer textblock
            TextBlock footerLine = new TextBlock();
            footerLine.Inlines.Add(new Run(String.Format("Page {0} of {1}", pageNumber, pageNumbers)));
            footerLine.Height = PrintingService.FooterHeight;
            // convert the text in the textdocument to a textblock.
            TextBlock textBlock = ConvertTextDocumentToBlock(editor.Document, linesPerPage, lineStart, highlighter);
            textBlock.Height = page.Height - page.Margin.Top - page.Margin.Bottom - headerLine.Height - footerLine.Height;

            panel.Children.Add(headerLine);
            panel.Children.Add(textBlock);
            panel.Children.Add(footerLine);
            page.Children.Add(panel);
            return page;
        }

        /// <summary>
        /// Converts a text document to wpf textBlock. It also handels the syntax highlighting.
        /// </summary>
        /// <param name="document">document to print</param>
        /// <param name="linesPerPage">number of lines to print per page</param>
        /// <param name="lineStart">the starting line</param>
        /// <param name="highlighter">highlighter</param>
        /// <returns></returns>
        private TextBlock ConvertTextDocumentToBlock(TextDocument document, int linesPerPage, int lineStart, IHighlighter highlighter)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            TextBlock wpfDocumentTextBlock = new TextBlock();
            wpfDocumentTextBlock.FontFamily = new FontFamily("Consolas"); // required to align the text in the scriptfiles
            for (int i = 0; i < linesPerPage; i++)
            {
                // The last page can hold fewer lines than linesPerPage, so the loop stops at the
                // end of the document.
                if (i + lineStart >= document.Lines.Count)
                    break;
                DocumentLine documentLine = document.Lines[i + lineStart];
                int lineNumber = documentLine.LineNumber;               
                HighlightedInlineBuilder builder = new HighlightedInlineBuilder(document.GetText(documentLine));
                if (highlighter != null)
                {
                    HighlightedLine highlightedLine = highlighter.HighlightLine(lineNumber);
                    var baseOffset = documentLine.Offset;
                    foreach (var section in highlightedLine.Sections)
                    {
                        // Section offsets are document offsets, so they are made line-relative by
                        // subtracting the line start.
                        builder.SetHighlighting(section.Offset - baseOffset, section.Length, section.Color);
                    }
                }
                wpfDocumentTextBlock.Inlines.AddRange(builder.CreateRuns());
                wpfDocumentTextBlock.Inlines.Add(new LineBreak());
            }
            return wpfDocumentTextBlock;
        }

    }
}
