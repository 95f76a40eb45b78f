/*
 * Opens a database file read-only and builds a case-insensitive index from table name to byte
 * offset, using a trailer at the end of the file. The indexer then seeks to a table's offset and
 * wraps its header and compressed bytes in a CompressedData. One stream and reader stay open and
 * are shared by every lookup, because each lookup seeks and then reads, so lookups must not
 * overlap.
 */
using System.Collections;
using System.IO;

namespace Connectivity.Library.Common.AlfDB;

public class CompressedDataFile
{
    private string m_strFilename;
    private FileStream m_inStream;
    private BinaryReader m_input;
    private Hashtable m_fileOffset;

    public CompressedDataFile(string strFilename)
    {
        m_strFilename = strFilename;
        OpenFile();
        BuildIndex();
    }

    /// <summary>
    /// Each byte becomes the char with the same code, and the string ends at the first zero byte,
    /// so bytes 65,66,0,67 give "AB".
    /// </summary>
    private static string BytesToString(byte[] buf)
    {
        var s = "";
        for (var i = 0; i < buf.Length; i++)
        {
            // zero terminated strings
            // return if termination found
            if (buf[i] == 0)
                return s;
            s += (char)buf[i];
        }

        return s;
    }

    private void OpenFile()
    {
        m_inStream = new FileStream(m_strFilename, FileMode.Open, FileAccess.Read);
        m_input = new BinaryReader(m_inStream);
    }

    private void BuildIndex()
    {
        m_fileOffset = new Hashtable();

        // read index offset
        m_inStream.Seek(-1 * (sizeof(int) + sizeof(long)), SeekOrigin.End);
        // The trailer is the last 12 bytes: the table count, then the offset of the index as a
        // 32-bit value.
        var intTableCount = m_input.ReadInt32();
        long lngIndexOffset = m_input.ReadInt32();

        // seek to index
        m_inStream.Seek(lngIndexOffset, SeekOrigin.Begin);
        var pos = m_inStream.Position;
        // process index
        for (var i = 0; i < intTableCount; i++)
        {
            long lngOffset = m_input.ReadInt32();
            var intNameLen = m_input.ReadInt32();
            var strName = BytesToString(m_input.ReadBytes(intNameLen));
            // Names are lowercased so the indexer can match any case, and Hashtable.Add throws on
            // two names that differ only in case, which aborts the constructor.
            m_fileOffset.Add(strName.ToLower(), lngOffset);
        }
    }

    public int Count => m_fileOffset.Count;

    public CompressedData this[string strKey]
    {
        get
        {
            // An unknown name yields null, and unboxing null to long throws.
            var lngOffset = (long)m_fileOffset[strKey.ToLower()];

            m_inStream.Seek(lngOffset, SeekOrigin.Begin);
            // Each table starts with three 32-bit values (original size, stored size, checksum),
            // and the stored size says how many bytes follow.
            var intOriginalSize = m_input.ReadInt32();
            var intSize = m_input.ReadInt32();
            var intCheckSum = m_input.ReadInt32();
            var buf = m_input.ReadBytes(intSize);

            return new CompressedData(intCheckSum, intSize, intOriginalSize, buf);
        }
    }
}
