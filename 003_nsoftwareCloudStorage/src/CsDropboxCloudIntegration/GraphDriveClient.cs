/*
 * Passes drive-list, fragment-completion and resource-list events on to the attached listener, and
 * clears the upload, pause, cancel and closed flags when the session is reset. Private wrappers
 * let the rest of the class reach protected base-class members.
 */
namespace BlobStorage {
using System;
using System.Threading.Tasks;
using System;

internal partial class GraphDriveClient
: ElementAccessor, IDriveListEvents, IBaseTransferEvents, ISslEvents {

	protected internal override void ResetSession2() {
		isUploading = isPaused = isCancelled = isClosed = false;
		base.ResetSession2();
	}
	/// <summary>
	/// Each event method checks the listener on every call, so events raised while none is attached
	/// are dropped.
	/// </summary>
	public void FireDriveList(String FRId, String FName, String FDType, int FTAmt, String FVAmt, String FUAmt) {
		if (listener != null) {
			listener.FireDriveList(FRId, FName, FDType, FTAmt, FVAmt, FUAmt);
		}
	}
	public override void FireFragmentComplete(int FFID, int FFSize, bool[] FPd) {
		if (listener != null) {
			listener.FireFragmentComplete(FFID, FFSize, FPd);
		}
	}
	public virtual void FireResourceList(String FRId, String FName, String FDe, String FCTime, int FMTCFV, String FMTCO, String FIsDir, long FSize, String FParentId, bool FIsDel) {
		if (listener != null) {
			listener.FireResourceList(FRId, FName, FDe, FCTime, FMTCFV, FMTCO, FIsDir, FSize, FParentId, FIsDel);
		}
	}
	// Internal methods that have protected access in our base class
	private Task EnsureSessionAsync() {return base.RunSessionAsync();}
	/// <summary>
	/// Hands back the base task without awaiting it.
	/// </summary>
	private Task<String> ResolveValueAsync(ConfigEntry2 ab) {return base.HandleOptionAsync(ab);}
	private void ApplyValue(String ab) {base.SetContentKey(ab);}
	private string ReadPath() {return base.GetContentKey();}
}

}
