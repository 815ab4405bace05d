/*
 * Implements a client for the Drive v3 REST API: files, folders, revisions, permissions, change
 * feeds, shared drives, uploads and downloads. The settings, result collections and page markers
 * all live in fields, and each public call reads and updates them, so calls are not independent;
 * for example, Tu continues from markers that earlier Tu or TM calls left behind. Each call builds
 * a path under /drive/v3, adds query parameters and a JSON body, sends it through inherited
 * helpers and ce, then parses the JSON reply with the Read* methods. Each parsed item goes into a
 * collection and is also reported through the Fire* methods to the owner, when the owner
 * implements apu. Uploads either send metadata alone or open a resumable session, whose Location
 * header becomes resumeUrl for the whole or chunked transfer that follows.
 */
namespace cs220U
{
    using System;


    /// <summary>
    /// Derives from akM and implements apu itself, so it both raises and forwards the list and
    /// fragment events. The Read* methods fill resources, childResources, permissions, changes and
    /// sharedDrives, and the index-based settings in Xd read back from resources, so the most
    /// recent list or fetch call decides what those settings see.
    /// </summary>
    internal class aNB : akM, apu, GzL, GRq
    {
        private bool includeFolderProperties;
        private bool includeAllDrives;
        /// <summary>
        /// Validated to 0..2 by E(int). ListResourcesCore adds a q filter that excludes folders for
        /// 1, keeps only folders for 2, and adds no filter for 0.
        /// </summary>
        private int listResourcesMode;
        /// <summary>
        /// Validated to 0..3 by I(int) and mapped by GetCorpora to user, domain, drive and
        /// allDrives. The value 2 also requires sharedDriveId and sends it as driveId.
        /// </summary>
        private int listResourcesScope;
        /// <summary>
        /// Like the other max fields, -1 means no pageSize parameter is sent, because the u(bool,
        /// ...) calls pass false when the value is -1.
        /// </summary>
        private int maxPermissionResults;
        private int maxResults;
        private int maxRevisionResults;
        private int maxSharedDriveResults;
        /// <summary>
        /// Set from incompleteSearch by every ListResourcesCore call, and exposed only for reading
        /// through the SearchIncomplete setting.
        /// </summary>
        private bool searchIncomplete;
        private bool transferOwnership;
        private bool useDomainAdminAccess;
        private akw oauth;
        /// <summary>
        /// When true, BuildUrl skips the hostUrl prefix, so the path given to ce must already be a
        /// full URL such as resumeUrl. Aq resets it unless holdState is set.
        /// </summary>
        private bool absoluteUrlRequest;
        /// <summary>
        /// Set only inside ExportResource, so that the Aq call after its first request changes
        /// nothing before the second request.
        /// </summary>
        private bool holdState;
        private ako account = new ako();
        private aet changes = new aet();
        private aet childResources = new aet();
        private aet permissions = new aet();
        private aet queryParams = new aet();
        /// <summary>
        /// Holds either files or revisions, depending on the last call: Au, Ty and the template
        /// lookups in S, C and AR all use it, and AP fills it with revisions.
        /// </summary>
        private aet resources = new aet();
        private aet sharedDrives = new aet();
        private GFk authorization = new GFk();
        /// <summary>
        /// The paging marker for Tu. It is kept exclusive with startChangeMarker by the M(string)
        /// and H(string) setters.
        /// </summary>
        private GFk changeMarker = new GFk();
        private GFk childMarker = new GFk();
        private GFk docsExportFormat = new GFk();
        private GFk drawingsExportFormat = new GFk();
        private GFk sheetsExportFormat = new GFk();
        private GFk slidesExportFormat = new GFk();
        private GFk startChangeMarker = new GFk();
        private GFk permissionMarker = new GFk();
        private Gzw resourceData = new Gzw();
        private GFk resourceMarker = new GFk();
        private GFk revisionMarker = new GFk();
        private GFk resumeUrl = new GFk();
        private GFk sharedDriveId = new GFk();
        private GFk sharedDriveMarker = new GFk();
        /// <summary>
        /// The literal "default" means each call sends its own field list through SetFields. Any
        /// other value, including the "*" chosen by IncludeAllFields, is sent as the fields
        /// parameter in its place.
        /// </summary>
        private GFk requestedFields = new GFk();
        /// <summary>
        /// Like clientModifiedTime, it is written into request bodies as createdTime. In
        /// WriteResourceJson and S, a value here keeps a template resource's own time out of the
        /// body.
        /// </summary>
        private GFk clientCreatedTime = new GFk();
        private GFk clientModifiedTime = new GFk();
        /// <summary>
        /// When revisionId.I() is above zero, FetchResource, DownloadResource, An and metadata-only
        /// updates address /revisions/{id} under the file, and Au reads revision fields instead of
        /// file fields.
        /// </summary>
        private GFk revisionId = new GFk();
        /// <summary>
        /// Only set when the owner implements apu; with any other owner, every Fire* call does
        /// nothing.
        /// </summary>
        private apu events = null;
        private GFk hostUrl = new GFk();
        /// <summary>
        /// Assigns events before Reset runs, and the oauth helper receives this component as its
        /// third argument.
        /// </summary>
        public aNB(object owner, object context) : base(owner, context)
        {
            if (owner is apu) events = (apu)owner;
            oauth = new akw(null, context, this);
            oauth.E("https://accounts.google.com/o/oauth2/auth", "https://accounts.google.com/o/oauth2/token", "https://www.googleapis.com/auth/drive");
            Reset();
        }
        /// <summary>
        /// Restores every setting to its default: limits to -1, includeAllDrives to true, export
        /// formats to docx, png, xlsx and pptx, requestedFields to "default", and the API host. It
        /// also clears all collections, markers and client times, and calls Ux with a JSON content
        /// type. It is called from the constructor and from iO after base.iO.
        /// </summary>
        private void Reset()
        {
            absoluteUrlRequest = false;
            includeFolderProperties = false;
            includeAllDrives = true;
            listResourcesMode = 0;
            listResourcesScope = 0;
            maxPermissionResults = -1;
            maxResults = -1;
            maxSharedDriveResults = -1;
            searchIncomplete = false;
            holdState = false;
            transferOwnership = false;
            useDomainAdminAccess = false;
            this.maxRevisionResults = -1;
            Ux("application/json");
            account.N();
            changes.Clear();
            childResources.Clear();
            changeMarker.E();
            childMarker.E();
            docsExportFormat.f("docx");
            drawingsExportFormat.f("png");
            sheetsExportFormat.f("xlsx");
            slidesExportFormat.f("pptx");
            hostUrl.f("https://www.googleapis.com");
            startChangeMarker.E();
            permissions.Clear();
            permissionMarker.E();
            queryParams.Clear();
            this.resources.Clear();
            resourceData.v();
            resourceMarker.E();
            requestedFields.f("default");
            resumeUrl.E();
            sharedDriveId.E();
            sharedDrives.Clear();
            sharedDriveMarker.E();
            clientCreatedTime.E();
            this.clientModifiedTime.E();
            revisionMarker.E();
            revisionId.E();
            authorization.E();
            oauth.E("https://accounts.google.com/o/oauth2/auth", "https://accounts.google.com/o/oauth2/token", "https://www.googleapis.com/auth/drive");
        }
        public ako Q()
        {
            return account;
        }
        /// <summary>
        /// Keeps the value in authorization as well as passing it on, so that wh can return it and
        /// ce only supplies an OAuth value while authorization.I() is zero.
        /// </summary>
        public override void wq(string value)
        {
            authorization.f(value);
            base.wq(value);
        }
        public override string wh()
        {
            return authorization.M();
        }
        public string H()
        {
            return changeMarker.M();
        }
        /// <summary>
        /// If this marker and the current start marker both pass the E test, the start marker is
        /// first set to an empty string through H, so that Tu uses at most one of them; H(string)
        /// does the same thing in the other direction.
        /// </summary>
        public void M(string value)
        {
            if (E(value) > 0 && E(l()) > 0)
            {
                H("");
            }
            changeMarker.f(value);
        }
        public string o()
        {
            return childMarker.M();
        }
        public void K(string value)
        {
            childMarker.f(value);
        }
        public aet C()
        {
            return changes;
        }
        public aet M()
        {
            return childResources;
        }
        public int v()
        {
            return listResourcesMode;
        }
        /// <summary>
        /// Any value outside 0..2 throws GFF 202, and the old value is kept.
        /// </summary>
        public void E(int value)
        {
            if (value < 0 || value > 2) throw new GFF(202, "ListResourcesMode must be set to 0, 1, or 2.");
            listResourcesMode = value;
        }
        public int u()
        {
            return listResourcesScope;
        }
        public void I(int value)
        {
            if (value < 0 || value > 3) throw new GFF(202, "ListResourcesScope must be set to 0, 1, 2, or 3.");
            listResourcesScope = value;
        }
        public int D()
        {
            return maxPermissionResults;
        }
        /// <summary>
        /// Accepts -1 and 1..100. For example, 0 fails the first test, 101 fails the second, and -2
        /// fails the first; each of these throws GFF 202 without changing the field.
        /// </summary>
        public void u(int value)
        {
            if (!(value == -1 || value >= 1) || value > 100) throw new GFF(202, "Valid values for MaxPermissionResults are -1 or 1-100 (inclusive).");
            maxPermissionResults = value;
        }
        public int K()
        {
            return maxResults;
        }
        /// <summary>
        /// Same rule as MaxPermissionResults, but with an upper bound of 1000, so 1000 is accepted
        /// and 1001 throws.
        /// </summary>
        public void Q(int value)
        {
            if (!(value == -1 || value >= 1) || value > 1000) throw new GFF(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
            maxResults = value;
        }
        public void v(string value)
        {
            revisionMarker.f(value);
        }
        public int I()
        {
            return maxSharedDriveResults;
        }
        /// <summary>
        /// Accepts -1 or 1..100; all other values throw GFF 202.
        /// </summary>
        public void f(int value)
        {
            if (!(value == -1 || value >= 1) || value > 100) throw new GFF(202, "Valid values for MaxSharedDriveResults are -1 or 1-100 (inclusive).");
            maxSharedDriveResults = value;
        }
        public string l()
        {
            return startChangeMarker.M();
        }
        /// <summary>
        /// Mirror of M(string): when the incoming start marker and the current change marker both
        /// pass the E test, the change marker is set to an empty string first. TM and Tu rely on
        /// this when a new start token arrives.
        /// </summary>
        public void H(string value)
        {
            if (E(value) > 0 && E(H()) > 0)
            {
                M("");
            }
            startChangeMarker.f(value);
        }
        public string f()
        {
            return permissionMarker.M();
        }
        public void AA(string value)
        {
            permissionMarker.f(value);
        }
        public aet Tn()
        {
            return permissions;
        }
        public aet TT()
        {
            return queryParams;
        }
        public byte[] TJ()
        {
            return resourceData.l();
        }
        public void Aw(byte[] value)
        {
            resourceData.N(value);
        }
        public string TB()
        {
            return resourceMarker.M();
        }
        public void AM(string value)
        {
            resourceMarker.f(value);
        }
        public aet Tr()
        {
            return resources;
        }
        public string TQ()
        {
            return resumeUrl.M();
        }
        public void AK(string value)
        {
            resumeUrl.f(value);
        }
        public string TH()
        {
            return sharedDriveId.M();
        }
        public void As(string value)
        {
            sharedDriveId.f(value);
        }
        public string To()
        {
            return sharedDriveMarker.M();
        }
        public void AE(string value)
        {
            sharedDriveMarker.f(value);
        }
        public aet TX()
        {
            return sharedDrives;
        }
        public aNR Ts()
        {
            return oauth.H();
        }
        /// <summary>
        /// Calls base.iO first and then Reset, so the base state and this component's defaults are
        /// both restored.
        /// </summary>
        public override void iO()
        {
            base.iO();
            Reset();
        }
        /// <summary>
        /// Dispatches on the setting name. When setting.S() is true, the branch returns the stored
        /// value as text. Otherwise it stores the value taken from setting through N(), b() or l(),
        /// and falls through to return an empty string. Setters with range checks, such as
        /// ListResourcesMode, go through the validating methods, so a bad value throws GFF 202 here
        /// too.
        /// </summary>
        protected internal override string Xd(GFB setting)
        {
            if (setting.E("ClientCreatedTime"))
            {
                if (setting.S()) return clientCreatedTime.M();
                clientCreatedTime.f(setting.N());
            }
            else if (setting.E("ClientModifiedTime"))
            {
                if (setting.S()) return this.clientModifiedTime.M();
                this.clientModifiedTime.f(setting.N());
            }
            else if (setting.E("DocsExportFormat"))
            {
                if (setting.S()) return docsExportFormat.M();
                docsExportFormat.f(setting.N());
            }
            else if (setting.E("DrawingsExportFormat"))
            {
                if (setting.S()) return drawingsExportFormat.M();
                drawingsExportFormat.f(setting.N());
            }
            else if (setting.E("HostName") || setting.E("URL"))
            {
                if (setting.S()) return hostUrl.M();
                hostUrl.f(setting.N());
            }
            else if (setting.E("IconLink") && setting.S())
            {
                int index = setting.C();
                if (index < 0 || index >= this.resources.Count) throw new GFF(605, "Invalid index.");
                return ((aNt)this.resources[index]).j();
            }
            else if (setting.E("IncludeFolderProperties"))
            {
                // Boolean settings are returned as "True" or "False" and parsed through
                // setting.b().
                if (setting.S()) return includeFolderProperties ? "True" : "False";
                includeFolderProperties = setting.b();
            }
            else if (setting.E("IncludeItemsFromAllDrives"))
            {
                if (setting.S()) return includeAllDrives ? "True" : "False";
                includeAllDrives = setting.b();
            }
            else if (setting.E("ListResourcesMode"))
            {
                if (setting.S()) return v() + "";
                E(setting.l());
            }
            else if (setting.E("ListResourcesScope"))
            {
                if (setting.S()) return u() + "";
                I(setting.l());
            }
            else if (setting.E("MaxPermissionResults"))
            {
                if (setting.S()) return D() + "";
                u(setting.l());
            }
            else if (setting.E("MaxResults"))
            {
                if (setting.S()) return K() + "";
                Q(setting.l());
            }
            else if (setting.E("MaxSharedDriveResults"))
            {
                if (setting.S()) return I() + "";
                f(setting.l());
            }
            else if (setting.E("NormalizedFileName") && setting.S())
            {
                int index = setting.C();
                if (index < 0 || index >= this.resources.Count) throw new GFF(605, "Invalid index.");
                GFk fileName = new GFk();
                GetNormalizedFileName((aNt)this.resources[index], fileName);
                return fileName.M();
            }
            else if (setting.E("ResourceKey") && setting.S())
            {
                int index = setting.C();
                if (index < 0 || index >= this.resources.Count) throw new GFF(605, "Invalid index.");
                return ((aNt)this.resources[index]).GN();
            }
            else if (setting.E("SearchIncomplete") && setting.S())
            {
                // C# formats the bool as "True" or "False", which matches the other boolean
                // settings.
                return searchIncomplete + "";
            }
            else if (setting.E("SharedDriveId"))
            {
                if (setting.S()) return TH();
                As(setting.N());
            }
            else if (setting.E("SheetsExportFormat"))
            {
                if (setting.S()) return sheetsExportFormat.M();
                sheetsExportFormat.f(setting.N());
            }
            else if (setting.E("SlidesExportFormat"))
            {
                if (setting.S()) return slidesExportFormat.M();
                slidesExportFormat.f(setting.N());
            }
            else if (setting.E("TransferOwnership"))
            {
                if (setting.S()) return transferOwnership ? "True" : "False";
                transferOwnership = setting.b();
            }
            else if (setting.E("UseDomainAdminAccess"))
            {
                if (setting.S()) return useDomainAdminAccess ? "True" : "False";
                useDomainAdminAccess = setting.b();
            }
            else if (setting.E("IncludeAllFields"))
            {
                if (setting.S()) return requestedFields.Z("*") ? "True" : "False";
                if (setting.b()) requestedFields.f("*"); else requestedFields.f("default");
            }
            else if (setting.E("RequestedFields"))
            {
                if (setting.S()) return requestedFields.M();
                requestedFields.f(setting.N());
            }
            else if (setting.E("RevisionId"))
            {
                if (setting.S()) return revisionId.M();
                revisionId.f(setting.N());
            }
            else if (oauth != null && oauth.t(setting))
            {
                return oauth.u(setting);
            }
            else if (setting.E("LogLevel"))
            {
                if (setting.S()) return base.Xd(setting);
                oauth.u(setting);
                return base.Xd(setting);
            }
            else
            {
                return base.Xd(setting);
            }
            return "";
        }
        /// <summary>
        /// Adds parents without removing any. UpdateParents returns without a request when
        /// parentIds yields nothing.
        /// </summary>
        public void b(string resourceId, string parentIds)
        {
            AX(resourceId, "Must specify a resource Id when calling this method.", true);
            UpdateParents(resourceId, "", parentIds);
        }
        /// <summary>
        /// Stores the pair in queryParams, which MergeQueryParams adds to every later request until
        /// Reset clears it. Extra q values are ANDed into the request's own q.
        /// </summary>
        public void p(string name, string value)
        {
            Y(queryParams, name, value, false);
        }
        /// <summary>
        /// Adds a member to a shared drive. The role must be 0..5 but not 3 (which ParseRole and
        /// FormatRole map to owner), and the type must be 0 or 1 (user or group in
        /// FormatPermissionType). D(1) selects the create branch of ApplyPermission, and the new
        /// permission's id is then read from /json/id and returned.
        /// </summary>
        public string x(string driveId, int role, int type, string email)
        {
            AX(driveId, "Must specify a shared drive Id when calling this method.", true);
            Au(email, "Must specify an email when calling this method.");
            if (!(role >= 0 && role <= 5) || role == 3) throw new GFF(202, "Invalid role, must be 0, 1, 2, 4, or 5.");
            if (type < 0 || type > 1) throw new GFF(202, "Invalid permission type, must be 0 or 1.");
            akz permission = new akz();
            permission.I(role);
            permission.t(type);
            permission.Y(email);
            permission.D(1);
            ApplyPermission(driveId, permission);
            b("/json/id");
            return base.C();
        }
        /// <summary>
        /// Calls oauth.p(true) and passes oauth.S() directly to base.wq. Because the override is
        /// bypassed, the authorization field does not change, and ce may still supply an OAuth
        /// value later.
        /// </summary>
        public void TA()
        {
            oauth.p(true);
            base.wq(oauth.S());
        }
        /// <summary>
        /// Sends a copy request to /files/{id}/copy, with a JSON body holding the new name, the
        /// parent list split from parentIds at commas, and the client modified time. It returns the
        /// id of the copy, read from /json/id.
        /// </summary>
        public string OO(string resourceId, string newName, string parentIds)
        {
            AX(resourceId, "Must specify a resource Id when calling this method.", true);
            Au(newName, "Must specify a new name when calling this method.");
            GFk path = new GFk();
            GFN parents = new GFN();
            path.f("/drive/v3/files");
            path.N('/');
            path.wA(resourceId);
            path.M("/copy");
            f(parentIds, ",", parents);
            As("supportsAllDrives", "true");
            b();
            qyb.UU();
            base.M("name", newName);
            OB("parents", parents, 2);
            base.OV("modifiedTime", this.clientModifiedTime.M(), 2);
            qyb.Uw();
            E(path.M(), 2, qyb.p());
            b("/json/id");
            return base.C();
        }
        /// <summary>
        /// Creates a folder by posting file metadata with the folder MIME type. When
        /// includeFolderProperties is true, resources[0] serves as a template: its description,
        /// starred flag and times are written after the client times. Each template time is
        /// replaced by an empty string when the matching client time field has I() above zero.
        /// </summary>
        public string S(string name, string parentIds)
        {
            Au(name, "Must specify a name when calling this method.");
            GFN parents = new GFN();
            f(parentIds, ",", parents);
            As("supportsAllDrives", "true");
            b();
            qyb.UU();
            base.M("kind", "drive#file");
            base.M("name", name);
            base.M("mimeType", "application/vnd.google-apps.folder");
            OB("parents", parents, 2);
            base.OV("createdTime", clientCreatedTime.M(), 2);
            base.OV("modifiedTime", this.clientModifiedTime.M(), 2);
            if (includeFolderProperties && this.resources.Count > 0)
            {
                aNt source = (aNt)this.resources[0];
                base.OV("createdTime", clientCreatedTime.I() > 0 ? "" : source.a(), 2);
                base.OV("description", source.N(), 2);
                base.OV("modifiedTime", this.clientModifiedTime.I() > 0 ? "" : source.x(), 2);
                base.OV("starred", source.Ge() ? "true" : "", 4);
            }
            qyb.Uw();
            E("/drive/v3/files", 2, qyb.p());
            b("/json/id");
            return base.C();
        }
        /// <summary>
        /// Creates a shared drive. The requestId query parameter is required, and an empty value
        /// throws before any request is sent. It returns the new drive's id from /json/id.
        /// </summary>
        public string H(string name, string requestId)
        {
            Au(name, "Must specify a name when calling this method.");
            Au(requestId, "Must specify a non-empty request Id when calling this method.");
            As("requestId", requestId);
            b();
            qyb.UU();
            base.M("kind", "drive#drive");
            base.M("name", name);
            qyb.Uw();
            E("/drive/v3/drives", 2, qyb.p());
            b("/json/id");
            return base.C();
        }
        /// <summary>
        /// Deletes a file or folder. When revisionId is set, it deletes only that revision of the
        /// file.
        /// </summary>
        public void An(string resourceId)
        {
            AX(resourceId, "Must specify a resource Id when calling this method.", true);
            GFk path = new GFk();
            path.f("/drive/v3/files");
            path.N('/');
            path.wA(resourceId);
            As("supportsAllDrives", "true");
            if (revisionId.I() > 0)
            {
                path.M("/revisions/");
                path.wA(revisionId.M());
            }
            E(path.M(), 6, "");
        }
        public void AI(string driveId)
        {
            AX(driveId, "Must specify a shared drive Id when calling this method.", true);
            GFk path = new GFk();
            path.f("/drive/v3/drives");
            path.N('/');
            path.wA(driveId);
            E(path.M(), 6, "");
        }
        /// <summary>
        /// Fetches mimeType and size first, and throws GFF 607 when the fetched resource's Gh() is
        /// 1. With no exportMimeType, ResolveExportFormat maps a native document type to an export
        /// MIME type and extension, and ExportResource sends the export request. For a non-native
        /// type, ResolveExportFormat clears both values, so DownloadResource fetches the raw bytes
        /// using the size that was read. An explicit exportMimeType always exports and never
        /// changes the output path.
        /// </summary>
        public void M(string resourceId, string exportMimeType)
        {
            AX(resourceId, "Must specify a resource Id when calling this method.", true);
            aNt resource = new aNt();
            FetchResource(resourceId, "mimeType,size", resource);
            if (resource.Gh() == 1) throw new GFF(607, "The specified resource is a folder and cannot be downloaded.");
            GFk mimeType = new GFk();
            GFk extension = new GFk();
            mimeType.f(exportMimeType);
            if (mimeType.I() == 0)
            {
                mimeType.f(resource.M());
                ResolveExportFormat(mimeType, extension);
            }
            if (mimeType.I() > 0)
            {
                // When a local path is set in qii and an extension was resolved, the path is
                // compared with the extension after v() is applied to both copies. If ww reports
                // no match, the extension is passed to qii.H and qii is handed to AO before the
                // export request.
                if (qii.b() > 0 && extension.I() > 0)
                {
                    GFk currentPath = new GFk();
                    GFk expectedExtension = new GFk();
                    currentPath.f(qii.H());
                    expectedExtension.wI(extension);
                    currentPath.v();
                    expectedExtension.v();
                    if (!currentPath.ww(expectedExtension.M()))
                    {
                        qii.H(extension.M());
                        AO(qii);
                    }
                }
                ExportResource(resourceId, mimeType.M());
            }
            else
            {
                DownloadResource(resourceId, resource.Gp());
            }
        }
        /// <summary>
        /// Sends the delete method code to /files/trash; there is no resource id and no body.
        /// </summary>
        public void TC()
        {
            GFk path = new GFk();
            path.f("/drive/v3/files");
            path.M("/trash");
            E(path.M(), 6, "");
        }
        /// <summary>
        /// Requests the about endpoint with a fixed field list, or with requestedFields when that
        /// is not "default". The account object is reset by N() before it is filled, so any field
        /// missing from the reply stays at its reset value rather than keeping the result of an
        /// earlier call.
        /// </summary>
        public void Te()
        {
            SetFields("canCreateDrives,storageQuota(usageInDrive,limit,usage,usageInDriveTrash),user(emailAddress,displayName,permissionId)");
            E("/drive/v3/about", 1, "");
            account.N();
            if (base.M("/json/canCreateDrives"))
            {
                account.b(S());
            }
            if (base.M("/json/storageQuota/usageInDrive"))
            {
                account.K(p());
            }
            if (base.M("/json/user/emailAddress"))
            {
                account.u(base.C());
            }
            if (base.M("/json/user/displayName"))
            {
                account.v(base.C());
            }
            if (base.M("/json/user/permissionId"))
            {
                account.Y(base.C());
            }
            if (base.M("/json/storageQuota/limit"))
            {
                account.f(p());
            }
            if (base.M("/json/storageQuota/usage"))
            {
                account.x(p());
            }
            if (base.M("/json/storageQuota/usageInDriveTrash"))
            {
                account.t(p());
            }
        }
        /// <summary>
        /// Requests a start page token, scoped to sharedDriveId through driveId, and stores it
        /// through H(string), which also clears changeMarker. Tu calls this itself when both
        /// markers are empty.
        /// </summary>
        public void TM()
        {
            GFk path = new GFk();
            path.f("/drive/v3/changes");
            path.M("/startPageToken");
            As("supportsAllDrives", "true");
            AE("driveId", sharedDriveId.M());
            E(path.M(), 1, "");
            b("/json/startPageToken");
            H(base.C());
        }
        /// <summary>
        /// Fetches one permission and makes it the only entry in permissions. It clears
        /// permissionMarker, so a later AL call starts from the first page, and it raises one
        /// PermissionList event.
        /// </summary>
        public void I(string resourceId, string permissionId)
        {
            AX(resourceId, "Must specify a file, folder, or shared drive Id when calling this method.", true);
            AX(permissionId, "Must specify a permission Id when calling this method.", true);
            GFk path = new GFk();
            akz permission = new akz();
            path.f("/drive/v3/files");
            path.N('/');
            path.wA(resourceId);
            path.M("/permissions/");
            path.wA(permissionId);
            As("supportsAllDrives", "true");
            SetFields("allowFileDiscovery,domain,emailAddress,id,role,type");
            Q(useDomainAdminAccess, "useDomainAdminAccess", "true");
            E(path.M(), 1, "");
            ReadPermission("/json", permission);
            permissions.Clear();
            AA("");
            permissions.Add(permission);
            FirePermissionList(permission.u(), permission.v(), permission.f(), permission.I(), permission.E(), permission.K());
        }
        /// <summary>
        /// Splits resourceIds at commas and fetches each id into a local list before touching
        /// resources. If any fetch throws, resources and its marker keep their earlier contents. On
        /// success, resources and the matching marker (revisionMarker when revisionId is set,
        /// otherwise resourceMarker) are cleared, and each fetched item is stored and reported in
        /// order. Aq always runs at the end.
        /// </summary>
        public void Au(string resourceIds)
        {
            GFN ids = new GFN();
            bool isRevision = revisionId.I() > 0;
            f(resourceIds, ",", ids);
            try
            {
                aet fetched = new aet();
                for (int index = 0; index < ids.M(); index++)
                {
                    aNt resource = new aNt();
                    GFk fields = new GFk();
                    // With "default", the field list depends on revisionId: revision fields when
                    // it is set, the full file field list otherwise. Any other requestedFields
                    // value is sent unchanged.
                    if (requestedFields.Z("default"))
                    {
                        fields.f(isRevision ? "id,mimeType,modifiedTime,originalFilename,md5Checksum,size" : "copyRequiresWriterPermission,createdTime,description,fullFileExtension,iconLink,id,md5Checksum,mimeType,modifiedTime,name,originalFilename,owners(displayName,emailAddress),parents,driveId,resourceKey,size,starred,trashed,viewedByMe,webViewLink");
                    }
                    else
                    {
                        fields.f(requestedFields.M());
                    }
                    FetchResource(ids.E(index), fields.M(), resource);
                    fetched.Add(resource);
                }
                if (isRevision)
                {
                    this.resources.Clear();
                    v("");
                }
                else
                {
                    this.resources.Clear();
                    AM("");
                }
                for (int index = 0; index < fetched.Count; index++)
                {
                    aNt resource = (aNt)fetched[index];
                    this.resources.Add(resource);
                    FireResourceList(resource.C(), resource.o(), resource.p(), resource.N(), resource.Gh(), resource.GB(), resource.a(), resource.x(), resource.Gp(), resource.Gj());
                }
            }
            finally
            {
                Aq();
            }
        }
        /// <summary>
        /// Fetches one shared drive and makes it the only entry in sharedDrives. It clears
        /// sharedDriveMarker and raises one SharedDriveList event.
        /// </summary>
        public void AJ(string driveId)
        {
            AX(driveId, "Must specify a shared drive Id when calling this method.", true);
            GFk path = new GFk();
            aNG drive = new aNG();
            path.f("/drive/v3/drives");
            path.N('/');
            path.wA(driveId);
            SetFields("capabilities,createdTime,hidden,id,name,restrictions");
            Q(useDomainAdminAccess, "useDomainAdminAccess", "true");
            E(path.M(), 1, "");
            ReadSharedDrive("/json", drive);
            sharedDrives.Clear();
            AE("");
            sharedDrives.Add(drive);
            FireSharedDriveList(drive.N(), drive.f(), drive.S(), drive.a(), drive.v(), drive.b());
        }
        public void Tv()
        {
            Au(resumeUrl.M(), "ResumeURL must be set before calling this method.");
            int savedTimeout = JO();
            GFk savedHeaders = new GFk();
            GFk headers = new GFk();
            savedHeaders.f(this.sF());
            headers.M("Content-Length: 0\r\n");
            headers.M("Content-Range: bytes */*\r\n");
            wl(0);
            this.wM(headers.M());
            try
            {
                absoluteUrlRequest = true;
                E(resumeUrl.M(), 5, "");
            }
            catch (GFF)
            {
                if (CheckResumeOffset() > 0)
                {
                    throw;
                }
            }
            finally
            {
                wl(savedTimeout);
                this.wM(savedHeaders.M());
                absoluteUrlRequest = false;
            }
        }
        /// <summary>
        /// Lists one page of changes. The page token is changeMarker when it has I() above zero,
        /// otherwise startChangeMarker, and TM runs first when both are empty. The changes list is
        /// kept only when base.T is true and the page being read continued from a change marker. A
        /// nextPageToken reply moves changeMarker forward. A newStartPageToken reply means the feed
        /// is caught up: it replaces startChangeMarker and clears changeMarker, so the next call
        /// starts from the new start token.
        /// </summary>
        public void Tu()
        {
            if (changeMarker.I() == 0 && startChangeMarker.I() == 0)
            {
                TM();
            }
            As("pageToken", changeMarker.I() > 0 ? changeMarker.M() : startChangeMarker.M());
            As("supportsAllDrives", "true");
            if (includeAllDrives)
            {
                As("includeItemsFromAllDrives", "true");
                AE("driveId", sharedDriveId.M());
            }
            this.u(!(maxResults == -1), "pageSize", maxResults);
            E("/drive/v3/changes", 1, "");
            if (!base.T || changeMarker.I() == 0)
            {
                changes.Clear();
            }
            ReadChanges();
            if (base.M("/json/nextPageToken"))
            {
                M(base.C());
            }
            else if (base.M("/json/newStartPageToken"))
            {
                H(base.C());
            }
        }
        /// <summary>
        /// Builds one q clause from the comma-separated folder ids, joined with or. For example,
        /// "a,b" becomes 'a' in parents or 'b' in parents. The clause goes into qir, so
        /// MergeQueryParams wraps it in parentheses and ANDs it with any mode filter added by
        /// ListResourcesCore. An empty list throws GFF 604.
        /// </summary>
        public void AQ(string folderIds)
        {
            GFN ids = new GFN();
            f(folderIds, ",", ids);
            if (ids.M() == 0) throw new GFF(604, "Must supply at least one folder Id when calling this method.");
            GFk query = new GFk();
            for (int index = 0; index < ids.M(); index++)
            {
                if (index > 0)
                {
                    query.M(" or ");
                }
                query.N('\'');
                query.M(ids.E(index));
                query.M("' in parents");
            }
            Y(qir, "q", query.M(), true);
            ListResourcesCore(true);
        }
        /// <summary>
        /// Fetches the resource's parents and then the details of each parent through Au. Setting
        /// qis to true after calling wv stops ce from calling wv after each request, so the steps
        /// run without it in between, and qis is cleared even if a request throws.
        /// </summary>
        public void Ay(string resourceId)
        {
            AX(resourceId, "Must specify a resource Id when calling this method.", true);
            aNt resource = new aNt();
            try
            {
                qis = true;
                wv();
                FetchResource(resourceId, "parents", resource);
                Au(resource.Gk());
            }
            finally
            {
                qis = false;
            }
        }
        /// <summary>
        /// Lists permissions page by page using permissionMarker. The permissions list is kept only
        /// when base.T is true and permissionMarker already had I() above zero, and the marker is
        /// set from nextPageToken, or emptied when the reply has none.
        /// </summary>
        public void AL(string resourceId)
        {
            AX(resourceId, "Must specify a file, folder, or shared drive Id when calling this method.", true);
            GFk path = new GFk();
            path.f("/drive/v3/files");
            path.N('/');
            path.wA(resourceId);
            path.M("/permissions");
            As("supportsAllDrives", "true");
            SetFields("permissions(allowFileDiscovery,domain,emailAddress,id,role,type),nextPageToken");
            AE("pageToken", permissionMarker.M());
            this.u(!(maxPermissionResults == -1), "pageSize", maxPermissionResults);
            Q(useDomainAdminAccess, "useDomainAdminAccess", "true");
            E(path.M(), 1, "");
            if (!base.T || permissionMarker.I() == 0)
            {
                permissions.Clear();
            }
            ReadPermissions();
            AA(base.M("/json/nextPageToken") ? base.C() : "");
        }
        public void Ty()
        {
            ListResourcesCore(false);
        }
        /// <summary>
        /// Lists revisions of a file into resources, the same collection used for files, paging
        /// with revisionMarker; Xd's index-based settings then refer to revisions.
        /// </summary>
        public void AP(string fileId)
        {
            AX(fileId, "Must specify a file Id when calling this method.", true);
            GFk path = new GFk();
            path.f("/drive/v3/files");
            path.N('/');
            path.wA(fileId);
            path.M("/revisions");
            this.u(!(this.maxRevisionResults == -1), "pageSize", this.maxRevisionResults);
            AE("pageToken", revisionMarker.M());
            SetFields("revisions(id,mimeType,modifiedTime,originalFilename,md5Checksum,size),nextPageToken");
            E(path.M(), 1, "");
            if (!base.T || revisionMarker.I() == 0)
            {
                this.resources.Clear();
            }
            ReadRevisions();
            v(base.M("/json/nextPageToken") ? base.C() : "");
        }
        /// <summary>
        /// Lists shared drives, paging with sharedDriveMarker. It clears sharedDrives except when
        /// base.T is true and the list continues from a marker.
        /// </summary>
        public void Tw()
        {
            SetFields("drives(capabilities,createdTime,hidden,id,name,restrictions),nextPageToken");
            AE("pageToken", sharedDriveMarker.M());
            this.u(!(maxSharedDriveResults == -1), "pageSize", maxSharedDriveResults);
            Q(useDomainAdminAccess, "useDomainAdminAccess", "true");
            E("/drive/v3/drives", 1, "");
            if (!base.T || sharedDriveMarker.I() == 0)
            {
                sharedDrives.Clear();
            }
            ReadSharedDrives();
            AE(base.M("/json/nextPageToken") ? base.C() : "");
        }
        /// <summary>
        /// Moves a resource. It fetches the current parents, passes them as removeParents and
        /// passes parentIds as addParents in one update. qis is held so that ce doesn't call wv
        /// between the fetch and the update.
        /// </summary>
        public void G(string resourceId, string parentIds)
        {
            AX(resourceId, "Must specify a resource Id when calling this method.", true);
            aNt resource = new aNt();
            try
            {
                qis = true;
                wv();
                FetchResource(resourceId, "parents", resource);
                UpdateParents(resourceId, resource.Gk(), parentIds);
            }
            finally
            {
                qis = false;
            }
        }
        /// <summary>
        /// Removes the listed parents without adding any.
        /// </summary>
        public void o(string resourceId, string parentIds)
        {
            AX(resourceId, "Must specify a resource Id when calling this method.", true);
            UpdateParents(resourceId, parentIds, "");
        }
        /// <summary>
        /// Removes a shared drive member. D(3) makes ApplyPermission add the permission id to the
        /// path and send the delete method code.
        /// </summary>
        public void l(string driveId, string permissionId)
        {
            AX(driveId, "Must specify a shared drive Id when calling this method.", true);
            AX(permissionId, "Must specify a permission Id when calling this method.", true);
            akz permission = new akz();
            permission.b(permissionId);
            permission.D(3);
            ApplyPermission(driveId, permission);
        }
        public void Av(string resourceId)
        {
            AX(resourceId, "Must specify a resource Id when calling this method.", true);
            SetTrashed(resourceId, false);
        }
        /// <summary>
        /// Sends a request to any path under /drive/v3, adding a '/' when requestPath lacks one;
        /// for example, "files" becomes /drive/v3/files. The method name is converted by
        /// M(httpMethod, 1), and any code outside the six listed in the error message throws GFF
        /// 202. An empty requestPath also throws GFF 202. The response goes through v with
        /// resourceData, and when t() is true the response text is read with ss and passed to AV.
        /// </summary>
        public void OB(string httpMethod, string requestPath, string body)
        {
            int method = M(httpMethod, 1);
            switch (method)
            {
                case 1:
                case 3:
                case 2:
                case 5:
                case 7:
                    break;
                default:
                    if (method != 6) throw new GFF(202, "HttpMethod must be GET, HEAD, POST, PUT, PATCH, or DELETE.");
                    break;
            }
            if (E(requestPath) == 0) throw new GFF(202, "RequestPath must not be empty.");
            GFk path = new GFk();
            path.f("/drive/v3");
            if (!(requestPath[0] == '/'))
            {
                path.N('/');
            }
            path.M(requestPath);
            M(false, -1L, false);
            l(path.M(), method, body, false);
            v(resourceData, false);
            if (this.t())
            {
                GFk response = new GFk();
                this.ss(response);
                AV(response);
            }
        }
        /// <summary>
        /// Posts to /drives/{id}/hide or /unhide depending on the hide flag.
        /// </summary>
        public void t(string driveId, bool hide)
        {
            AX(driveId, "Must specify a shared drive Id when calling this method.", true);
            GFk path = new GFk();
            path.f("/drive/v3/drives");
            path.N('/');
            path.wA(driveId);
            path.M(hide ? "/hide" : "/unhide");
            E(path.M(), 2, "");
        }
        public void Af(string resourceId)
        {
            AX(resourceId, "Must specify a resource Id when calling this method.", true);
            SetTrashed(resourceId, true);
        }
        /// <summary>
        /// Sends every permission in permissions to the resource, in order. On a failure, qis is
        /// cleared and the error is thrown again with the same code, with the failing index added
        /// to the message. ApplyPermission calls D(0) on each permission after sending it, so the
        /// items before the failure have already been reset.
        /// </summary>
        public void AH(string resourceId)
        {
            AX(resourceId, "Must specify a resource Id when calling this method.", true);
            wv();
            qis = true;
            for (int index = 0; index < permissions.Count; index++)
            {
                akz permission = (akz)permissions[index];
                try
                {
                    ApplyPermission(resourceId, permission);
                }
                catch (System.Exception ex)
                {
                    qis = false;
                    GFk message = new GFk();
                    message.f("The following error occurred while processing the Permission item at index ");
                    message.Y(index);
                    message.M(": ");
                    message.M(GFF.j(ex));
                    throw new GFF(GFF.M(ex), message.M());
                }
            }
            qis = false;
        }
        /// <summary>
        /// Finds the resources entry whose id matches, through Az, and uploads it as an update: its
        /// metadata, plus data when any is available. It throws GFF 604 when no entry matches.
        /// </summary>
        public void AR(string resourceId)
        {
            AX(resourceId, "Must specify a resource Id when calling this method.", true);
            aNt resource = Az(resourceId);
            if (resource == null)
            {
                GFk message = new GFk();
                message.f("Could not find an item in the Resource");
                message.M("s collection property");
                message.M(" with the specified resource Id.");
                throw new GFF(604, message.M());
            }
            UploadResource("", "", resource, true);
        }
        /// <summary>
        /// Updates a shared drive's name and restriction flags 1, 2, 4 and 8. When the name is
        /// empty and both masks are zero, it returns without a request. A mask fails the (mask |
        /// 15) == 15 test when it has any higher bit, or is negative; for example, 16 gives 31 and
        /// throws. A flag in both masks also throws GFF 202.
        /// </summary>
        public void E(string driveId, string name, int setRestrictions, int unsetRestrictions)
        {
            AX(driveId, "Must specify a shared drive Id when calling this method.", true);
            if (E(name) == 0 && setRestrictions == 0 && unsetRestrictions == 0) return;
            if (!((setRestrictions | 15) == 15)) throw new GFF(202, "Invalid flag present in SetRestrictions value.");
            if (!((unsetRestrictions | 15) == 15)) throw new GFF(202, "Invalid flag present in UnsetRestrictions value.");
            if ((setRestrictions & unsetRestrictions) != 0) throw new GFF(202, "No flag may be present in both SetRestrictions and UnsetRestrictions.");
            GFk path = new GFk();
            path.f("/drive/v3/drives");
            path.N('/');
            path.wA(driveId);
            Q(useDomainAdminAccess, "useDomainAdminAccess", "true");
            b();
            qyb.UU();
            base.OV("name", name, 2);
            if (setRestrictions != 0 || unsetRestrictions != 0)
            {
                qyb.D("restrictions");
                qyb.UU();
                // Only flags that appear in either mask are written. Each is true when it is in
                // setRestrictions and false when it is in unsetRestrictions. For example, set = 1
                // and unset = 8 writes adminManagedRestrictions true and driveMembersOnly false,
                // and leaves the other two untouched.
                int changed = setRestrictions | unsetRestrictions;
                if (Ag(changed, 1))
                {
                    K("adminManagedRestrictions", Ag(setRestrictions, 1));
                }
                if (Ag(changed, 2))
                {
                    K("copyRequiresWriterPermission", Ag(setRestrictions, 2));
                }
                if (Ag(changed, 4))
                {
                    K("domainUsersOnly", Ag(setRestrictions, 4));
                }
                if (Ag(changed, 8))
                {
                    K("driveMembersOnly", Ag(setRestrictions, 8));
                }
                qyb.Uw();
            }
            qyb.Uw();
            E(path.M(), 7, qyb.p());
        }
        /// <summary>
        /// Changes a shared drive member's role through the update branch of ApplyPermission
        /// (D(2)). Role 3 and values outside 0..5 are rejected as in x.
        /// </summary>
        public void OV(string driveId, string permissionId, int role)
        {
            AX(driveId, "Must specify a shared drive Id when calling this method.", true);
            AX(permissionId, "Must specify a permission Id when calling this method.", true);
            if (!(role >= 0 && role <= 5) || role == 3) throw new GFF(202, "Invalid role, must be 0, 1, 2, 4, or 5.");
            akz permission = new akz();
            permission.b(permissionId);
            permission.I(role);
            permission.D(2);
            ApplyPermission(driveId, permission);
        }
        /// <summary>
        /// Creates a file, using resources[0] as the metadata template when there is one. After the
        /// upload, the new id from /json/id is written back into that template through j and also
        /// returned.
        /// </summary>
        public string C(string name, string mimeType)
        {
            Au(name, "Must specify a file name to use as the new resource name when calling this method.");
            aNt source = this.resources.Count > 0 ? (aNt)this.resources[0] : null;
            UploadResource(name, mimeType, source, false);
            b("/json/id");
            if (source != null)
            {
                source.j(base.C());
            }
            return base.C();
        }
        /// <summary>
        /// With "default", the call's own field list is sent through As. Otherwise the user's
        /// requestedFields value is sent through AE.
        /// </summary>
        private void SetFields(string fields)
        {
            if (requestedFields.Z("default"))
            {
                As("fields", fields);
            }
            else
            {
                AE("fields", requestedFields.M());
            }
        }
        /// <summary>
        /// Q() selects the action. For 0 it returns at once. For 1 (create) the path is
        /// /permissions and POST code 2 is used, with a body holding role and type, plus
        /// emailAddress for types 0 and 1, or domain for type 2, and allowFileDiscovery for types 2
        /// and 3. For 2 (update) the path has the permission id, code 7 is used and only the role
        /// is sent. Any other action adds the id and sends code 6. Afterwards D(0) is called, and a
        /// created permission receives its new id from /json/id.
        /// </summary>
        private void ApplyPermission(string resourceId, akz permission)
        {
            int action = permission.Q();
            if (action == 0) return;
            GFk path = new GFk();
            path.f("/drive/v3/files");
            path.N('/');
            path.wA(resourceId);
            path.M("/permissions");
            if (!(action < 2))
            {
                path.N('/');
                path.wA(permission.u());
            }
            As("supportsAllDrives", "true");
            Q(useDomainAdminAccess, "useDomainAdminAccess", "true");
            b();
            int method;
            if (action == 1 || action == 2)
            {
                // transferOwnership is only added for create and update requests; deletes never
                // carry it.
                Q(transferOwnership, "transferOwnership", "true");
                GFk text = new GFk();
                qyb.UU();
                FormatRole(permission.v(), text);
                base.M("role", text.M());
                if (action == 1)
                {
                    FormatPermissionType(permission.f(), text);
                    base.M("type", text.M());
                    if (!(permission.f() > 1))
                    {
                        base.M("emailAddress", permission.I());
                    }
                    else
                    {
                        if (permission.f() == 2)
                        {
                            base.M("domain", permission.E());
                        }
                        K("allowFileDiscovery", permission.K());
                    }
                }
                qyb.Uw();
            }
            switch (action)
            {
                case 1:
                    method = 2;
                    break;
                case 2:
                    method = 7;
                    break;
                default:
                    method = 6;
                    break;
            }
            E(path.M(), method, qyb.p());
            permission.D(0);
            if (action == 1)
            {
                b("/json/id");
                permission.b(base.C());
            }
        }
        /// <summary>
        /// Writes the JSON metadata body in qyb for uploads. With a source, it writes
        /// copyRequiresWriterPermission (except when source.Gh() is 1), description, starred, and
        /// the source's modified time unless a client modified time is set. Creates also get the
        /// source's created time and the comma list from source.Gk() as parents, and updates get
        /// the trashed flag. The client-supplied times are written last: createdTime only for
        /// creates, modifiedTime always.
        /// </summary>
        private void WriteResourceJson(string name, string mimeType, aNt source, bool update)
        {
            b();
            qyb.UU();
            base.M("kind", "drive#file");
            base.M("name", name);
            base.OV("mimeType", mimeType, 2);
            if (source != null)
            {
                if (!(source.Gh() == 1))
                {
                    K("copyRequiresWriterPermission", source.G());
                }
                base.OV("description", source.N(), 2);
                base.OV("modifiedTime", this.clientModifiedTime.I() > 0 ? "" : source.x(), 2);
                K("starred", source.Ge());
                if (!update)
                {
                    GFN parents = new GFN();
                    base.OV("createdTime", clientCreatedTime.I() > 0 ? "" : source.a(), 2);
                    f(source.Gk(), ",", parents);
                    OB("parents", parents, 2);
                }
                if (update)
                {
                    K("trashed", source.Gj());
                }
            }
            if (!update)
            {
                base.OV("createdTime", clientCreatedTime.M(), 2);
            }
            base.OV("modifiedTime", this.clientModifiedTime.M(), 2);
            qyb.Uw();
        }
        /// <summary>
        /// Sends a media download (alt=media), for a revision when revisionId is set. When qim is
        /// above zero, a Range header starting at that offset is added; for example, 1000 gives
        /// "Range: bytes=1000-". A line break is inserted first when the existing headers from sF
        /// don't pass ww("\r\n"). The original headers are restored and wE runs in finally, and the
        /// reply is then handed to v with resourceData.
        /// </summary>
        private void DownloadResource(string resourceId, long size)
        {
            GFk path = new GFk();
            GFk headers = new GFk();
            GFk savedHeaders = new GFk();
            try
            {
                path.f("/drive/v3/files");
                path.N('/');
                path.wA(resourceId);
                As("alt", "media");
                As("supportsAllDrives", "true");
                PK(true);
                if (revisionId.I() > 0)
                {
                    path.M("/revisions/");
                    path.wA(revisionId.M());
                }
                savedHeaders.f(this.sF());
                if (qim > 0)
                {
                    headers.f(this.sF());
                    if (headers.I() > 0 && !headers.ww("\r\n"))
                    {
                        headers.M("\r\n");
                    }
                    headers.M("Range: bytes=");
                    headers.t(qim);
                    headers.M("-\r\n");
                    this.wM(headers.M());
                }
                Q(true, size);
                l(path.M(), 1, "", false);
            }
            finally
            {
                this.wM(savedHeaders.M());
                wE();
            }
            v(resourceData, true);
        }
        /// <summary>
        /// Sends the export request twice: first with method code 3, whose Content-Length header is
        /// then passed to Q(false, ...), and then with code 1 to fetch the body. holdState is true
        /// during the first request, so the Aq call in ce's finally does nothing before the second
        /// request. It is also cleared in finally in case the first request throws. resourceData
        /// receives the result through sc only when qii.b() is 0 and qip is null.
        /// </summary>
        private void ExportResource(string resourceId, string mimeType)
        {
            wK();
            GFk path = new GFk();
            try
            {
                path.f("/drive/v3/files");
                path.N('/');
                path.wA(resourceId);
                path.M("/export");
                As("mimeType", mimeType);
                As("supportsAllDrives", "true");
                AX("Range", "bytes=0-");
                AX("Accept-Encoding", "identity");
                holdState = true;
                l(path.M(), 3, "", false);
                holdState = false;
                Q(false, N(this.st("Content-Length")));
                l(path.M(), 1, "", false);
            }
            finally
            {
                holdState = false;
                wE();
            }
            if (qii.b() == 0 && qip == null)
            {
                sc(resourceData);
            }
        }
        /// <summary>
        /// Linear search that returns the first resources entry whose C() matches under W, or null
        /// when no entry matches.
        /// </summary>
        protected internal aNt Az(string resourceId)
        {
            for (int index = 0; index < this.resources.Count; index++)
            {
                aNt resource = (aNt)this.resources[index];
                if (W(resourceId, resource.C()) == 0) return resource;
            }
            return null;
        }
        /// <summary>
        /// Maps "drive" to 1 and any other text, including a missing value, to 0.
        /// </summary>
        private int ParseChangeType(string value)
        {
            return W(value, "drive") == 0 ? 1 : 0;
        }
        /// <summary>
        /// Scope 3 maps to allDrives, 2 to drive, 1 to domain, and 0 or any other value to user;
        /// I(int) keeps the stored value within 0..3.
        /// </summary>
        private void GetCorpora(int scope, GFk text)
        {
            switch (scope)
            {
                case 3:
                    text.f("allDrives");
                    break;
                case 2:
                    text.f("drive");
                    break;
                case 1:
                    text.f("domain");
                    break;
                default:
                    text.f("user");
                    break;
            }
        }
        /// <summary>
        /// Starts from resource.o(). Only when both the name and the MIME type have I() above zero
        /// does it ask ResolveExportFormat for an extension. It then adds that extension with
        /// fileName.M when ww, applied after v() on both copies, reports no match. Non-native types
        /// resolve to no extension, so their names are returned unchanged.
        /// </summary>
        private void GetNormalizedFileName(aNt resource, GFk fileName)
        {
            GFk mimeType = new GFk();
            GFk extension = new GFk();
            fileName.f(resource.o());
            mimeType.f(resource.M());
            if (fileName.I() > 0 && mimeType.I() > 0)
            {
                ResolveExportFormat(mimeType, extension);
                if (mimeType.I() > 0 && extension.I() > 0)
                {
                    GFk lowerName = new GFk();
                    GFk lowerExtension = new GFk();
                    lowerName.wI(fileName);
                    lowerExtension.wI(extension);
                    lowerName.v();
                    lowerExtension.v();
                    if (!lowerName.ww(lowerExtension.M()))
                    {
                        fileName.M(extension.M());
                    }
                }
            }
        }
        /// <summary>
        /// "organizer" maps to 5, "fileOrganizer" to 4, "owner" to 3, "writer" to 2 and "commenter"
        /// to 1. Anything else, including "reader", maps to 0, which FormatRole turns back into
        /// "reader".
        /// </summary>
        private int ParseRole(string value)
        {
            if (W(value, "organizer") == 0)
            {
                return 5;
            }
            else if (W(value, "fileOrganizer") == 0)
            {
                return 4;
            }
            else if (W(value, "owner") == 0)
            {
                return 3;
            }
            else if (W(value, "writer") == 0)
            {
                return 2;
            }
            else if (W(value, "commenter") == 0)
            {
                return 1;
            }
            return 0;
        }
        private void FormatRole(int role, GFk text)
        {
            switch (role)
            {
                case 5:
                    text.f("organizer");
                    break;
                case 4:
                    text.f("fileOrganizer");
                    break;
                case 3:
                    text.f("owner");
                    break;
                case 2:
                    text.f("writer");
                    break;
                case 1:
                    text.f("commenter");
                    break;
                default:
                    text.f("reader");
                    break;
            }
        }
        /// <summary>
        /// "anyone" maps to 3, "domain" to 2 and "group" to 1; any other text maps to 0, which
        /// FormatPermissionType writes back as "user".
        /// </summary>
        private int ParsePermissionType(string value)
        {
            if (W(value, "anyone") == 0)
            {
                return 3;
            }
            else if (W(value, "domain") == 0)
            {
                return 2;
            }
            else if (W(value, "group") == 0)
            {
                return 1;
            }
            return 0;
        }
        private void FormatPermissionType(int type, GFk text)
        {
            switch (type)
            {
                case 3:
                    text.f("anyone");
                    break;
                case 2:
                    text.f("domain");
                    break;
                case 1:
                    text.f("group");
                    break;
                default:
                    text.f("user");
                    break;
            }
        }
        /// <summary>
        /// Lets other code fetch a resource into a given object. It calls wv once and holds qis so
        /// that ce doesn't call it again after the request, and qis is cleared even when the fetch
        /// throws.
        /// </summary>
        protected internal void Og(string resourceId, string fields, aNt resource)
        {
            try
            {
                qis = true;
                wv();
                FetchResource(resourceId, fields, resource);
            }
            finally
            {
                qis = false;
            }
        }
        /// <summary>
        /// Addresses the revision path when revisionId is set, and otherwise the file path with
        /// supportsAllDrives. The reply is parsed with the matching reader, ReadRevision or
        /// ReadResource. Fields are sent through AE unchanged, whatever requestedFields holds.
        /// </summary>
        private void FetchResource(string resourceId, string fields, aNt resource)
        {
            GFk path = new GFk();
            path.f("/drive/v3/files");
            path.N('/');
            path.wA(resourceId);
            AE("fields", fields);
            if (revisionId.I() > 0)
            {
                path.M("/revisions/");
                path.wA(revisionId.M());
            }
            else
            {
                As("supportsAllDrives", "true");
            }
            E(path.M(), 1, "");
            if (revisionId.I() > 0)
            {
                ReadRevision("/json", resource);
            }
            else
            {
                ReadResource("/json", resource);
            }
        }
        /// <summary>
        /// Shared by Ty (children false) and AQ (children true). Scope 2 without a shared drive id
        /// throws GFF 604 before anything else is set. Each list type pages with its own marker:
        /// childMarker for children, resourceMarker otherwise. includeItemsFromAllDrives is sent
        /// when the scope is 2 or more, or when includeAllDrives is true, and driveId only for
        /// scope 2.
        /// </summary>
        private void ListResourcesCore(bool children)
        {
            if (listResourcesScope == 2 && sharedDriveId.I() == 0) throw new GFF(604, "SharedDrive must be set to a valid shared drive Id when ListResourcesScope is set to 2.");
            GFk corpora = new GFk();
            As("supportsAllDrives", "true");
            GetCorpora(listResourcesScope, corpora);
            As("corpora", corpora.M());
            SetFields("files(copyRequiresWriterPermission,createdTime,description,fullFileExtension,iconLink,id,md5Checksum,mimeType,modifiedTime,name,originalFilename,owners(displayName,emailAddress),parents,driveId,resourceKey,size,starred,trashed,viewedByMe,webViewLink),nextPageToken,incompleteSearch");
            AE("pageToken", children ? childMarker.M() : resourceMarker.M());
            this.u(!(maxResults == -1), "pageSize", maxResults);
            Q(listResourcesScope >= 2 || includeAllDrives, "includeItemsFromAllDrives", "true");
            Q(listResourcesScope == 2, "driveId", sharedDriveId.M());
            // The mode filters are added to qir as separate q entries, so MergeQueryParams ANDs
            // them with a parents clause from AQ and with any user q.
            if (listResourcesMode == 1)
            {
                Y(qir, "q", "mimeType != 'application/vnd.google-apps.folder'", true);
            }
            else if (listResourcesMode == 2)
            {
                Y(qir, "q", "mimeType = 'application/vnd.google-apps.folder'", true);
            }
            E("/drive/v3/files", 1, "");
            if (children && (!base.T || childMarker.I() == 0))
            {
                childResources.Clear();
            }
            else if (!base.T || resourceMarker.I() == 0)
            {
                this.resources.Clear();
            }
            // Fills the collection and raises ResourceList events. The marker is then set from
            // nextPageToken, or emptied on the last page, and searchIncomplete is true only when
            // incompleteSearch is present and true.
            this.ReadResources(children);
            if (children)
            {
                K(base.M("/json/nextPageToken") ? base.C() : "");
            }
            else
            {
                AM(base.M("/json/nextPageToken") ? base.C() : "");
            }
            searchIncomplete = base.M("/json/incompleteSearch") && S();
        }
        /// <summary>
        /// Turns each comma list into a parameter value through H. When both results have I() equal
        /// to zero, it returns without a request. The removeParents and addParents values are then
        /// sent in a single update that returns id and parents. A body with modifiedTime is added
        /// only when clientModifiedTime is set.
        /// </summary>
        private void UpdateParents(string resourceId, string removeIds, string addIds)
        {
            GFk removeParents = new GFk();
            GFk addParents = new GFk();
            H(removeIds, ",", removeParents);
            H(addIds, ",", addParents);
            if (removeParents.I() == 0 && addParents.I() == 0) return;
            GFk path = new GFk();
            path.f("/drive/v3/files");
            path.N('/');
            path.wA(resourceId);
            As("supportsAllDrives", "true");
            As("fields", "id,parents");
            AE("removeParents", removeParents.M());
            AE("addParents", addParents.M());
            b();
            if (this.clientModifiedTime.I() > 0)
            {
                qyb.UU();
                base.OV("modifiedTime", this.clientModifiedTime.M(), 2);
                qyb.Uw();
            }
            E(path.M(), 7, qyb.p());
        }
        /// <summary>
        /// Asks for the count of entries under /json/changes, and then reads each one with a
        /// 1-based index path; for example, the first is /json/changes/[1]. Each change is appended
        /// and reported, and Tu decides beforehand whether the list was cleared.
        /// </summary>
        private void ReadChanges()
        {
            GFk path = new GFk();
            path.f("/json/changes");
            b(path.M());
            for (int count = this.G(), index = 0; index < count; index++)
            {
                akL change = new akL();
                path.f("/json/changes");
                path.M("/[");
                path.Y(index + 1);
                path.N(']');
                ReadChange(path.M(), change);
                changes.Add(change);
                FireChangeList(change.Y(), change.b(), change.K(), change.D(), change.I());
            }
        }
        /// <summary>
        /// Reads only the fields present in the reply, so missing ones keep the values of a new
        /// akL. changeType goes through ParseChangeType.
        /// </summary>
        private void ReadChange(string path, akL change)
        {
            if (f(path, "/removed"))
            {
                change.E(S());
            }
            if (f(path, "/fileId"))
            {
                change.t(base.C());
            }
            if (f(path, "/driveId"))
            {
                change.W(base.C());
            }
            if (f(path, "/time"))
            {
                change.b(base.C());
            }
            if (f(path, "/changeType"))
            {
                change.Q(ParseChangeType(base.C()));
            }
        }
        /// <summary>
        /// Same count and 1-based path walk as ReadChanges, over /json/permissions.
        /// </summary>
        private void ReadPermissions()
        {
            GFk path = new GFk();
            path.f("/json/permissions");
            b(path.M());
            for (int count = this.G(), index = 0; index < count; index++)
            {
                akz permission = new akz();
                path.f("/json/permissions");
                path.M("/[");
                path.Y(index + 1);
                path.N(']');
                ReadPermission(path.M(), permission);
                permissions.Add(permission);
                FirePermissionList(permission.u(), permission.v(), permission.f(), permission.I(), permission.E(), permission.K());
            }
        }
        /// <summary>
        /// Calls D(0) before reading, the same call ApplyPermission makes after sending, so each
        /// permission read from the server has that value until the caller changes it.
        /// </summary>
        private void ReadPermission(string path, akz permission)
        {
            permission.D(0);
            if (f(path, "/allowFileDiscovery"))
            {
                permission.M(S());
            }
            if (f(path, "/domain"))
            {
                permission.K(base.C());
            }
            if (f(path, "/emailAddress"))
            {
                permission.Y(base.C());
            }
            if (f(path, "/id"))
            {
                permission.b(base.C());
            }
            if (f(path, "/role"))
            {
                permission.I(ParseRole(base.C()));
            }
            if (f(path, "/type"))
            {
                permission.t(ParsePermissionType(base.C()));
            }
        }
        /// <summary>
        /// Walks /json/revisions with 1-based paths and appends each revision to resources,
        /// reporting it through FireResourceList just as files are reported.
        /// </summary>
        private void ReadRevisions()
        {
            GFk path = new GFk();
            path.f("/json/revisions");
            b(path.M());
            for (int count = this.G(), index = 0; index < count; index++)
            {
                aNt revision = new aNt();
                path.f("/json/revisions");
                path.M("/[");
                path.Y(index + 1);
                path.N(']');
                ReadRevision(path.M(), revision);
                this.resources.Add(revision);
                FireResourceList(revision.C(), revision.o(), revision.p(), revision.N(), revision.Gh(), revision.GB(), revision.a(), revision.x(), revision.Gp(), revision.Gj());
            }
        }
        /// <summary>
        /// Calls Gj(2) before reading, where ReadResource passes 0 or 1 depending on the folder
        /// MIME type, so revisions get their own value in that slot.
        /// </summary>
        private void ReadRevision(string path, aNt revision)
        {
            revision.Gj(2);
            if (f(path, "/id"))
            {
                revision.j(base.C());
            }
            if (f(path, "/mimeType"))
            {
                revision.u(base.C());
            }
            if (f(path, "/modifiedTime"))
            {
                revision.M(base.C());
            }
            if (f(path, "/originalFilename"))
            {
                revision.o(base.C());
            }
            if (f(path, "/md5Checksum"))
            {
                revision.C(base.C());
            }
            if (f(path, "/size"))
            {
                revision.GN(p());
            }
        }
        private void ReadResources(bool children)
        {
            GFk path = new GFk();
            path.f("/json/files");
            b(path.M());
            for (int count = this.G(), index = 0; index < count; index++)
            {
                aNt resource = new aNt();
                path.f("/json/files");
                path.M("/[");
                path.Y(index + 1);
                path.N(']');
                ReadResource(path.M(), resource);
                if (children)
                {
                    childResources.Add(resource);
                }
                else
                {
                    this.resources.Add(resource);
                }
                FireResourceList(resource.C(), resource.o(), resource.p(), resource.N(), resource.Gh(), resource.GB(), resource.a(), resource.x(), resource.Gp(), resource.Gj());
            }
        }
        /// <summary>
        /// Each field is read only when present, so partial field lists (such as "parents" or
        /// "mimeType,size") leave the other values at their defaults.
        /// </summary>
        private void ReadResource(string path, aNt resource)
        {
            if (f(path, "/copyRequiresWriterPermission"))
            {
                // The flag is stored inverted: t receives !S(), the opposite of the JSON value.
                resource.t(!S());
            }
            if (f(path, "/createdTime"))
            {
                resource.G(base.C());
            }
            if (f(path, "/description"))
            {
                resource.a(base.C());
            }
            if (f(path, "/fullFileExtension"))
            {
                resource.N(base.C());
            }
            if (f(path, "/iconLink"))
            {
                resource.p(base.C());
            }
            if (f(path, "/id"))
            {
                resource.j(base.C());
            }
            if (f(path, "/md5Checksum"))
            {
                resource.C(base.C());
            }
            // After the MIME type is stored, Gj receives 1 when the type is the folder MIME type
            // and 0 otherwise.
            if (f(path, "/mimeType"))
            {
                resource.u(base.C());
                resource.Gj(W(resource.M(), "application/vnd.google-apps.folder") == 0 ? 1 : 0);
            }
            if (f(path, "/modifiedTime"))
            {
                resource.M(base.C());
            }
            if (f(path, "/name"))
            {
                resource.x(base.C());
            }
            if (f(path, "/originalFilename"))
            {
                resource.o(base.C());
            }
            // Only the first owner, at 1-based index [1], is read; any other owners are ignored.
            if (f(path, "/owners/[1]/displayName"))
            {
                resource.Gt(base.C());
            }
            if (f(path, "/owners/[1]/emailAddress"))
            {
                resource.GG(base.C());
            }
            // Reads the parents array by its 1-based indexes, from 1 to the count from G, and
            // joins the ids with commas before storing them through Ga.
            if (f(path, "/parents"))
            {
                GFk parentsPath = new GFk();
                parentsPath.f(path);
                parentsPath.M("/parents");
                GFN parents = new GFN();
                for (int count = this.G(), index = 1; index <= count; index++)
                {
                    Q(parentsPath.M(), index);
                    parents.t(base.C());
                }
                v(parents, ",", parentsPath);
                resource.Ga(parentsPath.M());
            }
            if (f(path, "/driveId"))
            {
                resource.Ge(base.C());
            }
            if (f(path, "/resourceKey"))
            {
                resource.Gk(base.C());
            }
            if (f(path, "/size"))
            {
                resource.GN(p());
            }
            if (f(path, "/starred"))
            {
                resource.Gp(S());
            }
            if (f(path, "/trashed"))
            {
                resource.GB(S());
            }
            if (f(path, "/viewedByMe"))
            {
                resource.Gh(S());
            }
            if (f(path, "/webViewLink"))
            {
                resource.Gi(base.C());
            }
        }
        private void ReadSharedDrives()
        {
            GFk path = new GFk();
            path.f("/json/drives");
            b(path.M());
            for (int count = this.G(), index = 0; index < count; index++)
            {
                aNG drive = new aNG();
                path.f("/json/drives");
                path.M("/[");
                path.Y(index + 1);
                path.N(']');
                ReadSharedDrive(path.M(), drive);
                sharedDrives.Add(drive);
                FireSharedDriveList(drive.N(), drive.f(), drive.S(), drive.a(), drive.v(), drive.b());
            }
        }
        /// <summary>
        /// Packs the true capability flags into one int, one bit each in listed order, from
        /// canAddChildren (1) to canTrashChildren (131072). For example, canCopy and canEdit both
        /// true, and all others false, give 64 | 1024 = 1088.
        /// </summary>
        private void ReadSharedDrive(string path, aNG drive)
        {
            if (f(path, "/capabilities"))
            {
                GFk capabilitiesPath = new GFk();
                capabilitiesPath.f(path);
                capabilitiesPath.M("/capabilities");
                int capabilities = 0;
                if (f(capabilitiesPath.M(), "/canAddChildren") && S()) capabilities |= 1;
                if (f(capabilitiesPath.M(), "/canChangeCopyRequiresWriterPermissionRestriction") && S()) capabilities |= 2;
                if (f(capabilitiesPath.M(), "/canChangeDomainUsersOnlyRestriction") && S()) capabilities |= 4;
                if (f(capabilitiesPath.M(), "/canChangeDriveBackground") && S()) capabilities |= 8;
                if (f(capabilitiesPath.M(), "/canChangeDriveMembersOnlyRestriction") && S()) capabilities |= 16;
                if (f(capabilitiesPath.M(), "/canComment") && S()) capabilities |= 32;
                if (f(capabilitiesPath.M(), "/canCopy") && S()) capabilities |= 64;
                if (f(capabilitiesPath.M(), "/canDeleteChildren") && S()) capabilities |= 128;
                if (f(capabilitiesPath.M(), "/canDeleteDrive") && S()) capabilities |= 256;
                if (f(capabilitiesPath.M(), "/canDownload") && S()) capabilities |= 512;
                if (f(capabilitiesPath.M(), "/canEdit") && S()) capabilities |= 1024;
                if (f(capabilitiesPath.M(), "/canListChildren") && S()) capabilities |= 2048;
                if (f(capabilitiesPath.M(), "/canManageMembers") && S()) capabilities |= 4096;
                if (f(capabilitiesPath.M(), "/canReadRevisions") && S()) capabilities |= 8192;
                if (f(capabilitiesPath.M(), "/canRename") && S()) capabilities |= 16384;
                if (f(capabilitiesPath.M(), "/canRenameDrive") && S()) capabilities |= 32768;
                if (f(capabilitiesPath.M(), "/canShare") && S()) capabilities |= 65536;
                if (f(capabilitiesPath.M(), "/canTrashChildren") && S()) capabilities |= 131072;
                drive.f(capabilities);
            }
            if (f(path, "/createdTime"))
            {
                drive.I(base.C());
            }
            if (f(path, "/hidden"))
            {
                drive.b(S());
            }
            if (f(path, "/id"))
            {
                drive.r(base.C());
            }
            if (f(path, "/name"))
            {
                drive.D(base.C());
            }
            // Uses the same bit values as the update in E(driveId, ...): adminManagedRestrictions
            // 1, copyRequiresWriterPermission 2, domainUsersOnly 4 and driveMembersOnly 8. A drive
            // read here can therefore be compared directly with the masks passed there.
            if (f(path, "/restrictions"))
            {
                GFk restrictionsPath = new GFk();
                restrictionsPath.f(path);
                restrictionsPath.M("/restrictions");
                int restrictions = 0;
                if (f(restrictionsPath.M(), "/adminManagedRestrictions") && S()) restrictions |= 1;
                if (f(restrictionsPath.M(), "/copyRequiresWriterPermission") && S()) restrictions |= 2;
                if (f(restrictionsPath.M(), "/domainUsersOnly") && S()) restrictions |= 4;
                if (f(restrictionsPath.M(), "/driveMembersOnly") && S()) restrictions |= 8;
                drive.C(restrictions);
            }
        }
        /// <summary>
        /// Returns 0 only when the status text contains 308 after its first character and the Range
        /// header has a dash after its first character. The text after the dash is read through o
        /// and AX, and qim becomes that number plus one; for example, a Range ending in -999 sets
        /// qim to 1000. Any other reply returns 600, which makes the callers rethrow their GFF
        /// error.
        /// </summary>
        private int CheckResumeOffset()
        {
            GFk range = new GFk();
            GFk status = new GFk();
            status.f(this.sz());
            if (status.wK("308") > 0)
            {
                range.f(this.st("Range"));
                if (range.I() > 0)
                {
                    int dash = range.wK("-");
                    if (dash > 0)
                    {
                        range.o(dash + 1);
                        qim = range.AX() + 1;
                        return 0;
                    }
                }
            }
            return 600;
        }
        /// <summary>
        /// Opens a resumable session. It adds X-Upload-Content-Length only when base.g is true and
        /// X-Upload-Content-Type only when a content type is given, and sends the metadata already
        /// in qyb. It uses POST code 2 for a new file and code 7 for an existing fileId. The
        /// Location header becomes resumeUrl, and a missing Location throws GFF 600. The original
        /// headers are restored even if the request throws.
        /// </summary>
        private void CreateUploadSession(long length, string contentType, string fileId)
        {
            GFk path = new GFk();
            GFk headers = new GFk();
            GFk savedHeaders = new GFk();
            savedHeaders.f(this.sF());
            headers.f(this.sF());
            if (headers.I() > 0 && !headers.ww("\r\n"))
            {
                headers.M("\r\n");
            }
            if (base.g)
            {
                headers.M("X-Upload-Content-Length");
                headers.M(": ");
                headers.t(length);
                headers.M("\r\n");
            }
            if (E(contentType) != 0)
            {
                headers.M("X-Upload-Content-Type");
                headers.M(": ");
                headers.M(contentType);
                headers.M("\r\n");
            }
            path.f("/upload/drive/v3/files");
            if (E(fileId) > 0)
            {
                path.N('/');
                path.wA(fileId);
            }
            As("supportsAllDrives", "true");
            As("uploadType", "resumable");
            this.wM(headers.M());
            try
            {
                l(path.M(), E(fileId) == 0 ? 2 : 7, qyb.p(), false);
            }
            finally
            {
                this.wM(savedHeaders.M());
            }
            resumeUrl.f(this.st("Location"));
            if (resumeUrl.I() == 0) throw new GFF(600, "Failed to create upload session.");
        }
        /// <summary>
        /// Resuming (base.g with qim above zero) requires resumeUrl, and GFF 609 is thrown
        /// otherwise. When Av() is true and there is data or a P source, the data goes to a temp
        /// file, and its length from Pu replaces the one from PY. With length 0 only metadata is
        /// sent: code 7 to the file or revision for updates, or code 2 to /files after PZ(0) for
        /// creates. Otherwise a session is created unless resuming, and the data is sent through K
        /// when base.g is true, or whole through UploadWhole.
        /// </summary>
        private void UploadResource(string name, string mimeType, aNt resource, bool update)
        {
            if (base.g && qim > 0 && resumeUrl.I() == 0) throw new GFF(609, "ResumeURL must be set before attempting to resume an upload.");
            this.wM();
            GFk tempFile = new GFk();
            bool usingTempFile = false;
            long length = PY(resourceData);
            if ((length > 0 || P != null) && Av())
            {
                Pj(tempFile);
                N(tempFile.M(), true, resourceData, P);
                usingTempFile = true;
                length = Pu(tempFile.M());
            }
            GFk savedContentType = new GFk();
            GFk savedHeaders = new GFk();
            int savedTimeout = JO();
            try
            {
                savedContentType.f(this.sw());
                savedHeaders.f(this.sF());
                wv();
                qis = true;
                if (update)
                {
                    // Updates send the MIME type from resource.M() only when there is data to
                    // send, so a metadata-only update doesn't change the stored type.
                    WriteResourceJson(resource.o(), length > 0 ? resource.M() : "", resource, true);
                }
                else
                {
                    WriteResourceJson(name, mimeType, resource, false);
                }
                if (length == 0)
                {
                    GFk path = new GFk();
                    path.f("/drive/v3/files");
                    if (update)
                    {
                        path.N('/');
                        path.wA(resource.C());
                        if (revisionId.I() > 0)
                        {
                            path.M("/revisions/");
                            path.wA(revisionId.M());
                        }
                    }
                    else
                    {
                        PZ(0);
                    }
                    As("supportsAllDrives", "true");
                    E(path.M(), update ? 7 : 2, qyb.p());
                }
                else
                {
                    if (!base.g || !(qim > 0))
                    {
                        CreateUploadSession(length, mimeType, update ? resource.C() : "");
                    }
                    Ux(mimeType);
                    if (base.g)
                    {
                        wl(0);
                        K(length, resourceData, tempFile.M());
                    }
                    else
                    {
                        UploadWhole(length, tempFile.M());
                    }
                }
            }
            finally
            {
                // Cleanup runs whether or not the upload throws: the temp file is removed through
                // PQ when one was created, and the content type, headers and the value from JO are
                // put back. qis is cleared and Aq resets the request state.
                if (usingTempFile) PQ(tempFile.M());
                Ux(savedContentType.M());
                this.wM(savedHeaders.M());
                wl(savedTimeout);
                qis = false;
                Aq();
            }
        }
        private void SetTrashed(string resourceId, bool trashed)
        {
            GFk path = new GFk();
            path.f("/drive/v3/files");
            path.N('/');
            path.wA(resourceId);
            As("supportsAllDrives", "true");
            As("fields", "id,trashed");
            b();
            qyb.UU();
            K("trashed", trashed);
            qyb.Uw();
            E(path.M(), 7, qyb.p());
        }
        /// <summary>
        /// Maps a native Docs, Drawings, Sheets or Slides MIME type to an export MIME type and
        /// extension, using the matching format setting. A leading '.' is dropped, so ".pdf"
        /// becomes pdf, which gives application/pdf and ".pdf". A format containing a comma is
        /// split at the first comma: the part after it becomes the MIME type and the part before it
        /// the extension, so an unlisted type can be used. An unlisted name without a comma throws
        /// GFF 202. Forms and scripts have fixed results. Any other MIME type clears both outputs,
        /// which makes callers download the file directly.
        /// </summary>
        private void ResolveExportFormat(GFk mimeType, GFk extension)
        {
            GFk format = new GFk();
            if (mimeType.Z("application/vnd.google-apps.document"))
            {
                format.f(docsExportFormat.M());
                if (format.wY('.') == 0)
                {
                    format.o(1);
                }
                int comma;
                if ((comma = format.wY(',')) != -1)
                {
                    mimeType.f(format.wE(comma + 1));
                    format.E(0, comma);
                }
                else
                {
                    if (base.S(format.M(), "docx") == 0)
                    {
                        mimeType.f("application/vnd.openxmlformats-officedocument.wordprocessingml.document");
                    }
                    else if (base.S(format.M(), "epub") == 0)
                    {
                        mimeType.f("application/epub+zip");
                    }
                    else if (base.S(format.M(), "htm") == 0 || base.S(format.M(), "html") == 0)
                    {
                        mimeType.f("text/html");
                    }
                    else if (base.S(format.M(), "odt") == 0)
                    {
                        mimeType.f("application/vnd.oasis.opendocument.text");
                    }
                    else if (base.S(format.M(), "pdf") == 0)
                    {
                        mimeType.f("application/pdf");
                    }
                    else if (base.S(format.M(), "rtf") == 0)
                    {
                        mimeType.f("application/rtf");
                    }
                    else if (base.S(format.M(), "txt") == 0)
                    {
                        mimeType.f("text/plain");
                    }
                    else if (base.S(format.M(), "zip") == 0)
                    {
                        mimeType.f("application/zip");
                    }
                    else
                    {
                        throw new GFF(202, "Invalid value set for DocsExportFormat setting.");
                    }
                }
            }
            else if (mimeType.Z("application/vnd.google-apps.drawing"))
            {
                format.f(drawingsExportFormat.M());
                if (format.wY('.') == 0)
                {
                    format.o(1);
                }
                int comma;
                if ((comma = format.wY(',')) != -1)
                {
                    mimeType.f(format.wE(comma + 1));
                    format.E(0, comma);
                }
                else
                {
                    if (base.S(format.M(), "jpg") == 0 || base.S(format.M(), "jpeg") == 0)
                    {
                        mimeType.f("image/jpeg");
                    }
                    else if (base.S(format.M(), "pdf") == 0)
                    {
                        mimeType.f("application/pdf");
                    }
                    else if (base.S(format.M(), "png") == 0)
                    {
                        mimeType.f("image/png");
                    }
                    else if (base.S(format.M(), "svg") == 0)
                    {
                        mimeType.f("image/svg+xml");
                    }
                    else
                    {
                        throw new GFF(202, "Invalid value set for DrawingsExportFormat setting.");
                    }
                }
            }
            else if (mimeType.Z("application/vnd.google-apps.form"))
            {
                mimeType.f("application/zip");
                format.f("zip");
            }
            else if (mimeType.Z("application/vnd.google-apps.script"))
            {
                mimeType.f("application/vnd.google-apps.script+json");
                format.f("json");
            }
            else if (mimeType.Z("application/vnd.google-apps.spreadsheet"))
            {
                format.f(sheetsExportFormat.M());
                if (format.wY('.') == 0)
                {
                    format.o(1);
                }
                int comma;
                if ((comma = format.wY(',')) != -1)
                {
                    mimeType.f(format.wE(comma + 1));
                    format.E(0, comma);
                }
                else
                {
                    if (base.S(format.M(), "csv") == 0)
                    {
                        mimeType.f("text/csv");
                    }
                    else if (base.S(format.M(), "ods") == 0)
                    {
                        mimeType.f("application/vnd.oasis.opendocument.spreadsheet");
                    }
                    else if (base.S(format.M(), "pdf") == 0)
                    {
                        mimeType.f("application/pdf");
                    }
                    else if (base.S(format.M(), "tsv") == 0)
                    {
                        mimeType.f("text/tab-separated-values");
                    }
                    else if (base.S(format.M(), "xlsx") == 0)
                    {
                        mimeType.f("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                    }
                    else if (base.S(format.M(), "zip") == 0)
                    {
                        mimeType.f("application/zip");
                    }
                    else
                    {
                        throw new GFF(202, "Invalid value set for SheetsExportFormat setting.");
                    }
                }
            }
            else if (mimeType.Z("application/vnd.google-apps.presentation"))
            {
                format.f(slidesExportFormat.M());
                if (format.wY('.') == 0)
                {
                    format.o(1);
                }
                int comma;
                if ((comma = format.wY(',')) != -1)
                {
                    mimeType.f(format.wE(comma + 1));
                    format.E(0, comma);
                }
                else
                {
                    if (base.S(format.M(), "odp") == 0)
                    {
                        mimeType.f("application/vnd.oasis.opendocument.presentation");
                    }
                    else if (base.S(format.M(), "pdf") == 0)
                    {
                        mimeType.f("application/pdf");
                    }
                    else if (base.S(format.M(), "pptx") == 0)
                    {
                        mimeType.f("application/vnd.openxmlformats-officedocument.presentationml.presentation");
                    }
                    else if (base.S(format.M(), "txt") == 0)
                    {
                        mimeType.f("text/plain");
                    }
                    else
                    {
                        throw new GFF(202, "Invalid value set for SlidesExportFormat setting.");
                    }
                }
            }
            else
            {
                mimeType.E();
                extension.E();
            }
            // The extension is only written when a format was chosen, so for non-native types it
            // stays empty, as cleared in the final branch.
            if (format.I() > 0)
            {
                extension.f(".");
                extension.M(format.M());
            }
        }
        /// <summary>
        /// Sends the whole body in one request to resumeUrl, with Content-Range covering every
        /// byte; for example, length 500 gives bytes 0-499/500. When Po reports that the data is in
        /// the buffer and resourceData.o() is 0, it returns without a request. wu runs in finally.
        /// </summary>
        private void UploadWhole(long length, string tempFile)
        {
            SetContentRangeHeaders(length, 0, length - 1, length);
            bool fromBuffer = Po(tempFile);
            if (fromBuffer && resourceData.o() == 0) return;
            try
            {
                PZ(length);
                absoluteUrlRequest = true;
                if (fromBuffer)
                {
                    ce(resumeUrl.M(), 5, resourceData.l(), resourceData.o(), true);
                }
                else
                {
                    E(resumeUrl.M(), 5, "");
                }
            }
            finally
            {
                this.wu();
            }
        }
        /// <summary>
        /// Sends one chunk to resumeUrl, placed at offset qim within total; for example, qim 1000,
        /// a 500-byte chunk and a total of 2000 give bytes 1000-1499/2000. If the request throws
        /// GFF, absoluteUrlRequest is cleared, and the error is swallowed only when
        /// CheckResumeOffset updates qim from a 308 reply.
        /// </summary>
        protected internal override void Oy(Gzw chunk, long total)
        {
            absoluteUrlRequest = true;
            SetContentRangeHeaders(chunk.o(), qim, qim + chunk.o() - 1, total);
            try
            {
                ce(resumeUrl.M(), 5, chunk.l(), chunk.o(), true);
                qim = total;
            }
            catch (GFF)
            {
                absoluteUrlRequest = false;
                if (CheckResumeOffset() > 0)
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Passes Content-Length and Content-Range as the full header text to wM. The header text
        /// from sF is not added here, so callers that need it must save and restore it themselves,
        /// as Tv and UploadResource do.
        /// </summary>
        private void SetContentRangeHeaders(long length, long first, long last, long total)
        {
            GFk headers = new GFk();
            headers.f("Content-Length: ");
            headers.t(length);
            headers.M("\r\nContent-Range: bytes ");
            headers.t(first);
            headers.N('-');
            headers.t(last);
            headers.N('/');
            headers.t(total);
            headers.M("\r\n");
            this.wM(headers.M());
        }
        /// <summary>
        /// Called for every URL built. It walks qir from the end, collects every q entry in
        /// parentheses joined with " and ", and removes each one; then it adds the result as a
        /// single q. Because the walk runs backwards, q entries A then B become (B) and (A). A q
        /// from queryParams is then ANDed as ((B) and (A)) and (C). If qir had no q, the first
        /// queryParams q is added as it is and later ones are ANDed into it. Empty extra q values
        /// are skipped.
        /// </summary>
        private void MergeQueryParams()
        {
            GFk query = new GFk();
            int queryIndex;
            int index = qir.Count - 1;
            Gzo param;
            while (index >= 0)
            {
                param = (Gzo)qir[index];
                if (W(param.b(), "q") == 0)
                {
                    if (query.I() > 0)
                    {
                        query.M(" and ");
                    }
                    query.N('(');
                    query.M(param.p());
                    query.N(')');
                    qir.I(index);
                }
                index--;
            }
            queryIndex = -1;
            if (query.I() > 0)
            {
                // Records the index the new q will have, qir.Count before it is added, so later
                // merges can find it in qir.
                queryIndex = qir.Count;
                As("q", query.M());
            }
            int position = 0;
            while (position < queryParams.Count)
            {
                Gzo extra = (Gzo)queryParams[position];
                if (W(extra.b(), "q") == 0)
                {
                    if (queryIndex >= 0)
                    {
                        if (E(extra.p()) > 0)
                        {
                            Gzo existing = (Gzo)qir[queryIndex];
                            GFk combined = new GFk();
                            combined.N('(');
                            combined.M(existing.p());
                            combined.M(") and (");
                            combined.M(extra.p());
                            combined.N(')');
                            existing.t(combined.M());
                        }
                        position++;
                        continue;
                    }
                    queryIndex = qir.Count;
                }
                As(extra.b(), extra.p());
                position++;
            }
        }
        /// <summary>
        /// Starts from hostUrl without a trailing '/', or from nothing for absolute requests, and
        /// appends the path. After MergeQueryParams, any query text in the path after '?' is cut
        /// off, and each pair is added as a parameter again, so the path's parameters come after
        /// the merged ones. A pair like =x with an empty name is dropped. A pair without '=', or
        /// ending in '=', is added with an empty value. All of qir is then appended, with '?'
        /// before the first pair and '&amp;' before the rest, each name and value passed through
        /// wA.
        /// </summary>
        private void BuildUrl(string path, GFk url)
        {
            if (!absoluteUrlRequest)
            {
                url.f(hostUrl.M());
                if (url.ww("/"))
                {
                    url.E(0, url.I() - 1);
                }
            }
            else
            {
                url.E();
            }
            url.M(path);
            url.Q();
            MergeQueryParams();
            int questionMark = url.wY('?');
            if (questionMark > -1)
            {
                GFN pairs = new GFN();
                f(url.wE(questionMark + 1), "&", pairs);
                url.E(0, questionMark);
                GFk name = new GFk();
                GFk value = new GFk();
                int index = 0;
                while (index < pairs.M())
                {
                    name.f(pairs.E(index));
                    int equals = name.wY('=');
                    if (equals >= 0 && equals < name.I() - 1)
                    {
                        if (equals > 0)
                        {
                            value.f(name.wE(equals + 1));
                            name.E(0, equals);
                        }
                        else
                        {
                            index++;
                            continue;
                        }
                    }
                    else
                    {
                        value.E();
                        if (equals > 0) name.E(0, equals);
                    }
                    As(name.M(), value.M());
                    index++;
                }
            }
            for (int index = 0; index < qir.Count; index++)
            {
                Gzo param = (Gzo)qir[index];
                url.N(index > 0 ? '&' : '?');
                url.wA(param.b());
                url.N('=');
                url.wA(param.p());
            }
        }
        /// <summary>
        /// Every request passes through here. A negative length means the whole array is sent. When
        /// oauth.b() is true and authorization.I() is zero, the oauth value is handed to base.wq
        /// first, after oauth.p(false) if oauth.p() was true. The finally block calls wv only when
        /// qis is false, then wQ and Aq, so state meant for one request is handled even when
        /// sending throws.
        /// </summary>
        protected internal override void ce(string path, int method, byte[] data, int length, bool flag)
        {
            if (length < 0) length = data.Length;
            if (oauth.b() && authorization.I() == 0)
            {
                if (oauth.p()) oauth.p(false);
                base.wq(oauth.S());
            }
            GFk url = new GFk();
            try
            {
                BuildUrl(path, url);
                base.Ut(url.M());
                W(data, 0, length);
                H(method, flag);
            }
            finally
            {
                if (!qis) wv();
                wQ();
                Aq();
            }
        }
        /// <summary>
        /// Does nothing while holdState is true, which keeps absoluteUrlRequest and the base state
        /// between ExportResource's two requests. Otherwise it clears absoluteUrlRequest and calls
        /// base.Aq.
        /// </summary>
        protected internal override void Aq()
        {
            if (!holdState)
            {
                absoluteUrlRequest = false;
                base.Aq();
            }
        }
        /// <summary>
        /// Always throws. It tries to read /json/error/message from the error body, and uses a
        /// fixed message when parsing throws. Messages containing "Invalid Credentials" or "Login
        /// Required" raise GFF 603, and all others raise GFF 600, so callers can tell credential
        /// failures apart.
        /// </summary>
        protected internal override void AB(GFk response)
        {
            GFk message = new GFk();
            base.I();
            try
            {
                qyc.E(response.M());
                qyc.Un();
                qyc.G("/json/error/message");
                message.f(qyc.t());
            }
            catch (System.Exception)
            {
                message.f("Unable to parse the response error from the received data.");
            }
            if (message.wh("Invalid Credentials") || message.wh("Login Required"))
            {
                throw new GFF(603, message.M());
            }
            throw new GFF(600, message.M());
        }
        /// <summary>
        /// Like the other Fire* methods, it forwards to the owner only when the owner implements
        /// apu; otherwise the event is dropped and nothing else is done.
        /// </summary>
        public void FireChangeList(string resourceId, string sharedDriveId, bool removed, string changeTime, int changeType)
        {
            if (events != null)
            {
                events.FireChangeList(resourceId, sharedDriveId, removed, changeTime, changeType);
            }
        }
        /// <summary>
        /// Overrides the base hook so that fragment progress reaches the owner through the same
        /// events reference; the interrupt array is passed as it is.
        /// </summary>
        public override void FireFragmentComplete(int fragment, int fragmentCount, bool[] interrupt)
        {
            if (events != null)
            {
                events.FireFragmentComplete(fragment, fragmentCount, interrupt);
            }
        }
        public void FirePermissionList(string permissionId, int role, int type, string email, string domain, bool allowFileDiscovery)
        {
            if (events != null)
            {
                events.FirePermissionList(permissionId, role, type, email, domain, allowFileDiscovery);
            }
        }
        public void FireResourceList(string resourceId, string name, string mimeType, string description, int resourceType, string parentIds, string createdTime, string modifiedTime, long size, bool trashed)
        {
            if (events != null)
            {
                events.FireResourceList(resourceId, name, mimeType, description, resourceType, parentIds, createdTime, modifiedTime, size, trashed);
            }
        }
        public void FireSharedDriveList(string driveId, string name, string createdTime, bool hidden, int capabilities, int restrictions)
        {
            if (events != null)
            {
                events.FireSharedDriveList(driveId, name, createdTime, hidden, capabilities, restrictions);
            }
        }
    }

}
