using System;

namespace BlobStorage {
  // A ShareFile share (link) of the ShareFile engine (ShareFileClient): the one it creates and the ones it lists.
  internal class LinkOptions {
    private string id = "";
    private string uri = "";
    private string title = "";
    private int shareType;
    private int accessLevel;
    private bool viewOnly;
    private bool notifyOnUse;
    private int maxDownloads;
    private int totalDownloads;
    private string creationDate = "";
    private string expirationDate = "";

    public string GetId() {
      return id;
    }

    public void SetId(string value) {
      id = value ?? "";
    }

    public string GetUri() {
      return uri;
    }

    public void SetUri(string value) {
      uri = value ?? "";
    }

    public string GetTitle() {
      return title;
    }

    public void SetTitle(string value) {
      title = value ?? "";
    }

    public int GetShareType() {
      return shareType;
    }

    public void SetShareType(int value) {
      shareType = value;
    }

    public int GetAccessLevel() {
      return accessLevel;
    }

    public void SetAccessLevel(int value) {
      accessLevel = value;
    }

    public bool IsViewOnly() {
      return viewOnly;
    }

    public void SetViewOnly(bool value) {
      viewOnly = value;
    }

    public bool GetNotifyOnUse() {
      return notifyOnUse;
    }

    public void SetNotifyOnUse(bool value) {
      notifyOnUse = value;
    }

    public int GetMaxDownloads() {
      return maxDownloads;
    }

    public void SetMaxDownloads(int value) {
      maxDownloads = value;
    }

    public int GetTotalDownloads() {
      return totalDownloads;
    }

    public void SetTotalDownloads(int value) {
      totalDownloads = value;
    }

    public string GetCreationDate() {
      return creationDate;
    }

    public void SetCreationDate(string value) {
      creationDate = value ?? "";
    }

    public string GetExpirationDate() {
      return expirationDate;
    }

    public void SetExpirationDate(string value) {
      expirationDate = value ?? "";
    }

    public void Reset() {
      id = uri = title = creationDate = expirationDate = "";
      shareType = accessLevel = maxDownloads = totalDownloads = 0;
      viewOnly = notifyOnUse = false;
    }

  }
}
