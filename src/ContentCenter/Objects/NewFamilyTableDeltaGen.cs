using System.Xml;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    /// <summary>
    /// Deltas of the family table in the NewFamilyXML document (its FamilyTable element), kept in
    /// NewFamilyTableDelta. Columns and the cells of a row are matched by ColumnId, rows by RowId.
    /// </summary>
    public class NewFamilyTableDeltaGen : NewFamilyXMLDeltaGen
    {
        internal const string PartName = "FamilyTable";

        public NewFamilyTableDeltaGen(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed, XmlDocument originalDoc, XmlDocument changedDoc)
            : base("NewFamilyTableDelta", PartName, original, changed, originalDoc, changedDoc)
        {
        }

        public override void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator)
        {
            toGenerator.AddNodeIdentifier("Column", new XMLNodeIdentifier("ColumnId"));
            toGenerator.AddNodeIdentifier("Row", new XMLNodeIdentifier("RowId"));
            toGenerator.AddNodeIdentifier("Cell", new XMLNodeIdentifier("ColumnId"));
        }
    }
}
