using System.Xml;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    /// <summary>
    /// Deltas of the parameters in the NewFamilyXML document: the whole document less the family table
    /// and the column-to-template values, which NewFamilyTableDeltaGen and ColumnToTemplateDeltaGenerator
    /// handle. Kept in NewFamilyParametersDelta. A Parameter is matched by the CategoryParameter of its
    /// CategoryParameterRef.
    /// </summary>
    public class NewFamilyParametersDeltaGen : NewFamilyXMLDeltaGen
    {
        public NewFamilyParametersDeltaGen(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed, XmlDocument originalDoc, XmlDocument changedDoc)
            : base("NewFamilyParametersDelta", null, original, changed, originalDoc, changedDoc)
        {
        }

        public override void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator)
        {
            toGenerator.AddNodeIdentifier(NewFamilyTableDeltaGen.PartName, new XMLNodeSkipper());
            toGenerator.AddNodeIdentifier(ColumnToTemplateDeltaGenerator.PartName, new XMLNodeSkipper());
            toGenerator.AddNodeIdentifier("Parameter", new XMLNodeIdentifier("CategoryParameterRef", "CategoryParameter"));
        }
    }
}
