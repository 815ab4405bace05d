/*
 * Runs Box list requests and parses user fields as async state machines nested in BoxApiClient,
 * each a class that AsyncTaskMethodBuilder resumes through MoveNext. ListItemsStateMachine builds
 * a URL and extra headers from the Owner's paging fields for one list kind, sends it, and decides
 * whether Owner.listeners keeps earlier results. It then stores the next page token for that kind
 * and records lastListKind. ResourceListStateMachine walks /json/entries, fills a ResourceItem for
 * each entry, adds it to listeners and fires FireResourceList. ReadUserFieldsStateMachine copies
 * user fields into a HeaderCollection. Each value is read through FinishAsync or GetEcdheCurves
 * directly after its ExtractHeader or AppendPath call, so these steps keep their order.
 */
using System;
using System.Security;
using BlobStorage;

#pragma warning disable 1591

namespace BlobStorage
{
	internal partial class BoxApiClient : ElementAccessor, IMetadataEvents, IBaseTransferEvents, ISslEvents
	{
		/// <summary>
		/// ListKind picks the request: 0 and 2 append /items to the item FolderId names, 1 searches
		/// with FolderId as the query, and 3 appends /versions. Kinds 0 and 2 differ only in
		/// sending the page token as marker or as offset.
		/// </summary>
		sealed class ListItemsStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
		{
			/// <summary>
			/// 0 to 5 mean suspended at that numbered await, -1 means running, and -2 means
			/// finished. Any other value starts MoveNext from the top.
			/// </summary>
			public int State;
			public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
			public int ListKind;
			public string FolderId;
			public BoxApiClient Owner;
			/// <summary>
			/// Holds the request URL. Both the success and failure exits reset it.
			/// </summary>
			private TextBuffer3 urls;
			/// <summary>
			/// Records whether a stored page token was sent with this request; the
			/// listener-clearing check after the send reads it.
			/// </summary>
			private bool hasMore;
			private int lastKind;
			private int ancestorIndex;
			private ErrorBase ancestorItem;
			private TextBuffer3 ancestorPath;
			private int stage;
			private bool hasNextMarker;
			private System.Runtime.CompilerServices.TaskAwaiter awaiter;
			private System.Runtime.CompilerServices.TaskAwaiter<bool> markerAwaiter;

			void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
			{
				int currentState = State;
				try
				{
					int kind; System.Runtime.CompilerServices.TaskAwaiter sendAwaiter; BoxApiClient.ListItemsStateMachine machine;
					// Resume dispatch: 0 continues after the send, 1 after DeleteSessionAsync, and
					// 2 to 5 after the page-token read for stages 0 to 3.
					switch (currentState)
					{
						case 0:
							break;
						case 1:
							goto L1;
						case 2:
							goto L3;
						case 3:
							goto L5;
						case 4:
							goto L7;
						case 5:
							goto L9;
						default:
							urls = new TextBuffer3();
							hasMore = false;
							BoxApiClient.ListItemsStateMachine self = this;
							kind = this.ListKind;
							self.lastKind = kind;
							switch (this.lastKind)
							{
								case 0:
								case 2:
								{
									Owner.AppendItemUrl("/items", FolderId, urls);
									// A limit of zero or less sends no limit header. The value is
									// cast to int, so it must fit in an int.
									if (Owner.lastIndex > ((long)0))
									{
										Owner.SetExtraHeaderInt("limit", ((int)Owner.lastIndex));
									}
									if ((ListKind == 0))
									{
										Owner.SetExtraHeader("usemarker", "true");
									}
									// A stored token is reused only if the previous listing had
									// the same kind and fileName is not empty. For example, a call
									// with kind 0 after a kind 2 listing sends no marker, even
									// though fileName still holds text.
									hasMore = Owner.lastListKind == this.ListKind && Owner.fileName.GetLength() > ((long)0);
									if (hasMore)
									{
										// Kind 0 sends the stored text as marker; kind 2 sends it
										// as offset.
										Owner.SetExtraHeader((((int)this.ListKind) == 0) ? "marker" : "offset", Owner.fileName.GetText());
									}
									break;
								}

								case 1:
								{
									urls.SetText("https://api.box.com/2.0/search");
									Owner.SetExtraHeader("query", FolderId);
									if (Owner.maxSearchResults > ((long)0))
									{
										Owner.SetExtraHeaderInt("limit", ((int)Owner.maxSearchResults));
									}
									// The search continuation offset is kept in locale, not in
									// fileName, so search paging does not clash with folder
									// paging.
									hasMore = Owner.locale.GetLength() > ((long)0);
									if (hasMore)
									{
										Owner.SetExtraHeader("offset", Owner.locale.GetText());
									}
									// If an ancestor_folder_ids header is set, its value is
									// rewritten in place with "d:" replaced by empty text, before
									// the request is sent.
									ancestorIndex = Owner.FindHeaderIndex(Owner.headers, "ancestor_folder_ids");
									if (ancestorIndex > -1)
									{
										ancestorItem = ((ErrorBase)Owner.headers[ancestorIndex]);
										ancestorPath = new TextBuffer3();
										ancestorPath.SetText(ancestorItem.GetValue());
										ancestorPath.Replace("d:", "");
										ancestorItem.SetValue(ancestorPath.GetText());
										// The references are dropped so the machine does not keep
										// them across the later awaits.
										ancestorItem = null;
										ancestorPath = null;
									}
									break;
								}

								case 3:
								{
									Owner.AppendItemUrl("/versions", FolderId, urls);
									if (Owner.lastIndex > ((long)0))
									{
										Owner.SetExtraHeaderInt("limit", ((int)Owner.lastIndex));
									}
									// Version paging keeps its offset in customHeader.
									hasMore = Owner.customHeader.GetLength() > ((long)0);
									if (hasMore)
									{
										Owner.SetExtraHeader("offset", Owner.customHeader.GetText());
									}
									break;
								}

							}
							// Every kind except 3 sends the fields header from fieldsBuffer.
							if (!(((int)ListKind) == 3))
							{
								Owner.SetExtraHeader("fields", Owner.fieldsBuffer.GetText());
							}
							// isStarted is set before the send begins.
							Owner.isStarted = true;
							// If the awaiter is already complete, the code continues at once.
							// Otherwise it saves the awaiter, sets State, registers a continuation
							// with the builder, and returns.
							sendAwaiter = Owner.SendHeaderAsync(urls.GetText(), 1, "").GetAwaiter();
							if (sendAwaiter.IsCompleted)
							{
								goto L0;
							}
							State = currentState = 0;
							this.awaiter = sendAwaiter;
							machine = this;
							this.Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter, BoxApiClient.ListItemsStateMachine>(ref sendAwaiter, ref machine);
							return;
					}
					// Resume path: it takes the saved awaiter back, clears the field, and marks
					// the machine running again.
					sendAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
					State = currentState = -1;
					L0: ;
					sendAwaiter.GetResult();
					// Earlier listeners are kept only when AccumulatePages is true, the kind
					// matches the previous listing, and a token was sent. The first page of any
					// listing therefore always clears them.
					if (!(Owner.AccumulatePages && Owner.lastListKind == this.ListKind) || !hasMore)
					{
						Owner.listeners.Clear();
					}
					// Only version listings pass FolderId to DeleteSessionAsync; the other kinds
					// pass empty text.
					System.Runtime.CompilerServices.TaskAwaiter deleteAwaiter = Owner.DeleteSessionAsync(((((int)this.ListKind) == 3) ? FolderId : "")).GetAwaiter();
					if (deleteAwaiter.IsCompleted)
					{
						goto L2;
					}
					State = currentState = 1;
					this.awaiter = deleteAwaiter;
					machine = this;
					this.Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter, BoxApiClient.ListItemsStateMachine>(ref deleteAwaiter, ref machine);
					return;
					L1: ;
					deleteAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
					State = currentState = -1;
					L2: ;
					deleteAwaiter.GetResult();
					BoxApiClient.ListItemsStateMachine current = this;
					// Stage chooses where the next page token goes. Stage 0 reads
					// /json/next_marker, while 1, 2 and 3 pass locale, fileName and customHeader
					// to AppendResourcePath. Any other kind skips to the end.
					int stageValue = this.ListKind;
					current.stage = stageValue;
					System.Runtime.CompilerServices.TaskAwaiter<bool> nextMarkerAwaiter; System.Runtime.CompilerServices.TaskAwaiter localeAwaiter, fileNameAwaiter, headerAwaiter;
					switch (stage)
					{
						case 0:
							nextMarkerAwaiter = ((ElementAccessor)Owner).ExtractHeader("/json/next_marker").GetAwaiter();
							if (nextMarkerAwaiter.IsCompleted)
							{
								goto L4;
							}
							State = currentState = 2;
							markerAwaiter = nextMarkerAwaiter;
							machine = this;
							this.Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter<bool>, BoxApiClient.ListItemsStateMachine>(ref nextMarkerAwaiter, ref machine);
							return;
						case 1:
							localeAwaiter = Owner.AppendResourcePath(Owner.locale).GetAwaiter();
							if (localeAwaiter.IsCompleted)
							{
								goto L6;
							}
							State = currentState = 3;
							this.awaiter = localeAwaiter;
							machine = this;
							this.Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter, BoxApiClient.ListItemsStateMachine>(ref localeAwaiter, ref machine);
							return;
						case 2:
							fileNameAwaiter = Owner.AppendResourcePath(Owner.fileName).GetAwaiter();
							if (fileNameAwaiter.IsCompleted)
							{
								goto L8;
							}
							State = currentState = 4;
							this.awaiter = fileNameAwaiter;
							machine = this;
							this.Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter, BoxApiClient.ListItemsStateMachine>(ref fileNameAwaiter, ref machine);
							return;
						case 3:
							headerAwaiter = Owner.AppendResourcePath(Owner.customHeader).GetAwaiter();
							if (headerAwaiter.IsCompleted)
							{
								goto L10;
							}
							State = currentState = 5;
							this.awaiter = headerAwaiter;
							machine = this;
							this.Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter, BoxApiClient.ListItemsStateMachine>(ref headerAwaiter, ref machine);
							return;
						default:
							goto L11;
					}
					L3: ;
					nextMarkerAwaiter = markerAwaiter;
					markerAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
					State = currentState = -1;
					L4: ;
					hasNextMarker = nextMarkerAwaiter.GetResult();
					// If next_marker was found and GetUseCustomEventQueue is false, the value from
					// FinishAsync is passed on. Otherwise empty text is passed. This call is not
					// awaited.
					Owner.ExtractHeader((!(!hasNextMarker || Owner.GetUseCustomEventQueue()) ? ((ElementAccessor)Owner).FinishAsync() : ""));
					goto L11;
					L5: ;
					localeAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
					State = currentState = -1;
					L6: ;
					localeAwaiter.GetResult();
					goto L11;
					L7: ;
					fileNameAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
					State = currentState = -1;
					L8: ;
					fileNameAwaiter.GetResult();
					goto L11;
					L9: ;
					headerAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
					State = currentState = -1;
					L10: ;
					headerAwaiter.GetResult();
					L11: ;
					// lastListKind is updated only when the method reaches its end, so a failed
					// call leaves the previous kind in place for the next token-reuse check.
					Owner.lastListKind = this.ListKind;
				}
				catch (System.Exception exception)
				{
					// On failure the machine is marked finished, and the exception goes to the
					// builder's task.
					State = -2;
					urls = default(TextBuffer3);
					this.Builder.SetException(exception);
					return;
				}
				State = -2;
				urls = default(TextBuffer3);
				this.Builder.SetResult();
			}

			/// <summary>
			/// Nothing to store here: the machine is a reference type, so the builder already
			/// refers to this same instance.
			/// </summary>
			void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
			{
			}
		}

		/// <summary>
		/// Probes fourteen JSON paths in a fixed order. A path that is missing leaves the matching
		/// Target property unchanged. Each probe can suspend, which gives resume states 0 to 13.
		/// </summary>
		sealed class ReadUserFieldsStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
		{
			public int State;
			public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
			/// <summary>
			/// The collection that receives the parsed user fields. It must be set before the
			/// machine starts.
			/// </summary>
			public HeaderCollection Target;
			public BoxApiClient Owner;
			private bool hasAddress;
			private bool hasCreated;
			private bool hasLogin;
			private bool hasEnterprise;
			private bool hasId;
			private bool hasMaxUpload;
			private bool hasModified;
			private bool hasName;
			private bool hasPhone;
			private bool hasRole;
			private bool hasStatus;
			private bool hasTags;
			private StringList tagList;
			private bool hasSpaceAmount;
			private bool hasSpaceUsed;
			private System.Runtime.CompilerServices.TaskAwaiter<bool> awaiter;

			void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
			{
				int currentState = State;
				try
				{
					System.Runtime.CompilerServices.TaskAwaiter<bool> addressAwaiter; BoxApiClient.ReadUserFieldsStateMachine machine;
					// State n resumes right after the nth probe, counting from 0 for
					// /json/address.
					switch (currentState)
					{
						case 0:
							break;
						case 1:
							goto L1;
						case 2:
							goto L3;
						case 3:
							goto L5;
						case 4:
							goto L7;
						case 5:
							goto L9;
						case 6:
							goto L11;
						case 7:
							goto L13;
						case 8:
							goto L15;
						case 9:
							goto L17;
						case 10:
							goto L19;
						case 11:
							goto L21;
						case 12:
							goto L23;
						case 13:
							goto L25;
						default:
							addressAwaiter = ((ElementAccessor)Owner).ExtractHeader("/json/address").GetAwaiter();
							if (addressAwaiter.IsCompleted)
							{
								goto L0;
							}
							State = currentState = 0;
							this.awaiter = addressAwaiter;
							machine = this;
							Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter<bool>, BoxApiClient.ReadUserFieldsStateMachine>(ref addressAwaiter, ref machine);
							return;
					}
					addressAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
					State = currentState = -1;
					L0: ;
					// A true result means the path was found. FinishAsync is then called right
					// away to get that field's text.
					hasAddress = addressAwaiter.GetResult();
					if (hasAddress)
					{
						this.Target.SetAddress(((ElementAccessor)Owner).FinishAsync());
					}
					System.Runtime.CompilerServices.TaskAwaiter<bool> createdAwaiter = ((ElementAccessor)Owner).ExtractHeader("/json/created_at").GetAwaiter();
					if (createdAwaiter.IsCompleted)
					{
						goto L2;
					}
					State = currentState = 1;
					this.awaiter = createdAwaiter;
					machine = this;
					Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter<bool>, BoxApiClient.ReadUserFieldsStateMachine>(ref createdAwaiter, ref machine);
					return;
					L1: ;
					createdAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
					State = currentState = -1;
					L2: ;
					hasCreated = createdAwaiter.GetResult();
					if (hasCreated)
					{
						this.Target.SetCreatedAt(((ElementAccessor)Owner).FinishAsync());
					}
					System.Runtime.CompilerServices.TaskAwaiter<bool> loginAwaiter = ((ElementAccessor)Owner).ExtractHeader("/json/login").GetAwaiter();
					if (loginAwaiter.IsCompleted)
					{
						goto L4;
					}
					State = currentState = 2;
					this.awaiter = loginAwaiter;
					machine = this;
					Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter<bool>, BoxApiClient.ReadUserFieldsStateMachine>(ref loginAwaiter, ref machine);
					return;
					L3: ;
					loginAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
					State = currentState = -1;
					L4: ;
					hasLogin = loginAwaiter.GetResult();
					if (hasLogin)
					{
						this.Target.SetLogin(((ElementAccessor)Owner).FinishAsync());
					}
					System.Runtime.CompilerServices.TaskAwaiter<bool> enterpriseAwaiter = ((ElementAccessor)Owner).ExtractHeader("/json/enterprise/id").GetAwaiter();
					if (enterpriseAwaiter.IsCompleted)
					{
						goto L6;
					}
					State = currentState = 3;
					this.awaiter = enterpriseAwaiter;
					machine = this;
					Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter<bool>, BoxApiClient.ReadUserFieldsStateMachine>(ref enterpriseAwaiter, ref machine);
					return;
					L5: ;
					enterpriseAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
					State = currentState = -1;
					L6: ;
					hasEnterprise = enterpriseAwaiter.GetResult();
					if (hasEnterprise)
					{
						this.Target.SetEnterpriseId(((ElementAccessor)Owner).FinishAsync());
					}
					System.Runtime.CompilerServices.TaskAwaiter<bool> idAwaiter = ((ElementAccessor)Owner).ExtractHeader("/json/id").GetAwaiter();
					if (idAwaiter.IsCompleted)
					{
						goto L8;
					}
					State = currentState = 4;
					this.awaiter = idAwaiter;
					machine = this;
					Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter<bool>, BoxApiClient.ReadUserFieldsStateMachine>(ref idAwaiter, ref machine);
					return;
					L7: ;
					idAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
					State = currentState = -1;
					L8: ;
					hasId = idAwaiter.GetResult();
					if (hasId)
					{
						this.Target.SetId(((ElementAccessor)Owner).FinishAsync());
					}
					System.Runtime.CompilerServices.TaskAwaiter<bool> maxUploadAwaiter = ((ElementAccessor)Owner).ExtractHeader("/json/max_upload_size").GetAwaiter();
					if (maxUploadAwaiter.IsCompleted)
					{
						goto L10;
					}
					State = currentState = 5;
					this.awaiter = maxUploadAwaiter;
					machine = this;
					Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter<bool>, BoxApiClient.ReadUserFieldsStateMachine>(ref maxUploadAwaiter, ref machine);
					return;
					L9: ;
					maxUploadAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
					State = currentState = -1;
					L10: ;
					hasMaxUpload = maxUploadAwaiter.GetResult();
					if (hasMaxUpload)
					{
						// The numeric fields max_upload_size, space_amount and space_used are read
						// through GetEcdheCurves instead of FinishAsync.
						this.Target.SetMaxUploadSize(((ElementAccessor)Owner).GetEcdheCurves());
					}
					System.Runtime.CompilerServices.TaskAwaiter<bool> modifiedAwaiter = ((ElementAccessor)Owner).ExtractHeader("/json/modified_at").GetAwaiter();
					if (modifiedAwaiter.IsCompleted)
					{
						goto L12;
					}
					State = currentState = 6;
					this.awaiter = modifiedAwaiter;
					machine = this;
					Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter<bool>, BoxApiClient.ReadUserFieldsStateMachine>(ref modifiedAwaiter, ref machine);
					return;
					L11: ;
					modifiedAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
					State = currentState = -1;
					L12: ;
					hasModified = modifiedAwaiter.GetResult();
					if (hasModified)
					{
						this.Target.SetModifiedAt(((ElementAccessor)Owner).FinishAsync());
					}
					System.Runtime.CompilerServices.TaskAwaiter<bool> nameAwaiter = ((ElementAccessor)Owner).ExtractHeader("/json/name").GetAwaiter();
					if (nameAwaiter.IsCompleted)
					{
						goto L14;
					}
					State = currentState = 7;
					this.awaiter = nameAwaiter;
					machine = this;
					Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter<bool>, BoxApiClient.ReadUserFieldsStateMachine>(ref nameAwaiter, ref machine);
					return;
					L13: ;
					nameAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
					State = currentState = -1;
					L14: ;
					hasName = nameAwaiter.GetResult();
					if (hasName)
					{
						this.Target.SetName(((ElementAccessor)Owner).FinishAsync());
					}
					System.Runtime.CompilerServices.TaskAwaiter<bool> phoneAwaiter = ((ElementAccessor)Owner).ExtractHeader("/json/phone").GetAwaiter();
					if (phoneAwaiter.IsCompleted)
					{
						goto L16;
					}
					State = currentState = 8;
					this.awaiter = phoneAwaiter;
					machine = this;
					Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter<bool>, BoxApiClient.ReadUserFieldsStateMachine>(ref phoneAwaiter, ref machine);
					return;
					L15: ;
					phoneAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
					State = currentState = -1;
					L16: ;
					this.hasPhone = phoneAwaiter.GetResult();
					if (this.hasPhone)
					{
						this.Target.SetPhone(((ElementAccessor)Owner).FinishAsync());
					}
					System.Runtime.CompilerServices.TaskAwaiter<bool> roleAwaiter = ((ElementAccessor)Owner).ExtractHeader("/json/role").GetAwaiter();
					if (roleAwaiter.IsCompleted)
					{
						goto L18;
					}
					State = currentState = 9;
					this.awaiter = roleAwaiter;
					machine = this;
					Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter<bool>, BoxApiClient.ReadUserFieldsStateMachine>(ref roleAwaiter, ref machine);
					return;
					L17: ;
					roleAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
					State = currentState = -1;
					L18: ;
					hasRole = roleAwaiter.GetResult();
					if (hasRole)
					{
						// The role text passes through GetCollaboratorRole before it is stored.
						this.Target.SetRole(Owner.GetCollaboratorRole(((ElementAccessor)Owner).FinishAsync()));
					}
					System.Runtime.CompilerServices.TaskAwaiter<bool> statusAwaiter = ((ElementAccessor)Owner).ExtractHeader("/json/status").GetAwaiter();
					if (statusAwaiter.IsCompleted)
					{
						goto L20;
					}
					State = currentState = 10;
					this.awaiter = statusAwaiter;
					machine = this;
					Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter<bool>, BoxApiClient.ReadUserFieldsStateMachine>(ref statusAwaiter, ref machine);
					return;
					L19: ;
					statusAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
					State = currentState = -1;
					L20: ;
					hasStatus = statusAwaiter.GetResult();
					if (hasStatus)
					{
						// The status text passes through GetDeleteRestriction before it is stored.
						this.Target.SetStatus(Owner.GetDeleteRestriction(((ElementAccessor)Owner).FinishAsync()));
					}
					System.Runtime.CompilerServices.TaskAwaiter<bool> tagsAwaiter = ((ElementAccessor)Owner).ExtractHeader("/json/my_tags").GetAwaiter();
					if (tagsAwaiter.IsCompleted)
					{
						goto L22;
					}
					State = currentState = 11;
					this.awaiter = tagsAwaiter;
					machine = this;
					Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter<bool>, BoxApiClient.ReadUserFieldsStateMachine>(ref tagsAwaiter, ref machine);
					return;
					L21: ;
					tagsAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
					State = currentState = -1;
					L22: ;
					this.hasTags = tagsAwaiter.GetResult();
					if (this.hasTags)
					{
						// The children of my_tags are collected into a new list and joined with
						// commas, so tags a and b become "a,b". The joined text goes through
						// Owner.ScratchBuffer, which this call overwrites.
						tagList = new StringList();
						Owner.WriteChildren(tagList);
						Owner.JoinValues(tagList, ",", Owner.ScratchBuffer);
						this.Target.SetTags(Owner.ScratchBuffer.GetText());
						tagList = null;
					}
					System.Runtime.CompilerServices.TaskAwaiter<bool> spaceAmountAwaiter = ((ElementAccessor)Owner).ExtractHeader("/json/space_amount").GetAwaiter();
					if (spaceAmountAwaiter.IsCompleted)
					{
						goto L24;
					}
					State = currentState = 12;
					this.awaiter = spaceAmountAwaiter;
					machine = this;
					Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter<bool>, BoxApiClient.ReadUserFieldsStateMachine>(ref spaceAmountAwaiter, ref machine);
					return;
					L23: ;
					spaceAmountAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
					State = currentState = -1;
					L24: ;
					hasSpaceAmount = spaceAmountAwaiter.GetResult();
					if (hasSpaceAmount)
					{
						this.Target.SetSpaceAmount(((ElementAccessor)Owner).GetEcdheCurves());
					}
					System.Runtime.CompilerServices.TaskAwaiter<bool> spaceUsedAwaiter = ((ElementAccessor)Owner).ExtractHeader("/json/space_used").GetAwaiter();
					if (spaceUsedAwaiter.IsCompleted)
					{
						goto L26;
					}
					State = currentState = 13;
					this.awaiter = spaceUsedAwaiter;
					machine = this;
					Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter<bool>, BoxApiClient.ReadUserFieldsStateMachine>(ref spaceUsedAwaiter, ref machine);
					return;
					L25: ;
					spaceUsedAwaiter = this.awaiter;
					this.awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
					State = currentState = -1;
					L26: ;
					this.hasSpaceUsed = spaceUsedAwaiter.GetResult();
					if (this.hasSpaceUsed)
					{
						this.Target.SetSpaceUsed(((ElementAccessor)Owner).GetEcdheCurves());
					}
				}
				catch (System.Exception exception)
				{
					// On failure the machine is marked finished, and the exception goes to the
					// builder's task.
					State = -2;
					Builder.SetException(exception);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
			{
			}
		}

		/// <summary>
		/// Turns every entry under /json/entries into a ResourceItem, except web_link entries. Each
		/// item is passed to UpdateWebhookAsync, kept in Owner.listeners and reported through
		/// FireResourceList.
		/// </summary>
		sealed class ResourceListStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
		{
			public int State;
			public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
			/// <summary>
			/// This value is copied into every ResourceItem built, before that item is filled.
			/// </summary>
			public string ItemId;
			public BoxApiClient Owner;
			private TextBuffer3 urls;
			private int count;
			private int index;
			private ResourceItem resource;
			private System.Runtime.CompilerServices.TaskAwaiter awaiter;

			void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
			{
				int currentState = State;
				try
				{
					// State 0 resumes after UpdateWebhookAsync. Any other state starts the walk
					// from entry 1.
					if (currentState != 0)
					{
					}
					else goto L1;
					urls = new TextBuffer3();
					((ElementAccessor)Owner).SetPath("/json/entries");
					// The value GetTimeout returns after SetPath on /json/entries is the last
					// index, inclusive. A value of 0 means no entry is visited.
					count = Owner.GetTimeout();
					index = 1;
					goto L4;
					L0: ;
					// Entry paths are 1-based, so index 2 becomes "/json/entries/[2]". The /type
					// child of that path is then read.
					urls.Format("/json/entries/[%d]", new object[]{index});
					((ElementAccessor)Owner).AppendPath(urls.GetText(), "/type");
					// An entry whose type compares equal to web_link is skipped, and no
					// ResourceItem is made for it.
					if (((Defaults)Owner).CompareText("web_link", ((ElementAccessor)Owner).FinishAsync()) == 0) goto L3;
					resource = new ResourceItem();
					resource.SetItemId(ItemId);
					// Receives the entry path and the new item; the item's getters are read only
					// after this completes.
					System.Runtime.CompilerServices.TaskAwaiter updateAwaiter = Owner.UpdateWebhookAsync(urls.GetText(), resource).GetAwaiter();
					if (updateAwaiter.IsCompleted)
					{
						goto L2;
					}
					State = currentState = 0;
					awaiter = updateAwaiter;
					BoxApiClient.ResourceListStateMachine machine = this;
					Builder.AwaitUnsafeOnCompleted<System.Runtime.CompilerServices.TaskAwaiter, BoxApiClient.ResourceListStateMachine>(ref updateAwaiter, ref machine);
					return;
					L1: ;
					updateAwaiter = awaiter;
					awaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
					State = currentState = -1;
					L2: ;
					updateAwaiter.GetResult();
					// The item is added to listeners before the event fires. ListItemsStateMachine
					// decides whether earlier listeners survive a new page.
					Owner.listeners.Add(resource);
					Owner.FireResourceList(resource.GetId(), resource.GetName(), resource.GetResourceType(), resource.GetSize(), resource.GetCreatedTime(), resource.GetModifiedTime(), resource.GetParentId(), resource.GetPath(), resource.GetOwnerId(), resource.GetETag(), resource.GetSharedLink(), resource.GetDescription());
					// The reference is dropped so the machine does not keep the last item between
					// loop passes.
					resource = null;
					L3: ;
					int previous = index;
					index = previous + 1;
					L4: ;
					// The bound is inclusive: with count 3, the loop visits indexes 1, 2 and 3.
					if (!(index > count))
					{
						goto L0;
					}
				}
				catch (System.Exception exception)
				{
					State = -2;
					urls = default(TextBuffer3);
					Builder.SetException(exception);
					return;
				}
				State = -2;
				urls = default(TextBuffer3);
				Builder.SetResult();
			}

			void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
			{
			}
		}

		sealed partial class MetadataFillStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine
		{
			/// <summary>
			/// State, Builder, Title, Resource and Owner are public so the caller can set them
			/// before the machine starts. The private flags and buffers hold values that must
			/// survive an await.
			/// </summary>
			public int State;
			public System.Runtime.CompilerServices.AsyncTaskMethodBuilder Builder;
			public string Title;
			public ResourceItem Resource;
			public BoxApiClient Owner;
			private TextBuffer3 metadataReader;
			private bool isDirty;
			private bool hasContentCreatedAt;
			private bool hasContentModifiedAt;
			private bool hasCreatedByLogin;
			private bool hasCreatedAt;
			private bool hasDescription;
			private bool hasETag;
			private bool hasExpiresAt;
			private bool hasSha1;
			private bool hasId;
			private bool hasModifiedByLogin;
			private bool hasModifiedAt;
			private bool hasName;
			private bool hasOwnedByLogin;
			private bool hasParentId;
			private bool hasPurgedAt;
			private bool hasSharedLink;
			private bool hasSharedLinkUrl;
			private bool hasEffectiveAccess;
			private bool canDownload;
			private bool hasDownloadUrl;
			private bool hasUnsharedAt;
			private bool isPasswordEnabled;
			private bool hasSize;
			private bool hasSyncState;
			private bool hasTags;
			private StringList tagList;
			private bool hasItemStatus;
			private bool hasTrashedAt;
			private bool hasFileVersionId;
			private System.Runtime.CompilerServices.TaskAwaiter<bool> awaiter;
		}
	}
}
