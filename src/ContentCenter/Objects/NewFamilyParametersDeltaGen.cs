using System;
using System.Xml;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    public class NewFamilyParametersDeltaGen : AspectDeltaGenerator
    {
        public NewFamilyParametersDeltaGen(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed, XmlDocument originalDoc, XmlDocument changedDoc)
            : base("NewFamilyXML", "NewFamilyParametersDelta", original, changed)
        {
        }

        public override void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator)
        {
        }
    }
}
