/*
 * Declares the public option enums of this namespace, each with explicit int values so that
 * numeric settings map to fixed members. Many sets repeat across providers with the same
 * numbering: the encryption lists run from 0 to 12, the access policies from 0 to 6, the redirect
 * and SSL-provider lists from 0 to 2, and the drive and library states from 0 to 3. The @ prefix
 * lets async serve as a namespace name.
 */
namespace nsoftware.@async.CloudStorage {

	public enum LinodeAccessPolicies : int {
		ptPrivate = 0,
		ptPublicRead = 1,
		ptPublicReadWrite = 2,
		ptAuthenticatedRead = 3,
		ptBucketOwnerRead = 4,
		ptBucketOwnerFullControl = 5,
		/// <summary>
		/// ptNone has the last value, 6, so default(LinodeAccessPolicies) is ptPrivate, not ptNone.
		/// </summary>
		ptNone = 6,
	}

	/// <summary>
	/// The names and values match the other *EncryptionAlgorithms enums, so casting one to int and
	/// then to another keeps the algorithm. For example, eaChaCha is 11 in each of them.
	/// </summary>
	public enum LinodeEncryptionAlgorithms : int {
		eaAES = 0,
		eaBlowfish = 1,
		eaCAST = 2,
		eaDES = 3,
		eaIDEA = 4,
		eaRC2 = 5,
		eaRC4 = 6,
		eaTEA = 7,
		eaTripleDES = 8,
		eaTwofish = 9,
		eaRijndael = 10,
		eaChaCha = 11,
		eaXSalsa20 = 12,
	}

	public enum LinodeFollowRedirects : int {
		frNever = 0,
		frAlways = 1,
		frSameScheme = 2,
	}

	public enum LinodeSSLProviders : int {
		sslpAutomatic = 0,
		sslpPlatform = 1,
		sslpInternal = 2,
	}

	/// <summary>
	/// OAuthClientProfiles and OauthClientProfiles differ only in letter case, which C# treats as
	/// two distinct names. The second one has three more members, ocpDevice through ocpJWT.
	/// </summary>
	public enum OAuthClientProfiles : int {
		cocpApplication = 0,
		cocpWeb = 1,
	}

	public enum OAuthGrantTypes : int {
		cogtAuthorizationCode = 0,
		cogtImplicit = 1,
		cogtPassword = 2,
		cogtClientCredentials = 3,
	}

	public enum OauthClientProfiles : int {
		ocpApplication = 0,
		ocpWeb = 1,
		ocpDevice = 2,
		ocpMobile = 3,
		ocpJWT = 4,
	}

	public enum OauthFollowRedirects : int {
		frNever = 0,
		frAlways = 1,
		frSameScheme = 2,
	}

	/// <summary>
	/// Matches OAuthGrantTypes on values 0 to 3 and adds ogtAdminConsent as 4.
	/// </summary>
	public enum OauthGrantTypes : int {
		ogtAuthorizationCode = 0,
		ogtImplicit = 1,
		ogtPassword = 2,
		ogtClientCredentials = 3,
		ogtAdminConsent = 4,
	}

	public enum OauthSSLProviders : int {
		sslpAutomatic = 0,
		sslpPlatform = 1,
		sslpInternal = 2,
	}

	/// <summary>
	/// Uses the same 0 to 3 scale as SharePointDocumentLibraryStates, so a state can be compared
	/// across both by its int value.
	/// </summary>
	public enum OneDriveDriveStates : int {
		dsNormal = 0,
		dsNearing = 1,
		dsCritical = 2,
		dsExceeded = 3,
	}

	public enum OneDriveDriveTypes : int {
		oddtPersonal = 0,
		oddtBusiness = 1,
		oddtDocumentLibrary = 2,
	}

	public enum OneDriveResourceTypes : int {
		odrtFile = 0,
		odrtFolder = 1,
	}

	public enum OnedriveEncryptionAlgorithms : int {
		eaAES = 0,
		eaBlowfish = 1,
		eaCAST = 2,
		eaDES = 3,
		eaIDEA = 4,
		eaRC2 = 5,
		eaRC4 = 6,
		eaTEA = 7,
		eaTripleDES = 8,
		eaTwofish = 9,
		eaRijndael = 10,
		eaChaCha = 11,
		eaXSalsa20 = 12,
	}

	public enum OnedriveSSLProviders : int {
		sslpAutomatic = 0,
		sslpPlatform = 1,
		sslpInternal = 2,
	}

	/// <summary>
	/// authNone is 3, not 0, so an unset ProxyAuthSchemes value reads as authBasic.
	/// </summary>
	public enum ProxyAuthSchemes : int {
		authBasic = 0,
		authDigest = 1,
		authProprietary = 2,
		authNone = 3,
		authNtlm = 4,
		authNegotiate = 5,
	}

	/// <summary>
	/// An unset ProxySSLTypes value reads as psAutomatic, the member with value 0.
	/// </summary>
	public enum ProxySSLTypes : int {
		psAutomatic = 0,
		psAlways = 1,
		psNever = 2,
		psTunnel = 3,
	}

	public enum S3AccessPolicies : int {
		ptPrivate = 0,
		ptPublicRead = 1,
		ptPublicReadWrite = 2,
		ptAuthenticatedRead = 3,
		ptBucketOwnerRead = 4,
		ptBucketOwnerFullControl = 5,
		ptNone = 6,
	}

	public enum S3EncryptionAlgorithms : int {
		eaAES = 0,
		eaBlowfish = 1,
		eaCAST = 2,
		eaDES = 3,
		eaIDEA = 4,
		eaRC2 = 5,
		eaRC4 = 6,
		eaTEA = 7,
		eaTripleDES = 8,
		eaTwofish = 9,
		eaRijndael = 10,
		eaChaCha = 11,
		eaXSalsa20 = 12,
	}

	public enum S3FollowRedirects : int {
		frNever = 0,
		frAlways = 1,
		frSameScheme = 2,
	}

	public enum S3SSLProviders : int {
		sslpAutomatic = 0,
		sslpPlatform = 1,
		sslpInternal = 2,
	}

	/// <summary>
	/// spCustom is 255, which leaves 13 to 254 unnamed. A cast such as (S3ServiceProviders)20 still
	/// compiles and runs, but Enum.IsDefined returns false for it.
	/// </summary>
	public enum S3ServiceProviders : int {
		spAmazonS3 = 0,
		spDigitalOcean = 1,
		spGoogleStorage = 2,
		spWasabi = 3,
		spBackblazeB2 = 4,
		spHuawei = 5,
		spAlibaba = 6,
		spIBM = 7,
		spOracle = 8,
		spLinode = 9,
		spCloudflareR2 = 10,
		spSeagateLyveCloud = 11,
		spOortDSS = 12,
		spCustom = 255,
	}

	public enum ShareFileItemTypes : int {
		sfitFile = 0,
		sfitFolder = 1,
		sfitLink = 2,
		sfitNote = 3,
		sfitSymbolicLink = 4,
	}

	public enum ShareFileLinkAccessLevels : int {
		sflalAnonymous = 0,
		sflalUserInfo = 1,
		sflalEmployeesAndClients = 2,
		sflalEmployeesOnly = 3,
	}

	public enum ShareFileLinkTypes : int {
		sfltSend = 0,
		sfltRequest = 1,
	}

	public enum SharePointDocumentLibraryStates : int {
		splsNormal = 0,
		splsNearing = 1,
		splsCritical = 2,
		splsExceeded = 3,
	}

	public enum SharePointResourceTypes : int {
		sprtFile = 0,
		sprtFolder = 1,
	}

	public enum SharefileEncryptionAlgorithms : int {
		eaAES = 0,
		eaBlowfish = 1,
		eaCAST = 2,
		eaDES = 3,
		eaIDEA = 4,
		eaRC2 = 5,
		eaRC4 = 6,
		eaTEA = 7,
		eaTripleDES = 8,
		eaTwofish = 9,
		eaRijndael = 10,
		eaChaCha = 11,
		eaXSalsa20 = 12,
	}

	public enum SharefileSSLProviders : int {
		sslpAutomatic = 0,
		sslpPlatform = 1,
		sslpInternal = 2,
	}

	public enum SharepointEncryptionAlgorithms : int {
		eaAES = 0,
		eaBlowfish = 1,
		eaCAST = 2,
		eaDES = 3,
		eaIDEA = 4,
		eaRC2 = 5,
		eaRC4 = 6,
		eaTEA = 7,
		eaTripleDES = 8,
		eaTwofish = 9,
		eaRijndael = 10,
		eaChaCha = 11,
		eaXSalsa20 = 12,
	}

	public enum SharepointSSLProviders : int {
		sslpAutomatic = 0,
		sslpPlatform = 1,
		sslpInternal = 2,
	}

	public enum WasabiAccessPolicies : int {
		ptPrivate = 0,
		ptPublicRead = 1,
		ptPublicReadWrite = 2,
		ptAuthenticatedRead = 3,
		ptBucketOwnerRead = 4,
		ptBucketOwnerFullControl = 5,
		ptNone = 6,
	}

	public enum WasabiEncryptionAlgorithms : int {
		eaAES = 0,
		eaBlowfish = 1,
		eaCAST = 2,
		eaDES = 3,
		eaIDEA = 4,
		eaRC2 = 5,
		eaRC4 = 6,
		eaTEA = 7,
		eaTripleDES = 8,
		eaTwofish = 9,
		eaRijndael = 10,
		eaChaCha = 11,
		eaXSalsa20 = 12,
	}

	public enum WasabiFollowRedirects : int {
		frNever = 0,
		frAlways = 1,
		frSameScheme = 2,
	}

	public enum WasabiSSLProviders : int {
		sslpAutomatic = 0,
		sslpPlatform = 1,
		sslpInternal = 2,
	}
}
