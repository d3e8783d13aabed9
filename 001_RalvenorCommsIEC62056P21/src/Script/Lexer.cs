/*
 * Splits a script file into symbols, one per GetSymbol call, using the parser's keyword table and
 * variable list to classify names. Start reads the whole file at BatchFilePath into a buffer and
 * loads the first character into Ch. From then on Ch always holds the next unread character, and
 * each branch of GetSymbol consumes what it matches and reads one past it. Line and LinePos follow
 * the read position, and End blanks Ch so that later calls report the end of file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ralvenor.Comms.IEC62056P21.Script
{
	internal class Lexer
	{

		private char _Ch;

		private Parser.Symbols _Symbol;
		private TextReader _Reader;

		private int _Line;

		private int _LinePos;
		/// <summary>
		/// GetSymbol sets this to LinePos at the moment of the call, before leading whitespace and
		/// comments are skipped.
		/// </summary>
		private int _LinePosStart;

		private StringBuilder _Buffer;
		private int _BufferPos;

		private StringBuilder token = new StringBuilder();
		private string batchFilePath = "";

		public Lexer()
		{
			MyInit();
		}

		void MyInit()
		{
			_Symbol = Parser.Symbols.SymUnknown;
		}

		public char Ch
		{
			get
			{
				return _Ch;
			}
		}

		public Parser.Symbols Symbol
		{
			get
			{
				return _Symbol;
			}
		}

		public string Token
		{
			get
			{
				return token.ToString();
			}
		}

		public string TokenUpperCase
		{
			get
			{
				return token.ToString().ToUpper();
			}
		}

		public string BatchFilePath
		{
			get
			{
				return batchFilePath;
			}
			set
			{
				batchFilePath = value;
			}
		}

		public int Line
		{
			get
			{
				return _Line;
			}
			set
			{
				_Line = value;
			}
		}

		public int LinePos
		{
			get
			{
				return _LinePos;
			}
			set
			{
				_LinePos = value;
			}
		}

		public int LinePosStart
		{
			get
			{
				return _LinePosStart;
			}
			set
			{
				_LinePosStart = value;
			}
		}

		public void Start( )
		{            
			if ( _Reader != null )
            {
                _Reader.Close();
            }
            // The file is read in full and closed at once, so all later scanning uses the
            // in-memory buffer. The closing NextChar call loads the first character into Ch, which
            // GetSymbol needs.
            _Reader = new System.IO.StreamReader(batchFilePath);
            _Buffer = new StringBuilder();
            _Buffer.Append(_Reader.ReadToEnd());
            _Reader.Close();
            _BufferPos = 0;
			_Line = 1;
			_LinePos = 0;
			_LinePosStart = 0;
			NextChar( );
		}

		public void End()
		{
			// '\0' is the end marker GetSymbol checks, so after End every call returns SymFileEnd.
			_Ch = '\0';
			if ( _Reader != null )
            {
                _Reader.Close();
            }

            _Reader = null;
		}

		#region BUFFER MODE

		public int BufferPos
		{
			get
			{
				return _BufferPos;
			}
			set
			{
				_BufferPos = value;
			}
		}

		/// <summary>
		/// Jumps to another buffer index and reads from there. Only the index changes; Line and
		/// LinePos keep counting from their current values.
		/// </summary>
		public char NextChar( int bufferPos )
		{
			_BufferPos = bufferPos;
			return NextChar();
		}

		private char NextChar()
		{
			// Past the end of the buffer, Ch becomes '\0' and the index stops moving, so repeated
			// calls keep returning '\0'.
			if ( _BufferPos < _Buffer.Length )
			{
				_Ch = _Buffer[_BufferPos++];
				if ( _Ch == '\n' )
				{
					_Line++;
					_LinePos = 0;
				}
				else
				{
					_LinePos++;
				}
			}
			else
			{
				_Ch = '\0';
			}
			return _Ch;
		}

		#endregion

		#region FILE MODE

		private char NextCharF()
		{
			try
			{
				// TextReader.Read returns -1 at end of stream, and the char cast turns that into
				// 65535. That case is mapped to '\0', the same end marker that buffer mode uses.
				_Ch = (char)_Reader.Read();
				if (_Ch == (char)65535)
				{
					_Ch = '\0';
					if (_Reader != null)
					{
						_Reader.Close();
					}
				}
				if (_Ch == '\n')
				{
					_Line++;
					_LinePos = 0;
				}
				else
				{
					_LinePos++;
				}

			}
			catch
			{
				_Ch = '\0';
				if (_Reader != null)
				{
					_Reader.Close();
				}
			}
			return _Ch;
		}

		#endregion

		public Parser.Symbols GetSymbol( )
		{
			bool lastSlash = false;

			_Symbol = Parser.Symbols.SymUnknown;
			_LinePosStart = _LinePos;

			token.Remove( 0 , token.Length );

			try
			{
				//EXTRA WITHESPACES:
				while ( char.IsWhiteSpace( _Ch ) )
				{
					NextChar( );
				}

				// Loops so that several comment lines in a row are skipped in one call. A single
				// '/' not followed by another ends the loop as SymSlash.
				do
				{
					lastSlash = false;
					if ( _Ch == '/' )
					{
						NextChar( );
						if ( _Ch == '/' )
						{
							lastSlash = true;
							while ( _Ch != '\n' && _Ch != '\r' && _Ch != '\0' )
							{
								NextChar( );
							}
							while ( _Ch == '\n' || _Ch == '\r' )
							{
								NextChar( );
							}
							while ( char.IsWhiteSpace( _Ch ) )
							{
								NextChar( );
							}
						}
						else
						{
							// A lone '/' has already been passed over here, so the slash itself is
							// stored as the token and the character after it waits in Ch.
							token.Append( '/' );
							_Symbol = Parser.Symbols.SymSlash;
						}
					}
				}
				while ( lastSlash );

				//Simbolo fin de archivo!
				if ( _Symbol == Parser.Symbols.SymUnknown )
				{
					// Each branch below appends what it matched to token and calls NextChar past
					// it, which keeps Ch one character ahead for the next call.
					if ( _Ch == ( char )0 )
					{
						_Symbol = Parser.Symbols.SymFileEnd;
					}
					//SIMBOLOS BASICOS: = ; , ( ) + - * %
					else if ( _Ch == ';' )
					{
						token.Append( _Ch );
						_Symbol = Parser.Symbols.SymSemiColon;
						NextChar( );
					}
					else if ( _Ch == '=' )
					{
						token.Append( _Ch );
						_Symbol = Parser.Symbols.SymEQL;
						NextChar( );
					}
					else if ( _Ch == '<' )
					{
						// Two-character operators look one character ahead: "<>", "<=", ">=" and
						// ":=" consume both characters, while a lone '<', '>' or ':' leaves the
						// following character in Ch.
						token.Append( _Ch );
						NextChar( );
						//<>
						if ( _Ch == '>' )
						{
							token.Append( _Ch );
							_Symbol = Parser.Symbols.SymNEQ;
							NextChar( );
						}//<=
						else if ( _Ch == '=' )
						{
							token.Append( _Ch );
							_Symbol = Parser.Symbols.SymLEQ;
							NextChar( );
						}//<
						else
						{
							_Symbol = Parser.Symbols.SymLSS;
						}
					}
					else if ( _Ch == '>' )
					{
						token.Append( _Ch );
						NextChar( );
						//>=
						if ( _Ch == '=' )
						{
							token.Append( _Ch );
							_Symbol = Parser.Symbols.SymGEQ;
							NextChar( );
						}//>
						else
						{
							_Symbol = Parser.Symbols.SymGTR;
						}
					}
					else if ( _Ch == ',' )
					{
						token.Append( _Ch );
						_Symbol = Parser.Symbols.SymComma;
						NextChar( );
					}
					else if ( _Ch == '(' )
					{
						token.Append( _Ch );
						_Symbol = Parser.Symbols.SymLeftParent;
						NextChar( );
					}
					else if ( _Ch == ')' )
					{
						token.Append( _Ch );
						_Symbol = Parser.Symbols.SymRightParent;
						NextChar( );
					}
					else if ( _Ch == '+' )
					{
						token.Append( _Ch );
						_Symbol = Parser.Symbols.SymPlus;
						NextChar( );
					}
					else if ( _Ch == '-' )
					{
						token.Append( _Ch );
						_Symbol = Parser.Symbols.SymMinus;
						NextChar( );
					}
					else if ( _Ch == '*' )
					{
						token.Append( _Ch );
						_Symbol = Parser.Symbols.SymStar;
						NextChar( );
					}
					else if ( _Ch == '%' )
					{
						token.Append( _Ch );
						_Symbol = Parser.Symbols.SymPercent;
						NextChar( );
					}
					else if ( _Ch == '.' )
					{
						token.Append( _Ch );
						_Symbol = Parser.Symbols.SymPoint;
						NextChar( );
					}
					else if ( _Ch == ':' )
					{
						token.Append( _Ch );
						NextChar( );
						if ( _Ch == '=' )
						{
							token.Append( _Ch );
							_Symbol = Parser.Symbols.SymBecomes;
							NextChar( );
						}
						else
						{
							_Symbol = Parser.Symbols.SymDPoint;
						}
					}
					else if ( _Ch == '\"' )
					{
						// The quotes are not stored in the token, and there are no escapes. Text
						// runs to the next quote or, if there is none, to the end of input, where
						// Ch is '\0'.
						NextChar( );
						while ( _Ch != '\"' && _Ch != '\0' )
						{
							token.Append( _Ch );
							NextChar( );
						}
						_Symbol = Parser.Symbols.SymString;
						NextChar( );
					}
					else
					{
						//IDENTIFIERS:
						if ( char.IsLetter( _Ch ) || _Ch == '_' )
						{
							char prevChar = _Ch;
							token.Append( _Ch );
							NextChar( );
							while ( char.IsLetterOrDigit( _Ch ) || _Ch == '_' )
							{
								// For example, "a_b" is accepted but "a__b" throws
								// ApplicationException.
								if ( prevChar == '_' && _Ch == '_' )
								{
									throw new ApplicationException( "Error syntax two consecutive '_' chars are not allowed" );
								}
								prevChar = _Ch;
								token.Append( _Ch );
								NextChar( );
							}
							try
							{
								// Keywords match case-insensitively through the upper-cased token.
								// When the dictionary lookup throws, the name becomes SymVariable
								// if some entry in Parser.VariableList has the same upper-cased
								// name, and SymIdentifier otherwise.
								_Symbol = Parser.TokenDictionary[ TokenUpperCase ];
							}
							catch
							{
								_Symbol = Parser.Symbols.SymIdentifier;
								foreach ( Variable v in Parser.VariableList )
								{
									if ( v.Name.ToUpper() == TokenUpperCase )
									{
										_Symbol = Parser.Symbols.SymVariable;
										break;
									}
								}
							}
						}//NUMBERS:
						else if ( char.IsNumber( _Ch ) )
						{
							// The first character is tested with char.IsNumber and the rest with
							// char.IsDigit, and at most one '.' is taken. So "12.5" is one
							// SymNumber, "1.2.3" yields "1.2" followed by a SymPoint, and "3."
							// keeps the trailing point in the token.
							token.Append( _Ch );
							NextChar( );
							while ( char.IsDigit( _Ch ) )
							{
								token.Append( _Ch );
								NextChar( );
							}
							if ( _Ch == '.' )
							{
								token.Append( _Ch );
								NextChar( );
								while ( char.IsDigit( _Ch ) )
								{
									token.Append( _Ch );
									NextChar( );
								}
							}
							_Symbol = Parser.Symbols.SymNumber;
						}

					}
				}
			}
			catch ( Exception )
			{
				throw;
			}

			// A character that no branch matches, such as '#', returns SymUnknown with an empty
			// token and is not consumed, so Ch still holds it.
			return _Symbol;
		}
	}
}
