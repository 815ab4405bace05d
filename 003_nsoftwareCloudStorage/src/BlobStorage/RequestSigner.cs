using System;
using System.IO;
using System.Threading.Tasks;
using System.Globalization;


namespace BlobStorage
{	
	/// <summary>
	/// RequestSigner is a helper class for certain services. (ex, Amazon S3)
	/// </summary>
	/// <remarks>
	/// Intended Use:<para>
	/// RequestSigner is a utility class that can be used by the classes
	/// supporting our other cloud storage based services. These services can utilize
	/// utility functions provided by this class when necessary.
	/// The methods will be straightforward such as those to compute authorization
	/// headers and canonical query strings.
	/// </para></remarks>
	internal sealed class RequestSigner : Defaults
	{
		/// <summary>
		/// Stores the frozen timestamp.
		/// </summary>
		private long signingEpoch;

		/// <summary>
		/// Stores the number of seconds a presigned url will be valid for.
		/// </summary>
		private int expiresSeconds;

		/// <summary>
		/// Stores if '*' is encoded as %2A when encoding path values.
		/// </summary>
		private bool encodeAsterisk;

		/// <summary>
		/// Stores if encoded slashes (%2F) in the uri path are kept as they are.
		/// </summary>
		private bool preserveSlashes;

		/// <summary>
		/// Stores the Access Key.
		/// </summary>
		private TextBuffer3 accessKey = new TextBuffer3();

		/// <summary>
		/// Stores the canonical request.
		/// </summary>
		private TextBuffer3 canonicalRequest = new TextBuffer3();

		/// <summary>
		/// Stores the secret key used in authentication and request signing.
		/// </summary>
		private TextBuffer3 secretKey = new TextBuffer3();

		/// <summary>
		/// Stores the service name used in Amazon requests
		/// </summary>
		private TextBuffer3 serviceName = new TextBuffer3();

		/// <summary>
		/// Stores the string to sign.
		/// </summary>
		private TextBuffer3 stringToSign = new TextBuffer3();

		/// <summary>
		/// Stores the access key id of the selected profile.
		/// </summary>
		private TextBuffer3 profileAccessKeyId = new TextBuffer3();

		/// <summary>
		/// Stores the region of the selected profile.
		/// </summary>
		private TextBuffer3 profileRegion = new TextBuffer3();

		/// <summary>
		/// Stores the secret_key of the selected profile.
		/// </summary>
		private TextBuffer3 profileSecretKey = new TextBuffer3();

		/// <summary>
		/// Stores the session_token of the selected profile.
		/// </summary>
		private TextBuffer3 profileSessionToken = new TextBuffer3();

		/// <summary>
		/// Stores the role_arn of the selected profile.
		/// </summary>
		private TextBuffer3 profileRoleArn = new TextBuffer3();

		/// <summary>
		/// Stores the source_profile of the selected profile.
		/// </summary>
		private TextBuffer3 profileSourceProfile = new TextBuffer3();

		/// <summary>
		/// Used to generate many of the fields used for AWS Version 4 signing.
		/// </summary>
		private TextBuffer3 workBuffer = new TextBuffer3();

		/// <summary>
		/// Constructor
		/// </summary>
		public RequestSigner(object owner) : base(owner)
		{
			ResetState();
			ResetProfileFields();
		}

		/// <summary>
		/// Resets the signing state.
		/// </summary>
		public void ResetState()
		{
			signingEpoch = 0;
			expiresSeconds = 0;
			encodeAsterisk = true;
			preserveSlashes = false;
			accessKey.L();
			canonicalRequest.L();
			secretKey.L();
			serviceName.L();
			stringToSign.L();
			workBuffer.L();
		}

		/// <summary>
		/// Stores the access key id, secret access key and service name
		/// </summary>
		public void SetCredentials(string accessKeyId, string secretAccessKey, string service)
		{
			accessKey.m(accessKeyId);
			accessKey.r();
			secretKey.m(secretAccessKey);
			secretKey.r();
			serviceName.m(service);
			serviceName.r();
		}

		/// <summary>
		/// Clears the internal profile data.
		/// </summary>
		/// <remarks>
		/// Intended Use:
		/// <para>The internal profile fields are cleared.
		/// This method can be called to manually clear the data before
		/// loading a profile.
		/// </para></remarks>
		public void ResetProfileFields()
		{
			profileAccessKeyId.L();
			profileRegion.L();
			profileSecretKey.L();
			profileSessionToken.L();
			profileRoleArn.L();
			profileSourceProfile.L();
		}

		/// <summary>
		/// Returns the canonical request.
		/// </summary>
		/// <returns>returns the canonical request.
		///</returns>
		
		public string GetCanonicalRequest()
		{
			return canonicalRequest.T();
		}

		/// <summary>
		/// Returns the string to sign.
		/// </summary>
		/// <returns>returns the string to sign.
		///</returns>
		
		public string GetStringToSign()
		{
			return stringToSign.T();
		}

		/// <summary>
		/// Sets Frozen Timestamp
		/// </summary>
		public void SetSigningEpoch(long epoch)
		{
			signingEpoch = epoch;
		}

		/// <summary>
		/// Sets presigned url expiration time
		/// </summary>
		public void SetExpiresSeconds(int seconds)
		{
			expiresSeconds = seconds;
		}

		/// <summary>
		/// Sets Flag to encode '*' in the path as %2A.
		/// </summary>
		public void SetEncodeAsterisk(bool value)
		{
			encodeAsterisk = value;
		}

		/// <summary>
		/// Sets Flag to keep encoded slashes in the path.
		/// </summary>
		public void SetPreserveSlashes(bool value)
		{
			preserveSlashes = value;
		}

		/// <summary>
		/// Returns the access key id of the selected profile
		/// </summary>
		/// <returns>returns the access key id</returns>
		public string GetProfileAccessKeyId()
		{
			return profileAccessKeyId.T();
		}

		/// <summary>
		/// Returns the region of the selected profile
		/// </summary>
		/// <returns>returns the region</returns>
		public string GetProfileRegion()
		{
			return profileRegion.T();
		}

		/// <summary>
		/// Returns the secret_key of the selected profile
		/// </summary>
		/// <returns>returns the secret_key</returns>
		public string GetProfileSecretKey()
		{
			return profileSecretKey.T();
		}

		/// <summary>
		/// Returns the session_token of the selected profile
		/// </summary>
		/// <returns>returns the session_token</returns>
		public string GetProfileSessionToken()
		{
			return profileSessionToken.T();
		}

		/// <summary>
		/// Returns the role_arn of the selected profile
		/// </summary>
		/// <returns>returns the role_arn</returns>
		public string GetProfileRoleArn()
		{
			return profileRoleArn.T();
		}

		/// <summary>
		/// Composes the Authorization value used for the request
		/// </summary>
		/// <returns> returns the result of appending the signature</returns>
		public int ComposeAuthorizationHeader(string method, string url, string contentType, ObjectList queryParams, ObjectList headers, TextBuffer3 authorization)
		{
			TextBuffer3 signature = new TextBuffer3();
			TextBuffer3 amzHeaders = new TextBuffer3();
			TextBuffer3 resource = new TextBuffer3();
			TextBuffer3 contentMd5 = new TextBuffer3();
			TextBuffer3 toSign = new TextBuffer3();
			TextBuffer3 date = new TextBuffer3();
			TextBuffer3 amzDate = new TextBuffer3();

			if (accessKey.H() == 0)
				throw new MailException(603,
					"AccessKey must be specified.");

			if (secretKey.H() == 0)
				throw new MailException(603,
					"SecretKey must be specified.");

			GetTimestamps(date, amzDate);
			AddParameter(headers, "x-amz-date", amzDate.T());
			SortPairs(headers, true);
			SortPairs(queryParams, true);
			BuildAmzHeaders(headers, amzHeaders, contentMd5);
			BuildCanonicalResource(url, resource);
			BuildSubresourceQuery(queryParams, resource);

			toSign.m(method);
			toSign.a("\n");
			toSign.a(contentMd5.T());
			toSign.a("\n");
			toSign.a(contentType);
			toSign.a("\n\n");
			toSign.a(amzHeaders.T());
			toSign.a(resource.T());

			ComputeHmacSha1(secretKey, toSign, signature);

			authorization.a("AWS ");
			authorization.a(accessKey.T());
			authorization.a(":");
			return authorization.a(signature.T());
		}

		/// <summary>
		/// Computes a HmacSHA1 hash using key for input. This method is for Auth V2 compatibility
		/// </summary>
		/// <returns>returns the result of storing the hash</returns>
		public int ComputeHmacSha1(TextBuffer3 key, TextBuffer3 input, TextBuffer3 result)
		{
			TextBuffer3 hash = new TextBuffer3();
			try
			{
				hash.m(ByteSlicer.GetDefaultString(StringUtil.Base64Encode(CipherFactory.ComputeHmac("hmacSHA1", key.n(), input.n()))));
			}
			catch (System.Exception)
			{
				throw new MailException(508,
					"Cryptographic packages not available, unable to compute HMAC");
			}
			return result.e(hash.T(), hash.H());
		}

		/// <summary>
		/// Constructs the canonicalized headers portion of the string to sign.
		/// All headers starting with x-amz- are added.
		/// Additionally if the content-md5 header exists its value is stored separately.
		///
		/// </summary>
		private void BuildAmzHeaders(ObjectList headers, TextBuffer3 amzHeaders, TextBuffer3 contentMd5)
		{

			ErrorBase header = null;
			for (int i = 0; i < headers.Count; i++)
			{
				header = (ErrorBase)headers[i];
				workBuffer.m(header.P());
				workBuffer.J();
				if (workBuffer.TT("x-amz-"))
				{
					amzHeaders.a(workBuffer.T());
					amzHeaders.W(':');
					amzHeaders.a(header.r());
					amzHeaders.W('\n');
				}
				else if (workBuffer.o("content-md5"))
				{
					contentMd5.m(header.r());
				}
			}
		}

		/// <summary>
		/// Constructs the canonicalized query parameters and adds it to the resource.
		///
		/// </summary>
		private void BuildSubresourceQuery(ObjectList parameters, TextBuffer3 resource)
		{

			TextBuffer3 name = new TextBuffer3();
			TextBuffer3 value = new TextBuffer3();
			ErrorBase parameter = null;
			int added = 0;
			for (int i = 0; i < parameters.Count; i++)
			{
				parameter = (ErrorBase)parameters[i];
				name.m(parameter.P());
				value.m(parameter.r());
				if (IsSubresource(name))
				{
					resource.W(added == 0 ? '?' : '&');
					resource.a(name.T());
					if (value.H() > 0)
					{
						resource.W('=');
						resource.a(value.T());
					}
					added++;
				}
			}
		}

		/// <summary>
		/// Parses the url into host and path and adds the resource portion to the string to sign.
		///
		/// </summary>
		private void BuildCanonicalResource(string url, TextBuffer3 resource)
		{
			TextBuffer3 host = new TextBuffer3();
			TextBuffer3 bucket = new TextBuffer3();
			TextBuffer3 path = new TextBuffer3();
			host.m(url);
			int index = host.Tr("://");
			if (index > -1)
			{
				host.U(index + 3);
			}

			index = host.Tr("/");
			if (index > -1)
			{
				path.Ts(host);
				path.U(index);
				host.L(0, index);
				index = path.Tr("?");
				if (index > -1)
				{
					path.L(0, index);
				}
			}

			index = host.Tr(".s3");
			if (index > -1)
			{
				host.L(0, index);
				bucket.a("/");
				bucket.a(host.T());
				resource.a(bucket.T());
			}

			if (path.H() == 0)
			{
				path.a("/");
			}

			resource.a(path.T());
		}

		/// <summary>
		/// Helper function to determine if the query parameter is
		/// of what we consider to be a header param.
		/// </summary>
		private bool IsSubresource(TextBuffer3 name)
		{
			if (name.o("acl") || name.o("lifecycle") || name.o("location") || name.o("logging") || name.o("notification") || name.o("partNumber") || name.o("policy") || name.o("requestPayment") || name.o("uploadId") || name.o("uploads") || name.o("versioning") || name.o("versions") || name.o("website") || name.o("delete") || name.o("torrent") || name.o("versionId") || name.o("accelerate"))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Signs the request with AWS Version 4, adding either the "x-amz-date", "Date" and "host" headers
		/// or the presigned url query parameters, and stores the authorization value.
		/// </summary>
		public void SignRequest(bool presign, string method, string region, string url, ObjectList queryParams, ObjectList headers, string payloadHash, TextBuffer3
			authorization)
		{

			if (accessKey.H() == 0)
				throw new MailException(603,
					"AccessKey must be specified.");

			if (secretKey.H() == 0)
				throw new MailException(603,
					"SecretKey must be specified.");

			if (serviceName.H() == 0)
				throw new MailException(508,
					"Service name must be populated.");

			if (presign && (expiresSeconds < 1 || expiresSeconds > 604800))
				throw new MailException(202,
					"Expires must be a value between 1 and 604800 (inclusive).");

			TextBuffer3 credential = new TextBuffer3();
			TextBuffer3 host = new TextBuffer3();
			TextBuffer3 path = new TextBuffer3();
			TextBuffer3 date = new TextBuffer3();
			TextBuffer3 amzDate = new TextBuffer3();
			ParseUrl(url, host, path);
			GetTimestamps(date, amzDate);

			credential.m(accessKey.T());
			credential.W('/');
			credential.B(amzDate.T(), 8);
			credential.W('/');
			credential.a(region);
			credential.W('/');
			credential.a(serviceName.T());
			credential.a("/aws4_request");

			if (presign)
			{
				workBuffer.L();
				workBuffer.r(expiresSeconds);
				AddParameter(queryParams, "X-Amz-Algorithm", "AWS4-HMAC-SHA256");
				AddParameter(queryParams, "X-Amz-Credential", credential.T());
				AddParameter(queryParams, "X-Amz-Date", amzDate.T());
				AddParameter(queryParams, "X-Amz-Expires", workBuffer.T());
				AddParameter(queryParams, "X-Amz-SignedHeaders", "host");
			}
			else
			{
				AddParameter(headers, "Date", date.T());
				AddParameter(headers, "x-amz-date", amzDate.T());
				AddParameter(headers, "host", host.T());
				SortPairs(headers, true);
			}

			SortPairs(queryParams, false);

			canonicalRequest.L();
			stringToSign.L();
			TextBuffer3 signedHeaders = new TextBuffer3();

			canonicalRequest.m(method);
			canonicalRequest.a("\n/");
			canonicalRequest.a(path.T());
			canonicalRequest.W('\n');
			BuildCanonicalQuery(queryParams, canonicalRequest);
			canonicalRequest.W('\n');

			if (presign)
			{
				canonicalRequest.a("host:");
				canonicalRequest.a(host.T());
				canonicalRequest.a("\n\nhost");
				signedHeaders.a("host");
			}
			else
			{
				BuildCanonicalHeaders(headers, signedHeaders, canonicalRequest);

				for (int i = 0; i < headers.Count; i++)
				{
					if (c("host", ((ErrorBase)headers[i]).P()) == 0)
					{
						headers.RemoveAt(i);
						break;
					}
				}
			}

			canonicalRequest.W('\n');
			canonicalRequest.a(payloadHash);

			stringToSign.m("AWS4-HMAC-SHA256\n");
			stringToSign.a(amzDate.T());
			stringToSign.W('\n');
			stringToSign.a(credential.Th(accessKey.H() + 1));
			stringToSign.W('\n');
			Sha256HexDigest(canonicalRequest, workBuffer);
			stringToSign.a(workBuffer.T());

			TextBuffer3 signingKey = new TextBuffer3();

			workBuffer.m("AWS4");
			workBuffer.a(secretKey.T());
			amzDate.L(0, 8);
			HmacSha256(workBuffer, amzDate.T(), signingKey);

			workBuffer.x(signingKey.n(), signingKey.H());
			HmacSha256(workBuffer, region, signingKey);

			workBuffer.x(signingKey.n(), signingKey.H());
			HmacSha256(workBuffer, serviceName.T(), signingKey);

			workBuffer.x(signingKey.n(), signingKey.H());
			HmacSha256(workBuffer, "aws4_request", signingKey);

			workBuffer.x(signingKey.n(), signingKey.H());
			HmacSha256(workBuffer, stringToSign.T(), signingKey);

			EncodeToAscii(signingKey, workBuffer);

			if (presign)
			{
				AddParameter(queryParams, "X-Amz-Signature", workBuffer.T());
				authorization.m(workBuffer.T());
			}
			else
			{
				authorization.m("AWS4-HMAC-SHA256 Credential=");
				authorization.a(credential.T());
				authorization.a(",SignedHeaders=");
				authorization.a(signedHeaders.T());
				authorization.a(",Signature=");
				authorization.a(workBuffer.T());
			}
		}

		/// <summary>
		/// Constructs the canonicalized headers portion of the CanonicalRequest.
		/// </summary>
		private void BuildCanonicalHeaders(ObjectList headers, TextBuffer3 signedHeaders, TextBuffer3 canonical)
		{
			ErrorBase header = null;
			for (int i = 0; i < headers.Count; i++)
			{
				header = (ErrorBase)headers[i];
				if (i > 0)
				{
					signedHeaders.W(';');
				}
				workBuffer.m(header.P());
				workBuffer.J();
				signedHeaders.a(workBuffer.T());
				canonical.a(workBuffer.T());
				canonical.W(':');
				canonical.a(header.r());
				canonical.W('\n');
			}

			canonical.W('\n');
			canonical.a(signedHeaders.T());
		}

		/// <summary>
		/// Constructs the canonicalized Query Param portion of the CanonicalRequest.
		///
		/// </summary>
		private void BuildCanonicalQuery(ObjectList parameters, TextBuffer3 canonical)
		{
			ErrorBase parameter = null;
			for (int i = 0; i < parameters.Count; i++)
			{
				parameter = (ErrorBase)parameters[i];
				if (i > 0)
				{
					canonical.W('&');
				}
				UrlEncode(parameter.P(), canonical);
				canonical.W('=');
				UrlEncode(parameter.r(), canonical);
			}
		}

		/// <summary>
		/// Returns the timestamp we will use for the request
		/// formated as a date of the form of "Fri, 14 Nov 2014 21:58:01 GMT",
		/// and the formated without spacing (mostly for Version 4 signing), "20080208T210901Z"
		/// </summary>
		private void GetTimestamps(TextBuffer3 date, TextBuffer3 amzDate)
		{
			System.DateTime now = new System.DateTime();
			if (signingEpoch > 0)
			{
				System.DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
				epoch = epoch.AddSeconds(signingEpoch);
				now = epoch.ToUniversalTime();
			}
			else
			{
				now = System.DateTime.UtcNow;
			}
			amzDate.m(now.ToString("yyyyMMddTHHmmssZ", System.Globalization.CultureInfo.InvariantCulture));
			date.m(now.ToString("R"));
		}

		/// <summary>
		/// Parses URL and extracts host, non-encoded path segment, and query parameter portions of the URI.
		/// </summary>
		private void ParseUrl(string url, TextBuffer3 host, TextBuffer3 path)
		{
			host.m(url);
			path.L();
			int index = host.TE('?');
			if (!(index < 0))
			{
				host.L(0, index);
			}
			index = host.Tr("://");
			if (!(index < 0))
			{
				host.U(index + 3);
			}
			index = host.TE('/');
			if (index > 0)
			{
				if (index < host.H() - 1)
				{
					path.m(host.Th(index + 1));
					if (!preserveSlashes)
					{
						path.k("%2F", "/");
					}
					if (encodeAsterisk)
					{
						path.k("*", "%2A");
					}
				}
				host.L(0, index);
			}
		}

		/// <summary>
		/// Loads profile data from the Profile directory.
		/// </summary>
		/// <remarks>
		/// Intended Use:
		/// <para>
		/// This must be called manually for each request.
		///
		/// Parses and reads the config and credentials files of the profile directory
		/// to retrieve parameters and aws creadentials.
		/// </para></remarks>
		/// <param name="profileName">
		/// The profile to load, if the value is empty, nothing is loaded.
		/// </param>
		/// <param name="profileDirectory">
		/// If the value is empty, the .aws directory in the user's home directory is used.
		/// </param>
		/// <exception cref="MailException">Thrown with ec 202, if the provided profile does not exist or contains no supported elements,
		/// and with ec 603, if the profile's credentials are incomplete.</exception>
		public async System.Threading.Tasks.Task LoadProfileAsync(string profileName, string profileDirectory)
		{
			ResetProfileFields();
			if (o(profileName) == 0)
				return;

			TextBuffer3 directory = new TextBuffer3();
			if (o(profileDirectory) > 0)
			{
				directory.m(profileDirectory);
				directory.k("\\", "/");

				if (!directory.Ta("/"))
				{
					directory.W('/');
				}
			}
			else
			{
				directory.m(System.Environment.GetEnvironmentVariable(Defaults.A() ? "USERPROFILE" : "HOME"));
				directory.k("\\", "/");

				if (!directory.Ta("/"))
				{
					directory.W('/');
				}
				directory.a(".aws/");
			}

			bool found = await TryLoadProfileFromFileAsync(directory.T(), "config", profileName);
			found = await TryLoadProfileFromFileAsync(directory.T(), "credentials", profileName) | found;
			if (!found)
			{
				workBuffer.U("Could not find information about the profile '%s' in the directory \"%s\".", new object[]
				{
					profileName,
					directory.T()
				});
				throw new MailException(202, workBuffer.T());
			}

			if (profileSourceProfile.H() > 0 && profileRoleArn.H() > 0 && !profileSourceProfile.o(profileName))
			{
				found = await TryLoadProfileFromFileAsync(directory.T(), "credentials", profileSourceProfile.T());
				if (!found)
				{
					workBuffer.U("Could not find information about the source_profile '%s'.", new object[]
					{
						profileSourceProfile.T()
					});
					throw new MailException(202, workBuffer.T());
				}
			}

			found = !(profileAccessKeyId.H() <= 0 && profileRegion.H() <= 0 && profileSecretKey.H() <= 0) || profileSessionToken.H() > 0;
			if (!found)
				throw new MailException(202, "The specified profile does not contain any supported elements.");

			if (profileAccessKeyId.H() == 0) {
				if (profileSecretKey.H() > 0)
					throw new MailException(603, "The specified profile contains a secret key, but is missing an access key.");

				if (profileSessionToken.H() > 0)
					throw new MailException(603, "The specified profile contains a session token, but is missing an access key and secret key.");
			}
			else if (profileSecretKey.H() == 0 && profileAccessKeyId.H() > 0)
				throw new MailException(603, "The specified profile contains an access key, but is missing a secret key.");
		}

		/// <summary>
		/// Tries to load information about a profile.
		/// </summary>
		/// <param name="directory">The profiles directory.</param>
		/// <param name="fileName">The filename to look in.</param>
		/// <param name="profileName">The name of the profile to look for.</param>
		/// <returns>Returns false if the profile is not found or if the file cannot be read.</returns>
		private async System.Threading.Tasks.Task<bool> TryLoadProfileFromFileAsync(string directory, string fileName, string profileName)
		{
			bool isConfig = B("config", fileName) == 0;
			TextBuffer3 path = new TextBuffer3();
			TextBuffer3 line = new TextBuffer3();
			StringList lines = new StringList();
			try
			{
				path.m(directory);
				path.a(fileName);
				await RequestSigner.ReadFileAsync(path.T(), line);
				SplitLines(line.T(), line.Tn("\r\n") ? "\r\n" : "\n", lines, true, false, true);
				line.U("[%s%s]", new object[]
				{
					isConfig && B("default", profileName) != 0 ? "profile " : "",
					profileName
				});
				int index = lines.IndexOf(line.T());

				if (index < 0 || index == lines.GetCount() - 1)
				{
					return false;
				}

				for (int i = index + 1; i < lines.GetCount(); i++)
				{
					line.m(lines.GetString(i));
					if (line.TT("aws_access_key_id"))
					{
						RequestSigner.ExtractValue(line);
						if (line.H() > 0)
						{
							profileAccessKeyId.m(line.T());
						}
					}
					else if (line.TT("aws_secret_access_key"))
					{
						RequestSigner.ExtractValue(line);
						if (line.H() > 0)
						{
							profileSecretKey.m(line.T());
						}
					}
					else if (line.TT("aws_session_token"))
					{
						RequestSigner.ExtractValue(line);
						if (line.H() > 0)
						{
							profileSessionToken.m(line.T());
						}
					}
					else if (isConfig && line.TT("region"))
					{
						RequestSigner.ExtractValue(line);
						if (line.H() > 0)
						{
							profileRegion.m(line.T());
						}
					}
					else if (line.TT("role_arn"))
					{
						RequestSigner.ExtractValue(line);
						if (line.H() > 0)
						{
							profileRoleArn.m(line.T());
						}
					}
					else if (line.TT("source_profile"))
					{
						RequestSigner.ExtractValue(line);
						if (line.H() > 0)
						{
							profileSourceProfile.m(line.T());
						}
					}
					else if (line.TT("["))
					{
						break;
					}
				}
				return true;
			}
			catch (System.Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Loads the profiles of the config and credentials files into the list.
		/// Each profile adds an empty entry and its name, followed by its keys and values.
		/// </summary>
		/// <param name="profilesPath">The profiles directory; if empty, the .aws directory in the user's home directory is used.</param>
		/// <param name="profiles">The list that receives the profiles.</param>
		public async System.Threading.Tasks.Task LoadProfilesAsync(string profilesPath, StringList profiles)
		{
			TextBuffer3 directory = new TextBuffer3();
			if (o(profilesPath) == 0)
			{
				directory.m(System.Environment.GetEnvironmentVariable(Defaults.A() ? "USERPROFILE" : "HOME"));
				directory.k("\\", "/");

				if (!directory.Ta("/"))
				{
					directory.W('/');
				}
				directory.a(".aws/");
			}
			else
			{
				directory.m(profilesPath);
			}
			StringList fileNames = new StringList();
			fileNames.AddText("config");
			fileNames.AddText("credentials");
			ObjectList sections = new ObjectList();
			StringList section = null;
			TextBuffer3 path = new TextBuffer3();
			TextBuffer3 text = new TextBuffer3();
			StringList lines = new StringList();
			TextBuffer3 line = new TextBuffer3();

			for (int fileIndex = 0; fileIndex < fileNames.GetCount(); fileIndex++)
			{
				try
				{
					path.m(directory.T());
					path.k("\\", "/");

					if (!path.Ta("/"))
						path.W('/');

					path.a(fileNames.GetString(fileIndex));
					text.L();
					await RequestSigner.ReadFileAsync(path.T(), text);
					SplitLines(text.T(), text.Tn("\r\n") ? "\r\n" : "\n", lines, true, false, true);
					for (int lineIndex = 0; lineIndex < lines.GetCount(); lineIndex++)
					{
						line.m(lines.GetString(lineIndex));
						if (line.TT("[") && line.Ta("]"))
						{
							if (line.TT("[profile "))
							{
								text.e(line.Th(9), line.H() - 10);
							}
							else
							{
								text.e(line.Th(1), line.H() - 2);
							}
							section = null;
							for (int sectionIndex = 0; sectionIndex < sections.Count; sectionIndex++)
							{
								if (B(((StringList)sections[sectionIndex]).GetString(1), text.T()) == 0)
								{
									section = (StringList)sections[sectionIndex];
									break;
								}
							}
							if (section == null)
							{
								section = new StringList();
								section.AddText("");
								section.AddText(text.T());
								sections.Add(section);
							}
						}
						else
						{
							int separator = line.TE('=');
							if (separator > 0)
							{
								text.e(line.T(), separator);
								text.y();
								section.AddText(text.T());
								text.m(line.Th(separator + 1));
								text.y();
								section.AddText(text.T());
							}
						}
					}
				}
				catch (System.Exception)
				{
				}
			}

			for (int sectionIndex = 0; sectionIndex < sections.Count; sectionIndex++)
			{
				section = (StringList)sections[sectionIndex];
				for (int itemIndex = 0; itemIndex < section.GetCount(); itemIndex++)
					profiles.AddText(section.GetString(itemIndex));
			}
		}

		/// <summary>
		/// URL encodes the input string, keeping only the characters of the safe character table.
		/// </summary>
		protected internal static void UrlEncode(string value, TextBuffer3 result)
		{
			result.n(value, UrlSafeChars, "");
		}

		private static void AddParameter(ObjectList list, string name, string value)
		{
			ErrorBase parameter = new ErrorBase();
			parameter.I(name);
			parameter.V(value);
			list.Add(parameter);
		}
		
		/// <summary>
		/// Encodes the bytes of a string and returns the result as ISO-8859-1 text.
		/// </summary>
		public static void EncodeToLatin1(TextBuffer3 input, TextBuffer3 result)
		{
			byte[] bytes = StringUtil.Pd(input.T());
			byte[] encoded = CryptoStream.XR(bytes);
			result.m(StringUtil.GetCharsetString(encoded, "ISO-8859-1"));
		}

		/// <summary>
		/// Encodes the bytes of a string as hex and returns the result as US-ASCII text.
		/// </summary>
		public static void EncodeToAscii(TextBuffer3 input, TextBuffer3 result)
		{
			byte[] bytes = input.n();
			byte[] encoded = CryptoStream.OF(bytes, false);
			result.m(StringUtil.GetCharsetString(encoded, "US-ASCII"));
		}

		/// <summary>
		/// Hashes a string with SHA-256 and returns a hex encoded string
		/// </summary>
		public static void Sha256HexDigest(TextBuffer3 input, TextBuffer3 result)
		{
			TextBuffer3 hash = new TextBuffer3();
			Sha256Hash(input, hash);
			EncodeToAscii(hash, result);
		}

		/// <summary>
		/// Splits the text by the separator into the list.
		/// </summary>
		private void SplitLines(string text, string separator, StringList list, bool trim, bool keepEmpty, bool allowDuplicates)
		{
			if (o(text) == 0)
			{
				return;
			}
			ValueSplitter splitter = new ValueSplitter(text, separator, false);
			splitter.a(!keepEmpty);
			list.Clear();
			TextBuffer3 item = new TextBuffer3();
			while (splitter.P())
			{
				item.m(splitter.T());
				if (trim)
				{
					item.y();
					if (!keepEmpty && item.H() == 0)
					{
						continue;
					}
				}
				if (allowDuplicates || list.IndexOf(item.T()) < 0)
				{
					list.AddText(item.T());
				}
			}
		}

		/// <summary>
		/// Reduces a key=value line to its trimmed value, or clears it if there is no value.
		/// </summary>
		private static void ExtractValue(TextBuffer3 line)
		{
			line.r();
			int index = line.TE('=');
			if (index < 0 || index == line.H() - 1)
			{
				line.L();
			}
			else
			{
				index++;
				line.U(index);
				line.r();
			}
		}

		/// <summary>
		/// Reads the file into the buffer. Used to load the config and credential file.
		/// </summary>
		/// <exception cref="MailException">Thrown with ec 611, if the file cannot be read.</exception>
		private static async System.Threading.Tasks.Task ReadFileAsync(string filePath, TextBuffer3 buffer)
		{
			FileReadStream stream = null;
			try
			{
				try
				{
					stream = new FileReadStream(filePath);
					byte[] chunk = new byte[1048576];
					int count;
					while ((count = await stream.CA(chunk)) > 0)
					{
						buffer.J(chunk, count);
					}
				}
				catch (System.IO.IOException ex)
				{
					throw new MailException(611, "Failed to read data from file '" + filePath + "': " + MailException.DescribeError(ex));
				}
			}
			finally
			{
				if (stream != null)
				{
					try
					{
						stream.qv();
					}
					catch (System.Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// Hashes a string with SHA-256
		/// </summary>
		/// <returns>SHA256 string as TextBuffer3</returns>
		public static void Sha256Hash(TextBuffer3 input, TextBuffer3 result)
		{
			byte[] bytes = StringUtil.Pd(input.T());
			byte[] hash = bbw;
			try
			{
				hash = CipherFactory.HashData("sha-256", bytes);
			}
			catch (System.Exception)
			{
				throw new MailException(508,
			  "Error when hashing data with hash method 'sha-256'.");
			}
			result.Q(hash);
		}

		/// <summary>
		/// Computes a HmacSHA256 hash using key for input.
		/// </summary>
		private static void HmacSha256(TextBuffer3 key, string input, TextBuffer3 result)
		{
			TextBuffer3 data = new TextBuffer3();
			data.m(input);
			TextBuffer3 hash = new TextBuffer3();
			try
			{
				hash.Q(CipherFactory.ComputeHmac("HMACSHA256", key.n(), data.n()));
			}
			catch (System.Exception)
			{
				throw new MailException(508,
					"Cryptographic packages not available, unable to compute HMAC");
			}
			result.e(hash.T(), hash.H());
		}

		/// <summary>
		/// This method performs an in place sort of the ObjectList object.
		/// </summary>
		/// <remarks>
		/// Intended Use:
		/// <para>
		/// This method is an ascending bubble sort algorithm.
		/// The caseSensitive parameter is passed on to the comparison of the pairs.
		/// </para></remarks>
		private static void SortPairs(ObjectList list, bool caseSensitive)
		{
			int count = 0;
			count = list.Count;
			if (!(count > 1))
			{
				return;
			}
			bool swapped = false;
			for (int i = 0; i < count - 1; i++)
			{
				swapped = false;
				for (int j = count - 1; j > i; j--)
				{
					if (((ErrorBase)list[j - 1]).n((ErrorBase)list[j], caseSensitive) > 0)
					{
						ErrorBase item = (ErrorBase)list[j];
						list.RemoveAt(j);
						list.T(item, j - 1);
						swapped = true;
					}
				}
				if (!swapped)
				{
					return;
				}
			}
		}

		private static readonly bool[] UrlSafeChars = new bool[]{
			false, false, false, false, false, false, false, false, false, false, false, false, false, true, true, false,
			true, true, true, true, true, true, true, true, true, true, false, false, false, false, false, false,
			false, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true,
			true, true, true, true, true, true, true, true, true, true, true, false, false, false, false, true,
			false, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true,
			true, true, true, true, true, true, true, true, true, true, true, false, false, false, true, false};
	}
}
