/*
 * Checks the library utilities against a ServerFolder fixture that each test fills with libraries,
 * attributes and families before signing in. The tests read search index settings, update and
 * migration state, family package versions and zip round trips through LibraryUtils. A SignInUtil
 * created after sign-in is passed to the calls that read the server. One test signs out part way
 * through to check the answer when no server is connected.
 */
using System;
using System.IO;
using System.Text;
using CCServerProxies.Content;
using CCServerProxies.Security;
using Connectivity.Core.Exceptions;
using Connectivity.Library.Common.ContentCenter.Objects;
using Connectivity.Library.Common.Utilities;
using Xunit;
using Package = Connectivity.Library.Common.ContentCenter.Objects.ContentPackage.Package;
using static Connectivity.Library.Common.Tests.ServerFolder;

namespace Connectivity.Library.Common.Tests
{
    public class LibraryUtilsTests : IDisposable
    {
        /// <summary>
        /// A fresh fixture per test, disposed by Dispose after each test, so libraries from one
        /// test are not seen by another.
        /// </summary>
        private readonly ServerFolder m_server = new ServerFolder();

        public void Dispose() => m_server.Dispose();

        [Fact]
        public void SearchIndexSettingsAreReadFromAndSetInTheLibraryAttributes()
        {
            Assert.False(LibraryUtils.SupportsLibrarySearchIndexGeneration("7c4b738e-bdd6-4b6b-8700-5bf288a284c0")); // a standard library
            Assert.True(LibraryUtils.SupportsLibrarySearchIndexGeneration("8d24ac1f-7b83-45c7-8174-f5f0bfde3674")); // the content collection
            Guid all = Guid.NewGuid(), listed = Guid.NewGuid();
            m_server.Library("All", 1, all, Attr("ExtSearchIdxGenerate", "1"));
            m_server.Library("Listed", 2, listed, Attr("ExtSearchIdxGenerate", "2") + Attr("ExtSearchIdxColsIndex", "1")
                + Attr("ExtSearchIdxCols_0", "ab") + Attr("ExtSearchIdxCols_1", "cd") + Attr("ExtSearchIdxUpdateStatus", "0"));
            m_server.SignIn();
            SignInUtil su = new SignInUtil();

            Assert.True(LibraryUtils.SupportsLibrarySearchIndexGeneration(listed.ToString()));
            // Generate set to 1 yields the ALL_COLUMNS_IDS marker; an unknown library yields an
            // empty string.
            Assert.Equal("ALL_COLUMNS_IDS", LibraryUtils.GetColumnsIDsForSearchIndex(all.ToString(), su));
            // The listed columns ab and cd come back upper-cased and joined by a semicolon.
            Assert.Equal("AB;CD", LibraryUtils.GetColumnsIDsForSearchIndex(listed.ToString(), su));
            Assert.Equal("", LibraryUtils.GetColumnsIDsForSearchIndex(Guid.NewGuid().ToString(), su));
            // Update status 0 means an update is due; setting it once clears that, so the second
            // check is false.
            Assert.True(LibraryUtils.NeedSearchIndexToBeUpdated(listed.ToString(), su));
            Assert.True(LibraryUtils.SetSearchIndexToBeUpdated(listed.ToString(), su));
            Assert.False(LibraryUtils.NeedSearchIndexToBeUpdated(listed.ToString(), su));
            Assert.False(LibraryUtils.SetSearchIndexToBeUpdated(all.ToString(), su)); // no update status to set
        }

        [Fact]
        public void LibraryUpdatesFollowTheServerState()
        {
            // An up-to-date library reports this host version below, as 27.1.2.345.
            TestHost.App.SoftwareVersion = new Inventor.SoftwareVersion { Major = 27, Minor = 1, ServicePack = 2, BuildIdentifier = 345 };
            Guid upToDate = Guid.NewGuid(), old = Guid.NewGuid(), dirty = Guid.NewGuid(), broken = Guid.NewGuid();
            Guid healthy = Guid.NewGuid(), sick = Guid.NewGuid();
            string Dirty(Guid family) => $"<DirtyFamily>{family}</DirtyFamily>";
            m_server.Library("UpToDate", 1, upToDate);
            // Old and its family carry different numbers, 41 and 40, which is what makes Old need
            // an update.
            m_server.Library("Old", 2, old, "", 41);
            m_server.Family("Old", Guid.NewGuid(), "Bolts", "", null, 40);
            m_server.Library("Dirty", 3, dirty, Dirty(healthy) + Dirty(sick));
            m_server.Family("Dirty", healthy, "Bolts", "");
            m_server.Family("Dirty", sick, "Bolts", "", FamilyPackage(sick, "HealthStatus", null, "<HealthStatus Value='FFFF'/>"));
            m_server.Library("Broken", 4, broken, Dirty(sick));
            m_server.Family("Broken", sick, "Bolts", "", FamilyPackage(sick, "HealthStatus", null, "<HealthStatus Value='FFFF'/>"));
            SecurityContext sc = m_server.SignIn();
            SignInUtil su = new SignInUtil();

            // Dirty lists a healthy family next to the one with a health status set and needs an
            // update; Broken lists only the latter and needs none; an unknown library gives 0.
            Assert.Equal(0, LibraryUtils.LibraryNeedsUpdate(upToDate.ToString(), su));
            Assert.Equal(1, LibraryUtils.LibraryNeedsUpdate(old.ToString(), su));
            Assert.Equal(1, LibraryUtils.LibraryNeedsUpdate(dirty.ToString(), su));
            Assert.Equal(0, LibraryUtils.LibraryNeedsUpdate(broken.ToString(), su)); // only families in error are dirty
            Assert.Equal(0, LibraryUtils.LibraryNeedsUpdate(Guid.NewGuid().ToString(), su));

            // an up-to-date library without a status was set to the current version
            Assert.True(LibraryUtils.GetLibraryVersion(ContentServiceMethods.GetLibraryInfo(sc, "UpToDate"), out int major, out int minor, out int sp, out int build));
            Assert.Equal("27.1.2.345", $"{major}.{minor}.{sp}.{build}");
            Assert.True(LibraryUtils.IsLibraryMigrated(ContentServiceMethods.GetLibraryInfo(sc, "UpToDate")));
            Assert.False(LibraryUtils.IsLibraryMigrated(ContentServiceMethods.GetLibraryInfo(sc, "Old")));
            Assert.True(LibraryUtils.SetLib2CurrentVersion(sc, "Old", ContentServiceMethods.GetLibraryInfo(sc, "Old")));
            Assert.False(LibraryUtils.IsLibraryMigrated(ContentServiceMethods.GetLibraryInfo(sc, "Old"))); // its families need update
            // The info is fetched while still signed in, because the next call switches to a
            // desktop context with no server name.
            var upToDateInfo = ContentServiceMethods.GetLibraryInfo(sc, "UpToDate");
            SignInUtil.SetSecurityContext(0, null, "", null, null, null, SecurityContext.AccessOptionEnum.AccessOption_Desktop, true);
            Assert.True(LibraryUtils.IsLibraryMigrated(upToDateInfo)); // not connected: no server to ask

            // A new package has no data version, reported as -1. Setting 30 leaves the data
            // version at 41 and records 30 as the migrate version; setting 41 returns the migrate
            // version to -1.
            Package package = FamilyPackage(Guid.NewGuid());
            Assert.Equal(-1, LibraryUtils.GetFamilyDataVersion(package));
            LibraryUtils.SetFamilyDataVersion(package, 30);
            Assert.Equal(41, LibraryUtils.GetFamilyDataVersion(package));
            Assert.Equal(30, LibraryUtils.GetFamilyMigrateVersion(package));
            LibraryUtils.SetFamilyDataVersion(package, 41);
            Assert.Equal(-1, LibraryUtils.GetFamilyMigrateVersion(package));
            // Aspect names must match exactly, so Health is not accepted.
            Assert.True(LibraryUtils.IsKnownAspect("HealthStatus"));
            Assert.False(LibraryUtils.IsKnownAspect("Health"));
        }

        [Fact]
        public void ZipUnzipAndDecompressKeepTheContents()
        {
            string source = Directory.CreateDirectory(Path.Combine(m_server.Host, "source")).FullName;
            File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
            // Zip and unzip names carry a new GUID so repeated runs never reuse a name in temp.
            string zip = LibraryUtils.ZipContentsToTemp(source, "cc-" + Guid.NewGuid() + ".zip");
            string unzipped = LibraryUtils.UnzipContentsToTemp(zip, "cc-" + Guid.NewGuid());
            try
            {
                Assert.Equal("alpha", File.ReadAllText(Path.Combine(unzipped, "a.txt")));
                string folder = LibraryUtils.UnzipContentsToFolder(zip, Path.Combine(m_server.Host, "out"));
                Assert.Equal("alpha", File.ReadAllText(Path.Combine(folder, "a.txt")));
                // A missing zip or a missing source folder surfaces as CoreException.
                Assert.Throws<CoreException>(() => LibraryUtils.UnzipContentsToTemp(Path.Combine(m_server.Host, "none.zip"), ""));
                Assert.Throws<CoreException>(() => LibraryUtils.ZipContentsToTemp(Path.Combine(m_server.Host, "none"), "none.zip"));
                // 301 bytes, mostly repeats, are compressed with DeflateBuffer and must inflate
                // back to the same bytes.
                byte[] data = Encoding.UTF8.GetBytes(new string('x', 300) + "y");
                Assert.Equal(data, LibraryUtils.DecompressBytes(CompressUtil.DeflateBuffer(data)));
            }
            finally
            {
                // The temp zip and the unzipped folder are removed even when an assertion fails.
                File.Delete(zip);
                Directory.Delete(unzipped, true);
            }
        }
    }
}
