/*
 * Fills item, share-link and permission records from a response, addressing fields by path under a
 * prefix. Each of the three readers asks ExistsPathAsync whether a named field exists under
 * promptTarget. Only when it does, the reader passes the value from a follow-up call to the
 * matching setter; that call is FinishAsync, GetLocalFileName, ConnectAsync or GetEcdheCurves,
 * depending on the field. Each value call directly follows the check for its field. Fields that
 * are absent leave their setters uncalled, so the record keeps whatever it held before.
 */
using System;
using System.IO.Compression;
using System.Threading.Tasks;
using System.ComponentModel;

namespace BlobStorage {
  internal sealed partial class FileMetadataLoader : ElementAccessor, IItemListEvents, IBaseTransferEvents, ISslEvents {
		/// <summary>
		/// Reads the item's text fields, passes odata.type through ST and takes FileSizeBytes from
		/// GetEcdheCurves, then reads the parent's Id.
		/// </summary>
		private async Task ReadItemAsync(string promptTarget, ItemFieldWriter item) {
			TextBuffer3 parentPath = new TextBuffer3();
			if (await ExistsPathAsync(promptTarget, "CreatorFirstName")) {
				item.o(FinishAsync());
			}
			if (await ExistsPathAsync(promptTarget, "CreatorLastName")) {
				item.U(FinishAsync());
			}
			if (await ExistsPathAsync(promptTarget, "CreationDate")) {
				item.P(FinishAsync());
			}
			if (await ExistsPathAsync(promptTarget, "Description")) {
				item.c(FinishAsync());
			}
			if (await ExistsPathAsync(promptTarget, "ExpirationDate")) {
				item.e(FinishAsync());
			}
			if (await ExistsPathAsync(promptTarget, "id")) {
				item.y(FinishAsync());
			}
			if (await ExistsPathAsync(promptTarget, "Name")) {
				item.W(FinishAsync());
			}
			if (await ExistsPathAsync(promptTarget, "path")) {
				item.S(FinishAsync());
			}
			if (await ExistsPathAsync(promptTarget, "odata.type")) {
				item.tt(ST(FinishAsync()));
			}
			if (await ExistsPathAsync(promptTarget, "FileSizeBytes")) {
				item.tM(GetEcdheCurves());
			}
			// The parent Id sits one level down, so a second path is built from promptTarget and
			// "Parent/" and probed for "Id". promptTarget itself is a string and stays unchanged.
			parentPath.m(promptTarget);
			parentPath.a("Parent/");
			if (await ExistsPathAsync(parentPath.T(), "Id")) {
				item.r(FinishAsync());
			}
		}
		/// <summary>
		/// ShareType and ShareAccessLevel are converted through Sx and SO, flags come from
		/// GetLocalFileName and counts from ConnectAsync. NotifyOnUse is looked up under the nested
		/// Settings/ path.
		/// </summary>
		private async Task ReadLinkAsync(string promptTarget, LinkRecord link) {
			if (await ExistsPathAsync(promptTarget, "Id")) {
				link.V(FinishAsync());
			}
			if (await ExistsPathAsync(promptTarget, "Uri")) {
				link.m(FinishAsync());
			}
			if (await ExistsPathAsync(promptTarget, "Title")) {
				link.D(FinishAsync());
			}
			if (await ExistsPathAsync(promptTarget, "ShareType")) {
				link.H(Sx(FinishAsync()));
			}
			if (await ExistsPathAsync(promptTarget, "ShareAccessLevel")) {
				link.B(SO(FinishAsync()));
			}
			if (await ExistsPathAsync(promptTarget, "CreationDate")) {
				link.c(FinishAsync());
			}
			if (await ExistsPathAsync(promptTarget, "ExpirationDate")) {
				link.I(FinishAsync());
			}
			if (await ExistsPathAsync(promptTarget, "IsViewOnly")) {
				link.o(GetLocalFileName());
			}
			if (await ExistsPathAsync(promptTarget, "MaxDownloads")) {
				link.G(ConnectAsync());
			}
			if (await ExistsPathAsync(promptTarget, "Settings/NotifyOnUse")) {
				link.r(GetLocalFileName());
			}
			if (await ExistsPathAsync(promptTarget, "TotalDownloads")) {
				link.k(ConnectAsync());
			}
		}
		/// <summary>
		/// Sets each permission flag found under promptTarget, then derives two values from Id.
		/// </summary>
		private async Task ReadPermissionAsync(string promptTarget, PermissionData permission) {
			TextBuffer3 rawId = new TextBuffer3();
			TextBuffer3 lastValue = new TextBuffer3();
			TextBuffer3 firstValue = new TextBuffer3();
			if (await ExistsPathAsync(promptTarget, "CanUpload")) {
				permission.CC(GetLocalFileName());
			}
			if (await ExistsPathAsync(promptTarget, "CanDownload")) {
				permission.Cg(GetLocalFileName());
			}
			if (await ExistsPathAsync(promptTarget, "CanView")) {
				permission.Cq(GetLocalFileName());
			}
			if (await ExistsPathAsync(promptTarget, "CanDelete")) {
				permission.CO(GetLocalFileName());
			}
			if (await ExistsPathAsync(promptTarget, "CanManagePermissions")) {
				permission.Cb(GetLocalFileName());
			}
			if (await ExistsPathAsync(promptTarget, "NotifyOnDownload")) {
				permission.CK(GetLocalFileName());
			}
			if (await ExistsPathAsync(promptTarget, "NotifyOnUpload")) {
				permission.CF(GetLocalFileName());
			}
			if (await ExistsPathAsync(promptTarget, "IsOwner")) {
				permission.Cp(GetLocalFileName());
			}
			// Unlike the flags above, Id is read without an ExistsPathAsync check, so the steps
			// below always run.
			await H(promptTarget, "Id", rawId);
			// Both buffers start from rawId's text. Each is then cut at offsets taken from its '='
			// and ',' characters, and the results go to CN and Cv.
			lastValue.m(rawId.T());
			firstValue.m(rawId.T());
			firstValue.L(rawId.TE('=') + 1, rawId.TE(','));
			lastValue.U(rawId.Ty('=') + 1);
			permission.CN(lastValue.T());
			permission.Cv(firstValue.T());
		}

	}
}
