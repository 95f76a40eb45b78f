// Replaces the content server's content service proxy (CCServerProxies.Content): the calls work on
// the server data kept in the folder that the security context's remote host names.
using System;
using System.Xml;
using CCServerProxies.Security;

namespace CCServerProxies.Content
{
    public static class ContentServiceMethods
    {
        public static string[] GetObjectDataIndexes(SecurityContext sc, string libraryName, Guid objectId, string objectNamespace, string objectType, string aspectNamespace, string aspect)
        {
            throw new NotImplementedException();
        }

        public static Package GetObjectData(SecurityContext sc, string libraryName, Guid objectId, string objectNamespace, string objectType, string aspectNamespace, string aspect, string index)
        {
            throw new NotImplementedException();
        }

        public static LibraryInfo GetLibraryInfo(SecurityContext sc, string libraryName)
        {
            throw new NotImplementedException();
        }

        public static void UpdateLibraryInfo(SecurityContext sc, string libraryName, LibraryInfo info)
        {
            throw new NotImplementedException();
        }

        public static int NeedsUpdate(SecurityContext sc, string libraryName)
        {
            throw new NotImplementedException();
        }

        public static Family[] GetAllDirtyFamilies(SecurityContext sc, string libraryName)
        {
            throw new NotImplementedException();
        }

        public static XmlNode Search(SecurityContext sc, string libraryId, ContentQuery query, bool recurse)
        {
            throw new NotImplementedException();
        }
    }
}
