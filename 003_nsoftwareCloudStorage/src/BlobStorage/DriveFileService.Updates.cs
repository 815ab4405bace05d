/*
 * Builds request URLs and JSON bodies for a Drive v3 style REST API: updating a shared drive's
 * name and restriction flags, creating, updating or removing a permission, copying a file and
 * writing file metadata. Each request path calls ConfigureBuilder, writes an object into the
 * shared Builder between open and close braces, and then hands the URL and Builder.GetOutput() to
 * SendHeaderAsync. Results are read back by setting a JSON path such as "/json/id" and calling
 * FinishAsync. Extra headers, importBuffer, exportBuffer and permissionEntries are instance state
 * shared across these calls.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage {

internal partial class DriveFileService : ElementAccessor, IResourceListEvents, IBaseTransferEvents, ISslEvents {   
	public async Task SetRestrictions(string psharedDriveId, string pysName, int piSetRestrictions, int piUnsetRestrictions) {
		ValidateNonEmpty(psharedDriveId, "Must specify a shared drive Id when calling this method.", true);
		 
		// Returns without sending a request when both flag masks are zero and the name test yields
		// zero.
		if (Defaults.o(pysName) == 0 && piSetRestrictions == 0 && piUnsetRestrictions == 0) return;
		 
		// ORing with 0x0f leaves 0x0f only if no bit above the low four is set, so 0x10 gives 0x1f
		// and is rejected, as is any negative value.
		if ((piSetRestrictions | 0x0f) != 0x0f) throw new MailException(202, "Invalid flag present in SetRestrictions value.");
		if ((piUnsetRestrictions | 0x0f) != 0x0f) throw new MailException(202, "Invalid flag present in UnsetRestrictions value.");
		// A flag in both masks would be contradictory: set 0x03 with unset 0x02 gives 0x02 here
		// and throws.
		if ((piSetRestrictions & piUnsetRestrictions) != 0) throw new MailException(202, "No flag may be present in both SetRestrictions and UnsetRestrictions.");
		 
		TextBuffer3 pysUrl = new TextBuffer3();
		pysUrl.Assign("/drive/v3/drives");
		pysUrl.AppendChar('/');
		pysUrl.AppendEncoded(psharedDriveId);
		SetExtraHeaderIf(includeAllDrives, "useDomainAdminAccess", "true");
		ConfigureBuilder();
		await Builder.WriteOpenBraceAsync();
		 
		await AddPairAsync("name", pysName, 2);
		 
		if (piSetRestrictions != 0 || piUnsetRestrictions != 0) {
			await Builder.WritePropertyAsync("restrictions");
			await Builder.WriteOpenBraceAsync();
			// Only restrictions whose bit appears in either mask are written, as true if set and
			// false if unset; set 0x01 with unset 0x04 writes adminManagedRestrictions true and
			// domainUsersOnly false and omits the other two.
			int piChanged = piSetRestrictions | piUnsetRestrictions;
			if (HasFlag(piChanged, 0x01)) await AddBoolAsync("adminManagedRestrictions", HasFlag(piSetRestrictions, 0x01));
			if (HasFlag(piChanged, 0x02)) await AddBoolAsync("copyRequiresWriterPermission", HasFlag(piSetRestrictions, 0x02));
			if (HasFlag(piChanged, 0x04)) await AddBoolAsync("domainUsersOnly", HasFlag(piSetRestrictions, 0x04));
			if (HasFlag(piChanged, 0x08)) await AddBoolAsync("driveMembersOnly", HasFlag(piSetRestrictions, 0x08));
			await Builder.WriteCloseBraceAsync();
		}
		 
		await Builder.WriteCloseBraceAsync();
		await SendHeaderAsync(pysUrl.GetText(), 7, Builder.GetOutput());
	}

	public async Task UpdatePermission(string psharedDriveId, string ppermissionId, int pyrRole) {
		ValidateNonEmpty(psharedDriveId, "Must specify a shared drive Id when calling this method.", true);
		ValidateNonEmpty(ppermissionId, "Must specify a permission Id when calling this method.", true);
		// Only roles 0, 1, 2, 4 and 5 are accepted; 3 falls inside the range but is excluded
		// explicitly.
		if ((pyrRole < 0 || pyrRole > 5) || pyrRole == 3) throw new MailException(202, "Invalid role, must be 0, 1, 2, 4, or 5.");
		 
		MediaInfo pysPermission = new MediaInfo();
		pysPermission.SetCaption(ppermissionId);
		pysPermission.SetHeight(pyrRole);
		// Action 2 makes ApplyConfigAsync put the permission id in the URL and send only the role.
		// The shared drive id is used as the file id.
		pysPermission.SetWidth(2);
		await ApplyConfigAsync(psharedDriveId, pysPermission);
	}

	public async Task ApplyConfigAsync(string pfileId, MediaInfo pysPermission) {
		// Width is the action code: 0 does nothing, 1 writes role, type and grantee, and 2 writes
		// only the role. Any other nonzero value sends no object. Values of 2 and above add the
		// permission id to the URL.
		int piAction = pysPermission.GetWidth();
		if (piAction == 0) return;
		 
		TextBuffer3 pysUrl = new TextBuffer3();
		pysUrl.Assign("/drive/v3/files");
		pysUrl.AppendChar('/');
		pysUrl.AppendEncoded(pfileId);
		pysUrl.Append("/permissions");
		if (piAction >= 2) {
			pysUrl.AppendChar('/');
			pysUrl.AppendEncoded(pysPermission.GetCaption());
		}
		SetExtraHeader("supportsAllDrives", "true");
		SetExtraHeaderIf(includeAllDrives, "useDomainAdminAccess", "true");
		ConfigureBuilder();
		if (piAction == 1 || piAction == 2) {
			SetExtraHeaderIf(isBusy, "transferOwnership", "true");
			TextBuffer3 CR = new TextBuffer3();
			await Builder.WriteOpenBraceAsync();
			 
			AppendRole(pysPermission.GetHeight(), CR);
			await SendHeadersAsync("role", CR.GetText());
			 
			if (piAction == 1) {
				AppendGranteeType(pysPermission.GetDepth(), CR);
				await SendHeadersAsync("type", CR.GetText());
				 
				// Depth 0 or 1 sends the email address. Depth 2 sends the domain, and depth 2 or
				// more also adds allowFileDiscovery.
				if (pysPermission.GetDepth() <= 1) await SendHeadersAsync("emailAddress", pysPermission.GetSubtitle());
				else {
					if (pysPermission.GetDepth() == 2) await SendHeadersAsync("domain", pysPermission.GetTitle());
					await AddBoolAsync("allowFileDiscovery", pysPermission.IsComplete());
				}
			}
			await Builder.WriteCloseBraceAsync();
		}
		// Each action maps to its own method code: 1 gives 2, 2 gives 7, and any other nonzero
		// value gives 6.
		int piMethod = piAction == 1 ? 2 : piAction == 2 ? 7 : 6;
		await SendHeaderAsync(pysUrl.GetText(), piMethod, Builder.GetOutput());
		 
		// Clearing the action makes a repeated call with the same object return early.
		pysPermission.SetWidth(0);
		 
		if (piAction == 1) {
			((ElementAccessor)this).SetPath("/json/id");
			pysPermission.SetCaption(((ElementAccessor)this).FinishAsync());
		}
	}

	public async Task<string> CopyFileAsync(string ppathName, string ptext) {
		RequireNonEmpty(ppathName, "Must specify a file name to use as the new resource name when calling this method.");
		ShareInfo pFileInfo;
		 
		// The first permission entry, if any, is passed as the file info for the upload and
		// receives the new id afterwards.
		pFileInfo = permissionEntries.Count > 0 ? (ShareInfo)permissionEntries[0] : null;
		await UploadFileAsync(ppathName, ptext, pFileInfo, false);
		((ElementAccessor)this).SetPath("/json/id");
		if (pFileInfo != null) {
			pFileInfo.SetLabel(((ElementAccessor)this).FinishAsync());
		}
		return ((ElementAccessor)this).FinishAsync();
	}

	/// <summary>Writes the metadata of a file as a request body.</summary>
	public async Task UpdateMetadata(string ppathName, string pMimeType, ShareInfo pFileInfo, bool pbRevisionMetadata) {
		ConfigureBuilder();
		await Builder.WriteOpenBraceAsync();
		await SendHeadersAsync("kind", "drive#file");
		await SendHeadersAsync("name", ppathName);
		await AddPairAsync("mimeType", pMimeType, 2);
		if (pFileInfo != null) {
			// copyRequiresWriterPermission is left out when the priority is 1.
			if (pFileInfo.GetPriority() != 1) {
				await AddBoolAsync("copyRequiresWriterPermission", pFileInfo.IsPublic());
			}
			await AddPairAsync("description", pFileInfo.GetNote(), 2);
			// When importBuffer has text, the file info's value gives way here and the buffer's
			// text is written as modifiedTime below.
			await AddPairAsync("modifiedTime", (importBuffer.GetLength() > 0) ? "" : pFileInfo.GetTitleText(), 2);
			await AddBoolAsync("starred", pFileInfo.IsLocked());
			// Revision metadata leaves out createdTime and parents and writes trashed instead.
			if (!pbRevisionMetadata) {
				StringList CR3 = new StringList();
				await AddPairAsync("createdTime", (exportBuffer.GetLength() > 0) ? "" : pFileInfo.GetDescription(), 2);
				// The target is split on commas, so "a,b" gives two parent entries.
				SplitInto(pFileInfo.GetTarget(), ",", CR3);
				await AppendSegmentsAsync("parents", CR3, 2);
				CR3 = null;
			}
			if (pbRevisionMetadata) {
				await AddBoolAsync("trashed", pFileInfo.IsHidden());
			}
		}
		if (!pbRevisionMetadata) {
			await AddPairAsync("createdTime", exportBuffer.GetText(), 2);
		}
		await AddPairAsync("modifiedTime", importBuffer.GetText(), 2);
		await Builder.WriteCloseBraceAsync();
	}
}

}
