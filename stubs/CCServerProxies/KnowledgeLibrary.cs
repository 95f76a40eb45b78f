// Replaces the content server's knowledge-library proxy (CCServerProxies.KnowledgeLibrary): a
// knowledge library is a library folder of the server data (see ContentServiceMethods.cs) whose
// library.xml carries its id and guid; its name is the folder's.
using System;
using System.IO;
using System.Linq;
using System.Xml;
using CCServerProxies.Security;

namespace CCServerProxies.KnowledgeLibrary
{
    public class KnowledgeLibrary
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public static class KnowledgeLibraryServiceMethods
    {
        public static long CurrentPartitionId { get; set; }

        /// <summary>One library per guid asked, in order; Id -1 for an unknown one.</summary>
        public static KnowledgeLibrary[] FindKnowledgeLibraries(SecurityContext sc, Guid[] ids, long partitionId)
        {
            return ids.Select(id => Find(sc, id) ?? new KnowledgeLibrary { Id = -1 }).ToArray();
        }

        private static KnowledgeLibrary Find(SecurityContext sc, Guid id)
        {
            foreach (string folder in Directory.GetDirectories(sc.RemoteHost))
            {
                string file = Path.Combine(folder, "library.xml");
                if (!File.Exists(file))
                {
                    continue;
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                if (Guid.TryParse(doc.DocumentElement.GetAttribute("guid"), out Guid guid) && guid == id)
                {
                    return new KnowledgeLibrary { Id = long.Parse(doc.DocumentElement.GetAttribute("id")), Name = Path.GetFileName(folder) };
                }
            }
            return null;
        }
    }
}
