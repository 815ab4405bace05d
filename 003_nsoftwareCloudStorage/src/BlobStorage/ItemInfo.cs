using System;

namespace BlobStorage {
  // A ShareFile item (file, folder, link...) the ShareFile engine (ShareFileClient) lists.
  internal class ItemInfo {
    private string id = "";
    private string name = "";
    private string path = "";
    private string parentId = "";
    private int itemType;
    private long size;
    private string description = "";
    private string creationDate = "";
    private string expirationDate = "";
    private string creatorFirstName = "";
    private string creatorLastName = "";

    public string GetId() {
      return id;
    }

    public void SetId(string value) {
      id = value ?? "";
    }

    public string GetName() {
      return name;
    }

    public void SetName(string value) {
      name = value ?? "";
    }

    public string GetPath() {
      return path;
    }

    public void SetPath(string value) {
      path = value ?? "";
    }

    public string GetParentId() {
      return parentId;
    }

    public void SetParentId(string value) {
      parentId = value ?? "";
    }

    public int GetItemType() {
      return itemType;
    }

    public void SetItemType(int value) {
      itemType = value;
    }

    public long GetSize() {
      return size;
    }

    public void SetSize(long value) {
      size = value;
    }

    public string GetDescription() {
      return description;
    }

    public void SetDescription(string value) {
      description = value ?? "";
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

    public string GetCreatorFirstName() {
      return creatorFirstName;
    }

    public void SetCreatorFirstName(string value) {
      creatorFirstName = value ?? "";
    }

    public string GetCreatorLastName() {
      return creatorLastName;
    }

    public void SetCreatorLastName(string value) {
      creatorLastName = value ?? "";
    }
  }
}
