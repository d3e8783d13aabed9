/*
 * Adds an extension that fills a string dictionary from "key;value" entries held in a
 * StringCollection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace IECTerminal18.Helpers
{
    public static class ExtensionMethods
    {
        public const char CONST_MAPPING_SEPARATOR = ';';

        public static void AddRange(this Dictionary<string, string> dictionary, StringCollection valuesToAdd)
        {
            foreach (string item in valuesToAdd)
            {
                var valItems = item.Split(CONST_MAPPING_SEPARATOR);
                // An entry is skipped unless it splits into exactly two parts, so "a;b;c" is
                // ignored; Dictionary.Add throws if a key repeats, as with "a;1" then "a;2".
                if (valItems.Count() == 2)
                {
                    dictionary.Add(valItems[0], valItems[1]);
                }
            }
        }
    }
}
