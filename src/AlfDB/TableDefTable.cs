/*
 * Turns a table-definition record into XML. The record's fixed fields become child elements. Its
 * last column holds a packed block that describes every table column, and each column in that
 * block is unpacked into one col element. ProcessRecord is called by the AlfTableLoader2 record
 * loop with the column sizes read from the row header. It hands the column block to ProcessColumns
 * as a separate byte buffer, so reads there cannot run into the next row.
 */
using System.Xml;
using System.IO;
using Connectivity.Library.Common.XML;

namespace Connectivity.Library.Common.AlfDB
{
    public class TableDefTable : AlfTableLoader2
    {
        public TableDefTable(int codePage) : base(codePage)
        {
        }
        /// <summary>
        /// The block holds a skipped leading int, then a column count, then a descriptor of 8 int
        /// sizes per column, then each column's data in descriptor order. Each descriptor slot
        /// gives the byte length of the matching field read below.
        /// </summary>
        private void ProcessColumns(byte[] buffer, XmlNode node)
        {
            using BinaryReader input = new(new MemoryStream(buffer));

            input.ReadInt32();
            int columnCount = input.ReadInt32();
            // Each descriptor takes 8 * 4 = 32 bytes, so with 100 bytes left at most 3 columns are
            // accepted. A negative or larger count is rejected before the array is allocated.
            if (columnCount < 0 || columnCount > (input.BaseStream.Length - input.BaseStream.Position) / (8 * sizeof(int)))
            {
                throw new InvalidDataException("Invalid column count in table definition.");
            }

            int[,] columns = new int[columnCount, 8];
            for (int i = 0; i < columnCount; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    columns[i, j] = input.ReadInt32();
                }
            }

            for (int i = 0; i < columnCount; i++)
            {
                XmlElement colNode = XmlUtil.AddElement(node, "col", "");

                // The record id is read as an int only when its size slot is exactly 4. Any other
                // size gives 0 and reads no bytes for that field, and the flags field below
                // follows the same rule.
                int recordId = (columns[i, 0] == 4) ? input.ReadInt32() : 0;
                XmlUtil.AddAttribute(colNode, "recordId", recordId.ToString());
                string name = BytesToString(input.ReadBytes(columns[i, 1]));
                XmlUtil.AddAttribute(colNode, "name", name);
                string desc = BytesToString(input.ReadBytes(columns[i, 2]));
                XmlUtil.AddAttribute(colNode, "desc", desc);
                string unit = BytesToString(input.ReadBytes(columns[i, 3]));
                XmlUtil.AddAttribute(colNode, "unit", unit);
                string formula = BytesToString(input.ReadBytes(columns[i, 4]));
                XmlUtil.AddAttribute(colNode, "formula", formula);
                string propName = BytesToString(input.ReadBytes(columns[i, 5]));
                XmlUtil.AddAttribute(colNode, "propertyName", propName);

                int cflags = (columns[i, 6] == 4) ? input.ReadInt32() : 0;
                XmlUtil.AddAttribute(colNode, "flags", cflags.ToString());
                // Bits 0-2 hold the type and bits 3-5 the class type, and the higher bits are
                // single flags. For example, 141 (0x8D) gives type 5, classType 1 and isInTable
                // True, with every other flag False.
                XmlUtil.AddAttribute(colNode, "type", (cflags & 0x07).ToString());
                XmlUtil.AddAttribute(colNode, "classType", ((cflags & 0x38) >> 3).ToString());
                XmlUtil.AddAttribute(colNode, "isFormula", ((cflags & 64) != 0).ToString());
                XmlUtil.AddAttribute(colNode, "isInTable", ((cflags & 128) != 0).ToString());
                XmlUtil.AddAttribute(colNode, "isControlFeature", ((cflags & 256) != 0).ToString());
                XmlUtil.AddAttribute(colNode, "isVisible", ((cflags & 512) != 0).ToString());
                XmlUtil.AddAttribute(colNode, "isGeometryParam", ((cflags & 1024) != 0).ToString());

                int dataSize = columns[i, 7];
                string controlFeatureProp = BytesToString(input.ReadBytes(dataSize));
                XmlUtil.AddAttribute(colNode, "controlledFeatureProperty", controlFeatureProp);
            }
        }
        /// <summary>
        /// Fields are read in stored order, so the order of these reads must match the file, and
        /// intColSize needs at least 7 entries. The two keys are always read as 4-byte ints,
        /// whatever intColSize[3] and intColSize[4] say.
        /// </summary>
        protected override void ProcessRecord(BinaryReader input, int[] intColSize, XmlNode node)
        {
            
            string valueTable = BytesToString(input.ReadBytes(intColSize[0]));
            XmlUtil.AddElement(node, "valueTable", valueTable);

            string connect = BytesToString(input.ReadBytes(intColSize[1]));
            XmlUtil.AddElement(node, "connect", connect);

            string exclude = BytesToString(input.ReadBytes(intColSize[2]));
            XmlUtil.AddElement(node, "exclude", exclude);

            int importTableKey = input.ReadInt32();
            XmlUtil.AddElement(node, "importTableKey", importTableKey.ToString());

            int partTableKey = input.ReadInt32();
            XmlUtil.AddElement(node, "partTableKey", partTableKey.ToString());

            string controlColumns = BytesToString(input.ReadBytes(intColSize[5]));
            XmlUtil.AddElement(node, "controlColumns", controlColumns);

            XmlNode cols = XmlUtil.AddElement(node, "cols", "");
            // ReadBytes returns fewer bytes if the stream ends early, so a short block reaches
            // ProcessColumns truncated rather than failing here.
            byte[] colBuff = input.ReadBytes(intColSize[6]);
            ProcessColumns(colBuff, cols);
        }
    }
}
