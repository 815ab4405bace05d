using System;

namespace BlobStorage {
  // A ShareFile user the ShareFile engine (ShareFileClient) creates or lists.
  internal class UserInfo {
    private string id = "";
    private string email = "";
    private string firstName = "";
    private string lastName = "";
    private string company = "";
    private string createdDate = "";

    public string GetId() {
      return id;
    }

    public void SetId(string value) {
      id = value ?? "";
    }

    public string GetEmail() {
      return email;
    }

    public void SetEmail(string value) {
      email = value ?? "";
    }

    public string GetFirstName() {
      return firstName;
    }

    public void SetFirstName(string value) {
      firstName = value ?? "";
    }

    public string GetLastName() {
      return lastName;
    }

    public void SetLastName(string value) {
      lastName = value ?? "";
    }

    public string GetCompany() {
      return company;
    }

    public void SetCompany(string value) {
      company = value ?? "";
    }

    public string GetCreatedDate() {
      return createdDate;
    }

    public void SetCreatedDate(string value) {
      createdDate = value ?? "";
    }

    public void Reset() {
      id = email = firstName = lastName = company = createdDate = "";
    }

  }
}
