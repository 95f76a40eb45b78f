using System;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    public class TemplateParametersDeltaGen : AspectDeltaGenerator
    {
        public TemplateParametersDeltaGen(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed)
            : base("TemplateParameters", "TemplateParamDelta", original, changed)
        {
        }

        public override void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator)
        {
        }
    }
}
