/*
 * Implements a client for the B2 cloud storage native API, version 2. It authorizes with an
 * application key id and key, then builds each endpoint URL from the returned API URL and issues
 * bucket, file, key, part and large-file operations through inherited request helpers. Listing
 * responses are parsed into the buckets, files, parts, appKeys and metadata collections, and an
 * event is forwarded to the owner for each entry. Uploads choose between a single request and a
 * multipart large-file flow based on SimpleUploadLimit, and large-file progress can be saved and
 * restored through ResumableUploadState. The shared fields authMode, qbw and retryingPart tie sm,
 * Nh and NP together, so authentication errors map to distinct codes, an expired account token is
 * dropped and fetched again on the next call, and an expired part-upload URL is fetched again.
 */
using System;

namespace cs220J
{

internal class YXs : cs201r.YYq, cs200a.Ydi, cs200B.YEK, cs21L.XUY
{
	/// <summary>
	/// Filled by ParseAuthorization from the authorization response. Its getters supply the
	/// accountId parameter and the account's default listing prefix.
	/// </summary>
	private YXg account = new YXg();
	/// <summary>
	/// When true, ParseFiles also reads each file's fileInfo and fires a metadata event per entry.
	/// FX also passes it to ParseBuckets as readInfo.
	/// </summary>
	private bool listWithMetadata;
	private int maxAppKeyResults;
	private int maxPartResults;
	/// <summary>
	/// The three result limits use -1 to mean the limit parameter is not sent at all.
	/// </summary>
	private int maxResults;
	private cs221g.YtB appKeys = new cs221g.YtB();
	private bool sendMetadataOnCopy;
	private cs221g.YtB buckets = new cs221g.YtB();
	/// <summary>
	/// SimpleUploadLimit in bytes. -1 disables the multipart path in H. ParseAuthorization sets it
	/// to twice the recommended part size.
	/// </summary>
	protected internal long t;
	/// <summary>
	/// Next part number to send in a large upload. 0 means no resumable upload is in progress, and
	/// FT then reports an empty state.
	/// </summary>
	private int resumePartNumber;
	private cs221g.YtB files = new cs221g.YtB(), metadata = new cs221g.YtB(), parts = new cs221g.YtB(), queryParams = new cs221g.YtB();
	/// <summary>
	/// Records which token the current request uses: -1 during authorization, 0 for the account
	/// token (the default), 1 for DownloadAuthToken, 2 for an upload URL token, and 3 for the
	/// part-upload token. NP reads it to pick an error code, and Nh resets it to 0.
	/// </summary>
	private int authMode;
	/// <summary>
	/// Set when ApplicationKey or ApplicationKeyId replaces a different non-empty value. The next
	/// authorization then overwrites the fragment size and simple upload limit.
	/// </summary>
	private bool credentialsChanged;
	/// <summary>
	/// True only while og resends a part. This makes Nh clear just the headers and query parameters
	/// instead of calling base.Nh.
	/// </summary>
	private bool retryingPart;
	/// <summary>
	/// List type of the previous ListFiles call (-1 after Reset). A paging marker is only reused
	/// when the same list type is requested again.
	/// </summary>
	private int lastListType;
	private cs211n.XOs apiUrl = new cs211n.XOs(), appKeyMarker = new cs211n.XOs(), applicationKey = new cs211n.XOs(), applicationKeyId = new cs211n.XOs(), clientModifiedTime = new cs211n.XOs(), contentType = new cs211n.XOs(), delimiter = new cs211n.XOs(), downloadAuthToken = new cs211n.XOs(), downloadUrl = new cs211n.XOs();
	private cs24y.Xqq inputData = new cs24y.Xqq();
	private cs211n.XOs fileMarker = new cs211n.XOs(), ifRevision = new cs211n.XOs(), partMarker = new cs211n.XOs(), prefix = new cs211n.XOs(), otherHeaders = new cs211n.XOs(), versionMarker = new cs211n.XOs(), uploadPartAuthToken = new cs211n.XOs(), resumeFileId = new cs211n.XOs(), uploadPartUrl = new cs211n.XOs();
	/// <summary>
	/// Set only when the owner implements Ydi. Every Fire method is a no-op while it is null.
	/// </summary>
	private cs200a.Ydi eventSink = null;
	private cs211n.XOs authToken = new cs211n.XOs();


	/// <summary>
	/// The owner receives all list and fragment events. Reset then puts every setting into its
	/// initial state.
	/// </summary>
	public YXs(object owner, object context) : base(owner, context)
	{
		if ((owner is cs200a.Ydi))
		{
			eventSink = (cs200a.Ydi)owner;
		}
		Reset();
	}

	/// <summary>
	/// Returns every setting, marker, collection and resumable-upload value to its initial state.
	/// Fragment size and the simple upload limit go back to -1, so the next authorization fills
	/// them from the server's recommendation.
	/// </summary>
	private void Reset()
	{
		credentialsChanged = false;
		authMode = 0;
		base.y = -1;
		lastListType = -1;
		listWithMetadata = false;
		maxAppKeyResults = -1;
		maxPartResults = -1;
		maxResults = -1;
		resumePartNumber = 0;
		this.qca = true;
		this.sendMetadataOnCopy = false;
		t = -1L;
		retryingPart = false;
		account.U();
		apiUrl.d();
		appKeyMarker.d();
		appKeys.Clear();
		applicationKey.d();
		applicationKeyId.d();
		authToken.d();
		uploadPartAuthToken.d();
		resumeFileId.d();
		uploadPartUrl.d();
		buckets.Clear();
		clientModifiedTime.d();
		contentType.d();
		delimiter.d();
		downloadAuthToken.d();
		downloadUrl.d();
		inputData.O();
		fileMarker.d();
		files.Clear();
		ifRevision.d();
		metadata.Clear();
		partMarker.d();
		parts.Clear();
		prefix.d();
		queryParams.Clear();
		otherHeaders.d();
		versionMarker.d();
	}

	public YXg l()
	{
		return account;
	}

	public string S()
	{
		return appKeyMarker.f();
	}

	public void i(string marker)
	{
		appKeyMarker.p(marker);
	}

	public cs221g.YtB n()
	{
		return appKeys;
	}

	public string b()
	{
		return applicationKey.f();
	}

	/// <summary>
	/// credentialsChanged is raised only when an earlier non-empty key is replaced by one that bb
	/// reports as different. Setting the first value does not raise it.
	/// </summary>
	public void W(string key)
	{
		if (applicationKey.V() > 0 && !applicationKey.bb(key))
		{
			credentialsChanged = true;
		}
		applicationKey.p(key);
	}

	public string U()
	{
		return applicationKeyId.f();
	}

	/// <summary>
	/// Uses the same change rule as the ApplicationKey setter, so swapping either credential lets
	/// the next authorization reapply the recommended part size.
	/// </summary>
	public void Q(string keyId)
	{
		if (applicationKeyId.V() > 0 && !applicationKeyId.bb(keyId))
		{
			credentialsChanged = true;
		}
		applicationKeyId.p(keyId);
	}

	public cs221g.YtB d()
	{
		return buckets;
	}

	public string p()
	{
		return contentType.f();
	}

	public void U(string value)
	{
		contentType.p(value);
	}

	public string T()
	{
		return delimiter.f();
	}

	public void k(string value)
	{
		delimiter.p(value);
	}

	public byte[] j()
	{
		return inputData.M();
	}

	public void e(byte[] data)
	{
		inputData.U(data);
	}

	public string O()
	{
		return fileMarker.f();
	}

	public void X(string marker)
	{
		fileMarker.p(marker);
	}

	public cs221g.YtB i()
	{
		return files;
	}

	/// <summary>
	/// Returns -1 until authorization fills it or a value is set explicitly.
	/// </summary>
	public override int Ng()
	{
		return base.y;
	}

	/// <summary>
	/// Accepts 5242880 (5 MiB) up to int.MaxValue. For example, 4000000 is rejected with code 202
	/// and 10000000 is stored.
	/// </summary>
	public override void NK(int size)
	{
		if (size < 5242880 || size > int.MaxValue)
		{
			throw new cs211n.XOr(202, "Valid values for FragmentSize are 5242880 to 2147483647, inclusive.");
		}
		base.y = size;
	}

	private int GetMaxAppKeyResults()
	{
		return maxAppKeyResults;
	}

	/// <summary>
	/// Accepts -1, meaning not sent, or 1 to 10000. 0 and 10001 are rejected with code 202.
	/// </summary>
	private void SetMaxAppKeyResults(int value)
	{
		if ((value != -1 && value < 1) || value > 10000)
		{
			throw new cs211n.XOr(202, "Valid values for MaxAppKeyResults are -1 or 1-10000 (inclusive).");
		}
		maxAppKeyResults = value;
	}

	private int GetMaxPartResults()
	{
		return maxPartResults;
	}

	/// <summary>
	/// Same rule as MaxAppKeyResults but capped at 1000, so 1000 is accepted and 1001 is rejected.
	/// </summary>
	private void SetMaxPartResults(int value)
	{
		if ((value != -1 && value < 1) || value > 1000)
		{
			throw new cs211n.XOr(202, "Valid values for MaxPartResults are -1 or 1-1000 (inclusive).");
		}
		maxPartResults = value;
	}

	private int GetMaxResults()
	{
		return maxResults;
	}

	private void SetMaxResults(int value)
	{
		if ((value != -1 && value < 1) || value > 10000)
		{
			throw new cs211n.XOr(202, "Valid values for MaxResults are -1 or 1-10000 (inclusive).");
		}
		maxResults = value;
	}

	public cs221g.YtB Fl()
	{
		return metadata;
	}

	public string FS()
	{
		return otherHeaders.f();
	}

	public void f(string headers)
	{
		otherHeaders.p(headers);
	}

	public string Fn()
	{
		return partMarker.f();
	}

	public void H(string marker)
	{
		partMarker.p(marker);
	}

	public cs221g.YtB Fb()
	{
		return parts;
	}

	public string FU()
	{
		return prefix.f();
	}

	public void z(string value)
	{
		prefix.p(value);
	}

	public cs221g.YtB Fd()
	{
		return queryParams;
	}

	public string Fp()
	{
		return this.R.f();
	}

	public void iv(string value)
	{
		this.R.p(value);
	}

	/// <summary>
	/// Serializes resume progress as fileId&lt;#[|]#&gt;partNumber. When both the part URL and
	/// token are known, &lt;#[|]#&gt;url&lt;#[|]#&gt;token is appended, giving four fields. For
	/// example, a file id F with parts 1 and 2 sent yields F&lt;#[|]#&gt;3. An empty string means
	/// nothing to resume.
	/// </summary>
	public string FT()
	{
		if (resumePartNumber <= 0 || resumeFileId.V() == 0)
		{
			return "";
		}
		else
		{
			N.bN(resumeFileId);
			N.b("<#[|]#>");
			N.k(resumePartNumber);
			if (uploadPartUrl.V() > 0 && uploadPartAuthToken.V() > 0)
			{
				N.b("<#[|]#>");
				N.b(uploadPartUrl.f());
				N.b("<#[|]#>");
				N.b(uploadPartAuthToken.f());
			}
			return N.f();
		}
	}

	/// <summary>
	/// Parses a value produced by FT. Only 2 or 4 fields are accepted, and the part number must be
	/// positive, so F&lt;#[|]#&gt;0 fails with code 202. With 4 fields the stored part URL and
	/// token are reused, and UploadLargeFile skips requesting a new part URL.
	/// </summary>
	public void ii(string state)
	{
		cs211n.XOK values = new cs211n.XOK();
		p(state, "<#[|]#>", values);
		if (values.b() != 2 && !(values.b() == 4))
		{
			throw new cs211n.XOr(202, "Invalid ResumableUploadState value.");
		}
		resumeFileId.p(values.p(0));
		resumePartNumber = values.b(1);
		if (!(resumePartNumber > 0))
		{
			throw new cs211n.XOr(202, "Invalid ResumableUploadState value.");
		}
		if (values.b() == 4)
		{
			uploadPartUrl.p(values.p(2));
			uploadPartAuthToken.p(values.p(3));
		}
	}

	public long Fj()
	{
		return t;
	}

	/// <summary>
	/// -1 turns off the multipart path. 0 or more is a byte threshold, so an input larger than the
	/// limit goes through UploadLargeFile. Values below -1 are rejected.
	/// </summary>
	public void it(long limit)
	{
		if (limit < -1L)
		{
			throw new cs211n.XOr(202, "Invalid SimpleUploadLimit value.");
		}
		t = limit;
	}

	public string FO()
	{
		return versionMarker.f();
	}

	public void iD(string marker)
	{
		versionMarker.p(marker);
	}

	/// <summary>
	/// Runs the base reset first, then restores this class's own settings.
	/// </summary>
	public override void to()
	{
		base.to();
		Reset();
	}

	/// <summary>
	/// Dispatches configuration settings. When setting.U() is true the current value is returned as
	/// a string. Otherwise the value is stored and the method falls through to return an empty
	/// string. The APIURL and APIVersion branches only answer reads. Any other name, including a
	/// write to those two, goes to base.Fh.
	/// </summary>
	protected internal override string Fh(cs211n.XOi setting)
	{
		if (setting.d("APIURL") && setting.U())
		{
			return apiUrl.f();
		}
		else
		{
			if (setting.d("APIVersion") && setting.U())
			{
				return "v2";
			}
			else
			{
				if (setting.d("ClientModifiedTime"))
				{
					if (setting.U())
					{
						return clientModifiedTime.f();
					}
					clientModifiedTime.p(setting.f());
				}
				else
				{
					if (setting.d("DownloadAuthToken"))
					{
						if (setting.U())
						{
							return downloadAuthToken.f();
						}
						downloadAuthToken.p(setting.f());
					}
					else
					{
						if (setting.d("DownloadURL"))
						{
							if (setting.U())
							{
								return downloadUrl.f();
							}
							downloadUrl.p(setting.f());
						}
						else
						{
							if (setting.d("FragmentSize"))
							{
								if (setting.U())
								{
									// Reports -1 when no fragment size has been set or received
									// from authorization.
									return Ng() + "";
								}
								NK(setting.n());
							}
							else
							{
								if (setting.d("IfRevision"))
								{
									if (setting.U())
									{
										return ifRevision.f();
									}
									ifRevision.p(setting.f());
								}
								else
								{
									if (setting.d("ListWithMetadata"))
									{
										if (setting.U())
										{
											return listWithMetadata ? "True" : "False";
										}
										listWithMetadata = setting.e();
									}
									else
									{
										if (setting.d("MaxAppKeyResults"))
										{
											if (setting.U())
											{
												return GetMaxAppKeyResults() + "";
											}
											SetMaxAppKeyResults(setting.n());
										}
										else
										{
											if (setting.d("MaxPartResults"))
											{
												if (setting.U())
												{
													return GetMaxPartResults() + "";
												}
												SetMaxPartResults(setting.n());
											}
											else
											{
												if (setting.d("MaxResults"))
												{
													if (setting.U())
													{
														return GetMaxResults() + "";
													}
													SetMaxResults(setting.n());
												}
												else
												{
													if (setting.d("ResumableUploadState"))
													{
														if (setting.U())
														{
															return FT();
														}
														// Invalid state strings throw here, leaving
														// resumeFileId possibly updated before the
														// part-number check fails.
														ii(setting.f());
													}
													else
													{
														if (setting.d("SendMetadataOnCopy"))
														{
															if (setting.U())
															{
																return this.sendMetadataOnCopy ? "True" : "False";
															}
															this.sendMetadataOnCopy = setting.e();
														}
														else
														{
															if (setting.d("SimpleUploadLimit"))
															{
																if (setting.U())
																{
																	return Fj() + "";
																}
																it(setting.T());
															}
															else
															{
																return base.Fh(setting);
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				return "";
			}
		}
	}

	/// <summary>
	/// Cancels an unfinished large file by passing its id as the fileId parameter of
	/// b2_cancel_large_file.
	/// </summary>
	public void iR(string multipartFileId)
	{
		EnsureAuthorized();
		M(multipartFileId, "MultipartFileId must be specified when calling this method.", true);
		cs211n.XOs url = new cs211n.XOs();
		BuildApiUrl("b2_cancel_large_file", url);
		this.M("fileId", multipartFileId);
		k(url.f(), 1, "");
	}

	/// <summary>
	/// Queues one metadata pair. WriteFileInfo sends the queue as fileInfo or bucketInfo, and H
	/// sends it as X-Bz-Info- headers.
	/// </summary>
	public void f(string name, string value)
	{
		WW(name, "Name must be specified when calling this method.");
		YXO item = new YXO();
		item.b(name);
		item.W(value);
		metadata.Add(item);
	}

	public void X(string name, string value)
	{
		Q(queryParams, name, value, false);
	}

	/// <summary>
	/// Both credentials must be non-empty. authMode -1 keeps sm from attaching the account token,
	/// and ip and ii receive the key id and key. Even when authToken is already set, this always
	/// requests a fresh authorization.
	/// </summary>
	public void Fi()
	{
		WW(applicationKeyId.f(), "The ApplicationKeyId property must be set before calling this method.");
		WW(applicationKey.f(), "The ApplicationKey property must be set before calling this method.");
		iH(0);
		base.ip(applicationKeyId.f());
		base.ii(applicationKey.f());
		authMode = -1;
		k("https://api.backblazeb2.com/b2api/v2/b2_authorize_account", 1, "");
		ParseAuthorization();
	}

	/// <summary>
	/// Finishes a large file. It first collects every uploaded part in pages of 1000, using N as
	/// the part marker. ListPartsPage clears allParts only while the marker is empty, so later
	/// pages accumulate. The finish request then lists each part's Y value in partSha1Array, in the
	/// order the parts were returned.
	/// </summary>
	public void iW(string multipartFileId)
	{
		EnsureAuthorized();
		M(multipartFileId, "MultipartFileId must be specified when calling this method.", true);
		try
		{
			// qbw spans the several requests made here, and sm skips bS while it is set. The
			// finally block clears it and calls Nh.
			qbw = true;
			bS();
			cs221g.YtB allParts = new cs221g.YtB();
			N.d();
			do
			{
				ListPartsPage(multipartFileId, 1000, false, allParts, N);
			} while (N.V() > 0);
			cs211n.XOs url = new cs211n.XOs();
			BuildApiUrl("b2_finish_large_file", url);
			JJ();
			base.q.eo();
			this.U("fileId", multipartFileId);
			base.q.j("partSha1Array");
			base.q.er();
			YXC part = null;
			for (int index = 0; index < allParts.Count; index++)
			{
				part = (YXC)allParts[index];
				base.q.p(part.Y(), 2);
			}
			base.q.en();
			base.q.ee();
			k(url.f(), 2, base.q.r());
		}
		finally
		{
			qbw = false;
			Nh();
		}
	}

	/// <summary>
	/// Copies a file and returns the new fileId. When SendMetadataOnCopy is on and a content type,
	/// client modified time or any metadata is set, the request replaces metadata, defaulting the
	/// content type to b2/x-auto. Otherwise the directive is COPY and the source's metadata is
	/// kept.
	/// </summary>
	public string T(string srcFileId, string destBucketId, string destFileName)
	{
		EnsureAuthorized();
		M(srcFileId, "SrcFileId must be specified when calling this method.", true);
		M(destFileName, "DestFileName must be specified when calling this method.", true);
		cs211n.XOs url = new cs211n.XOs();
		BuildApiUrl("b2_copy_file", url);
		JJ();
		base.q.eo();
		this.U("sourceFileId", srcFileId);
		this.a("destinationBucketId", destBucketId, 2);
		this.U("fileName", destFileName);
		this.a("range", R.f(), 2);
		if (this.sendMetadataOnCopy && (!(contentType.V() <= 0 && clientModifiedTime.V() <= 0) || metadata.Count > 0))
		{
			this.U("metadataDirective", "REPLACE");
			this.U("contentType", contentType.V() > 0 ? contentType.f() : "b2/x-auto");
			WriteFileInfo("fileInfo", false);
		}
		else
		{
			this.U("metadataDirective", "COPY");
		}
		base.q.ee();
		k(url.f(), 2, base.q.r());
		base.U("/json/fileId");
		return JA();
	}

	/// <summary>
	/// Copies a source file, or the range held in R, into part partNumber of an unfinished large
	/// file.
	/// </summary>
	public void X(string srcFileId, string multipartFileId, int partNumber)
	{
		EnsureAuthorized();
		M(srcFileId, "SrcFileId must be specified when calling this method.", true);
		M(multipartFileId, "MultipartFileId must be specified when calling this method.", true);
		cs211n.XOs url = new cs211n.XOs();
		BuildApiUrl("b2_copy_part", url);
		JJ();
		base.q.eo();
		this.U("sourceFileId", srcFileId);
		this.U("largeFileId", multipartFileId);
		this.V("partNumber", partNumber);
		this.a("range", R.f(), 2);
		base.q.ee();
		k(url.f(), 2, base.q.r());
	}

	/// <summary>
	/// Creates an application key. Capabilities are split on commas. AllowedPrefix requires
	/// AllowedBucketId, and validDurationInSeconds is sent only when positive. The result combines
	/// the returned applicationKeyId and applicationKey, with a newline between them.
	/// </summary>
	public string p(string keyName, string capabilities, string allowedBucketId, string allowedPrefix, long validDuration)
	{
		EnsureAuthorized();
		WW(keyName, "KeyName must be specified when calling this method.");
		WW(capabilities, "Capabilities cannot be empty.");
		if (((cs202.XOh)this).X(allowedBucketId) == 0 && ((cs202.XOh)this).X(allowedPrefix) > 0)
		{
			throw new cs211n.XOr(202, "A value must be specified for AllowedBucketId in order to specify a value for AllowedPrefix.");
		}
		cs211n.XOs url = new cs211n.XOs();
		cs211n.XOK capabilityList = new cs211n.XOK();
		BuildApiUrl("b2_create_key", url);
		p(capabilities, ",", capabilityList);
		JJ();
		base.q.eo();
		this.U("accountId", account.W());
		this.W("capabilities", capabilityList, 2);
		this.U("keyName", keyName);
		if (validDuration > 0L)
		{
			this.H("validDurationInSeconds", validDuration);
		}
		this.a("bucketId", allowedBucketId, 2);
		this.a("namePrefix", allowedPrefix, 2);
		base.q.ee();
		k(url.f(), 2, base.q.r());
		base.U("/json/applicationKeyId");
		N.p(JA());
		N.d('\n');
		base.U("/json/applicationKey");
		N.b(JA());
		return N.f();
	}

	/// <summary>
	/// Creates a bucket and returns its id. An empty bucket type becomes allPrivate, and any queued
	/// metadata or client modified time is written as bucketInfo.
	/// </summary>
	public string d(string bucketName, string bucketType)
	{
		EnsureAuthorized();
		M(bucketName, "BucketName must be specified when calling this method.", true);
		if (((cs202.XOh)this).X(bucketType) == 0)
		{
			bucketType = "allPrivate";
		}
		cs211n.XOs url = new cs211n.XOs();
		BuildApiUrl("b2_create_bucket", url);
		JJ();
		base.q.eo();
		this.U("accountId", account.W());
		this.U("bucketName", bucketName);
		this.U("bucketType", bucketType);
		WriteFileInfo("bucketInfo", false);
		base.q.ee();
		k(url.f(), 2, base.q.r());
		base.U("/json/bucketId");
		return JA();
	}

	public void iP(string keyId)
	{
		EnsureAuthorized();
		M(keyId, "KeyId must be specified when calling this method.", true);
		cs211n.XOs url = new cs211n.XOs();
		BuildApiUrl("b2_delete_key", url);
		M("applicationKeyId", keyId);
		k(url.f(), 1, "");
	}

	public void iQ(string bucketId)
	{
		EnsureAuthorized();
		M(bucketId, "BucketId must be specified when calling this method.", true);
		cs211n.XOs url = new cs211n.XOs();
		BuildApiUrl("b2_delete_bucket", url);
		M("accountId", account.W());
		M("bucketId", bucketId);
		k(url.f(), 1, "");
	}

	/// <summary>
	/// Deletes every version of a file. CollectFileVersionIds gathers the ids of exact name matches
	/// across all result pages, and the loop then deletes them from the last collected to the
	/// first.
	/// </summary>
	public void V(string bucketId, string fileName)
	{
		EnsureAuthorized();
		M(bucketId, "BucketId must be specified when calling this method.", true);
		M(fileName, "FileName must be specified when calling this method.", true);
		try
		{
			qbw = true;
			bS();
			cs211n.XOK fileIds = new cs211n.XOK();
			cs211n.XOs url = new cs211n.XOs();
			CollectFileVersionIds(bucketId, fileName, fileIds);
			BuildApiUrl("b2_delete_file_version", url);
			for (int index = fileIds.b() - 1; (index >= 0); index--)
			{
				this.M("fileName", fileName);
				this.M("fileId", fileIds.p(index));
				k(url.f(), 1, "");
			}
		}
		finally
		{
			qbw = false;
			Nh();
		}
	}

	/// <summary>
	/// Looks up the file's name first, because the deletion request needs both the name and the id.
	/// </summary>
	public void iN(string fileId)
	{
		EnsureAuthorized();
		M(fileId, "FileId must be specified when calling this method.", true);
		try
		{
			qbw = true;
			bS();
			YXl file = new YXl();
			cs211n.XOs url = new cs211n.XOs();
			GetFileInfo(fileId, file);
			BuildApiUrl("b2_delete_file_version", url);
			this.M("fileName", file.G());
			this.M("fileId", fileId);
			k(url.f(), 1, "");
		}
		finally
		{
			qbw = false;
			Nh();
		}
	}

	/// <summary>
	/// Downloads by bucket and file name from DownloadURL. Without an account token,
	/// DownloadAuthToken and DownloadURL must be set together. If only DownloadURL is set,
	/// authorization runs when a credential exists, and if neither is set, authorization always
	/// runs. With an account token, DownloadURL must be non-empty. When DownloadAuthToken is set,
	/// it replaces the account token and authMode becomes 1.
	/// </summary>
	public void p(string bucketName, string fileName)
	{
		if (authToken.V() == 0)
		{
			if (downloadAuthToken.V() > 0 && downloadUrl.V() == 0)
			{
				throw new cs211n.XOr(202, "The DownloadURL config must be set if the DownloadAuthToken config is set.");
			}
			if (downloadAuthToken.V() == 0 && downloadUrl.V() > 0)
			{
				if (applicationKeyId.V() == 0 && applicationKey.V() == 0)
				{
					throw new cs211n.XOr(202, "The DownloadAuthToken config must be set if the DownloadURL config is set.");
				}
				Fi();
			}
			if (downloadAuthToken.V() == 0 && downloadUrl.V() == 0)
			{
				Fi();
			}
		}
		else
		{
			if (downloadUrl.V() == 0)
			{
				throw new cs211n.XOr(202, "The DownloadURL config cannot be empty; call Authorize() or set it manually.");
			}
		}
		M(bucketName, "BucketName must be specified when calling this method.", true);
		M(fileName, "FileName must be specified when calling this method.", true);
		cs211n.XOs url = new cs211n.XOs();
		url.p(downloadUrl.f());
		url.b("/file/");
		url.bL(bucketName);
		url.d('/');
		url.bL(fileName);
		if (downloadAuthToken.V() > 0)
		{
			authMode = 1;
		}
		Download(url.f(), downloadAuthToken.V() > 0 ? downloadAuthToken.f() : authToken.f());
	}

	/// <summary>
	/// Downloads by file id through the API URL, always using the account token.
	/// </summary>
	public void iU(string fileId)
	{
		EnsureAuthorized();
		M(fileId, "FileId must be specified when calling this method.", true);
		cs211n.XOs url = new cs211n.XOs();
		BuildApiUrl("b2_download_file_by_id", url);
		this.M("fileId", fileId);
		Download(url.f(), authToken.f());
	}

	/// <summary>
	/// Loads one bucket. An empty buckets array is reported as code 600 not_found. Metadata and
	/// buckets are cleared so they hold only this bucket and its bucketInfo.
	/// </summary>
	public void iC(string bucketId)
	{
		EnsureAuthorized();
		M(bucketId, "BucketId must be specified when calling this method.", true);
		cs211n.XOs url = new cs211n.XOs();
		BuildApiUrl("b2_list_buckets", url);
		this.M("accountId", account.W());
		this.M("bucketId", bucketId);
		k(url.f(), 1, "");
		base.U("/json/buckets");
		if (JE() == 0)
		{
			throw new cs211n.XOr(600, "Server Error [not_found]: Bucket not found.");
		}
		metadata.Clear();
		buckets.Clear();
		ParseBuckets(true, true);
	}

	/// <summary>
	/// Requests a download authorization token for a bucket and name prefix. The duration must be 1
	/// to 604800 seconds, which is 7 days.
	/// </summary>
	public string V(string allowedBucketId, string allowedPrefix, int validityDuration)
	{
		EnsureAuthorized();
		WW(allowedBucketId, "AllowedBucketId must be specified when calling this method.");
		WW(allowedPrefix, "AllowedPrefix must be specified when calling this method.");
		if (validityDuration < 1 || validityDuration > 604800)
		{
			throw new cs211n.XOr(202, "ValidityDuration must be a value in the range 1 to 604800, inclusive");
		}
		cs211n.XOs url = new cs211n.XOs();
		BuildApiUrl("b2_get_download_authorization", url);
		this.M("bucketId", allowedBucketId);
		this.M("fileNamePrefix", allowedPrefix);
		this.Y("validDurationInSeconds", validityDuration);
		k(url.f(), 1, "");
		base.U("/json/authorizationToken");
		return JA();
	}

	/// <summary>
	/// Loads one file's details into files, fires one file event, and refills metadata from its
	/// fileInfo.
	/// </summary>
	public void ig(string fileId)
	{
		EnsureAuthorized();
		M(fileId, "FileId must be specified when calling this method.", true);
		YXl file = new YXl();
		GetFileInfo(fileId, file);
		files.Clear();
		files.Add(file);
		metadata.Clear();
		FireFileList(file.p(), file.G(), file.W(), file.k(), file.V(), file.H(), file.i(), file.Q(), file.b());
		ParseMetadata("/json/fileInfo", file.W(), file.p(), metadata);
	}

	/// <summary>
	/// Hides a file by name and returns the fileId of the hide marker from the response.
	/// </summary>
	public string i(string bucketId, string fileName)
	{
		EnsureAuthorized();
		M(bucketId, "BucketId must be specified when calling this method.", true);
		M(fileName, "FileName must be specified when calling this method.", true);
		cs211n.XOs url = new cs211n.XOs();
		BuildApiUrl("b2_hide_file", url);
		this.M("bucketId", bucketId);
		this.M("fileName", fileName);
		k(url.f(), 1, "");
		base.U("/json/fileId");
		return JA();
	}

	/// <summary>
	/// Lists application keys one page at a time. appKeys is cleared unless qbj is set and a marker
	/// from an earlier page exists. The marker is then replaced by nextApplicationKeyId, or cleared
	/// when none is returned, so an empty marker after the call means the last page was read.
	/// </summary>
	public void Fr()
	{
		EnsureAuthorized();
		cs211n.XOs url = new cs211n.XOs();
		BuildApiUrl("b2_list_keys", url);
		this.M("accountId", account.W());
		Q(!(maxAppKeyResults == -1), "maxKeyCount", maxAppKeyResults);
		base.p("startApplicationKeyId", appKeyMarker.f());
		k(url.f(), 1, "");
		if (!qbj || appKeyMarker.V() == 0)
		{
			appKeys.Clear();
		}
		ParseAppKeys();
		if (!T("/json/nextApplicationKeyId", true, appKeyMarker))
		{
			appKeyMarker.d();
		}
	}

	/// <summary>
	/// Lists buckets and always clears the buckets collection first. Bucket info is read only when
	/// ListWithMetadata is on, and it is never stored in metadata.
	/// </summary>
	public void FX()
	{
		EnsureAuthorized();
		cs211n.XOs url = new cs211n.XOs();
		BuildApiUrl("b2_list_buckets", url);
		this.M("accountId", account.W());
		base.p("bucketId", account.V());
		k(url.f(), 1, "");
		buckets.Clear();
		ParseBuckets(listWithMetadata, false);
	}

	/// <summary>
	/// List type 0 lists file names. io uses type 2 for file versions and ie uses type 1 for
	/// unfinished large files.
	/// </summary>
	public void ik(string bucketId)
	{
		EnsureAuthorized();
		M(bucketId, "BucketId must be specified when calling this method.", true);
		ListFiles(0, bucketId);
	}

	public void io(string bucketId)
	{
		EnsureAuthorized();
		M(bucketId, "BucketId must be specified when calling this method.", true);
		ListFiles(2, bucketId);
	}

	public void ie(string bucketId)
	{
		EnsureAuthorized();
		M(bucketId, "BucketId must be specified when calling this method.", true);
		ListFiles(1, bucketId);
	}

	/// <summary>
	/// Lists one page of parts, firing an event per part. PartMarker carries the next part number
	/// between calls.
	/// </summary>
	public void iX(string multipartFileId)
	{
		EnsureAuthorized();
		M(multipartFileId, "MultipartFileId must be specified when calling this method.", true);
		ListPartsPage(multipartFileId, maxPartResults, true, parts, partMarker);
	}

	/// <summary>
	/// Sends a caller-built request to any API operation. The method must map to one of the three
	/// accepted codes, otherwise code 202 is thrown. The response is read into inputData, and when
	/// JN reports an error, the error text is passed to NF.
	/// </summary>
	public void c(string httpMethod, string operation, string body)
	{
		int method = a(httpMethod, 1);
		switch (method)
		{
			case 1:
			case 3:
			case 2:
				{
					break;
				}

			default:
				{
					throw new cs211n.XOr(202, "HttpMethod must be GET, HEAD, or POST.");
				}

		}
		WW(operation, "Operation must be specified when calling this method.");
		cs211n.XOs url = new cs211n.XOs();
		BuildApiUrl(operation, url);
		b(false, -1L, false);
		W(url.f(), method, body, false);
		c(inputData, false);
		if (JN())
		{
			cs211n.XOs error = new cs211n.XOs();
			Ji(error);
			NF(error);
		}
	}

	/// <summary>
	/// Starts a large file and returns its fileId. The content type defaults to b2/x-auto, and
	/// queued metadata becomes fileInfo. UploadLargeFile calls this when no resumable upload
	/// exists.
	/// </summary>
	public string k(string bucketId, string fileName)
	{
		EnsureAuthorized();
		M(bucketId, "BucketId must be specified when calling this method.", true);
		M(fileName, "FileName must be specified when calling this method.", true);
		cs211n.XOs url = new cs211n.XOs();
		BuildApiUrl("b2_start_large_file", url);
		JJ();
		base.q.eo();
		this.U("bucketId", bucketId);
		this.U("fileName", fileName);
		this.U("contentType", contentType.V() > 0 ? contentType.f() : "b2/x-auto");
		WriteFileInfo("fileInfo", false);
		base.q.ee();
		k(url.f(), 2, base.q.r());
		base.U("/json/fileId");
		return JA();
	}

	/// <summary>
	/// Returns without any request when the bucket type is empty and info is not being updated.
	/// updateInfo forces bucketInfo to be sent even when empty, so an empty metadata queue clears
	/// the bucket's info. IfRevision, when set, is sent as ifRevisionIs.
	/// </summary>
	public void f(string bucketId, string bucketType, bool updateInfo)
	{
		if (((cs202.XOh)this).X(bucketType) == 0 && !updateInfo)
		{
			return;
		}
		EnsureAuthorized();
		M(bucketId, "BucketId must be specified when calling this method.", true);
		cs211n.XOs url = new cs211n.XOs();
		BuildApiUrl("b2_update_bucket", url);
		JJ();
		base.q.eo();
		this.U("accountId", account.W());
		this.U("bucketId", bucketId);
		this.a("bucketType", bucketType, 2);
		if (updateInfo)
		{
			WriteFileInfo("bucketInfo", true);
		}
		if (ifRevision.V() > 0)
		{
			this.H("ifRevisionIs", ifRevision.l());
		}
		base.q.ee();
		k(url.f(), 2, base.q.r());
	}

	public string H(string bucketId, string fileName)
	{
		EnsureAuthorized();
		M(bucketId, "BucketId must be specified when calling this method.", true);
		M(fileName, "FileName must be specified when calling this method.", true);
		// For example, with a limit of 200000000, a 250000000-byte input goes to UploadLargeFile
		// and a 150000000-byte input is sent in one request.
		if (!(t == -1L))
		{
			bo();
			long length = Jt(inputData);
			if (length > t)
			{
				return UploadLargeFile(bucketId, fileName, length);
			}
		}
		try
		{
			qbw = true;
			bS();
			cs211n.XOs uploadUrl = new cs211n.XOs();
			cs211n.XOs uploadToken = new cs211n.XOs();
			cs211n.XOs encoded = new cs211n.XOs();
			GetUploadUrl(bucketId, false, uploadUrl, uploadToken);
			// The file name and each metadata value are passed through bL before they are used as
			// header values.
			encoded.bL(fileName);
			b("X-Bz-File-Name", encoded.f());
			pk(contentType.V() > 0 ? contentType.f() : "b2/x-auto");
			Q("X-Bz-Info-src_last_modified_millis", clientModifiedTime.f());
			YXO item = null;
			for (int index = 0; (index < metadata.Count); index++)
			{
				item = (YXO)metadata[index];
				N.p("X-Bz-Info-");
				N.b(item.X());
				encoded.d();
				encoded.bL(item.Y());
				b(N.f(), encoded.f());
			}
			// Mode 2 makes an expired upload-URL token surface from NP as code 702.
			authMode = 2;
			SendUpload(uploadUrl.f(), uploadToken.f(), true);
		}
		finally
		{
			qbw = false;
			Nh();
		}
		base.U("/json/fileId");
		return JA();
	}

	/// <summary>
	/// Uploads inputData as the given part number of an unfinished large file. It requests a fresh
	/// part URL each time and never spools to a temporary file.
	/// </summary>
	public void O(string multipartFileId, int partNumber)
	{
		EnsureAuthorized();
		M(multipartFileId, "MultipartFileId must be specified when calling this method.", true);
		try
		{
			qbw = true;
			bS();
			cs211n.XOs uploadUrl = new cs211n.XOs();
			cs211n.XOs uploadToken = new cs211n.XOs();
			GetUploadUrl(multipartFileId, true, uploadUrl, uploadToken);
			this.r("X-Bz-Part-Number", partNumber);
			authMode = 2;
			SendUpload(uploadUrl.f(), uploadToken.f(), false);
		}
		finally
		{
			qbw = false;
			Nh();
		}
	}

	/// <summary>
	/// src_last_modified_millis is added only when the section name is fileInfo and a client
	/// modified time is set, so bucketInfo never carries it. The section is omitted entirely unless
	/// force is true or there is metadata or a modified time.
	/// </summary>
	private void WriteFileInfo(string name, bool force)
	{
		bool includeModified = e("fileInfo", name) == 0 && clientModifiedTime.V() > 0;
		if (!force && metadata.Count == 0 && !includeModified)
		{
			return;
		}
		base.q.j(name);
		base.q.eo();
		if (includeModified)
		{
			this.U("src_last_modified_millis", clientModifiedTime.f());
		}
		YXO item = null;
		for (int index = 0; (index < metadata.Count); index++)
		{
			item = (YXO)metadata[index];
			this.U(item.X(), item.Y());
		}
		base.q.ee();
	}

	/// <summary>
	/// Authorizes only when no account token is held. NP clears the token on an auth error in mode
	/// 0, so the next call authorizes again.
	/// </summary>
	private void EnsureAuthorized()
	{
		if (authToken.V() == 0)
		{
			Fi();
		}
	}

	/// <summary>
	/// Example: an apiUrl of A with operation b2_list_buckets gives A/b2api/v2/b2_list_buckets. An
	/// empty apiUrl yields a relative path.
	/// </summary>
	private void BuildApiUrl(string operation, cs211n.XOs url)
	{
		url.p(apiUrl.f());
		url.b("/b2api/");
		url.b("v2");
		url.d('/');
		url.b(operation);
	}

	/// <summary>
	/// The value JH writes into N is sent as the Range header. Jy, JC and Aw are applied before the
	/// request and bQ always runs afterwards. The received data then goes to inputData.
	/// </summary>
	private void Download(string url, string token)
	{
		JH(N);
		Q("Range", N.f());
		try
		{
			Jy(true);
			JC(true);
			Aw(token);
			W(url, 1, "", false);
		}
		finally
		{
			bQ();
		}
		c(inputData, true);
	}

	/// <summary>
	/// Returns true when the request to the name-based download URL succeeds. Any XOr failure, such
	/// as a missing file, returns false instead of throwing.
	/// </summary>
	protected internal bool XB(string bucketName, string fileName)
	{
		cs211n.XOs url = new cs211n.XOs();
		url.p(downloadUrl.f());
		url.b("/file/");
		url.bL(bucketName);
		url.d('/');
		url.bL(fileName);
		try
		{
			k(url.f(), 3, "");
			return true;
		}
		catch (cs211n.XOr)
		{
		}
		return false;
	}

	private void ComputeSha1(string file, cs24y.Xqq data, cs211n.XOs result)
	{
		M("sha1", file, data, inputData, false, false, result);
	}

	private void GetFileInfo(string fileId, YXl file)
	{
		cs211n.XOs url = new cs211n.XOs();
		BuildApiUrl("b2_get_file_info", url);
		this.M("fileId", fileId);
		k(url.f(), 1, "");
		ParseFile("/json", file);
	}

	private void ListFiles(int listType, string bucketId)
	{
		cs211n.XOs url = new cs211n.XOs();
		// A page continues only when the list type matches the previous call and a marker is held.
		// For type 2 either marker counts; for types 0 and 1 only fileMarker does. For example,
		// switching from versions to names always starts from the first page.
		bool continuing = lastListType == listType && (!(listType != 2 || versionMarker.V() <= 0) || fileMarker.V() > 0);
		// The account's allowed prefix fills an empty Prefix. Because the value is stored in the
		// prefix field, later listings keep using it.
		if (((cs202.XOh)this).X(account.p()) > 0 && prefix.V() == 0)
		{
			prefix.p(account.p());
		}
		this.M("bucketId", bucketId);
		base.p(listType == 1 ? "namePrefix" : "prefix", prefix.f());
		switch (listType)
		{
			case 0:
				{
					BuildApiUrl("b2_list_file_names", url);
					base.p("delimiter", delimiter.f());
					Q(!(maxResults == -1), "maxFileCount", maxResults);
					if (continuing)
					{
						this.M("startFileName", fileMarker.f());
					}
					break;
				}

			case 1:
				{
					BuildApiUrl("b2_list_unfinished_large_files", url);
					if (continuing)
					{
						this.M("startFileId", fileMarker.f());
					}
					break;
				}

			case 2:
				{
					BuildApiUrl("b2_list_file_versions", url);
					base.p("delimiter", delimiter.f());
					Q(!(maxResults == -1), "maxFileCount", maxResults);
					if (continuing)
					{
						// versionMarker holds nextFileName and, when present, <#[|]#> plus
						// nextFileId. startFileId is sent only when both parts exist.
						cs211n.XOK markers = new cs211n.XOK();
						p(versionMarker.f(), "<#[|]#>", markers);
						this.M("startFileName", markers.p(0));
						j(markers.b() == 2, "startFileId", markers.p(1));
					}
					break;
				}

		}
		k(url.f(), 1, "");
		// files is cleared unless qbj is set, the same list type is repeated, and this call
		// continues a page, so only paging appends to the previous results.
		if (!(qbj && lastListType == listType) || !continuing)
		{
			files.Clear();
		}
		ParseFiles();
		switch (listType)
		{
			case 0:
				{
					if (!T("/json/nextFileName", true, fileMarker))
					{
						fileMarker.d();
					}
					break;
				}

			case 1:
				{
					if (!T("/json/nextFileId", true, fileMarker))
					{
						fileMarker.d();
					}
					break;
				}

			case 2:
				{
					if (T("/json/nextFileName", true, versionMarker))
					{
						if (p("/json/nextFileId") && !Ju())
						{
							versionMarker.b("<#[|]#>");
							versionMarker.b(JA());
						}
					}
					else
					{
						versionMarker.d();
					}
					break;
				}

		}
		// Recorded after parsing, so a failed request leaves the previous list type in place.
		lastListType = listType;
	}

	/// <summary>
	/// Pages through versions whose names start with fileName, 10000 per request. Only entries
	/// whose fileName matches exactly under e contribute their fileId. Paging stops when the
	/// response returns neither a next name nor a next id.
	/// </summary>
	private void CollectFileVersionIds(string bucketId, string fileName, cs211n.XOK fileIds)
	{
		cs211n.XOs url = new cs211n.XOs();
		cs211n.XOs nextFileName = new cs211n.XOs();
		cs211n.XOs nextFileId = new cs211n.XOs();
		BuildApiUrl("b2_list_file_versions", url);
		bool more = false;
		do
		{
			this.M("bucketId", bucketId);
			this.Y("maxFileCount", 10000);
			this.M("prefix", fileName);
			base.p("startFileName", nextFileName.f());
			base.p("startFileId", nextFileId.f());
			k(url.f(), 1, "");
			base.U("/json/files");
			int count = JE();
			int index = 1;
			while (!(index > count))
			{
				G("/json/files", index, "/fileName");
				if (e(fileName, JA()) == 0)
				{
					G("/json/files", index, "/fileId");
					fileIds.i(JA());
				}
				index++;
			}
			if (!T("/json/nextFileName", true, nextFileName))
			{
				nextFileName.d();
			}
			if (!T("/json/nextFileId", true, nextFileId))
			{
				nextFileId.d();
			}
			more = nextFileName.V() > 0 || nextFileId.V() > 0;
		} while (more);
	}

	/// <summary>
	/// Fetches one page of parts starting at the marker's part number. The target is cleared when
	/// no marker is held, or when events are fired and qbj is not set. Afterwards the marker holds
	/// nextPartNumber, or is cleared on the last page.
	/// </summary>
	private void ListPartsPage(string fileId, int maxCount, bool fireEvents, cs221g.YtB target, cs211n.XOs marker)
	{
		cs211n.XOs url = new cs211n.XOs();
		BuildApiUrl("b2_list_parts", url);
		this.M("fileId", fileId);
		Q((marker.V() > 0), "startPartNumber", marker.O());
		Q(!(maxCount == -1), "maxPartCount", maxCount);
		k(url.f(), 1, "");
		if (!(!fireEvents || qbj) || marker.V() == 0)
		{
			target.Clear();
		}
		ParseParts(fireEvents, target);
		if (!T("/json/nextPartNumber", true, marker))
		{
			marker.d();
		}
	}

	/// <summary>
	/// The API and download URLs are required, and a response missing either gives code 600. The
	/// token goes to both account and authToken, and capabilities are joined with commas.
	/// </summary>
	private void ParseAuthorization()
	{
		if (!O("/json/apiUrl", apiUrl) || !O("/json/downloadUrl", downloadUrl))
		{
			throw new cs211n.XOr(600, "The server's response did not include the required information.");
		}
		if (p("/json/accountId"))
		{
			account.i(JA());
		}
		if (p("/json/allowed/bucketId") && !Ju())
		{
			account.W(JA());
		}
		if (p("/json/allowed/bucketName") && !Ju())
		{
			account.Q(JA());
		}
		if (p("/json/allowed/namePrefix") && !Ju())
		{
			account.U(JA());
		}
		if (p("/json/authorizationToken"))
		{
			account.k(JA());
			authToken.p(JA());
		}
		if (p("/json/allowed/capabilities"))
		{
			cs211n.XOK capabilities = new cs211n.XOK();
			V(capabilities);
			S(capabilities, ",", N);
			account.e(N.f());
		}
		if (p("/json/absoluteMinimumPartSize"))
		{
			account.X(JB());
		}
		if (p("/json/recommendedPartSize"))
		{
			long partSize = JB();
			account.b(partSize);
			// Applied only before any fragment size exists or after credentials change. For
			// example, a recommended size of 100000000 sets the fragment size to 100000000 and the
			// simple upload limit to 200000000. 3000000000 is clamped to int.MaxValue for the
			// fragment size while the limit becomes 6000000000.
			if (base.y == -1 || credentialsChanged)
			{
				base.y = partSize > 2147483647L ? int.MaxValue : (int)partSize;
				t = 2L * partSize;
				credentialsChanged = false;
			}
		}
	}

	/// <summary>
	/// Each key in the response becomes a YXw with only the fields present, is added to appKeys,
	/// and fires one event.
	/// </summary>
	private void ParseAppKeys()
	{
		cs211n.XOK capabilities = new cs211n.XOK();
		base.U("/json/keys");
		cs211n.XOs path = new cs211n.XOs();
		for (int count = JE(), index = 1; !(index > count); index++)
		{
			Q("/json/keys", index);
			path.p(JL());
			YXw key = new YXw();
			if (base.i(path.f(), "/bucketId"))
			{
				key.c(JA());
			}
			if (base.i(path.f(), "/namePrefix"))
			{
				key.W(JA());
			}
			if (base.i(path.f(), "/capabilities"))
			{
				V(capabilities);
				S(capabilities, ",", N);
				key.e(N.f());
			}
			if (base.i(path.f(), "/expirationTimestamp"))
			{
				key.b(JB());
			}
			if (base.i(path.f(), "/applicationKeyId"))
			{
				key.H(JA());
			}
			if (base.i(path.f(), "/keyName"))
			{
				key.Q(JA());
			}
			appKeys.Add(key);
			FireAppKeyList(key.a(), key.l(), key.c(), key.X(), key.V(), key.f());
		}
	}

	/// <summary>
	/// readInfo controls whether bucketInfo is parsed at all. keepInfo also stores the pairs in
	/// metadata; otherwise they only fire events.
	/// </summary>
	private void ParseBuckets(bool readInfo, bool keepInfo)
	{
		base.U("/json/buckets");
		cs211n.XOs path = new cs211n.XOs();
		for (int count = JE(), index = 1; !(index > count); index++)
		{
			Q("/json/buckets", index);
			path.p(JL());
			YXB bucket = new YXB();
			if (base.i(path.f(), "/bucketId"))
			{
				bucket.W(JA());
			}
			if (base.i(path.f(), "/bucketType"))
			{
				bucket.S(JA());
			}
			if (base.i(path.f(), "/bucketName"))
			{
				bucket.O(JA());
			}
			if (base.i(path.f(), "/revision"))
			{
				bucket.V(JB());
			}
			buckets.Add(bucket);
			FireBucketList(bucket.X(), bucket.V(), bucket.d(), bucket.p());
			if (readInfo && base.i(path.f(), "/bucketInfo") && JE() > 0)
			{
				path.p(JL());
				ParseMetadata(path.f(), bucket.X(), "", keepInfo ? metadata : null);
			}
		}
	}

	private void ParseFiles()
	{
		base.U("/json/files");
		cs211n.XOs path = new cs211n.XOs();
		for (int count = JE(), index = 1; !(index > count); index++)
		{
			Q("/json/files", index);
			path.p(JL());
			YXl file = new YXl();
			ParseFile(path.f(), file);
			files.Add(file);
			FireFileList(file.p(), file.G(), file.W(), file.k(), file.V(), file.H(), file.i(), file.Q(), file.b());
			// Metadata is fired but never stored here, since the target passed is null.
			if (listWithMetadata && base.i(path.f(), "/fileInfo") && JE() > 0)
			{
				path.p(JL());
				ParseMetadata(path.f(), file.W(), file.p(), null);
			}
		}
	}

	/// <summary>
	/// Null content type, id, MD5, modified time and SHA1 values are skipped. A contentSha1 equal
	/// to none under r is skipped as well.
	/// </summary>
	private void ParseFile(string path, YXl file)
	{
		if (base.i(path, "/bucketId"))
		{
			file.G(JA());
		}
		if (base.i(path, "/contentType") && !Ju())
		{
			file.S(JA());
		}
		if (base.i(path, "/uploadTimestamp"))
		{
			file.n(JB());
		}
		if (base.i(path, "/fileId") && !Ju())
		{
			file.W(JA());
		}
		if (base.i(path, "/action"))
		{
			file.Y(JA());
		}
		if (base.i(path, "/contentMd5") && !Ju())
		{
			file.M(JA());
		}
		if (base.i(path, "/fileInfo/src_last_modified_millis") && !Ju())
		{
			file.V(JB());
		}
		if (base.i(path, "/fileName"))
		{
			file.X(JA());
		}
		if (base.i(path, "/contentSha1") && !Ju() && r("none", JA()) != 0)
		{
			file.c(JA());
		}
		if (base.i(path, "/contentLength"))
		{
			file.z(JB());
		}
	}

	private void ParseMetadata(string path, string ownerId, string ownerName, cs221g.YtB target)
	{
		// Events fire only when an owner id is known. A null target means the pairs are reported
		// without being stored.
		bool fireEvents = ((cs202.XOh)this).X(ownerId) > 0;
		base.U(path);
		for (int count = JE(), index = 1; !(index > count); index++)
		{
			Q(path, index);
			if (target != null)
			{
				YXO item = new YXO();
				item.b(JF());
				item.W(JA());
				target.Add(item);
			}
			if (fireEvents)
			{
				FireMetadataList(ownerId, ownerName, JF(), JA());
			}
		}
	}

	/// <summary>
	/// Both uploadTimestamp and contentLength are passed to part.e, so when both appear, the later
	/// contentLength value is the one kept.
	/// </summary>
	private void ParseParts(bool fireEvents, cs221g.YtB target)
	{
		base.U("/json/parts");
		cs211n.XOs path = new cs211n.XOs();
		for (int count = JE(), index = 1; !(index > count); index++)
		{
			Q("/json/parts", index);
			path.p(JL());
			YXC part = new YXC();
			if (base.i(path.f(), "/uploadTimestamp"))
			{
				part.e(JB());
			}
			if (base.i(path.f(), "/contentMd5") && !Ju())
			{
				part.r(JA());
			}
			if (base.i(path.f(), "/partNumber"))
			{
				part.n(JR());
			}
			if (base.i(path.f(), "/contentSha1"))
			{
				part.l(JA());
			}
			if (base.i(path.f(), "/contentLength"))
			{
				part.e(JB());
			}
			target.Add(part);
			if (fireEvents)
			{
				FirePartList(part.W(), part.n(), part.M(), part.S(), part.Y());
			}
		}
	}

	/// <summary>
	/// Requests a bucket upload URL or, when forPart is true, a large-file part URL, and writes the
	/// returned URL and token into the two buffers. uploadUrl holds the API URL only until the
	/// response replaces it.
	/// </summary>
	private void GetUploadUrl(string id, bool forPart, cs211n.XOs uploadUrl, cs211n.XOs uploadToken)
	{
		BuildApiUrl(forPart ? "b2_get_upload_part_url" : "b2_get_upload_url", uploadUrl);
		this.M(forPart ? "fileId" : "bucketId", id);
		k(uploadUrl.f(), 1, "");
		base.U("/json/uploadUrl");
		uploadUrl.p(JA());
		base.U("/json/authorizationToken");
		uploadToken.p(JA());
	}

	/// <summary>
	/// A new upload starts the large file and sets the part number to 1, while a resumed one reuses
	/// resumeFileId. Parts are sent only while qbq, the bytes already sent, is below the length, so
	/// an upload whose parts are all sent goes straight to finishing. After finishing, the resume
	/// state and qbq are cleared and the fileId is returned.
	/// </summary>
	private string UploadLargeFile(string bucketId, string fileName, long length)
	{
		cs211n.XOs tempFile = new cs211n.XOs();
		bool usedTempFile = false;
		try
		{
			qbw = true;
			bS();
			bool resuming = resumeFileId.V() > 0;
			if (!resuming)
			{
				resumeFileId.p(k(bucketId, fileName));
				resumePartNumber = 1;
			}
			if (qbq < length)
			{
				// The input is spooled to a temporary file when bW allows it, and the length is
				// taken from that file. The file is deleted in the finally block.
				if ((length > 0L || qbu != null) && bW())
				{
					JV(tempFile);
					i(tempFile.f(), true, inputData, qbu);
					usedTempFile = true;
					length = Js(tempFile.f());
				}
				if (uploadPartUrl.V() == 0 || uploadPartAuthToken.V() == 0)
				{
					GetUploadUrl(resumeFileId.f(), true, uploadPartUrl, uploadPartAuthToken);
				}
				W(length, inputData, tempFile.f());
			}
			iW(resumeFileId.f());
			N.p(resumeFileId.f());
			qbq = 0L;
			resumePartNumber = 0;
			uploadPartUrl.d();
			uploadPartAuthToken.d();
			resumeFileId.d();
			return N.f();
		}
		finally
		{
			qbw = false;
			if (usedTempFile)
			{
				JF(tempFile.f());
			}
			Nh();
		}
	}

	/// <summary>
	/// The SHA1 header is computed from the temporary file when one was made, and otherwise from
	/// inputData. Jp then decides whether inputData's bytes go through sm or the request goes
	/// through k with an empty body.
	/// </summary>
	private void SendUpload(string url, string token, bool allowTempFile)
	{
		bo();
		cs211n.XOs tempFile = new cs211n.XOs();
		bool usedTempFile = false;
		long length = Jt(inputData);
		if (allowTempFile && (length > 0L || qbu != null) && bW())
		{
			JV(tempFile);
			i(tempFile.f(), true, inputData, qbu);
			usedTempFile = true;
			length = Js(tempFile.f());
		}
		try
		{
			Jx(length);
			ComputeSha1(tempFile.f(), null, N);
			b("X-Bz-Content-Sha1", N.f());
			Aw(token);
			bool sendData = Jp(tempFile.f());
			if (sendData)
			{
				sm(url, 2, inputData.M(), inputData.f(), true);
			}
			else
			{
				k(url, 2, "");
			}
		}
		finally
		{
			bF();
			if (usedTempFile)
			{
				JF(tempFile.f());
			}
		}
	}

	/// <summary>
	/// Called per fragment. It hashes the fragment and sends it as the current part. On code 702 it
	/// fetches a new part URL and resends once; any other error, or a second failure, propagates.
	/// retryingPart keeps Nh from discarding more than headers and query parameters between the two
	/// attempts.
	/// </summary>
	protected internal override void og(cs24y.Xqq data, long position)
	{
		cs211n.XOs sha1 = new cs211n.XOs();
		try
		{
			ComputeSha1("", data, sha1);
			SendPart(data, sha1.f());
		}
		catch (cs211n.XOr ex)
		{
			if (ex.i() == 702)
			{
				retryingPart = true;
				Nh();
				GetUploadUrl(resumeFileId.f(), true, uploadPartUrl, uploadPartAuthToken);
				SendPart(data, sha1.f());
			}
			else
			{
				throw;
			}
		}
		finally
		{
			retryingPart = false;
			Nh();
		}
	}

	/// <summary>
	/// Mode 3 makes an auth error clear the part URL and token. Only after a successful send does
	/// qbq grow by the fragment's length and the part number advance, so FT always reports the next
	/// part still to send.
	/// </summary>
	private void SendPart(cs24y.Xqq data, string sha1)
	{
		authMode = 3;
		Aw(uploadPartAuthToken.f());
		r("X-Bz-Part-Number", resumePartNumber);
		b("X-Bz-Content-Sha1", sha1);
		sm(uploadPartUrl.f(), 2, data.M(), data.f(), true);
		qbq += data.f();
		resumePartNumber++;
	}

	/// <summary>
	/// Each query parameter and each pair after a '?' in the URL is passed to M, and the URL is cut
	/// back to before the '?'. A pair like a=b yields name a and value b. Pairs a and a= keep an
	/// empty value, and a pair such as =b is skipped. Each entry of qbv is then appended, with '?'
	/// before the first and '&amp;' before the others.
	/// </summary>
	private void BuildRequestUrl(string url, cs211n.XOs result)
	{
		result.p(url);
		result.i();
		for (int index = 0; (index < queryParams.Count); index++)
		{
			YEp param = (YEp)queryParams[index];
			M(param.d(), param.T());
		}
		int queryStart = result.bi('?');
		if (queryStart > -1)
		{
			cs211n.XOK pairs = new cs211n.XOK();
			p(result.be(queryStart + 1), "&", pairs);
			result.e(0, queryStart);
			cs211n.XOs name = new cs211n.XOs();
			cs211n.XOs value = new cs211n.XOs();
			for (int index = 0; index < pairs.b(); index++)
			{
				name.p(pairs.p(index));
				int equals = name.bi('=');
				if (equals < 0 || !(equals < name.V() - 1))
				{
					value.d();
					if (equals > 0) name.e(0, equals);
				}
				else
				{
					if (equals > 0)
					{
						value.p(name.be(equals + 1));
						name.e(0, equals);
					}
					else
					{
						continue;
					}
				}
				M(name.f(), value.f());
			}
		}
		for (int index = 0; (index < qbv.Count); index++)
		{
			YEp param = (YEp)qbv[index];
			result.d(index > 0 ? '&' : '?');
			result.bL(param.d());
			result.d('=');
			result.bL(param.T());
		}
	}

	/// <summary>
	/// Parses OtherHeaders, split on CRLF. A line with a colon starts a new header, split at the
	/// colon, with its value trimmed by p. A line without a colon is joined onto the previous
	/// header after a space, and is dropped if no header came before it.
	/// </summary>
	protected internal void ln()
	{
		cs211n.XOs line = new cs211n.XOs();
		cs21h.Xqz lines = new cs21h.Xqz();
		cs201H.XzY header = null;
		lines.i(otherHeaders.f(), "\r\n");
		lines.f(true);

		while (lines.H())
		{
			line.p(lines.W());
			int colon = line.bi(':');

			if (!(colon < 0))
			{
				header = new cs201H.XzY();
				header.i(line.f(), colon);

				line.bx(colon + 1);
				line.p();
				header.M(line.f());
				base.g.Add(header);
			}
			else
			{
				if (header != null)
				{
					line.p();
					header.f(" ");
					header.f(line.f());
				}
			}
		}
	}

	/// <summary>
	/// Writes every entry of base.g as a Name: Value line ending in CRLF and passes the text to iM.
	/// This includes the headers ln just added.
	/// </summary>
	private void ApplyHeaders()
	{
		cs211n.XOs headers = new cs211n.XOs();
		YEp header = null;
		for (int index = 0; (index < base.g.Count); index++)
		{
			header = (YEp)base.g[index];
			headers.b(header.d());
			headers.b(": ");
			headers.b(header.T());
			headers.b("\r\n");
		}
		base.iM(headers.f());
	}

	/// <summary>
	/// A negative length means the whole array is sent. The account token is attached only in mode
	/// 0. The URL, parsed extra headers and body are set up in that order before U. The finally
	/// block always runs bj and Nh, and runs bS too unless qbw marks a multi-request operation.
	/// </summary>
	protected internal override void sm(string url, int method, byte[] data, int length, bool complete)
	{
		if (length < 0)
		{
			length = data.Length;
		}
		cs211n.XOs requestUrl = new cs211n.XOs();
		try
		{
			if (authMode == 0)
			{
				Aw(authToken.f());
			}
			BuildRequestUrl(url, requestUrl);
			ln();
			ApplyHeaders();
			pr(requestUrl.f());
			V(data, 0, length);
			U(method, complete);
		}
		finally
		{
			if (!qbw)
			{
				bS();
			}
			bj();
			Nh();
		}
	}

	/// <summary>
	/// Runs after every request. Besides clearing per-request values, it always resets authMode to
	/// 0, so a mode set for one request never leaks into the next.
	/// </summary>
	protected internal override void Nh()
	{
		authMode = 0;
		if (retryingPart)
		{
			base.g.Clear();
			queryParams.Clear();
		}
		else
		{
			base.Nh();
		}
		base.ip("");
		base.ii("");
		Aw("");
		pk("");
		iM("");
		AJ("");
	}

	/// <summary>
	/// Builds the message as Server Error [code], adding the server message when present. A bad or
	/// expired token gives 700, and in mode 0 also clears authToken; mode 1 gives 701, and modes 2
	/// and 3 give 702, with mode 3 also clearing the part URL and token. A busy service_unavailable
	/// response gives 702, unauthorized or unsupported gives 603, and everything else gives 600.
	/// </summary>
	protected internal override void NP(cs211n.XOs response)
	{
		cs211n.XOs message = new cs211n.XOs();
		JC();
		try
		{
			E.W(response.f());
			E.Y();
			E.k("/json/code");
			message.j("Server Error [%s]", JA());
			if (p("/json/message") && !Ju())
			{
				message.k(": %s", JA());
			}
		}
		catch (System.Exception)
		{
			message.p("Unable to parse the response error from the received data.");
		}
		if (message.bF("bad_auth_token") || message.bF("expired_auth_token"))
		{
			int code = 700;
			switch (authMode)
			{
				case 0:
					{
						authToken.d();
						break;
					}

				case 1:
					{
						code = 701;
						break;
					}

				case 2:
					{
						code = 702;
						break;
					}

				case 3:
					{
						uploadPartAuthToken.d();
						uploadPartUrl.d();
						code = 702;
						break;
					}

			}
			throw new cs211n.XOr(code, message.f());
		}
		else
		{
			if (message.bF("service_unavailable") && message.bF("busy"))
			{
				throw new cs211n.XOr(702, message.f());
			}
			else
			{
				if (message.bF("unauthorized") || message.bF("unsupported"))
				{
					throw new cs211n.XOr(603, message.f());
				}
				else
				{
					throw new cs211n.XOr(600, message.f());
				}
			}
		}
	}

	/// <summary>
	/// Each Fire method forwards its arguments unchanged to the owner when it implements Ydi, and
	/// otherwise does nothing.
	/// </summary>
	public void FireAppKeyList(string keyId, string keyName, string bucketId, string prefix, string capabilities, long expirationTime)
	{
		if (eventSink != null)
		{
			eventSink.FireAppKeyList(keyId, keyName, bucketId, prefix, capabilities, expirationTime);
		}
	}

	public void FireBucketList(string bucketName, string bucketId, string bucketType, long revision)
	{
		if (eventSink != null)
		{
			eventSink.FireBucketList(bucketName, bucketId, bucketType, revision);
		}
	}

	public void FireFileList(string fileId, string fileName, string bucketId, long size, string contentType, long modifiedTime, long uploadTime, string contentSha1, string contentMd5)
	{
		if (eventSink != null)
		{
			eventSink.FireFileList(fileId, fileName, bucketId, size, contentType, modifiedTime, uploadTime, contentSha1, contentMd5);
		}
	}

	public override void FireFragmentComplete(int fragment, int fragmentCount, bool[] interrupt)
	{
		if (eventSink != null)
		{
			eventSink.FireFragmentComplete(fragment, fragmentCount, interrupt);
		}
	}

	public void FireMetadataList(string ownerId, string ownerName, string name, string value)
	{
		if (eventSink != null)
		{
			eventSink.FireMetadataList(ownerId, ownerName, name, value);
		}
	}

	public void FirePartList(int partNumber, string contentMd5, long size, long uploadTime, string contentSha1)
	{
		if (eventSink != null)
		{
			eventSink.FirePartList(partNumber, contentMd5, size, uploadTime, contentSha1);
		}
	}
}

}
