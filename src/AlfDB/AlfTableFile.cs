/*
 * Holds a file name plus column and row lists for an alfdb table, and opens that file to read its
 * header.
 */
using System.IO;
using System.Collections;
using Connectivity.Library.Common.XML;

namespace Connectivity.Library.Common.AlfDB
{
    //
    // ALFDB file handler
    //
    public class AlfTableFile
    {
        string m_strFilename;
        private FileStream m_inStream;
        private BinaryReader m_input;
        
        public ArrayList m_cols;
        public ArrayList m_rows;

        private int m_intVersion;
        private int m_intRecordCount;
        private int m_intLastIndex;

        public AlfTableFile(string strFilename)
        {
            m_strFilename = strFilename;

            m_cols = new ArrayList();
            m_rows = new ArrayList();
        }

        private void OpenFile()
        {
            // The header is three 4-byte ints read in order: version, record count and last index.
            // This is the same header that AlfTableLoader2.Load turns into XML attributes.
            m_inStream = new FileStream(m_strFilename, FileMode.Open, FileAccess.Read);
            m_input = new BinaryReader(m_inStream);

            m_intVersion = m_input.ReadInt32();
            m_intRecordCount = m_input.ReadInt32();
            m_intLastIndex = m_input.ReadInt32();
        }
    }
}
