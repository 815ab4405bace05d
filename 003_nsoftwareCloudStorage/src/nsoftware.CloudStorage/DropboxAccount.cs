using System;

namespace nsoftware.CloudStorage {
  // The account of the authenticated Dropbox user (its Account property, filled by GetAccountInfo).
  public class DropboxAccount {
    private BlobStorage.DropboxAccountInfo m_Native = null;
    internal DropboxAccount(BlobStorage.DropboxAccountInfo native) {
      m_Native = native;
    }

    public string AccountId { get { return m_Native.GetAccountId(); } }
    public DropboxAccountTypes AccountType { get { return (DropboxAccountTypes)m_Native.GetAccountType(); } }
    public string Country { get { return m_Native.GetCountry(); } }
    public string DisplayName { get { return m_Native.GetDisplayName(); } }
    public string Email { get { return m_Native.GetEmail(); } }
    public string GivenName { get { return m_Native.GetGivenName(); } }
    public string Surname { get { return m_Native.GetSurname(); } }
    public string HomeNamespace { get { return m_Native.GetHomeNamespace(); } }
    public string HomePath { get { return m_Native.GetHomePath(); } }
    public string RootNamespace { get { return m_Native.GetRootNamespace(); } }
    public string TeamId { get { return m_Native.GetTeamId(); } }
    public string TeamMemberId { get { return m_Native.GetTeamMemberId(); } }
    public string TeamName { get { return m_Native.GetTeamName(); } }
    public long SpaceAllocated { get { return m_Native.GetSpaceAllocated(); } }
    public long SpaceUsed { get { return m_Native.GetSpaceUsed(); } }
    public long TeamSpaceAllocated { get { return m_Native.GetTeamSpaceAllocated(); } }
    public long TeamSpaceUsed { get { return m_Native.GetTeamSpaceUsed(); } }
  }
}
