/*
 * Loads a translation alfdb file in which each record's first column is its text. ProcessRecord
 * stores that text as a value element, and the row seek in the loader skips the remaining columns.
 */
using System.Xml;
using System.IO;
using Connectivity.Library.Common.XML;

namespace Connectivity.Library.Common.AlfDB
{
    public class TranslationTable : AlfTableLoader2
    {
        public TranslationTable(int codePage) : base(codePage)
        {
        }

        protected override void ProcessRecord(BinaryReader input, int[] intColSize, XmlNode node)
        {
            string strValue = BytesToString(input.ReadBytes(intColSize[0]));
            XmlUtil.AddElement(node, "value", strValue);
        }
    }
}
