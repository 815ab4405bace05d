using System;

namespace BlobStorage {
  // An access control entry of a ShareFile item, as the ShareFile engine (ShareFileClient) sends and lists it.
  internal class PermissionOptions {
    private string itemId = "";
    private string principalId = "";
    private bool isOwner;
    private bool canView;
    private bool canDownload;
    private bool canUpload;
    private bool canDelete;
    private bool canManagePermissions;
    private bool notifyOnDownload;
    private bool notifyOnUpload;

    public string GetItemId() {
      return itemId;
    }

    public void SetItemId(string value) {
      itemId = value ?? "";
    }

    public string GetPrincipalId() {
      return principalId;
    }

    public void SetPrincipalId(string value) {
      principalId = value ?? "";
    }

    public bool GetIsOwner() {
      return isOwner;
    }

    public void SetIsOwner(bool value) {
      isOwner = value;
    }

    public bool GetCanView() {
      return canView;
    }

    public void SetCanView(bool value) {
      canView = value;
    }

    public bool GetCanDownload() {
      return canDownload;
    }

    public void SetCanDownload(bool value) {
      canDownload = value;
    }

    public bool GetCanUpload() {
      return canUpload;
    }

    public void SetCanUpload(bool value) {
      canUpload = value;
    }

    public bool GetCanDelete() {
      return canDelete;
    }

    public void SetCanDelete(bool value) {
      canDelete = value;
    }

    public bool GetCanManagePermissions() {
      return canManagePermissions;
    }

    public void SetCanManagePermissions(bool value) {
      canManagePermissions = value;
    }

    public bool GetNotifyOnDownload() {
      return notifyOnDownload;
    }

    public void SetNotifyOnDownload(bool value) {
      notifyOnDownload = value;
    }

    public bool GetNotifyOnUpload() {
      return notifyOnUpload;
    }

    public void SetNotifyOnUpload(bool value) {
      notifyOnUpload = value;
    }

    public void Reset() {
      itemId = principalId = "";
      isOwner = canView = canDownload = canUpload = canDelete = canManagePermissions = notifyOnDownload = notifyOnUpload = false;
    }

  }
}
