using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Connectivity.Library.Common.Tests
{
    /// <summary>
    /// Writes alfdb table files, their packed blocks and compressed data files in the byte layout
    /// the AlfDB loaders read. A field given as an int takes 4 bytes, a byte 1, a string its code
    /// page 1252 bytes, a byte[] itself.
    /// </summary>
    internal static class AlfTableWriter
    {
        private static byte[] Field(object v) => v switch
        {
            int i => BitConverter.GetBytes(i),
            byte b => new[] { b },
            string s => Encoding.GetEncoding(1252).GetBytes(s),
            _ => (byte[])v
        };

        /// <summary>The given ints, every record's field sizes, then every record's fields.</summary>
        private static byte[] Packed(int[] head, object[][] records)
        {
            var fields = records.Select(r => r.Select(Field).ToArray()).ToArray();
            return head.Concat(fields.SelectMany(r => r.Select(f => f.Length)))
                .SelectMany(BitConverter.GetBytes).Concat(fields.SelectMany(r => r.SelectMany(f => f))).ToArray();
        }

        /// <summary>A block inside a column: a leading int, the record count, sizes, fields.</summary>
        public static byte[] Blob(params object[][] records) => Packed(new[] { 1, records.Length }, records);

        /// <summary>
        /// Header (version 1, record count, last index), then each row: id, flags, cluster count,
        /// column count, column sizes, columns, padded to whole 32-byte clusters.
        /// </summary>
        public static void Write(string path, params (int rid, byte flags, object[] cols)[] rows)
        {
            using var w = new BinaryWriter(File.Create(path));
            w.Write(1); w.Write(rows.Length); w.Write(rows.Max(r => r.rid));
            foreach (var (rid, flags, cols) in rows)
            {
                byte[] body = Packed(new[] { cols.Length }, new[] { cols });
                int clusters = (6 + body.Length + 31) / 32;
                w.Write(rid); w.Write(flags); w.Write((byte)clusters);
                w.Write(body); w.Write(new byte[clusters * 32 - 6 - body.Length]);
            }
        }

        /// <summary>
        /// Entries (original size, stored size, checksum, stored bytes), then the index (offset,
        /// name length, name per entry), then the entry count and the index offset as a long.
        /// </summary>
        public static void WriteData(string path, params (string name, int size, int crc, byte[] data)[] entries)
        {
            using var w = new BinaryWriter(File.Create(path));
            var offsets = entries.Select(e =>
            {
                int at = (int)w.BaseStream.Position;
                w.Write(e.size); w.Write(e.data.Length); w.Write(e.crc); w.Write(e.data);
                return at;
            }).ToArray();
            long index = w.BaseStream.Position;
            for (int i = 0; i < entries.Length; i++)
            {
                w.Write(offsets[i]); w.Write(entries[i].name.Length); w.Write(Field(entries[i].name));
            }
            w.Write(entries.Length); w.Write(index);
        }
    }
}
