/*
 * Declares creation of printable FixedDocument pages from an AvalonEdit TextEditor, with separate
 * script and result variants.
 */
using ICSharpCode.AvalonEdit;
using System.Windows.Documents;

namespace IECTerminal18.Interfaces
{
    /// <summary>
    /// Printing service;
    /// </summary>
    public interface IPrintingService
    {
        FixedDocument CreateScriptFixedDocument(TextEditor editor, string scriptFileName);
        FixedDocument CreateResultFixedDocument(TextEditor editor, string resultFileName);
    }
}
