/*
 * Forwards transfer, listing and shared-link events to an optional event sink, maps named
 * configuration options onto private fields and accessor methods, and builds JSON requests for
 * fixed Dropbox API URLs. In HandleOptionAsync, a key with no value reads the current setting back
 * as text, while a key with a value stores it and returns an empty string. Keys not handled here
 * go first to M, if it accepts them, and then to the base class. Each request method passes its
 * arguments through b into TextBuffer3 buffers, writes a JSON body through Builder, sends it, and
 * selects a JSON path whose value FinishAsync returns.
 */
using System;
using System.Threading.Tasks;

#pragma warning disable CS1591, CS1573, CS8021, CS8019
namespace BlobStorage {
	using nsoftware.CloudStorage;
	internal partial class DropboxClient : ElementAccessor, ISharedLinkEvents, IBaseTransferEvents, ISslEvents {
		/// <summary>
		/// Each Fire method passes its arguments unchanged to eventSink and does nothing when no
		/// sink is set.
		/// </summary>
		public override void FireFragmentComplete(int ab, int ac, bool[] ae) {
			if (eventSink != null) {
				eventSink.FireFragmentComplete(ab, ac, ae);
			}
		}

		public void FireResourceList(string ab, string ac, string ae, int ag, string ah, long aj, int ak, string al, string an, bool ao) {
			if (eventSink != null) {
				eventSink.FireResourceList(ab, ac, ae, ag, ah, aj, ak, al, an, ao);
			}
		}

		public void FireSharedLinkList(string ab, string ac, string ae, string ag, int ah, int aj, string ak) {
			if (eventSink != null) {
				eventSink.FireSharedLinkList(ab, ac, ae, ag, ah, aj, ak);
			}
		}

		/// <summary>
		/// Release runs only after the base session finishes; if the base call throws, Release is
		/// not reached.
		/// </summary>
		public override async Task RunSessionAsync() {
			await base.RunSessionAsync();
			Release();
		}

		public override async Task<string> HandleOptionAsync(ConfigEntry2 ab) {
			// The three Account keys are matched only when no value is given; a key of this name
			// with a value falls through to the later checks.
			if (ab.MatchesKey("AccountHomeNamespace") && ab.IsKeyOnly()) {
				return R.k();
			}
			if (ab.MatchesKey("AccountHomePath") && ab.IsKeyOnly()) {
				return R.n();
			}
			if (ab.MatchesKey("AccountRootNamespace") && ab.IsKeyOnly()) {
				return R.G();
			}
			if (ab.MatchesKey("AllowCopySharedFolders")) {
				if (ab.IsKeyOnly()) {
					// Boolean options answer "True" or "False" and store ab.AsBool() when a value
					// is given.
					return eek ? "True" : "False";
				}
				eek = ab.AsBool();
				return "";
			}
			if (ab.MatchesKey("AllowFolderDownloads")) {
				if (ab.IsKeyOnly()) {
					return eel ? "True" : "False";
				}
				eel = ab.AsBool();
				return "";
			}
			if (ab.MatchesKey("AllowOwnershipTransfers")) {
				if (ab.IsKeyOnly()) {
					return c ? "True" : "False";
				}
				c = ab.AsBool();
				return "";
			}
			if (ab.MatchesKey("ClientModifiedTime")) {
				if (ab.IsKeyOnly()) {
					// Text options are kept in holder objects: T reads the stored text and m
					// stores the raw value as given.
					return efg.T();
				}
				efg.m(ab.RawValue());
				return "";
			}
			if (ab.MatchesKey("CreateLinkExpiration")) {
				if (ab.IsKeyOnly()) {
					return eeo.T();
				}
				eeo.m(ab.RawValue());
				return "";
			}
			if (ab.MatchesKey("CreateLinkPassword")) {
				if (ab.IsKeyOnly()) {
					return eep.T();
				}
				eep.m(ab.RawValue());
				return "";
			}
			if (ab.MatchesKey("CreateLinkVisibility")) {
				if (ab.IsKeyOnly()) {
					// Integer options use getter and setter pairs whose names do not mirror each
					// other; for example, MaxRevisionResults reads through Q and writes through G,
					// while MaxSearchResults does the reverse.
					return P().ToString() ?? "";
				}
				D(ab.AsInt());
				return "";
			}
			if (ab.MatchesKey("DateFormat")) {
				if (ab.IsKeyOnly()) {
					return eeq.T();
				}
				eeq.m(ab.RawValue());
				return "";
			}
			if (ab.MatchesKey("IfRevision")) {
				if (ab.IsKeyOnly()) {
					return k();
				}
				U(ab.RawValue());
				return "";
			}
			if (ab.MatchesKey("IncludeDeleted")) {
				if (ab.IsKeyOnly()) {
					return eer ? "True" : "False";
				}
				eer = ab.AsBool();
				return "";
			}
			if (ab.MatchesKey("IncludeMounted")) {
				if (ab.IsKeyOnly()) {
					return ees ? "True" : "False";
				}
				ees = ab.AsBool();
				return "";
			}
			if (ab.MatchesKey("ListRevisionsMode")) {
				if (ab.IsKeyOnly()) {
					return n().ToString() ?? "";
				}
				B(ab.AsInt());
				return "";
			}
			if (ab.MatchesKey("MaxResults")) {
				if (ab.IsKeyOnly()) {
					return m().ToString() ?? "";
				}
				H(ab.AsInt());
				return "";
			}
			if (ab.MatchesKey("MaxRevisionResults")) {
				if (ab.IsKeyOnly()) {
					return Q().ToString() ?? "";
				}
				G(ab.AsInt());
				return "";
			}
			if (ab.MatchesKey("MaxSearchResults")) {
				if (ab.IsKeyOnly()) {
					return G().ToString() ?? "";
				}
				Q(ab.AsInt());
				return "";
			}
			if (ab.MatchesKey("MuteFileUploads")) {
				if (ab.IsKeyOnly()) {
					return eeu ? "True" : "False";
				}
				eeu = ab.AsBool();
				return "";
			}
			if (ab.MatchesKey("PermanentlyDelete")) {
				if (ab.IsKeyOnly()) {
					return eew ? "True" : "False";
				}
				eew = ab.AsBool();
				return "";
			}
			if (ab.MatchesKey("RecurseSubfolders")) {
				if (ab.IsKeyOnly()) {
					return A ? "True" : "False";
				}
				A = ab.AsBool();
				return "";
			}
			if (ab.MatchesKey("RenameIfExists")) {
				if (ab.IsKeyOnly()) {
					return U() ? "True" : "False";
				}
				W(ab.AsBool());
				return "";
			}
			if (ab.MatchesKey("ThumbnailFormat")) {
				if (ab.IsKeyOnly()) {
					return Tn().ToString() ?? "";
				}
				oa(ab.AsInt());
				return "";
			}
			if (ab.MatchesKey("ThumbnailMode")) {
				if (ab.IsKeyOnly()) {
					return Tm().ToString() ?? "";
				}
				oE(ab.AsInt());
				return "";
			}
			if (ab.MatchesKey("ThumbnailSize")) {
				if (ab.IsKeyOnly()) {
					return Tv().ToString() ?? "";
				}
				oU(ab.AsInt());
				return "";
			}
			// M is consulted only after every local key has been checked. It also comes before
			// LogLevel, so if M accepts LogLevel, the branch below never runs.
			if (M != null && M.T(ab)) {
				return await M.r(ab);
			}
			if (ab.MatchesKey("LogLevel")) {
				if (ab.IsKeyOnly()) {
					return await base.HandleOptionAsync(ab);
				}
				// Setting LogLevel hands it to M as well, when M exists, before the base class
				// applies it. Reading LogLevel asks only the base class.
				if (M != null) await M.r(ab);
				return await base.HandleOptionAsync(ab);
			}
			return await base.HandleOptionAsync(ab);
		}

		internal async Task RunRequestAsync(string fromPath, string toPath) {
			r(eeh, fromPath, toPath, false);
		}

		internal async Task SyncMetadataAsync() {
			// M.a(true) must complete before M.J() is passed to base.bE.
			await M.a(true);
			base.bE(M.J());
		}

		internal async Task<string> CopyResourceAsync(string ab, string ac) {
			TextBuffer3 ae = new TextBuffer3();
			TextBuffer3 ag = new TextBuffer3();
			b("FromResource", ab, true, false, true, false, false, ae);
			b("ToResourcePath", ac, true, true, eex, false, false, ag);
			// The two path buffers filled by b are handed to u only after both have been built.
			await u(ae.T(), ag.T(), true);
			SetPath("/json/metadata/id");
			return ((ElementAccessor)this).FinishAsync();
		}

		internal async Task<string> CreateNewFolderAsync(string ab) {
			TextBuffer3 ae = new TextBuffer3();
			b("NewFolderPath", ab, true, true, false, false, false, ae);
			await la(ae);
			((ElementAccessor)this).ConfigureBuilder();
			await Builder.Nv();
			await SendHeadersAsync("path", ae.T());
			await AddBoolAsync("autorename", eex);
			await Builder.Nr();
			// Builder.o() is taken only after the Nr call that matches the single Nv call.
			await SendHeaderAsync("https://api.dropboxapi.com/2/files/create_folder_v2", 2, Builder.o());
			SetPath("/json/metadata/id");
			return ((ElementAccessor)this).FinishAsync();
		}

		internal async Task<string> CreateSharedLinkAsync(string ab) {
			TextBuffer3 ae = new TextBuffer3();
			b("Resource", ab, true, true, true, false, false, ae);
			// Visibility 2 needs a password. The check runs before any request is built, so
			// nothing is sent when it fails.
			if (t == 2 && eep.H() == 0) throw new MailException(202, "Must set CreateLinkPassword before calling this method when CreateLinkVisibility is set to 2.");
			((ElementAccessor)this).ConfigureBuilder();
			await Builder.Nv();
			await SendHeadersAsync("path", ae.T());
			await Builder.y("settings");
			await Builder.Nv();
			// ae is reused here: Q overwrites the path sent above with the value for t.
			Q(t, ae);
			await SendHeadersAsync("requested_visibility", ae.T());
			// link_password carries the CreateLinkPassword text only when t is 2; for any other
			// visibility it is sent empty.
			ae.m(t == 2 ? eep.T() : "");
			await AddPairAsync("link_password", ae.T(), 2);
			await AddPairAsync("expires", eeo.T(), 2);
			await Builder.Nr();
			// The two Nr calls match the two Nv calls, the outer one and the one after "settings".
			await Builder.Nr();
			await SendHeaderAsync("https://api.dropboxapi.com/2/sharing/create_shared_link_with_settings", 2, Builder.o());
			SetPath("/json/url");
			return ((ElementAccessor)this).FinishAsync();
		}
	}
}
