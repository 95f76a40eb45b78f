using System;
using System.Xml;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    public class ColumnToTemplateDeltaGenerator : AspectDeltaGenerator
    {
        public ColumnToTemplateDeltaGenerator(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed, XmlDocument originalDoc, XmlDocument changedDoc)
            : base("NewFamilyXML", "NewCol2TempDelta", original, changed)
        {
        }

        public override void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator)
        {
        }
    }
}
