/*
 * Maps script parameter names to ScriptParameters members, with UDEF as the "not found" value, so
 * Exists is a single comparison against it.
 */
using System;

namespace Ralvenor.Comms.IEC62056P21.Script
{
	public class IECScriptParams
	{        
		public enum ScriptParameters
        {
            UDEF,
            PORT,
            INIBAUD,
            MAXBAUD,
            RESPONSETIME,
            FIRSTBYTETIMEOUT,
            INTERBYTETIMEOUT,
            BAUDRATESWITCHTIME,
            PROTOCOLMODE,
            SECURITYLEVEL,
            PASSWORDP1,
            PASSWORDP1V,
            PASSWORDP2,
            PASSWORDP2V,
            PASSWORDW5,
            PASSWORDW5V,
            TEAKEY,
            TEAKEYV,
            USESYMBOL,
            SYMBOLFILEPATH,
            SYMBOLFILE,
            AUTOLOADSYMBOLFILE,
            SUBVERSION,
            TRIALS,
            DEVICEIDENT
        }

		public bool Exists( string param )
        {

            return GetEnumParams(param) != ScriptParameters.UDEF;

        }

		/// <summary>
		/// Matching is case-sensitive, so "port" gives UDEF. A failed parse sets the out value to
		/// the enum default, which is UDEF. Numeric text such as "3" parses to the member with that
		/// value.
		/// </summary>
		public ScriptParameters GetEnumParams(string name)
        {
            ScriptParameters val = ScriptParameters.UDEF;
            
            Enum.TryParse<ScriptParameters>(name, false, out val);

            return val;

        }

    }

}
