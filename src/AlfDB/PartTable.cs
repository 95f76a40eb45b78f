/*
 * Maps one part record to child elements in the order the columns are stored, so the reads must
 * keep that order or every later field shifts. Text columns take their lengths from intColSize.
 * Integer columns always read 4 bytes.
 */
using System.IO;
using System.Xml;
using Connectivity.Library.Common.XML;

namespace Connectivity.Library.Common.AlfDB;

public class PartTable : AlfTableLoader2
{
    public PartTable(int codePage) : base(codePage)
    {
    }

    protected override void ProcessRecord(BinaryReader input, int[] intColSize, XmlNode node)
    {
        var standard = BytesToString(input.ReadBytes(intColSize[0]));
        node.AddElement("standard", standard);
        var partInfo = BytesToString(input.ReadBytes(intColSize[1]));
        node.AddElement("partInfo", partInfo);
        var desc = BytesToString(input.ReadBytes(intColSize[2]));
        node.AddElement("desc", desc);
        var recipe = BytesToString(input.ReadBytes(intColSize[3]));
        node.AddElement("recipe", recipe);
        var slide = BytesToString(input.ReadBytes(intColSize[4]));
        node.AddElement("slide", slide);
        var categoryIds = BytesToString(input.ReadBytes(intColSize[5]));
        node.AddElement("categoryIds", categoryIds);
        // Columns 6, 7 and 10 are integers read as 4 bytes without consulting intColSize, which is
        // why the text indexes jump from 5 to 8 and from 9 to 11.
        var tableKey = input.ReadInt32();
        node.AddElement("tableKey", tableKey.ToString());
        var flags = input.ReadInt32();
        node.AddElement("flags", flags.ToString());

        // The three lowest flag bits become separate booleans written as "True" or "False"; flags
        // 5 gives isMetric True, isFeature False and isUserPart True, and higher bits appear only
        // in the raw flags element.
        var isMetric = (flags & 1) != 0;
        node.AddElement("isMetric", isMetric.ToString());
        var isFeature = (flags & 2) != 0;
        node.AddElement("isFeature", isFeature.ToString());
        var isUserPart = (flags & 4) != 0;
        node.AddElement("isUserPart", isUserPart.ToString());

        var designation = BytesToString(input.ReadBytes(intColSize[8]));
        node.AddElement("designation", designation);
        var revisionLabel = BytesToString(input.ReadBytes(intColSize[9]));
        node.AddElement("revisionLabel", revisionLabel);
        var version = input.ReadInt32();
        node.AddElement("version", version.ToString());
        var type = BytesToString(input.ReadBytes(intColSize[11]));
        node.AddElement("type", type);
        var standardsOrg = BytesToString(input.ReadBytes(intColSize[12]));
        node.AddElement("standardsOrg", standardsOrg);
        // intColSize needs at least 14 entries, or this read throws IndexOutOfRangeException.
        var customManuf = BytesToString(input.ReadBytes(intColSize[13]));
        node.AddElement("customManuf", customManuf);
    }
}
