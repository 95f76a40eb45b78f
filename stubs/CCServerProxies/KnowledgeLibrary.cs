// Replaces the content server's knowledge-library proxy (CCServerProxies.KnowledgeLibrary).
using System;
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

        public static KnowledgeLibrary[] FindKnowledgeLibraries(SecurityContext sc, Guid[] ids, long partitionId)
        {
            throw new NotImplementedException();
        }
    }
}
