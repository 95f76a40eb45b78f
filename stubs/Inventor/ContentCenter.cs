// Plain stand-in for the CAD host's content-centre object and its query objects (namespace
// Inventor). The host hands each query XML to a handler the host side sets and returns its result.
using System;

namespace Inventor
{
    public class ContentCenter
    {
        public string Language { get; set; } = "en-US";
        public Func<string, string> QueryHandler { get; set; }
        public ContentQueryObject Query => new ContentQueryObject(this);
        public QueryManager QueryManager => new QueryManager(this);
    }

    public class ContentQueryObject
    {
        private readonly ContentCenter m_owner;

        public ContentQueryObject(ContentCenter owner)
        {
            m_owner = owner;
        }

        public string StartWaitQuery(string queryXml, bool wait)
        {
            return m_owner.QueryHandler(queryXml);
        }
    }

    public class QueryManager
    {
        private readonly ContentCenter m_owner;

        public QueryManager(ContentCenter owner)
        {
            m_owner = owner;
        }

        public string Query(string queryXml, bool wait)
        {
            return m_owner.QueryHandler(queryXml);
        }
    }
}
