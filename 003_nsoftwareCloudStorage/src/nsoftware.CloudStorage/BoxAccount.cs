using System;

namespace nsoftware.CloudStorage {
  // The account of the authenticated Box user (its Account property).
  public class BoxAccount {
    private BlobStorage.RequestState m_Native = null;
    internal BoxAccount(BlobStorage.RequestState native) {
      m_Native = native;
    }

    public string Address { get { return m_Native.GetName(); } }
    public string CreatedTime { get { return m_Native.GetId(); } }
    public string Login { get { return m_Native.GetKey(); } }
    public string EnterpriseId { get { return m_Native.GetLocation(); } }
    public string Id { get { return m_Native.GetOwner(); } }
    public long MaxFileSize { get { return m_Native.GetSize(); } }
    public string ModifiedTime { get { return m_Native.GetTag(); } }
    public string Name { get { return m_Native.GetLabel(); } }
    public string Phone { get { return m_Native.GetKind(); } }
    public BoxAccountRoles Role { get { return (BoxAccountRoles)m_Native.GetCount(); } }
    public BoxAccountStatus Status { get { return (BoxAccountStatus)m_Native.GetLevel(); } }
    public string Tags { get { return m_Native.GetNote(); } }
    public long SpaceAmount { get { return m_Native.GetPosition(); } }
    public long SpaceUsed { get { return m_Native.GetTimestamp(); } }
  }
}
