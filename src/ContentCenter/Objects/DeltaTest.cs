/*
 * Runs the delta regression test twice through DeltaTester, once for each aspect generator, with
 * both generators built from the same pair of newly constructed PackageObjectType instances.
 */
namespace Connectivity.Library.Common.ContentCenter.Objects
{
	/// <summary>
	/// Summary description for DeltaTest.
	/// </summary>
	public class DeltaTest
	{
		public DeltaTest()
		{
		}

        public void RunBaseTest()
        {            
            Connectivity.Library.Common.ContentCenter.Objects.ContentPackage.PackageObjectType resourcesA = new Connectivity.Library.Common.ContentCenter.Objects.ContentPackage.PackageObjectType();
            Connectivity.Library.Common.ContentCenter.Objects.ContentPackage.PackageObjectType resourcesB = new Connectivity.Library.Common.ContentCenter.Objects.ContentPackage.PackageObjectType();  
            Connectivity.Library.Common.ContentCenter.Objects.DeltaTester tester = new Connectivity.Library.Common.ContentCenter.Objects.DeltaTester();
            // Each generator supplies the aspect tag and the ambiguous node IDs that Test uses.
            // The test name selects which numbered input files are read.
            FamResourceDeltaGen deltaGen = new FamResourceDeltaGen(resourcesA, resourcesB);
            tester.Test("old_FamilyResources", deltaGen);

            NewFamilyStringsDeltaGen deltaGen2 = new NewFamilyStringsDeltaGen(resourcesA, resourcesB);
            tester.Test("FamilyStrings", deltaGen2);

        }

	}
}
