/*
 * Builds a server in a temporary folder and uses it to test sign-in, package marshalling and
 * aspect retrieval. ServerFolder writes one subfolder per library holding library.xml and one XML
 * file per family that contains a serialized proxy package followed by raw member rows. SignIn
 * then names that folder as the host in the static sign-in state. Each test class owns one
 * ServerFolder and deletes it in Dispose, and tests must create libraries and families before
 * signing in and searching.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using CCServerProxies.Security;
using Connectivity.Library.Common.ContentCenter.Objects;
using Connectivity.Library.Common.ContentCenter.Objects.ContentPackage;
using Xunit;

namespace Connectivity.Library.Common.Tests
{
    /// <summary>
    /// Server data in a temp folder, written as a person would write it (see stubs/CCServerProxies),
    /// and the sign-in that names it as the remote host.
    /// </summary>
    internal sealed class ServerFolder : IDisposable
    {
        /// <summary>
        /// Every instance gets its own folder under the temp path, so data from one test never
        /// reaches another.
        /// </summary>
        public readonly string Host = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ccserver-" + Guid.NewGuid())).FullName;

        /// <summary>
        /// inner is inserted unescaped as the content of the Library element.
        /// </summary>
        public void Library(string name, int id, Guid guid, string inner = "", int dataVersion = 0)
        {
            Directory.CreateDirectory(Path.Combine(Host, name));
            File.WriteAllText(Path.Combine(Host, name, "library.xml"), $"<Library id='{id}' guid='{guid}' dataVersion='{dataVersion}'>{inner}</Library>");
        }

        /// <summary>
        /// Builds one Attribute element, for use as inner content of a library.
        /// </summary>
        public static string Attr(string name, string value) => $"<Attribute name='{name}' value='{value}'/>";

        /// <summary>
        /// The family file name is the family GUID plus ".xml" inside the library's folder, so
        /// Library must have created that folder first.
        /// </summary>
        public void Family(string library, Guid family, string category, string members, Package package = null, int dataVersion = 0)
        {
            using (XmlWriter w = XmlWriter.Create(Path.Combine(Host, library, family + ".xml")))
            {
                w.WriteStartElement("Family");
                w.WriteAttributeString("category", category);
                w.WriteAttributeString("dataVersion", dataVersion.ToString());
                // The package is converted to the proxy type first, because the serializer is
                // built for CCServerProxies.Content.Package; without a package, a bare
                // FamilyPackage for the family is used.
                new XmlSerializer(typeof(CCServerProxies.Content.Package)).Serialize(w, PackageMarshaler.ToProxyObject(package ?? FamilyPackage(family)));
                // WriteRaw copies the member rows as given, so they must already be well-formed
                // XML.
                w.WriteRaw(members);
                w.WriteEndElement();
            }
        }

        /// <summary>A family package as the library builds one: a Family object type with XML packets (aspect, index, data).</summary>
        public static Package FamilyPackage(Guid family, params string[] aspectIndexXml)
        {
            Package package = new Package();
            PackageObject obj = package.AddObject();
            obj.Object_ID = family.ToString();
            PackageObjectType type = obj.AddObjectType();
            type.TypeName = LibraryUtils.FamilyType;
            type.TypeNamespace = LibraryUtils.LIBRARY_URI;
            // Every call gives the type a fresh revision.
            type.TypeRevision = Guid.NewGuid();
            for (int i = 0; i < aspectIndexXml.Length; i += 3)
            {
                type.AddPacket(aspectIndexXml[i], LibraryUtils.LIBRARY_URI, aspectIndexXml[i + 1]).Data.SetXMLString(aspectIndexXml[i + 2]);
            }
            return package;
        }

        public SecurityContext SignIn(SecurityContext.AccessOptionEnum access = SecurityContext.AccessOptionEnum.AccessOption_Desktop)
        {
            // Reading TestHost.App runs its initializer, which hands the host to the library
            // before sign-in needs it.
            Assert.NotNull(TestHost.App);
            // User 1 signs in with this folder as the server host.
            SignInUtil.SetSecurityContext(1, "ticket", Host, "ann", "pw", "vault", access, true);
            return new SignInUtil().GetSecurityContext();
        }

        public void Dispose() => Directory.Delete(Host, true);
    }

    public class ServerProxiesTests : IDisposable
    {
        private readonly ServerFolder m_server = new ServerFolder();

        public void Dispose() => m_server.Dispose();

        [Fact]
        public void SignInHoldsTheContextOrAsksTheHostSignInCommand()
        {
            SignInUtil su = new SignInUtil();
            // SignIn returns the context that it just set, so the user ID is 1 and the utility
            // reports being signed in.
            Assert.Equal(1, m_server.SignIn().UserID);
            Assert.True(su.IsSignedIn());

            // Not signed in: the host's sign-in command is run, as the host's sign-in does.
            void HostSignIn(long userId) => TestHost.App.CommandManager.ControlDefinitions["LoginCmdIntName"] = new Inventor.ControlDefinition
            {
                OnExecute = () => SignInUtil.SetSecurityContext(userId, "t", userId < 0 ? "" : m_server.Host, "ann", "pw", "vault", SecurityContext.AccessOptionEnum.AccessOption_ADMS, true)
            };
            // User 0 with an empty host clears the sign-in; the quiet anonymous check then returns
            // false and does not start a sign-in.
            SignInUtil.SetSecurityContext(0, null, "", null, null, null, SecurityContext.AccessOptionEnum.AccessOption_Desktop, true);
            Assert.False(su.IsSignedInAsAnonymous_Quiet());
            // With no sign-in, GetSecurityContext runs the registered login command, whose
            // OnExecute sets the context to user 5.
            HostSignIn(5);
            Inventor.ControlDefinition login = TestHost.App.CommandManager.ControlDefinitions["LoginCmdIntName"];
            Assert.Equal(5, su.GetSecurityContext().UserID);
            // After the command has run, the test expects it to be left disabled.
            Assert.False(login.Enabled);

            SignInUtil.SetSecurityContext(0, null, "", null, null, null, SecurityContext.AccessOptionEnum.AccessOption_Desktop, true);
            // User 0 with a host counts as an anonymous sign-in, and the quiet and non-quiet
            // checks both report it.
            HostSignIn(0); // anonymous
            Assert.True(su.IsSignedInAsAnonymous());
            Assert.True(su.IsSignedInAsAnonymous_Quiet());
            Assert.Equal(0, su.GetAnonymousSecurityContext().UserID);

            SignInUtil.SetSecurityContext(0, null, "", null, null, null, SecurityContext.AccessOptionEnum.AccessOption_Desktop, true);
            HostSignIn(-1); // sign-in cancelled: no host given
            // An empty host set by the command leaves no sign-in, so there is no anonymous context
            // either.
            Assert.False(su.IsSignedIn());
            Assert.Null(su.GetAnonymousSecurityContext());
        }

        [Fact]
        public void PackageMarshalerRoundTripKeepsThePackage()
        {
            // Packets[1], the de-DE resources packet, gets deflated bytes and the Deflate flag, so
            // the round trip also carries compressed data. The second object and the relation add
            // objects and links beyond the family.
            Package package = ServerFolder.FamilyPackage(Guid.NewGuid(), "FamilyTable", null, "<Table/>", "FamilyResources", "de-DE", "<Res lang='de'/>");
            package.Objects[0].ObjectTypes[0].Packets[1].Data.Value = Utilities.CompressUtil.DeflateBuffer(new byte[] { 1, 2, 3 });
            package.Objects[0].ObjectTypes[0].Packets[1].Data.Compression = DataCompressionMethods.CompressionMethodDeflate;
            PackageObject second = package.AddObject();
            second.Object_ID = "second";
            second.AddObjectType().TypeName = "Template";
            ObjectRelation relation = package.AddObjectRelation();
            relation.RelationName = "FamilyTemplate";
            relation.RelationNamespace = LibraryUtils.LIBRARY_URI;
            relation.Object_A = package.Objects[0].Object_ID;
            relation.Object_B = "second";

            Package back = PackageMarshaler.FromProxyObject(PackageMarshaler.ToProxyObject(package));

            // Comparing the saved XML text checks every field at once, including order.
            Assert.Equal(package.SaveToXml().OuterXml, back.SaveToXml().OuterXml);
        }

        [Fact]
        public void GetRequiredAspectsGathersTheFamilysAspectsFromTheServer()
        {
            Guid family = Guid.NewGuid();
            m_server.Library("Bolts", 1, Guid.NewGuid());
            // The stored family has FamilyTable, two FamilyResources packets and an Icon.
            m_server.Family("Bolts", family, "Fasteners", "", ServerFolder.FamilyPackage(family,
                "FamilyTable", null, "<Table/>", "FamilyResources", "en-US", "<Res lang='en'/>",
                "FamilyResources", "de-DE", "<Res lang='de'/>", "Icon", null, "<Icon/>"));
            SecurityContext sc = m_server.SignIn();
            string[] aspects = { "FamilyTable", "FamilyResources", "FamilyParameters" };

            // Only the requested aspects come back: Icon is left out, and FamilyParameters, which
            // is absent, adds nothing.
            DeltaUtils.GetRequiredAspects(sc, "Bolts", family, aspects, out Package package);

            PackageObjectType type = package.Objects[0].ObjectTypes[0];
            // A null index joins as "FamilyTable/"; packets keep the order in which they were
            // stored.
            Assert.Equal(new[] { "FamilyTable/", "FamilyResources/en-US", "FamilyResources/de-DE" }, type.Packets.Select(p => p.PacketAspect + "/" + p.PacketIndex));
            Assert.Equal("de", type.GetPacket("FamilyResources", LibraryUtils.LIBRARY_URI, "de-DE").Data.GetDataXML().DocumentElement.GetAttribute("lang"));
            DeltaUtils.GetRequiredAspects(sc, "Bolts", Guid.NewGuid(), aspects, out package);
            // For a family that the server lacks, the out package is null.
            Assert.Null(package);
        }
    }
}
