using System;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    public class TemplateResourceDeltaGen : AspectDeltaGenerator
    {
        public TemplateResourceDeltaGen(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed)
            : base("TemplateResources", "TemplateResDelta", original, changed)
        {
        }

        public override void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator)
        {
        }
    }
}
