/*
 * Describes one metadata entry delivered to Box metadata list event handlers: its name, value and
 * numeric value type, plus the scope, schema and resource id of the container it belongs to.
 */
using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class BoxMetadataListEventArgs : EventArgs {
    internal string Charset = null;
    internal string _Name = null;
    public string Name {
      get {
        return _Name;
      }
    }
    internal string _Value = null;
    public string Value {
      get {
        return _Value;
      }
    }
    internal int _ValueType = 0;
    public int ValueType {
      get {
        return _ValueType;
      }
    }
    /// <summary>
    /// ContainerScope, ContainerSchema and ResourceId together tell where the entry came from; each
    /// stays null unless it is filled.
    /// </summary>
    internal string _ContainerScope = null;
    public string ContainerScope {
      get {
        return _ContainerScope;
      }
    }
    internal string _ContainerSchema = null;
    public string ContainerSchema {
      get {
        return _ContainerSchema;
      }
    }
    internal string _ResourceId = null;
    public string ResourceId {
      get {
        return _ResourceId;
      }
    }
    public BoxMetadataListEventArgs() {}
  }
}
