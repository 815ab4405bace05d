/*
 * Describes one resource delivered to Box resource list handlers: its identity, name, type,
 * timestamps, size, version, ETag, hash, trash state and shared link. Each is exposed as a
 * read-only property backed by an internal field that code in the assembly fills before the event
 * is raised.
 */
using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class BoxResourceListEventArgs : EventArgs {
    internal string Charset = null;
    internal string _Id = null;
    public string Id {
      get {
        return _Id;
      }
    }
    internal string _Name = null;
    public string Name {
      get {
        return _Name;
      }
    }
    internal string _Description = null;
    public string Description {
      get {
        return _Description;
      }
    }
    internal int _ResourceType = 0;
    public int ResourceType {
      get {
        return _ResourceType;
      }
    }
    /// <summary>
    /// Times are kept as strings, not DateTime, so they reach the handler in whatever text form
    /// they were stored.
    /// </summary>
    internal string _CreatedTime = null;
    public string CreatedTime {
      get {
        return _CreatedTime;
      }
    }
    internal string _ModifiedTime = null;
    public string ModifiedTime {
      get {
        return _ModifiedTime;
      }
    }
    /// <summary>
    /// Size is a long that defaults to 0, so a resource with no size set looks the same as an empty
    /// one.
    /// </summary>
    internal long _Size = 0;
    public long Size {
      get {
        return _Size;
      }
    }
    internal string _VersionId = null;
    public string VersionId {
      get {
        return _VersionId;
      }
    }
    internal string _ETag = null;
    public string ETag {
      get {
        return _ETag;
      }
    }
    internal string _Hash = null;
    public string Hash {
      get {
        return _Hash;
      }
    }
    internal bool _Trashed = false;
    public bool Trashed {
      get {
        return _Trashed;
      }
    }
    internal string _SharedLink = null;
    public string SharedLink {
      get {
        return _SharedLink;
      }
    }
    public BoxResourceListEventArgs() {}
  }
}
