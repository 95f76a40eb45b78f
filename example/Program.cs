// The library used as its host uses it: this program plays the CAD host with the stand-ins under
// stubs/, signs in against a server data folder, runs a content search and shows the deltas
// between the server's and the user's copy of one family.
using System;
using System.Collections.Generic;
using CCServerProxies.Security;
using Connectivity.Library.Common.ContentCenter.Objects;
using Connectivity.Library.Common.ContentCenter.Objects.ContentPackage;

namespace Example
{
    internal static class Program
    {
        /// <summary>
        /// Namespace used for every GetPacket lookup on the server and user object types.
        /// </summary>
        private const string LibraryUri = "http://www.autodesk.com/msd/plm/schema/library";
        /// <summary>
        /// Family id read from both libraries, so the two packages describe the same family.
        /// </summary>
        private static readonly Guid Bolts = new Guid("6a1f0f52-9c1e-4d36-8f0b-1d6b3b2a0c11");
        /// <summary>
        /// Maps library ids to names and is handed to SetQuery each time Search runs.
        /// </summary>
        private static readonly Dictionary<string, string> Libraries = new Dictionary<string, string>
        {
            { "3c6e2a40-1b7d-4f0e-9a55-2f4d8e61b001", "Standard" },
            { "3c6e2a40-1b7d-4f0e-9a55-2f4d8e61b002", "User" },
        };

        private static int Main(string[] args)
        {
            // Exit codes are 2 for a wrong argument count, 1 for a failed sign-in and 0 otherwise.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example.exe <server data folder>");
                return 2;
            }

            // The host hands its application to the library and wires its sign-in command and its
            // content query to the library.
            Inventor.Application app = new Inventor.Application();
            InvAppWrapper.Activate(app);
            // The lambda reads args[0] only when the command executes, so the folder given on the
            // command line goes to SetSecurityContext then.
            app.CommandManager.ControlDefinitions["LoginCmdIntName"] = new Inventor.ControlDefinition
            {
                OnExecute = () => SignInUtil.SetSecurityContext(1, "ticket", args[0], "designer", "", "", SecurityContext.AccessOptionEnum.AccessOption_Desktop, true)
            };
            // Search answers content queries and returns an empty string when the query cannot be
            // set or the search fails.
            app.ContentCenter.QueryHandler = Search;

            // These registrations come before this call, and a null context ends the run with exit
            // code 1.
            SecurityContext sc = new SignInUtil().GetSecurityContext();
            if (sc == null)
            {
                Console.Error.WriteLine("sign-in failed");
                return 1;
            }

            Console.WriteLine("Search: bolts of 8 mm and more");
            // The query returns the library and the member internal name for every member in the
            // Bolts category whose parameter referenced as D is at least 8. The escaped &gt; turns
            // the operator into >=.
            Console.WriteLine(new APIQueryUtil().DoQuery(app,
                "<ContentQuery><Return Type='kLibraryObject'><Property Name='Library' ReturnAs='Library'/></Return>"
                + "<Return Type='kFamilyMemberObject'><Property Name='InternalName' ReturnAs='Member'/></Return>"
                + "<Constraint Type='kCategoryObject' Operator='=' InternalName='Bolts'/>"
                + "<Constraint Type='kCategoryParameterObject' InternalName='5e0f6d7a-2c3b-4a19-8d7e-0b1c2d3e4f50' Operator='&gt;=' ReferencedAs='D'>"
                + "<Property Name='Value' Value='8'/></Constraint></ContentQuery>"));

            // Both copies are fetched and compared with exactly these two aspects.
            string[] aspects = { "NewFamilyXML", "FamilyStrings" };
            DeltaUtils.GetRequiredAspects(sc, "Standard", Bolts, aspects, out Package server);
            DeltaUtils.GetRequiredAspects(sc, "User", Bolts, aspects, out Package user);
            // A false result means the user's copy has no changes, so the program stops with 0.
            if (!DeltaUtils.GenerateNewDeltas(server, user))
            {
                Console.WriteLine("The user's copy has no changes.");
                return 0;
            }

            // The user's changes, carried to the server's copy and applied there.
            PackageObjectType serverType = server.Objects[0].ObjectTypes[0];
            PackageObjectType userType = user.Objects[0].ObjectTypes[0];
            foreach (string deltaAspect in DeltaUtils.m_NewDeltaAspects)
            {
                // Delta aspects with no packet in the user's type are skipped.
                PackagePacket delta = userType.GetPacket(deltaAspect, LibraryUri);
                if (delta != null)
                {
                    Console.WriteLine("Changed (" + deltaAspect + "): " + delta.Data.GetXMLString());
                    DeltaUtils.PopulateWithOtherFamilyAspects(userType, deltaAspect, serverType);
                }
            }
            foreach (string aspect in aspects)
            {
                DeltaUtils.ApplyDeltas(server, aspect);
                // This is a plain string comparison, so any difference in whitespace or attribute
                // order also shows as a difference.
                bool same = serverType.GetPacket(aspect, LibraryUri).Data.GetXMLString() == userType.GetPacket(aspect, LibraryUri).Data.GetXMLString();
                Console.WriteLine(aspect + " after the deltas: " + (same ? "as the user's copy" : "differs from the user's copy"));
            }
            return 0;
        }

        private static string Search(string queryXml)
        {
            SearchUtility search = new SearchUtility();
            // Because || short-circuits, no search runs when SetQuery fails. Each call gets its
            // security context from a new SignInUtil.
            if (!search.SetQuery(queryXml, Libraries) || !search.Search(new SignInUtil().GetSecurityContext(), InvAppWrapper.CCLanguage, true))
            {
                return string.Empty;
            }
            return search.GetResult();
        }
    }
}
