using System;
using System.Xml;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    public class NewFamilyTableDeltaGen : AspectDeltaGenerator
    {
        public NewFamilyTableDeltaGen(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed, XmlDocument originalDoc, XmlDocument changedDoc)
            : base("NewFamilyXML", "NewFamilyTableDelta", original, changed)
        {
        }

        public override void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator)
        {
        }
    }
}
