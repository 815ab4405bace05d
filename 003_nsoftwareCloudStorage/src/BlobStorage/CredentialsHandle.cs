/*
 * Wraps a security credentials handle so that it is freed once, either by Dispose or by the
 * finalizer, and records the options it was acquired with. Configure stores those options after
 * construction, and MatchesOptions compares a candidate set field by field, so a caller can tell
 * whether an existing handle fits a request. Two wrappers are equal when their handle words match.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using nsoftware.Sys.Internal.Public;
using nsoftware.CloudStorage;
#pragma warning disable 1591
namespace BlobStorage{
  internal sealed class CredentialsHandle:IDisposable{
    private int protocols;

    private bool flagA;

    private bool flagB;

    private bool flagC;

    private int strength;

    private string storeName;

    private string subjectName;

    private IntPtr context;
    private SecHandle handle=null;

    private bool disposed=false;

    public CredentialsHandle(SecHandle handle) {
      this.handle=handle;
    }

    ~CredentialsHandle(){
      Release(false);
    }

    public SecHandle GetHandle(){
      return handle;
    }
    public void Dispose(){
      Release(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs at most once. Any exception from freeing is swallowed and the handle is cleared anyway,
    /// so a later Dispose or finalizer call does nothing. The disposing argument is not read.
    /// </summary>
    private void Release(bool disposing){
      if (!disposed){
        if (handle!=null){
          try{
            nsoftware.Sys.Internal.Public.SecurityBase.FreeCredentialsHandle(handle);
          }catch (Exception){}
          finally{
            handle=null;
          }
        }
      }
      disposed=true;
    }

    public override bool Equals(object obj) {
      if (obj==null||!(obj is CredentialsHandle)) return false;
      CredentialsHandle other=obj as CredentialsHandle;
      // A released or missing handle never compares equal, not even to itself.
      if (handle==null||other.GetHandle()==null)return false;
      return handle.dwLower==other.GetHandle().dwLower&&handle.dwUpper==other.GetHandle().dwUpper;
    }

    public override int GetHashCode() {
      return base.GetHashCode();
    }

    public void Configure(int protocols,bool flagA,bool flagB,bool flagC,int strength,string storeName,string subjectName,IntPtr context) {
      this.protocols=protocols;
      this.flagA=flagA;
      this.flagB=flagB;
      this.flagC=flagC;
      this.strength=strength;
      this.storeName=storeName;
      this.subjectName=subjectName;
      this.context=context;
    }

    public bool MatchesOptions(int protocols,bool flagA,bool flagB,bool flagC,int strength,string storeName,string subjectName,IntPtr context) {
      // Strings match when both are null or when they are equal by ordinal comparison. The context
      // pointer must be the same value.
      return (this.protocols==protocols&&this.flagA==flagA&&this.flagB==flagB&&this.flagC==flagC&&this.strength==strength&&((this.storeName==null&&storeName==null)||(this.storeName!=null&&this.storeName.Equals(storeName)))&&((this.subjectName==null&&subjectName==null)||(this.subjectName!=null&&this.subjectName.Equals(subjectName)))&&this.context==context);
    }
  }
}
