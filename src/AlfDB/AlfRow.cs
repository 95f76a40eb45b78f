/*
 * Models a row of an alfdb table and its typed columns. Scan notes where a row and its column area
 * begin, then jumps to the next row using the cluster count. Read returns to the column area and
 * hands each column's bytes to the matching AlfColumn, skipping columns that have none. The row
 * layout matches the one AlfTableLoader2 reads.
 */
using System.IO;
using System.Collections;

namespace Connectivity.Library.Common.AlfDB
{
    public abstract class AlfColumn
    {
        private string m_name;
        public AlfColumn(string name)
        {
            m_name = name;
        }
        public abstract void Read(BinaryReader input, long size);
    }

    public class AlfRow
    {
        private long m_lngStartPos;
        private long m_lngStartColPos;
        private int m_intRID;
        private byte m_bytFlags;
        private byte m_bytClusters;
        /// <summary>
        /// The header is a 4-byte id, a flag byte and a cluster-count byte. A row occupies
        /// clusterCount * 32 bytes, so a row at offset 12 with 2 clusters is followed by one at
        /// offset 76.
        /// </summary>
        private void Scan(BinaryReader input)
        {
            m_lngStartPos = input.BaseStream.Position;
            m_intRID = input.ReadInt32();
            m_bytFlags = input.ReadByte();
            m_bytClusters = input.ReadByte();
            m_lngStartColPos = input.BaseStream.Position;

            long nextRowPos = m_lngStartPos + m_bytClusters * 32;
            if (nextRowPos != m_lngStartColPos)
            {
                input.BaseStream.Seek(nextRowPos, SeekOrigin.Begin);
            }
        }

        private void Read(BinaryReader input, ArrayList columns)
        {
            // Seeks back to the column area saved by Scan, because Scan left the stream at the
            // next row.
            if (input.BaseStream.Position != m_lngStartColPos)
            {
                input.BaseStream.Seek(m_lngStartColPos, SeekOrigin.Begin);
            }

            int colCount = input.ReadInt32();
            // Each size is a 4-byte int, so the count cannot exceed the remaining bytes divided by
            // 4.
            if (colCount < 0 || colCount > (input.BaseStream.Length - input.BaseStream.Position) / sizeof(int))
            {
                throw new InvalidDataException("Invalid column count in row " + m_intRID + ".");
            }
            long[] colSize = new long[colCount];
            for(int i=0; i<colCount; i++)
            {
                colSize[i] = input.ReadInt32();
            }
            
            // columns is indexed by position and must hold at least colCount entries. A null entry
            // means that column is skipped by its stored size.
            for (int i=0; i<colCount; i++)
            {
                AlfColumn col = (AlfColumn)columns[i];
                if (col != null)
                {
                    col.Read(input, colSize[i]);
                }
                else
                {
                    // Seek to the next column
                    input.BaseStream.Seek(colSize[i], SeekOrigin.Current);
                }
            }
        }
    }
}
