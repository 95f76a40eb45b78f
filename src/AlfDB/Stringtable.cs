/*
 * Stores translated strings keyed by int record id and fills numbered placeholders. Evaluate
 * replaces each %n% with the entry stored under n, so "%12% mm" with entry 12 "Length" becomes
 * "Length mm". A placeholder with too many digits for an int makes int.Parse throw
 * OverflowException.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using Connectivity.Library.Common.XML;

namespace Connectivity.Library.Common.AlfDB
{
    //
    // A dynamic string table for any string format
    //
    public class Stringtable : Hashtable
    {
        static Regex g_regex = new Regex(@"(%\d+%)");

        public string Replace(System.Text.RegularExpressions.Match m)
        {
            int index = int.Parse(m.Value.Substring(1, m.Value.Length - 2));
            return (string)this[index];
        }

        public string Evaluate(string strSrc)
        {
            return g_regex.Replace(strSrc, new MatchEvaluator(this.Replace));
        }
    }
}
