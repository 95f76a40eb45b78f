// Replaces the content server's security context proxy (CCServerProxies.Security). Sign-in itself
// is not rebuilt: the context holds what it is given. Its remote host names the folder on this
// machine that holds the server's data.
namespace CCServerProxies.Security
{
    public class SecurityContext
    {
        public enum AccessOptionEnum
        {
            AccessOption_Desktop,
            AccessOption_ADMS
        }

        public SecurityContext(long userID, string ticket, string remoteHost, string userName, string passWord, string knowledgeVault, AccessOptionEnum accessOption)
        {
            UserID = userID;
            Ticket = ticket;
            RemoteHost = remoteHost;
            UserName = userName;
            PassWord = passWord;
            KnowledgeVault = knowledgeVault;
            AccessOption = accessOption;
        }

        public long UserID { get; }
        public string Ticket { get; }
        public string RemoteHost { get; }
        public string UserName { get; }
        public string PassWord { get; }
        public string KnowledgeVault { get; }
        public AccessOptionEnum AccessOption { get; }
    }
}
