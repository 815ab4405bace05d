/*
 * Reads Drive JSON responses through the inherited element accessor. One method walks the
 * shared-drive array, storing each entry and raising an event for it. The other copies the fields
 * of one file object into a ShareInfo. Both point the accessor at a path and then read with
 * parameterless calls, so each positioning step must run right before the read that depends on it.
 * Array elements are addressed with 1-based bracket indices such as "/[1]".
 */
using System.Threading.Tasks;

namespace BlobStorage;

internal partial class DriveFileService : ElementAccessor, IResourceListEvents, IBaseTransferEvents, ISslEvents
{
    private async Task ReadSharedDrivesAsync()
    {
        TextBuffer3 pathBuilder = new TextBuffer3();
        pathBuilder.SetText("/json/drives");
        ((ElementAccessor)this).SetPath(pathBuilder.GetText());
        // Called after SetPath, this gives the element count at "/json/drives". With zero drives
        // the loop never runs, so nothing is added or fired.
        int driveCount = this.GetTimeout();
        int driveIndex = 0;
        while (driveIndex < driveCount)
        {
            LinkInfo drive = new LinkInfo();
            pathBuilder.SetText("/json/drives");
            // The path is rebuilt from scratch on each pass. The index is 1-based, so the first
            // pass yields "/json/drives/[1]".
            pathBuilder.Append("/[");
            pathBuilder.AppendInt(driveIndex + 1);
            pathBuilder.AppendChar(']');
            await this.LoadSharedDriveAsync(pathBuilder.GetText(), drive);
            // Each drive is stored in drives2 before its event fires, so the list already holds it
            // when listeners run.
            this.drives2.Add(drive);
            this.FireSharedDriveList(drive.GetSuffix(), drive.GetNickname(), drive.GetPrefix(), drive.IsVerified(), drive.GetLimit(), drive.GetOffset());
            driveIndex++;
        }
    }

    /// <summary>
    /// Fields absent from the JSON are skipped, which leaves the matching ShareInfo property as it
    /// was. Every read after ExistsPathAsync takes no path, so it reads wherever that check left
    /// the accessor; keep each check directly before its read.
    /// </summary>
    private async Task LoadFileFieldsAsync(string fileId, ShareInfo target)
    {
        bool hasCopyRequiresWriterPermission = await this.ExistsPathAsync(fileId, "/copyRequiresWriterPermission");
        if (hasCopyRequiresWriterPermission)
        {
            target.SetPublic(this.GetLocalFileName());
        }
        bool hasCreatedTime = await this.ExistsPathAsync(fileId, "/createdTime");
        if (hasCreatedTime)
        {
            target.SetDescription(((ElementAccessor)this).FinishAsync());
        }
        bool hasDescription = await this.ExistsPathAsync(fileId, "/description");
        if (hasDescription)
        {
            target.SetNote(((ElementAccessor)this).FinishAsync());
        }
        bool hasFullFileExtension = await this.ExistsPathAsync(fileId, "/fullFileExtension");
        if (hasFullFileExtension)
        {
            target.SetCategory(((ElementAccessor)this).FinishAsync());
        }
        bool hasIconLink = await this.ExistsPathAsync(fileId, "/iconLink");
        if (hasIconLink)
        {
            target.SetTag(((ElementAccessor)this).FinishAsync());
        }
        bool hasId = await this.ExistsPathAsync(fileId, "/id");
        if (hasId)
        {
            target.SetLabel(((ElementAccessor)this).FinishAsync());
        }
        bool hasMd5Checksum = await this.ExistsPathAsync(fileId, "/md5Checksum");
        if (hasMd5Checksum)
        {
            target.SetAlias(((ElementAccessor)this).FinishAsync());
        }
        bool hasMimeType = await this.ExistsPathAsync(fileId, "/mimeType");
        if (hasMimeType)
        {
            target.SetKeyword(((ElementAccessor)this).FinishAsync());
            // Priority is 0 when Defaults.B returns nonzero for the keyword and the folder MIME
            // type string, and 1 otherwise.
            target.SetPriority((Defaults.B(target.GetKeyword(), "application/vnd.google-apps.folder") != 0) ? 0 : 1);
        }
        bool hasModifiedTime = await this.ExistsPathAsync(fileId, "/modifiedTime");
        if (hasModifiedTime)
        {
            target.SetTitleText(((ElementAccessor)this).FinishAsync());
        }
        bool hasName = await this.ExistsPathAsync(fileId, "/name");
        if (hasName)
        {
            target.SetSubject(((ElementAccessor)this).FinishAsync());
        }
        bool hasOriginalFilename = await this.ExistsPathAsync(fileId, "/originalFilename");
        if (hasOriginalFilename)
        {
            target.SetComment(((ElementAccessor)this).FinishAsync());
        }
        // Only the first owner is read; any further entries in owners are ignored.
        bool hasOwnerName = await this.ExistsPathAsync(fileId, "/owners/[1]/displayName");
        if (hasOwnerName)
        {
            target.SetReference(((ElementAccessor)this).FinishAsync());
        }
        bool hasOwnerEmail = await this.ExistsPathAsync(fileId, "/owners/[1]/emailAddress");
        if (hasOwnerEmail)
        {
            target.SetSource(((ElementAccessor)this).FinishAsync());
        }
        bool hasParents = await this.ExistsPathAsync(fileId, "/parents");
        if (hasParents)
        {
            TextBuffer3 pathBuilder = new TextBuffer3();
            pathBuilder.SetText(fileId);
            pathBuilder.Append("/parents");
            StringList parentList = new StringList();
            // This count covers the entries under /parents, which are read by index 1 through the
            // count. For parents "p1" and "p2", the list holds both, and JoinValues is given ","
            // to place between them.
            int parentCount = this.GetTimeout();
            for (int i = 1; i <= parentCount; i++)
            {
                this.AppendIndex(pathBuilder.GetText(), i);
                parentList.AddText(((ElementAccessor)this).FinishAsync());
            }
            this.JoinValues(parentList, ",", pathBuilder);
            // pathBuilder is passed as the output of JoinValues, so its text here is what
            // JoinValues left, not the parents path.
            target.SetTarget(pathBuilder.GetText());
        }
        bool hasDriveId = await this.ExistsPathAsync(fileId, "/driveId");
        if (hasDriveId)
        {
            target.SetLocale(((ElementAccessor)this).FinishAsync());
        }
        bool hasResourceKey = await this.ExistsPathAsync(fileId, "/resourceKey");
        if (hasResourceKey)
        {
            target.SetOwnerName(((ElementAccessor)this).FinishAsync());
        }
        bool hasSize = await this.ExistsPathAsync(fileId, "/size");
        if (hasSize)
        {
            // size is read with GetEcdheCurves rather than the text read used for most fields.
            target.SetQuota(this.GetEcdheCurves());
        }
        bool hasStarred = await this.ExistsPathAsync(fileId, "/starred");
        if (hasStarred)
        {
            // starred, trashed and viewedByMe are read with GetLocalFileName, like
            // copyRequiresWriterPermission, and go into the Locked, Hidden and ReadOnly flags.
            target.SetLocked(this.GetLocalFileName());
        }
        bool hasTrashed = await this.ExistsPathAsync(fileId, "/trashed");
        if (hasTrashed)
        {
            target.SetHidden(this.GetLocalFileName());
        }
        bool hasViewedByMe = await this.ExistsPathAsync(fileId, "/viewedByMe");
        if (hasViewedByMe)
        {
            target.SetReadOnly(this.GetLocalFileName());
        }
        bool hasWebViewLink = await this.ExistsPathAsync(fileId, "/webViewLink");
        if (hasWebViewLink)
        {
            // webViewLink is the last field read and is stored in Region.
            target.SetRegion(((ElementAccessor)this).FinishAsync());
        }
    }
}
