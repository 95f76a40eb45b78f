/*
 * Turns each delta-text record into a fileName attribute plus one "delta" child element per entry
 * in the record's embedded array. The base loader supplies each record's column sizes. The array
 * blob is parsed from its own memory stream, so a bad blob cannot move the outer reader past the
 * record.
 */
using System.IO;
using Connectivity.Library.Common.XML;
using System.Xml;
namespace Connectivity.Library.Common.AlfDB;

public class DeltaTextTable : AlfTableLoader2
{
    public DeltaTextTable(int codePage) : base(codePage)
    {
    }

    private void ProcessDeltaArray(byte[] buffer, XmlNode node)
    {
        var reader = new BinaryReader(new MemoryStream(buffer));

        // read looks like a version
        reader.ReadInt32();
        var intRecordCount = reader.ReadInt32();
        // All per-entry size rows are read first, since the blob holds a count, then count rows of
        // four sizes, and only then the entry data.
        var arrayColumns = new int[intRecordCount, 4];
        for (var i = 0; i < intRecordCount; i++)
            for (var j = 0; j < 4; j++)
                arrayColumns[i, j] = reader.ReadInt32();

        for (var i = 0; i < intRecordCount; i++)
        {
            var xmlDelta = node.AddElement("delta", "");

            // An id column is read only when its size is exactly 4, otherwise it reports 0 and
            // consumes nothing; sizes {4,0,4,7} read id, skip rowId, read colId, then take 7 bytes
            // for value.
            var id = arrayColumns[i, 0] == 4 ? reader.ReadInt32() : 0;
            var rowId = arrayColumns[i, 1] == 4 ? reader.ReadInt32() : 0;
            var colId = arrayColumns[i, 2] == 4 ? reader.ReadInt32() : 0;
            var value = BytesToString(reader.ReadBytes(arrayColumns[i, 3]));
            xmlDelta.AddAttribute("arrayRecordId", id.ToString());
            xmlDelta.AddAttribute("rowId", rowId.ToString());
            xmlDelta.AddAttribute("colId", colId.ToString());
            xmlDelta.AddAttribute("value", value);
        }
    }

    protected override void ProcessRecord(BinaryReader input, int[] intColSize, XmlNode node)
    {
        // Column 0 holds the file name, and column 1 gives the byte length of the delta blob.
        var fileName = BytesToString(input.ReadBytes(intColSize[0]));
        node.AddAttribute("fileName", fileName);
        var fileData = input.ReadBytes(intColSize[1]);
        ProcessDeltaArray(fileData, node);
    }
}
