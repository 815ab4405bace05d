using System;
using System.Threading.Tasks;

namespace BlobStorage
{
  internal sealed partial class FileMetadataLoader : ElementAccessor, IItemListEvents, IBaseTransferEvents, ISslEvents
  {
		#region Async
        // The async versions of methods and properties.

    /// <summary>
    ///   Retrieves the items with the specified ids.
    /// </summary>
    public async Task<string> GetItemsAsync(string itemIds)
    {
      string retval = "";

      PrepareOperation();
      RequireNonEmpty(itemIds, "ItemIds must be set before calling this method.");
      // The comma-separated ids are split into itemIdList; for example, "a,b" yields two entries.
      SplitInto(itemIds, ",", itemIdList);

      try
      {
        await RunOperationAsync(10);
      }
      finally
      {
        // The list is cleared in finally so ids from this call are not carried into a later
        // operation if this one throws.
        itemIdList.Clear();
      }

      // The result is read only after the operation succeeds; an exception skips it.
      retval = resultValue.GetValue();

      return retval;
    }

    /// <summary>
    ///   Sends the specified items to the given email addresses.
    /// </summary>
    public async Task<string> ForwardItemsAsync(string itemIds, string emails, string subject, string message)
    {
      string retval = "";

      PrepareOperation();
      RequireNonEmpty(itemIds, "ItemIds must be set before calling this method.");
      RequireNonEmpty(emails, "Emails must be set before calling this method.");
      RequireNonEmpty(subject, "Subject must be set before calling this method.");
      // The message is not validated, unlike the subject, so it may be empty.
      subjectValue.Set(subject);
      messageValue.Set(message);
      SplitInto(itemIds, ",", itemIdList);
      SplitInto(emails, ",", emailList);

      try
      {
        await RunOperationAsync(30);
      }
      finally
      {
        itemIdList.Clear();
      }

      retval = resultValue.GetValue();

      return retval;
    }

    /// <summary>
    ///   Retrieves the folder with the specified id.
    /// </summary>
    public async Task<string> GetFolderAsync(string folderId)
    {
      string retval = "";

      PrepareOperation();
      RequireNonEmpty(folderId, "FolderId must be set before calling this method.");
      folderIdValue.Set(folderId);

      await RunOperationAsync(29);
      retval = resultValue.GetValue();

      return retval;
    }

    /// <summary>
    ///   Sends the specified folder to the given email addresses.
    /// </summary>
    public async Task<string> SendFolderAsync(string folderId, string emails, string subject, string body)
    {
      string retval = "";

      PrepareOperation();
      RequireNonEmpty(folderId, "FolderId must be set before calling this method.");
      RequireNonEmpty(emails, "Emails must be set before calling this method.");
      RequireNonEmpty(subject, "Subject must be set before calling this method.");
      folderIdValue.Set(folderId);
      subjectValue.Set(subject);
      messageValue.Set(body);
      SplitInto(emails, ",", emailList);

      await RunOperationAsync(31);
      retval = resultValue.GetValue();

      return retval;
    }

    /// <summary>
    ///   Creates a new contact.
    /// </summary>
    public async Task<string> CreateContactAsync(string firstName, string lastName, string email, string company)
    {
      string retval = "";

      PrepareOperation();
      RequireNonEmpty(firstName, "FirstName must be set before calling this method.");
      RequireNonEmpty(lastName, "LastName must be set before calling this method.");
      RequireNonEmpty(email, "Email must be set before calling this method.");
      // Company may be empty but not null, unlike the other contact fields, which must be
      // non-empty.
      if (company == null)
        throw new MailException(202, "Company can not be null when calling this method.");
      contactValue.SetFirstName(firstName);
      contactValue.SetLastName(lastName);
      contactValue.SetEmail(email);
      contactValue.SetCompany(company);

      try
      {
        await RunOperationAsync(16);
      }
      finally
      {
        // Contact fields are cleared even on failure. The result is read from contactResult, not
        // resultValue.
        contactValue.Clear();
      }

      retval = contactResult.GetValue();

      return retval;
    }

    /// <summary>
    ///   Sets the permission of a user on the specified folder.
    /// </summary>
    public async Task SetFolderPermissionAsync(string folderId, string userId, bool enabled)
    {
      PrepareOperation();
      RequireNonEmpty(folderId, "Folder id must be set before calling this method.");
      RequireNonEmpty(userId, "User id must be set before calling this method.");
      idValue.Set(folderId);
      userIdValue.Set(userId);
      // The flag is kept in a field so that operation 21 can use it.
      permissionEnabled = enabled;

      await RunOperationAsync(21);
    }

    /// <summary>
    ///   Deletes the item with the specified id.
    /// </summary>
    public async Task DeleteItemAsync(string itemId)
    {
      PrepareOperation();
      RequireNonEmpty(itemId, "Item id must be set before calling this method.");
      idValue.Set(itemId);

      await RunOperationAsync(3);
    }

    /// <summary>
    ///   Moves the specified items to a new parent.
    /// </summary>
    public async Task MoveItemsAsync(string parentId, string itemIds)
    {
      PrepareOperation();
      RequireNonEmpty(parentId, "Parent Id must be set before calling this method.");
      RequireNonEmpty(itemIds, "Item ids must be set before calling this method.");
      SplitInto(itemIds, ",", itemIdList);
      // Item ids go into itemIdList while the parent id goes into idValue.
      idValue.Set(parentId);

      await RunOperationAsync(33);
    }

    /// <summary>
    ///   Deletes the link with the specified id.
    /// </summary>
    public async Task DeleteLinkAsync(string linkId)
    {
      PrepareOperation();
      RequireNonEmpty(linkId, "Link id must be set before calling this method.");
      linkIdValue.Set(linkId);

      await RunOperationAsync(11);
    }

    /// <summary>
    ///   Removes a user from the specified folder.
    /// </summary>
    public async Task RemoveFolderUserAsync(string folderId, string userId)
    {
      PrepareOperation();
      RequireNonEmpty(folderId, "Folder id must be set before calling this method.");
      RequireNonEmpty(userId, "User id must be set before calling this method.");
      idValue.Set(folderId);
      userIdValue.Set(userId);

      await RunOperationAsync(32);
    }

    /// <summary>
    ///   Removes the item with the specified id.
    /// </summary>
    public async Task RemoveItemAsync(string itemId)
    {
      PrepareOperation();
      RequireNonEmpty(itemId, "Item id must be set before calling this method.");
      idValue.Set(itemId);

      await RunOperationAsync(17);
    }

    /// <summary>
    ///   Processes the item with the specified id and transfers its data.
    /// </summary>
    public async Task ProcessItemAsync(string itemId)
    {
      PrepareOperation();
      RequireNonEmpty(itemId, "Item id must be set before calling this method.");
      idValue.Set(itemId);

      await RunOperationAsync(28);
      // Two operations run in sequence. Operation 28 runs first, and the transfer is then set up
      // to start at startOffset before operation 9 runs.
      StartTransferAt(true, startOffset);
      ResetBuffers();
      // Debug logging is on only for the duration of operation 9.
      DebugLogging = true;

      try
      {
        await RunOperationAsync(9);
      }
      finally
      {
        // The finally block resets the transfer and turns logging off even when operation 9
        // throws, so neither state leaks into the next call.
        ResetTransfer();
        DebugLogging = false;
      }

      // This line is reached only if operation 9 completed without throwing.
      await SendFragmentsAsync(uploadData, true);
    }

    /// <summary>
    ///   Updates the item with the specified id or path.
    /// </summary>
    public async Task UpdateItemAsync(string itemId)
    {
      PrepareOperation();
      // Only null is rejected here; an empty string passes and is stored as an id.
      if (itemId == null)
        throw new MailException(202, "Item id can not be null when calling this method.");
      idValue.Clear();
      pathValue.Clear();

      // A value containing '/' is treated as a path; anything else, including an empty string, is
      // treated as an id. Both are cleared first so only one of them is set for operation 5.
      if (itemId.IndexOf('/') == -1)
        idValue.Set(itemId);
      else
        pathValue.Set(itemId);

      await RunOperationAsync(5);
    }

    /// <summary>
    ///   Removes the link with the specified id.
    /// </summary>
    public async Task RemoveLinkAsync(string linkId)
    {
      PrepareOperation();
      RequireNonEmpty(linkId, "Link id must be set before calling this method.");
      linkIdValue.Set(linkId);

      await RunOperationAsync(13);
    }

    /// <summary>
    ///   Removes the user with the specified id or email address.
    /// </summary>
    public async Task RemoveUserAsync(string userOrEmail)
    {
      PrepareOperation();
      if (userOrEmail == null)
        throw new MailException(202, "user id or email address can not be null when calling this method.");
      // A value containing '@' is treated as an email address; otherwise it is treated as a user
      // id. For example, "a@b" sets emailValue and "u1" sets userIdValue.
      if (userOrEmail.IndexOf('@') == -1)
        userIdValue.Set(userOrEmail);
      else
        emailValue.Set(userOrEmail);

      try
      {
        await RunOperationAsync(19);
      }
      finally
      {
        // Only the email value is cleared afterwards, whether or not the operation succeeds.
        emailValue.Clear();
      }
    }

    /// <summary>
    ///   Adds a user to the specified folder.
    /// </summary>
    public async Task AddFolderUserAsync(string folderId, string userId)
    {
      PrepareOperation();
      RequireNonEmpty(folderId, "Folder id must be set before calling this method.");
      RequireNonEmpty(userId, "User id must be set before calling this method.");
      idValue.Set(folderId);
      userIdValue.Set(userId);

      await RunOperationAsync(23);
    }

    /// <summary>
    ///   Deletes the folder with the specified id.
    /// </summary>
    public async Task DeleteFolderAsync(string targetId)
    {
      PrepareOperation();
      // No validation is done here before the id is stored.
      idValue.Set(targetId);

      await RunOperationAsync(6);
    }

    /// <summary>
    ///   Empties the storage.
    /// </summary>
    public async Task EmptyAsync()
    {
      PrepareOperation();

      await RunOperationAsync(14);
    }

    #endregion Async
  }
}
