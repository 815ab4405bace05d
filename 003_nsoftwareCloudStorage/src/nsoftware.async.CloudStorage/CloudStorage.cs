using nsoftware.CloudStorage;
namespace nsoftware.@async.CloudStorage {
	/// <summary>
	/// Within this namespace its own enum names are found before those brought in by the using
	/// directive, so the names duplicated below resolve to these declarations. Members count up
	/// from 0 in the order listed, eaAES = 0 through eaXSalsa20 = 12. The same thirteen-member
	/// layout recurs in every EncryptionAlgorithms enum in both namespaces, so a cast between any
	/// two of them keeps the chosen algorithm. A field of this type that is never set holds 0,
	/// which is eaAES.
	/// </summary>
	public enum AmazonglacierEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	/// <summary>
	/// sslpAutomatic is 0, so a default-initialized value selects it. sslpPlatform = 1 and
	/// sslpInternal = 2. Every SSLProviders enum in the file shares this three-member layout.
	/// </summary>
	public enum AmazonglacierSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	/// <summary>
	/// ptNone is 6, the last member, not 0, so a default-initialized value of this type is
	/// ptPrivate rather than no policy. Every AccessPolicies enum in the file keeps this
	/// seven-member order.
	/// </summary>
	public enum Amazons3AccessPolicies : int {
		ptPrivate,
		ptPublicRead,
		ptPublicReadWrite,
		ptAuthenticatedRead,
		ptBucketOwnerRead,
		ptBucketOwnerFullControl,
		ptNone,
	};
	public enum Amazons3EncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	/// <summary>
	/// frNever = 0, frAlways = 1 and frSameScheme = 2, repeated in each FollowRedirects enum, so
	/// the default value never follows redirects.
	/// </summary>
	public enum Amazons3FollowRedirects : int {
		frNever,
		frAlways,
		frSameScheme,
	};
	public enum Amazons3SSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	/// <summary>
	/// AzureBlobLeaseStates and AzureContainerLeaseStates list the same five states in the same
	/// order, so ablsBroken and aclsBroken are both 4 and ablsAvailable and aclsAvailable are both
	/// 0.
	/// </summary>
	public enum AzureBlobLeaseStates : int {
		ablsAvailable,
		ablsLeased,
		ablsExpired,
		ablsBreaking,
		ablsBroken,
	};
	public enum AzureBlobTypes : int {
		abtBlockBlob,
		abtPageBlob,
		abtAppendBlob,
	};
	/// <summary>
	/// abktLatest is 2, after both concrete kinds of block; a default-initialized value is
	/// abktCommitted.
	/// </summary>
	public enum AzureBlockTypes : int {
		abktCommitted,
		abktUncommitted,
		abktLatest,
	};
	public enum AzureContainerLeaseStates : int {
		aclsAvailable,
		aclsLeased,
		aclsExpired,
		aclsBreaking,
		aclsBroken,
	};
	/// <summary>
	/// acpaNone is 0, so a default-initialized value of this type grants no public access;
	/// acpaContainer is 2.
	/// </summary>
	public enum AzureContainerPublicAccess : int {
		acpaNone,
		acpaBlobs,
		acpaContainer,
	};
	public enum AzureFileResourceTypes : int {
		afrtFile,
		afrtFolder,
	};
	public enum AzureblobEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum AzureblobSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	public enum AzurefileEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum AzurefileSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	public enum Backblazeb2EncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum Backblazeb2SSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	public enum BoxAccountRoles : int {
		arUser,
		arCoadmin,
		arAdmin,
	};
	/// <summary>
	/// asActive is 0 and is the default; the two restricted states asNoDeleteOrEdit = 2 and
	/// asNoDeleteEditOrUpload = 3 follow asInactive = 1.
	/// </summary>
	public enum BoxAccountStatus : int {
		asActive,
		asInactive,
		asNoDeleteOrEdit,
		asNoDeleteEditOrUpload,
	};
	public enum BoxDownloadTypes : int {
		bdtFileContent,
		bdtFileThumbnail,
	};
	public enum BoxEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	/// <summary>
	/// opNone is 0, so a modification left at its default value carries no operation. The
	/// operations run from opAdd = 1 to opTest = 6.
	/// </summary>
	public enum BoxMetadataModOps : int {
		opNone,
		opAdd,
		opReplace,
		opCopyFrom,
		opMoveFrom,
		opRemove,
		opTest,
	};
	public enum BoxMetadataTypes : int {
		mtString,
		mtNumber,
		mtMultiSelect,
	};
	/// <summary>
	/// ssUndefined is 0, so a state that is never assigned reads as undefined rather than as synced
	/// or not synced.
	/// </summary>
	public enum BoxResourceSyncStates : int {
		ssUndefined,
		ssSynced,
		ssNotSynced,
		ssPartiallySynced,
	};
	public enum BoxResourceTypes : int {
		brtFile,
		brtFolder,
	};
	public enum BoxSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	public enum BoxSharedLinkAccess : int {
		slaOpen,
		slaCompany,
		slaCollaborators,
	};
	/// <summary>
	/// CSAuthMechanisms and HadoopdfsAuthMechanisms give the same six mechanisms the same values,
	/// from camNone/amNone = 0 up to camOAuth/amOAuth = 5. They differ only in prefix.
	/// </summary>
	public enum CSAuthMechanisms : int {
		camNone,
		camSimple,
		camBasic,
		camNTLM,
		camNegotiate,
		camOAuth,
	};
	/// <summary>
	/// Values 0 to 23 follow declaration order, not grouping by kind: cstSSHPublicKeyBlob is 10,
	/// but cstSSHPublicKeyFile is 13, and cstPKCS11 is 23. cstAuto is pinned to 99, leaving 24 to
	/// 98 unnamed. A member added after cstPKCS11 would take 24, while one added after cstAuto
	/// would take 100.
	/// </summary>
	public enum CertStoreTypes : int {
		cstUser,
		cstMachine,
		cstPFXFile,
		cstPFXBlob,
		cstJKSFile,
		cstJKSBlob,
		cstPEMKeyFile,
		cstPEMKeyBlob,
		cstPublicKeyFile,
		cstPublicKeyBlob,
		cstSSHPublicKeyBlob,
		cstP7BFile,
		cstP7BBlob,
		cstSSHPublicKeyFile,
		cstPPKFile,
		cstPPKBlob,
		cstXMLFile,
		cstXMLBlob,
		cstJWKFile,
		cstJWKBlob,
		cstSecurityKey,
		cstBCFKSFile,
		cstBCFKSBlob,
		cstPKCS11,
		cstAuto = 99,
	};
	public enum CloudfilesEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum CloudfilesSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	/// <summary>
	/// cspAzureBlob is set to 6, so the value 5 has no name here. The members after it continue
	/// from 7: cspWasabi = 7 through cspLinode = 14. Casting 5 to this type still compiles and
	/// yields a value that matches no member, and a switch over the named members falls through to
	/// its default case for it.
	/// </summary>
	public enum CloudfilesServiceProviders : int {
		cspAmazonS3,
		cspBox,
		cspDropbox,
		cspGoogleDrive,
		cspOneDrive,
		cspAzureBlob = 6,
		cspWasabi,
		cspDigitalOcean,
		cspGoogleStorage,
		cspHadoopDFS,
		cspAzureFile,
		cspBackblazeB2,
		cspIBMStorage,
		cspLinode,
	};
	public enum DigitaloceanAccessPolicies : int {
		ptPrivate,
		ptPublicRead,
		ptPublicReadWrite,
		ptAuthenticatedRead,
		ptBucketOwnerRead,
		ptBucketOwnerFullControl,
		ptNone,
	};
	public enum DigitaloceanEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum DigitaloceanFollowRedirects : int {
		frNever,
		frAlways,
		frSameScheme,
	};
	public enum DigitaloceanSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	public enum DropboxAccountTypes : int {
		atBasic,
		atPro,
		atBusiness,
	};
	public enum DropboxDownloadTypes : int {
		ddtFileContent,
		ddtFileThumbnail,
		ddtFilePreview,
	};
	public enum DropboxEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum DropboxLinkedResourceTypes : int {
		lrtFile,
		lrtFolder,
	};
	public enum DropboxResourceAccessTypes : int {
		atUnrestricted,
		atReadOnly,
		atLimited,
		atNoAccess,
	};
	public enum DropboxResourceTypes : int {
		drtFile,
		drtFolder,
	};
	public enum DropboxSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	public enum DropboxSearchKinds : int {
		dskActive,
		dskDeleted,
	};
	public enum DropboxSharedLinkVisibilities : int {
		lvPublic,
		lvTeamOnly,
		lvPassword,
		lvTeamAndPassword,
		lvSharedFolderOnly,
	};
	/// <summary>
	/// fwSOCKS4A is fixed at 10 rather than following fwSOCKS5 (3), so values 4 to 9 are unnamed.
	/// fwNone is 0 and is the default. The same layout is repeated in nsoftware.CloudStorage.
	/// </summary>
	public enum FirewallTypes : int {
		fwNone,
		fwTunnel,
		fwSOCKS4,
		fwSOCKS5,
		fwSOCKS4A = 10,
	};
	public enum GDriveChangeTypes : int {
		ctFile,
		ctSharedDrive,
	};
	/// <summary>
	/// moNone is 0, so a permission entry left at its default requests no change; moCreate = 1,
	/// moUpdate = 2 and moDelete = 3.
	/// </summary>
	public enum GDrivePermissionModOps : int {
		moNone,
		moCreate,
		moUpdate,
		moDelete,
	};
	/// <summary>
	/// Roles run from prReader = 0 to prOrganizer = 5, so a default-initialized role is the reader
	/// role.
	/// </summary>
	public enum GDrivePermissionRoles : int {
		prReader,
		prCommenter,
		prWriter,
		prOwner,
		prFileOrganizer,
		prOrganizer,
	};
	public enum GDrivePermissionTypes : int {
		ptUser,
		ptGroup,
		ptDomain,
		ptAnyone,
	};
	public enum GDriveResourceTypes : int {
		gdrtFile,
		gdrtFolder,
	};
	/// <summary>
	/// jsNone is 0, so a status that was never filled in reads as no status rather than as in
	/// progress.
	/// </summary>
	public enum GlacierJobStatusCodes : int {
		jsNone,
		jsInProgress,
		jsSucceeded,
		jsFailed,
	};
	public enum GlacierJobTypes : int {
		jtArchiveRetrieval,
		jtInventoryRetrieval,
	};
	/// <summary>
	/// etBoth is 0 and is therefore the default, ahead of the two single-event members at 1 and 2.
	/// </summary>
	public enum GlacierNotifyEventTypes : int {
		etBoth,
		etArchiveRetrievalCompleted,
		etInventoryRetrievalCompleted,
	};
	public enum GoogledriveEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	/// <summary>
	/// lrsUser is 0 and is the default scope; lrsAllDrives is 3.
	/// </summary>
	public enum GoogledriveListResourcesScopes : int {
		lrsUser,
		lrsDomain,
		lrsSharedDrive,
		lrsAllDrives,
	};
	public enum GoogledriveSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	public enum GooglestorageAccessPolicies : int {
		ptPrivate,
		ptPublicRead,
		ptPublicReadWrite,
		ptAuthenticatedRead,
		ptBucketOwnerRead,
		ptBucketOwnerFullControl,
		ptNone,
	};
	public enum GooglestorageEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum GooglestorageFollowRedirects : int {
		frNever,
		frAlways,
		frSameScheme,
	};
	public enum GooglestorageSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	/// <summary>
	/// hrtSymLink is 2, after hrtFile = 0 and hrtDirectory = 1.
	/// </summary>
	public enum HDFSResourceTypes : int {
		hrtFile,
		hrtDirectory,
		hrtSymLink,
	};
	public enum HadoopdfsAuthMechanisms : int {
		amNone,
		amSimple,
		amBasic,
		amNTLM,
		amNegotiate,
		amOAuth,
	};
	public enum HadoopdfsEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum HadoopdfsSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	public enum IbmstorageAccessPolicies : int {
		ptPrivate,
		ptPublicRead,
		ptPublicReadWrite,
		ptAuthenticatedRead,
		ptBucketOwnerRead,
		ptBucketOwnerFullControl,
		ptNone,
	};
	public enum IbmstorageEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum IbmstorageFollowRedirects : int {
		frNever,
		frAlways,
		frSameScheme,
	};
	public enum IbmstorageSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
}
namespace nsoftware.CloudStorage {
	public enum DigitaloceanAccessPolicies : int {
		ptPrivate,
		ptPublicRead,
		ptPublicReadWrite,
		ptAuthenticatedRead,
		ptBucketOwnerRead,
		ptBucketOwnerFullControl,
		ptNone,
	};
	public enum DigitaloceanEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum DigitaloceanFollowRedirects : int {
		frNever,
		frAlways,
		frSameScheme,
	};
	public enum DigitaloceanSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	public enum DropboxAccountTypes : int {
		atBasic,
		atPro,
		atBusiness,
	};
	public enum DropboxDownloadTypes : int {
		ddtFileContent,
		ddtFileThumbnail,
		ddtFilePreview,
	};
	public enum DropboxEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum DropboxLinkedResourceTypes : int {
		lrtFile,
		lrtFolder,
	};
	public enum DropboxResourceAccessTypes : int {
		atUnrestricted,
		atReadOnly,
		atLimited,
		atNoAccess,
	};
	public enum DropboxResourceTypes : int {
		drtFile,
		drtFolder,
	};
	public enum DropboxSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	public enum DropboxSearchKinds : int {
		dskActive,
		dskDeleted,
	};
	public enum DropboxSharedLinkVisibilities : int {
		lvPublic,
		lvTeamOnly,
		lvPassword,
		lvTeamAndPassword,
		lvSharedFolderOnly,
	};
	/// <summary>
	/// The same layout as the copy above: fwSOCKS4A = 10, leaving values 4 to 9 unnamed.
	/// </summary>
	public enum FirewallTypes : int {
		fwNone,
		fwTunnel,
		fwSOCKS4,
		fwSOCKS5,
		fwSOCKS4A = 10,
	};
	public enum GDriveChangeTypes : int {
		ctFile,
		ctSharedDrive,
	};
	public enum GDrivePermissionModOps : int {
		moNone,
		moCreate,
		moUpdate,
		moDelete,
	};
	public enum GDrivePermissionRoles : int {
		prReader,
		prCommenter,
		prWriter,
		prOwner,
		prFileOrganizer,
		prOrganizer,
	};
	public enum GDrivePermissionTypes : int {
		ptUser,
		ptGroup,
		ptDomain,
		ptAnyone,
	};
	public enum GDriveResourceTypes : int {
		gdrtFile,
		gdrtFolder,
	};
	/// <summary>
	/// As in the other copy, jsNone = 0, jsInProgress = 1, jsSucceeded = 2 and jsFailed = 3.
	/// </summary>
	public enum GlacierJobStatusCodes : int {
		jsNone,
		jsInProgress,
		jsSucceeded,
		jsFailed,
	};
	public enum GlacierJobTypes : int {
		jtArchiveRetrieval,
		jtInventoryRetrieval,
	};
	public enum GlacierNotifyEventTypes : int {
		etBoth,
		etArchiveRetrievalCompleted,
		etInventoryRetrievalCompleted,
	};
	public enum GoogledriveEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum GoogledriveListResourcesScopes : int {
		lrsUser,
		lrsDomain,
		lrsSharedDrive,
		lrsAllDrives,
	};
	public enum GoogledriveSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	public enum GooglestorageAccessPolicies : int {
		ptPrivate,
		ptPublicRead,
		ptPublicReadWrite,
		ptAuthenticatedRead,
		ptBucketOwnerRead,
		ptBucketOwnerFullControl,
		ptNone,
	};
	public enum GooglestorageEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum GooglestorageFollowRedirects : int {
		frNever,
		frAlways,
		frSameScheme,
	};
	public enum GooglestorageSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	public enum HDFSResourceTypes : int {
		hrtFile,
		hrtDirectory,
		hrtSymLink,
	};
	public enum HadoopdfsAuthMechanisms : int {
		amNone,
		amSimple,
		amBasic,
		amNTLM,
		amNegotiate,
		amOAuth,
	};
	public enum HadoopdfsEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum HadoopdfsSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	public enum IbmstorageAccessPolicies : int {
		ptPrivate,
		ptPublicRead,
		ptPublicReadWrite,
		ptAuthenticatedRead,
		ptBucketOwnerRead,
		ptBucketOwnerFullControl,
		ptNone,
	};
	public enum IbmstorageEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum IbmstorageFollowRedirects : int {
		frNever,
		frAlways,
		frSameScheme,
	};
	public enum IbmstorageSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	/// <summary>
	/// LinodeAccessPolicies starts the run of enums that are declared only in this namespace. Its
	/// layout matches the other AccessPolicies enums, with ptPrivate = 0 and ptNone = 6.
	/// </summary>
	public enum LinodeAccessPolicies : int {
		ptPrivate,
		ptPublicRead,
		ptPublicReadWrite,
		ptAuthenticatedRead,
		ptBucketOwnerRead,
		ptBucketOwnerFullControl,
		ptNone,
	};
	public enum LinodeEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum LinodeFollowRedirects : int {
		frNever,
		frAlways,
		frSameScheme,
	};
	public enum LinodeSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	/// <summary>
	/// OAuthClientProfiles and OauthClientProfiles differ only in letter case, which C# treats as
	/// distinct names. The first stops at cocpWeb = 1, while the second continues with ocpDevice =
	/// 2, ocpMobile = 3 and ocpJWT = 4.
	/// </summary>
	public enum OAuthClientProfiles : int {
		cocpApplication,
		cocpWeb,
	};
	/// <summary>
	/// The authorization-code grant is 0 and the client-credentials grant is 3 in both grant-type
	/// enums; only OauthGrantTypes adds a fifth member, ogtAdminConsent = 4.
	/// </summary>
	public enum OAuthGrantTypes : int {
		cogtAuthorizationCode,
		cogtImplicit,
		cogtPassword,
		cogtClientCredentials,
	};
	public enum OauthClientProfiles : int {
		ocpApplication,
		ocpWeb,
		ocpDevice,
		ocpMobile,
		ocpJWT,
	};
	public enum OauthFollowRedirects : int {
		frNever,
		frAlways,
		frSameScheme,
	};
	public enum OauthGrantTypes : int {
		ogtAuthorizationCode,
		ogtImplicit,
		ogtPassword,
		ogtClientCredentials,
		ogtAdminConsent,
	};
	public enum OauthSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	/// <summary>
	/// OneDriveDriveStates and SharePointDocumentLibraryStates use the same four-step order, from
	/// normal at 0 through nearing and critical to exceeded at 3.
	/// </summary>
	public enum OneDriveDriveStates : int {
		dsNormal,
		dsNearing,
		dsCritical,
		dsExceeded,
	};
	/// <summary>
	/// oddtPersonal is 0 and is the default; oddtDocumentLibrary is 2.
	/// </summary>
	public enum OneDriveDriveTypes : int {
		oddtPersonal,
		oddtBusiness,
		oddtDocumentLibrary,
	};
	public enum OneDriveResourceTypes : int {
		odrtFile,
		odrtFolder,
	};
	public enum OnedriveEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum OnedriveSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	/// <summary>
	/// authNone is 3, not 0, so a default-initialized value of this type is authBasic rather than
	/// no authentication. authNtlm = 4 and authNegotiate = 5 come after authNone.
	/// </summary>
	public enum ProxyAuthSchemes : int {
		authBasic,
		authDigest,
		authProprietary,
		authNone,
		authNtlm,
		authNegotiate,
	};
	/// <summary>
	/// psAutomatic is 0 and is the default, and psTunnel is 3.
	/// </summary>
	public enum ProxySSLTypes : int {
		psAutomatic,
		psAlways,
		psNever,
		psTunnel,
	};
	public enum S3AccessPolicies : int {
		ptPrivate,
		ptPublicRead,
		ptPublicReadWrite,
		ptAuthenticatedRead,
		ptBucketOwnerRead,
		ptBucketOwnerFullControl,
		ptNone,
	};
	public enum S3EncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum S3FollowRedirects : int {
		frNever,
		frAlways,
		frSameScheme,
	};
	public enum S3SSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	/// <summary>
	/// Providers are numbered 0 to 12 in listed order, and spCustom is fixed at 255, leaving 13 to
	/// 254 unnamed. A provider added after spOortDSS would take 13 without moving spCustom.
	/// </summary>
	public enum S3ServiceProviders : int {
		spAmazonS3,
		spDigitalOcean,
		spGoogleStorage,
		spWasabi,
		spBackblazeB2,
		spHuawei,
		spAlibaba,
		spIBM,
		spOracle,
		spLinode,
		spCloudflareR2,
		spSeagateLyveCloud,
		spOortDSS,
		spCustom = 255,
	};
	/// <summary>
	/// sfitSymbolicLink is 4, after sfitFile, sfitFolder, sfitLink and sfitNote at 0 to 3.
	/// </summary>
	public enum ShareFileItemTypes : int {
		sfitFile,
		sfitFolder,
		sfitLink,
		sfitNote,
		sfitSymbolicLink,
	};
	/// <summary>
	/// sflalAnonymous is 0, so a default-initialized access level is the least restrictive one;
	/// sflalEmployeesOnly is 3.
	/// </summary>
	public enum ShareFileLinkAccessLevels : int {
		sflalAnonymous,
		sflalUserInfo,
		sflalEmployeesAndClients,
		sflalEmployeesOnly,
	};
	/// <summary>
	/// sfltSend is 0 and is the default; sfltRequest is 1.
	/// </summary>
	public enum ShareFileLinkTypes : int {
		sfltSend,
		sfltRequest,
	};
	public enum SharePointDocumentLibraryStates : int {
		splsNormal,
		splsNearing,
		splsCritical,
		splsExceeded,
	};
	public enum SharePointResourceTypes : int {
		sprtFile,
		sprtFolder,
	};
	public enum SharefileEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum SharefileSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	public enum SharepointEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum SharepointSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
	/// <summary>
	/// The Wasabi enums close the file and use the same layouts as the other AccessPolicies,
	/// EncryptionAlgorithms, FollowRedirects and SSLProviders enums, so their defaults are
	/// ptPrivate, eaAES, frNever and sslpAutomatic.
	/// </summary>
	public enum WasabiAccessPolicies : int {
		ptPrivate,
		ptPublicRead,
		ptPublicReadWrite,
		ptAuthenticatedRead,
		ptBucketOwnerRead,
		ptBucketOwnerFullControl,
		ptNone,
	};
	public enum WasabiEncryptionAlgorithms : int {
		eaAES,
		eaBlowfish,
		eaCAST,
		eaDES,
		eaIDEA,
		eaRC2,
		eaRC4,
		eaTEA,
		eaTripleDES,
		eaTwofish,
		eaRijndael,
		eaChaCha,
		eaXSalsa20,
	};
	public enum WasabiFollowRedirects : int {
		frNever,
		frAlways,
		frSameScheme,
	};
	public enum WasabiSSLProviders : int {
		sslpAutomatic,
		sslpPlatform,
		sslpInternal,
	};
}
