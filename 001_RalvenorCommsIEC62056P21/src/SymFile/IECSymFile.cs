/*
 * Parses tab-separated .sym files into SymbolItem lists and resolves names of the form
 * "file:object.param" or "object.param" against them. LoadSymbolFile reads the software version
 * from the first text line and hands each "o " object header to ProcessObject. ProcessObject and
 * ProcessLevel then build dotted parameter names from indentation, two spaces per level, recursing
 * for deeper lines. These parsing steps share the current line through streamLine and
 * streamLineType, and they add items to _SymbolList for the file being read. Lists are kept per
 * file key in _SymbolDictionary, and FindSymbol can load a missing file on demand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;

using Ralvenor.Comms.IEC62056P21.Properties;
using Ralvenor.Comms.IEC62056P21.SymFile.Interfaces;
using Ralvenor.Comms.IEC62056P21.SymFile.Models;

namespace Ralvenor.Comms.IEC62056P21.SymFile
{
    /// <summary>
    /// MEF export, so importers of IIECSymFile receive this class.
    /// </summary>
    [Export(typeof(IIECSymFile))]
    public class IECSymFile : IIECSymFile
    {
        /// <summary>
        /// BuildSymbolAddress joins file, object and parameter with these two separators, and
        /// FindSymbol splits a name apart again on them.
        /// </summary>
        public const string ConstFileNameSeparator = ":";
        public const string ConstObjectSymbolSeparator = ".";

        /// <summary>
        /// In the size column "(n)" marks data, "(?)" any data and "{x}" a format; ProcessLevel
        /// strips the wrapper and stores the kind.
        /// </summary>
        public const string ConstDataIndicatorOpen = "(";
        public const string ConstDataIndicatorClose = ")";

        public const string ConstFormatIndicatorOpen = "{";
        public const string ConstFormatIndicatorClose = "}";
        public const string ConstDataIndicatorAny = "?";
        /// <summary>
        /// Names starting with "$" are raw addresses, and FindSymbol returns null for them.
        /// </summary>
        public const string ConstAddressIndicator = "$";

        /// <summary>
        /// Line classes assigned by NextStreamLine; v, RAMDATA, EEPROMDATA and "\tSIZE" lines are
        /// skipped there and never reach the parsers.
        /// </summary>
        private enum LineTypes 
        { 
            lineText, 
            lineRamData, 
            lineEEpromData, 
            line_o, 
            lineEmpty, 
            line_v, 
            lineHeader, 
            lineEof 
        }

        /// <summary>
        /// The current line's class and text are shared state: each NextStreamLine call replaces
        /// them, and ProcessObject and ProcessLevel read them afterwards.
        /// </summary>
        private LineTypes streamLineType;

        /// <summary>
        /// Stored as the line text at end of input, so streamLine is never null when it is split.
        /// </summary>
        private const string END_OF_FILE = "END_OF_FILE";
        private string streamLine = "";

        /// <summary>
        /// Raised with the file path only after a load that produced at least one symbol.
        /// </summary>
        public event EventHandler<string> SymbolFileLoadedEvent;

        public IECSymFile()
        {
            _SymbolList = null;
            _SoftwareVersion = "";

            _SymbolDictionary = new Dictionary<string, List<SymbolItem>>();
            LastLoadedSymbolFile = string.Empty;
        }

        public string SymbolFileFolder { get; set; }

        /// <summary>
        /// ObjectName never contains a dot, since ProcessLevel cuts it at the first one, so
        /// FindSymbol splits the result back the same way; e.g. ObjectName "Obj" with ParamName
        /// "A.B" gives "f:Obj.A.B".
        /// </summary>
        public string BuildSymbolAddress(SymbolItem item)
        {
            return $"{item.FileName}{ConstFileNameSeparator}{item.ObjectName}{ConstObjectSymbolSeparator}{item.ParamName}";
        }

        /// <summary>
        /// Returns null when symbols are off, for "$" addresses, for names without a dot, or when
        /// no list or item matches. Trace "f:Obj.A.B": the parts are "f" and "Obj.A.B", the list
        /// comes from key "f", pointpos is 3, and the match needs ObjectName "Obj" and ParamName
        /// "A.B".
        /// </summary>
        public SymbolItem FindSymbol(IECSymContext symbolContext, string objectSymbolName)
        {
            if (!symbolContext.UseSymbols)
            {
                return null;
            }

            if (objectSymbolName.StartsWith(ConstAddressIndicator))
            {
                return null;
            }

            if (!objectSymbolName.Contains(ConstObjectSymbolSeparator))
                return null;

            List<SymbolItem> symbolItemList = null;
            // Empty entries are dropped, so ":Obj.X" yields one part and uses the last loaded
            // list; a name with two colons also does.
            string[] symbolItemParts = objectSymbolName.Split(new string[] { ConstFileNameSeparator }, StringSplitOptions.RemoveEmptyEntries);
            string paramName = objectSymbolName;

            // The file prefix is taken when it starts with a letter or names a loaded file (an
            // auto-loaded "123_4"), so input like "1-0:1.8.0" falls back to the last loaded list.
            if ((symbolItemParts.Length == 2) && (char.IsLetter(symbolItemParts[0], 0) || _SymbolDictionary.ContainsKey(symbolItemParts[0])))
            {
                paramName = symbolItemParts[1];
                if (_SymbolDictionary.ContainsKey(symbolItemParts[0]))
                {
                    symbolItemList = _SymbolDictionary[symbolItemParts[0]];
                }
                else
                {
                    // The context's folder is preferred when it is set and exists; otherwise
                    // SymbolFileFolder is used.
                    string dirName = SymbolFileFolder;

                    if (!string.IsNullOrEmpty(symbolContext.SymbolFileFolder) && System.IO.Directory.Exists(symbolContext.SymbolFileFolder))
                    {
                        dirName = symbolContext.SymbolFileFolder;
                    }
                    
                    // LoadSymbolFile throws FileNotFoundException when "<prefix>.sym" is absent,
                    // so an unknown file prefix raises an exception instead of returning null.
                    LoadSymbolFile(System.IO.Path.GetFullPath(System.IO.Path.Combine(dirName, symbolItemParts[0] + ".sym")));
                    // A file that loads but yields no symbols is not added to the dictionary,
                    // which leads to the null result below.
                    if (_SymbolDictionary.ContainsKey(symbolItemParts[0]))
                    {
                        symbolItemList = _SymbolDictionary[symbolItemParts[0]];
                    }
                }
            }
            else
            {
                symbolItemList = LastLoadedSymbolList;
            }

            if (symbolItemList == null || symbolItemList.Count == 0)
            {
                return null;
            }

            // The split is at the first dot, so "Obj.A.B" matches ObjectName "Obj" and ParamName
            // "A.B"; the first match in file order wins.
            int pointpos = paramName.IndexOf(ConstObjectSymbolSeparator[0]);
            return symbolItemList.Where(s => s.ObjectName == paramName.Substring(0, pointpos) 
                                        && s.ParamName == paramName.Substring(pointpos+1)).FirstOrDefault();
        }

        /// <summary>
        /// Returns the live dictionary, so callers see later loads and removals.
        /// </summary>
        public Dictionary<string, List<SymbolItem>> SymbolDictionary
        {
            get { return _SymbolDictionary; }
        }

        /// <summary>
        /// Changes only when a load yields symbols, while LastLoadedSymbolFile is set at the start
        /// of every load, so the two can name different files.
        /// </summary>
        public List<SymbolItem> LastLoadedSymbolList
        {
            get
            {
                return _LastLoadedSymbolList;
            }
        }

        public string LastLoadedSymbolFile { get; private set; }

        /// <summary>
        /// Returns null when the file held no symbols; exceptions from LoadSymbolFile reach the
        /// caller.
        /// </summary>
        public List<SymbolItem> LoadSymbolList(string symbolFilePathName)
        {
            if (LoadSymbolFile(symbolFilePathName))
                return LastLoadedSymbolList;
            else
                return null;
        }

        /// <summary>
        /// Searches the list from the most recent load attempt, which is empty after a load that
        /// found nothing. It compares ParamName only, so the first item with that name wins across
        /// all objects; "" is returned when nothing matches or the file had "-".
        /// </summary>
        public string GetBackupAddress(string symbolName)
        {
            if (_SymbolList != null)
            {
                foreach (SymbolItem item in _SymbolList)
                {
                    if (item.ParamName == symbolName)
                    {
                        return item.BackupAddress;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Same search as GetBackupAddress, returning the RAM address instead.
        /// </summary>
        public string GetRamAddress(string symbolName)
        {
            if (_SymbolList != null)
            {
                foreach (SymbolItem item in _SymbolList)
                {
                    if (item.ParamName == symbolName)
                    {
                        return item.Address;
                    }
                }
            }
            return "";
        }

        public string SoftwareVersion
        { 
            get { return _SoftwareVersion; } 
            set { _SoftwareVersion = value; } 
        }

        /// <summary>
        /// The key is the file name without extension, e.g. "C:\s\meter.sym" gives "meter". Loading
        /// a key again drops its entry and clears the old list in place, so lists handed out
        /// earlier (LastLoadedSymbolList included) become empty; if the new read finds nothing, the
        /// key stays absent.
        /// </summary>
        public bool LoadSymbolFile(string symbolPathFileName)
        {
            if (!File.Exists(symbolPathFileName))
            {
                throw new FileNotFoundException("Load symbol file", symbolPathFileName);
            }

            if (_SymbolDictionary == null)
            {
                _SymbolDictionary = new Dictionary<string, List<SymbolItem>>();
            }

            string symbolKey = Path.GetFileNameWithoutExtension(symbolPathFileName);

            LastLoadedSymbolFile = symbolKey;

            if (_SymbolDictionary.ContainsKey(symbolKey))
            {
                List<SymbolItem> symItems = _SymbolDictionary[symbolKey];
                _SymbolDictionary.Remove(symbolKey);
                symItems.Clear();
            }
            // A new list is started for every load, and the parsing methods append to it.
            _SymbolList = new List<SymbolItem>();

            using (FileStream symfile = new FileStream(symbolPathFileName, FileMode.Open, FileAccess.Read))
            {
                using (TextReader tr = new StreamReader(symfile))
                {
                    // The first line left after skipping must be text, and its second space- or
                    // tab-separated token is the version, e.g. "VERSION 1.2" gives "1.2". A blank
                    // or short first line counts as empty and raises the wrong-format exception.
                    NextStreamLine(tr);
                    if (streamLineType == LineTypes.lineText)
                    {
                        string[] tokens;
                        tokens = streamLine.Split(new char[] { ' ', '\t' });
                        _SoftwareVersion = tokens[1].Trim();
                    }
                    else
                    {
                        throw new ApplicationException(string.Format(Resources.SymbolFileLG_WrongFileFormat, symbolPathFileName));
                    }

                    // Lines between objects that are not "o " headers are read and ignored until
                    // end of input.
                    do
                    {
                        NextStreamLine(tr);
                        // ProcessObject leaves the line that ended the object, which may be the
                        // next object's header.
                        while (streamLineType == LineTypes.line_o)
                        {
                            ProcessObject(tr, symbolKey);
                        }
                    } while (streamLineType != LineTypes.lineEof);
                }
            }

            // Only a non-empty result is registered, becomes the last loaded list and raises the
            // event.
            if (_SymbolList.Count > 0)
            {
                _LastLoadedSymbolList = _SymbolList;
                _SymbolDictionary.Add(symbolKey, _SymbolList);
                SymbolFileLoadedEvent?.Invoke(this, symbolPathFileName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads lines until one is not a skipped class, and the test order matters. Three leading
        /// tabs or fewer than three characters mean empty, before any prefix is checked. Any other
        /// unmatched line is text, including indented parameter lines such as "  Par\t4\t0x10\t-".
        /// </summary>
        private LineTypes NextStreamLine(TextReader tr)
        {
            do
            {
                streamLine = tr.ReadLine();
                if (streamLine == null)
                {
                    streamLine = END_OF_FILE;
                    streamLineType = LineTypes.lineEof;
                }
                else if (streamLine.StartsWith("\t\t\t"))
                {
                    streamLineType = LineTypes.lineEmpty;
                }
                else if (streamLine.Length < 3)
                {
                    streamLineType = LineTypes.lineEmpty;
                }
                else if (streamLine.StartsWith("\tSIZE"))
                {
                    streamLineType = LineTypes.lineHeader;
                }
                else if (streamLine.StartsWith("o "))
                {
                    streamLineType = LineTypes.line_o;
                }
                else if (streamLine.StartsWith("v "))
                {
                    streamLineType = LineTypes.line_v;
                }
                else if (streamLine.StartsWith("RAMDATA"))
                {
                    streamLineType = LineTypes.lineRamData;
                }
                else if (streamLine.StartsWith("EEPROMDATA"))
                {
                    streamLineType = LineTypes.lineEEpromData;
                }
                else
                {
                    streamLineType = LineTypes.lineText;
                }
            }
            while (streamLineType == LineTypes.line_v ||
                   streamLineType == LineTypes.lineRamData ||
                   streamLineType == LineTypes.lineHeader ||
                   streamLineType == LineTypes.lineEEpromData);
  
            return streamLineType;
        }

        /// <summary>
        /// Takes the object name from the header's first tab field without its "o " prefix, e.g. "o
        /// Obj\t..." gives "Obj". It then skips every non-text line, "o " headers included, up to
        /// the first text line, whose indentation sets the starting level; at end of input the
        /// object adds nothing.
        /// </summary>
        public void ProcessObject(TextReader tr, string symbolFileName)
        {
            char[] tab = new char[] { '\t' };
            string[] tokens;
            string objName = "";

            tokens = streamLine.Split(tab);
            objName = tokens[0].Substring(2);

            do
            {
                NextStreamLine(tr);
            } while (streamLineType != LineTypes.lineText && streamLineType != LineTypes.lineEof);

            if (streamLineType == LineTypes.lineText)
            {
                tokens = streamLine.Split(tab);

                int levelIn = GetLevel(tokens[0]);
                ProcessLevel(tr, levelIn, objName, tokens[0].Trim(), symbolFileName);
            }
        }

        /// <summary>
        /// Each text line holds the indented name, size, address and backup address, separated by
        /// tabs. Trace object "Obj" with lines "A", "  B", "C": items "Obj.A", then a recursive
        /// call gives "Obj.A.B" (ParamName "A.B"), and back at level 0 it gives "Obj.C". The loop
        /// ends on a shallower line or any non-text line and leaves that line for the caller.
        /// </summary>
        private void ProcessLevel(TextReader tr, int levelIn, string currentName, string subName, string symbolFileName)
        {
            char[] tab = new char[] { '\t' };
            int level = 0;
            string[] tokens;
            
            string ParamName = subName;
            string fullname = "";

            do
            {
                fullname = string.Format("{0}.{1}", currentName, ParamName);

                tokens = streamLine.Split(tab);

                string Size = "0";
                // Address and backup address are the third and fourth tab fields; "-" means none
                // and is stored as "".
                string Address = tokens[2];
                string BackupAddress = tokens[3];
                
                if (Address == "-")
                    Address = "";
                if (BackupAddress == "-")
                    BackupAddress = "";

                SymbolItem.SizeKinds sizeKind = SymbolItem.SizeKinds.Size;

                Size = tokens[1];

                // The wrapper is stripped by dropping the first and last character, e.g. "(12)"
                // gives Data "12", "(?)" gives AnyData "?" and "{F}" gives Format "F".
                if (Size.StartsWith(ConstDataIndicatorOpen) && Size.EndsWith(ConstDataIndicatorClose))
                {
                    if (Size.Contains(ConstDataIndicatorAny))
                    {
                        sizeKind = SymbolItem.SizeKinds.AnyData;
                    }
                    else
                    {
                        sizeKind = SymbolItem.SizeKinds.Data;
                    }

                    Size = Size.Substring(ConstDataIndicatorOpen.Length, Size.Length - (1 + ConstDataIndicatorClose.Length));
                }
                else if (Size.StartsWith(ConstFormatIndicatorOpen) && Size.EndsWith(ConstFormatIndicatorClose))
                {
                    sizeKind = SymbolItem.SizeKinds.Format;
                    Size = Size.Substring(ConstFormatIndicatorOpen.Length, Size.Length - (1 + ConstFormatIndicatorClose.Length));
                }
                // Only the first dot separates object from parameter, so the nested path stays in
                // ParamName.
                int pointpos = fullname.IndexOf(ConstObjectSymbolSeparator[0]);
                SymbolItem item = new SymbolItem
                {
                    FileName = symbolFileName,
                    ObjectName = fullname.Substring(0, pointpos), 
                    ParamName = fullname.Substring(pointpos+1),
                    Size = Size,
                    SizeKind = sizeKind,
                    Address = Address,
                    BackupAddress = BackupAddress
                };

                _SymbolList.Add(item);

                // Reading ahead here leaves streamLine on the line that will either continue this
                // level, start a deeper one or end it.
                if (NextStreamLine(tr) == LineTypes.lineText)
                {
                    tokens = streamLine.Split(tab);
                    level = GetLevel(tokens[0]);
                    ParamName = tokens[0].Trim();
                    // Any deeper line recurses with its own level, even if it skips levels, and
                    // the current fullname becomes the prefix.
                    if (level > levelIn)
                    {
                        ProcessLevel(tr, level, fullname, tokens[0].Trim(), symbolFileName);
                        // The child returned with streamLine on the line that ended it, so level
                        // and name are taken again from that line. If it is not text, the loop
                        // condition stops regardless of the level.
                        tokens = streamLine.Split(tab);
                        level = GetLevel(tokens[0]);
                        ParamName = tokens[0].Trim();

                    }
                }
            } while ((level == levelIn) && streamLineType == LineTypes.lineText);
                        
        }
 
        /// <summary>
        /// Counts leading spaces only, two per level, rounding down: "    X" is level 2 and "   X"
        /// is level 1, and tabs count as nothing.
        /// </summary>
        private int GetLevel(string symbol)
        {
            int level = 0;

            for (level = 0; level < symbol.Length && symbol[level] == '\x20'; level++)
            { }

            return level / 2;
        }

        /// <summary>
        /// For Data and Format it drops the first and last character of Size, as ProcessLevel does
        /// while parsing. Size returns the text unchanged, and AnyData returns an empty string.
        /// </summary>
        private string GetSizeFieldValue(SymbolItem item)
        {
            if (item.SizeKind == SymbolItem.SizeKinds.Size)
            {
                return item.Size;
            }
            else if (item.SizeKind == SymbolItem.SizeKinds.Data)
            {
                return item.Size.Substring(ConstDataIndicatorOpen.Length, item.Size.Length - (1 + ConstDataIndicatorClose.Length));
            }
            else if (item.SizeKind == SymbolItem.SizeKinds.Format)
            {
                return item.Size.Substring(ConstFormatIndicatorOpen.Length, item.Size.Length - (1 + ConstFormatIndicatorClose.Length));
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps a file key (name without extension) to its symbols; only non-empty lists are
        /// stored.
        /// </summary>
        private Dictionary<string, List<SymbolItem>> _SymbolDictionary;
        private List<SymbolItem> _LastLoadedSymbolList;

        /// <summary>
        /// Items of the load in progress, or of the latest load attempt; the Get*Address lookups
        /// search it.
        /// </summary>
        private List<SymbolItem> _SymbolList;

        private string _SoftwareVersion;
    }
}
