/*
 * Provides the shared text decoding for alfdb loaders and the generic row loop for group 2 tables.
 * A loader is built with a code page, usually chosen by LangToCP from a language code, and decodes
 * every text field with it. Load reads the file header and then walks the rows one at a time. Each
 * live row's column sizes are passed to the subclass's ProcessRecord, which appends fields to a
 * record element. The loop then moves to the next cluster-aligned row regardless of how much the
 * subclass read.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using Connectivity.Library.Common.XML;

namespace Connectivity.Library.Common.AlfDB
{
    //
    // Base class of ALFDB loaders
    //
    public abstract class AlfTableLoader
    {
        private Encoding m_enc;

        protected AlfTableLoader(int codePage)
        {
            // On .NET, code pages such as 1252 or 932 resolve only after an encoding provider like
            // CodePagesEncodingProvider is registered. Without one, this throws
            // NotSupportedException.
            m_enc = Encoding.GetEncoding(codePage);
        }

        /// <summary>
        /// Decoding stops at the first zero byte, so the bytes 41 42 00 43 in code page 1252 give
        /// "AB". An empty buffer gives an empty string.
        /// </summary>
        protected string BytesToString(byte[] buf)
        {
            for (int i = 0; i < buf.Length; i++)
            {
                if (buf[i] == 0)
                    return m_enc.GetString(buf, 0, i);
            }
            return m_enc.GetString(buf);
        }

        //
        // TLA to code page table
        //
        // TLA reference: http://mirrors.slackware.com/unicode.org/Public/MAPPINGS/VENDORS/MICSFT/WindowsBestFit/bestfit932.txt
        public static int LangToCP(string tlaLang)
        {
            // Matching is case-insensitive, so "JPN" maps to 932. Any unknown code falls back to
            // 1252, and a null code throws.
            switch (tlaLang.ToLower())
            {
                case "cht": return 950;     // Chinese Traditional
                case "chs": return 936;     // Chinese Simplified
                case "chg": return 936;     

                case "csy": return 1250;    // Czech
                case "dan": return 1252;    // Danish

                case "enu": return 1252;    // US English

                case "fin": return 1250;    // Finnish
                case "fra": return 1252;    // French
                case "deu": return 1252;    // German
                case "hun": return 1250;    // Hungarian
                case "ita": return 1252;    // Italian
                case "jpn": return 932;     // Japanese
                case "kor": return 949;     // Korean
                case "plk": return 1250;    // Polish
                case "ptg": return 1252;    // Portuguese
                case "rus": return 1251;    // Russian
                case "esp": return 1252;    // Spanish
                case "swe": return 1252;    // Swedish
                case "svn": return 1250;    // Slovenian
                default: 
                    return 1252;
            }
        }
    }
    /////////////////////////////////////////////////////////////////////////////////////////////////////
    //
    // ALFDB Group 2 Table Type Handler (Table Defs, Translation)
    //
    //   Legend: u (unicode string)
    //           a (ascii string)
    //
    //  ROW:
    //      int     - row ID
    //      char    - flags (bit 1=deleted)
    //      char    - # of clusters (row size is 32 * #of clusters)
    //  COL COUNT:  
    //      int     - column count
    //  COL SIZES:  
    //      int[]   - column data size of each column
    //  COLS:
    //      varies  - col = int (for def tables) + data
    //
    //  ROW >= 0 (record id, -1 = eof | end of data marker)
    //
    public abstract class AlfTableLoader2 : AlfTableLoader
    {
        protected AlfTableLoader2(int codePage) : base(codePage)
        {
        }

        /// <summary>
        /// Reads the 6-byte row header. A deleted row (flag bit 0 set) produces no element, and its
        /// body is not read.
        /// </summary>
        private void ProcessGenericRecord(BinaryReader input, XmlNode node)
        {
            long rowStartPos = input.BaseStream.Position;
            int rowId = input.ReadInt32();
            byte flags = input.ReadByte();
            byte clusterCount = input.ReadByte();

            if ((flags & 1) == 0)       // Not a deleted record
            {
                XmlNode subNode = XmlUtil.AddElement(node, "record", "");
                XmlUtil.AddAttribute(subNode, "rid", rowId.ToString());
                XmlUtil.AddAttribute(subNode, "flags", flags.ToString());

                int colCount = input.ReadInt32();
                // Each column size is a 4-byte int, so the count may not exceed the remaining
                // bytes divided by 4.
                if (colCount < 0 || colCount > (input.BaseStream.Length - input.BaseStream.Position) / sizeof(int))
                {
                    throw new InvalidDataException("Invalid column count in record " + rowId + ".");
                }
                int[] intColSize = new int[colCount];
                for (int i = 0; i < colCount; i++)
                {
                    intColSize[i] = input.ReadInt32();
                }
                
                ProcessRecord(input, intColSize, subNode);
            }

            long curPos = input.BaseStream.Position;
            // A row always spans clusterCount * 32 bytes, so a row at offset 12 with 3 clusters
            // ends at 108. Seeking there makes the loop independent of how many bytes
            // ProcessRecord consumed.
            long nextRowPos = rowStartPos + clusterCount * 32;
            if (nextRowPos != curPos)
            {
                input.BaseStream.Seek(nextRowPos, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Implementations read their fields starting right after the column size list, take each
        /// field's length from intColSize, and add the fields under the given record node.
        /// </summary>
        protected abstract void ProcessRecord(BinaryReader input, int[] intColSize, XmlNode node);

        public XmlDocument Load(string strInFileName)
        {
            XmlDocument doc = XmlUtil.Parse(@"<file/>");
            XmlNode fileNode = doc.DocumentElement;
            XmlUtil.AddAttribute(fileNode, "path", strInFileName);

            // A missing file yields a document that holds only the path attribute.
            if (File.Exists(strInFileName))
            {
                FileStream inStream = new FileStream(strInFileName, FileMode.Open, FileAccess.Read);
                BinaryReader input = new BinaryReader(inStream);

                // Each header int is read only if bytes remain, so a truncated header omits the
                // later attributes instead of throwing.
                if (input.BaseStream.Position < input.BaseStream.Length)
                {
                    int intVersion = input.ReadInt32();
                    XmlUtil.AddAttribute(fileNode, "version", intVersion.ToString());
                }
                if (input.BaseStream.Position < input.BaseStream.Length)
                {
                    int recordCount = input.ReadInt32();
                    XmlUtil.AddAttribute(fileNode, "recordCount", recordCount.ToString());
                }
                if (input.BaseStream.Position < input.BaseStream.Length)
                {
                    int lastIndex = input.ReadInt32();
                    XmlUtil.AddAttribute(fileNode, "lastIndex", lastIndex.ToString());
                }

                // Every remaining byte is treated as part of a row, and the loop ends once a row's
                // seek reaches the end of the stream.
                while (input.BaseStream.Position < input.BaseStream.Length)
                {
                    ProcessGenericRecord(input, fileNode);
                }
            }

            return doc;
        }
    }
}
