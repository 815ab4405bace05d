using System;
using System.Runtime.CompilerServices;

namespace BlobStorage
{
	internal partial class DriveFileService : ElementAccessor, IResourceListEvents, IBaseTransferEvents, ISslEvents
	{
		private sealed partial class ListPermissionsMachine : IAsyncStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				int num = this.State;
				try
				{
					if (num != 1 && num != 2)
					{
						TaskAwaiter requestAwaiter;
						if (num == 0)
						{
							requestAwaiter = this.awaiter;
							this.awaiter = default(TaskAwaiter);
							this.State = (num = -1);
						}
						else
						{
							this.Owner.ValidateNonEmpty(this.FileId, "Must specify a file, folder, or shared drive Id when calling this method.", true);
							this.requestBuilder = new TextBuffer3();
							this.requestBuilder.m("/drive/v3/files");
							this.requestBuilder.W('/');
							this.requestBuilder.TF(this.FileId);
							this.requestBuilder.a("/permissions");
							this.Owner.SetExtraHeader("supportsAllDrives", "true");
							this.Owner.WriteFieldSelection("permissions(allowFileDiscovery,domain,emailAddress,id,role,type),nextPageToken");
							this.Owner.SetExtraHeaderIfNotEmpty("pageToken", this.Owner.pageToken.T());
							this.Owner.SetExtraHeaderIfInt(this.Owner.maxPermissionResults != -1, "pageSize", this.Owner.maxPermissionResults);
							this.Owner.SetExtraHeaderIf(this.Owner.includeAllDrives, "useDomainAdminAccess", "true");
							requestAwaiter = this.Owner.SendHeaderAsync(this.requestBuilder.T(), 1, "").GetAwaiter();
							if (!requestAwaiter.IsCompleted)
							{
								this.State = (num = 0);
								this.awaiter = requestAwaiter;
								ListPermissionsMachine stateMachine = this;
								this.Builder.AwaitUnsafeOnCompleted(ref requestAwaiter, ref stateMachine);
								return;
							}
						}
						requestAwaiter.GetResult();
						if (!this.Owner.AccumulatePages || this.Owner.pageToken.H() == 0)
						{
							this.Owner.sharedDrives.Clear();
						}
					}
					if (num != 2)
					{
						TaskAwaiter closeAwaiter;
						if (num == 1)
						{
							closeAwaiter = this.awaiter;
							this.awaiter = default(TaskAwaiter);
							this.State = (num = -1);
						}
						else
						{
							closeAwaiter = this.Owner.ListPermissionsAsync().GetAwaiter();
							if (!closeAwaiter.IsCompleted)
							{
								this.State = (num = 1);
								this.awaiter = closeAwaiter;
								ListPermissionsMachine stateMachine = this;
								this.Builder.AwaitUnsafeOnCompleted(ref closeAwaiter, ref stateMachine);
								return;
							}
						}
						closeAwaiter.GetResult();
					}
					TaskAwaiter<bool> tokenAwaiter;
					if (num == 2)
					{
						tokenAwaiter = this.boolAwaiter;
						this.boolAwaiter = default(TaskAwaiter<bool>);
						this.State = (num = -1);
					}
					else
					{
						tokenAwaiter = this.Owner.ExtractHeader("/json/nextPageToken").GetAwaiter();
						if (!tokenAwaiter.IsCompleted)
						{
							this.State = (num = 2);
							this.boolAwaiter = tokenAwaiter;
							ListPermissionsMachine stateMachine = this;
							this.Builder.AwaitUnsafeOnCompleted(ref tokenAwaiter, ref stateMachine);
							return;
						}
					}
					this.HasMore = tokenAwaiter.GetResult();
					this.Owner.SetSupportedGroups(this.HasMore ? ((ElementAccessor)this.Owner).FinishAsync() : "");
				}
				catch (Exception exception)
				{
					this.State = -2;
					this.requestBuilder = null;
					this.Builder.SetException(exception);
					return;
				}
				this.State = -2;
				this.requestBuilder = null;
				this.Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}
		}

		private sealed class EnsureAccessMachine : IAsyncStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				int num = this.State;
				try
				{
					TaskAwaiter awaiter;
					if (num != 0)
					{
						awaiter = this.Owner.ListResourcesPageAsync(false).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							this.State = (num = 0);
							this.pendingAwaiter = awaiter;
							EnsureAccessMachine stateMachine = this;
							this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
							return;
						}
					}
					else
					{
						awaiter = this.pendingAwaiter;
						this.pendingAwaiter = default(TaskAwaiter);
						this.State = (num = -1);
					}
					awaiter.GetResult();
				}
				catch (Exception exception)
				{
					this.State = -2;
					this.Builder.SetException(exception);
					return;
				}
				this.State = -2;
				this.Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}

			public int State;

			public AsyncTaskMethodBuilder Builder;

			public DriveFileService Owner;

			private TaskAwaiter pendingAwaiter;
		}

		private sealed class ListRevisionsMachine : IAsyncStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				int num = this.State;
				try
				{
					if (num != 1 && num != 2)
					{
						TaskAwaiter requestAwaiter;
						if (num == 0)
						{
							requestAwaiter = this.pendingAwaiter;
							this.pendingAwaiter = default(TaskAwaiter);
							this.State = (num = -1);
						}
						else
						{
							this.Owner.ValidateNonEmpty(this.ResourceId, "Must specify a file Id when calling this method.", true);
							this.requestBuilder = new TextBuffer3();
							this.requestBuilder.m("/drive/v3/files");
							this.requestBuilder.W('/');
							this.requestBuilder.TF(this.ResourceId);
							this.requestBuilder.a("/revisions");
							this.Owner.SetExtraHeaderIfInt(this.Owner.lastResultIndex != -1, "pageSize", this.Owner.lastResultIndex);
							this.Owner.SetExtraHeaderIfNotEmpty("pageToken", this.Owner.sharingEmail.T());
							this.Owner.WriteFieldSelection("revisions(id,mimeType,modifiedTime,originalFilename,md5Checksum,size),nextPageToken");
							requestAwaiter = this.Owner.SendHeaderAsync(this.requestBuilder.T(), 1, "").GetAwaiter();
							if (!requestAwaiter.IsCompleted)
							{
								this.State = (num = 0);
								this.pendingAwaiter = requestAwaiter;
								ListRevisionsMachine stateMachine = this;
								this.Builder.AwaitUnsafeOnCompleted(ref requestAwaiter, ref stateMachine);
								return;
							}
						}
						requestAwaiter.GetResult();
						if (!this.Owner.AccumulatePages || this.Owner.sharingEmail.H() == 0)
						{
							this.Owner.permissionEntries.Clear();
						}
					}
					if (num != 2)
					{
						TaskAwaiter listAwaiter;
						if (num == 1)
						{
							listAwaiter = this.pendingAwaiter;
							this.pendingAwaiter = default(TaskAwaiter);
							this.State = (num = -1);
						}
						else
						{
							listAwaiter = this.Owner.ReadRevisionsAsync().GetAwaiter();
							if (!listAwaiter.IsCompleted)
							{
								this.State = (num = 1);
								this.pendingAwaiter = listAwaiter;
								ListRevisionsMachine stateMachine = this;
								this.Builder.AwaitUnsafeOnCompleted(ref listAwaiter, ref stateMachine);
								return;
							}
						}
						listAwaiter.GetResult();
					}
					TaskAwaiter<bool> tokenAwaiter;
					if (num == 2)
					{
						tokenAwaiter = this.hasMoreAwaiter;
						this.hasMoreAwaiter = default(TaskAwaiter<bool>);
						this.State = (num = -1);
					}
					else
					{
						tokenAwaiter = this.Owner.ExtractHeader("/json/nextPageToken").GetAwaiter();
						if (!tokenAwaiter.IsCompleted)
						{
							this.State = (num = 2);
							this.hasMoreAwaiter = tokenAwaiter;
							ListRevisionsMachine stateMachine = this;
							this.Builder.AwaitUnsafeOnCompleted(ref tokenAwaiter, ref stateMachine);
							return;
						}
					}
					this.HasMore = tokenAwaiter.GetResult();
					this.Owner.SetSharingEmail(this.HasMore ? ((ElementAccessor)this.Owner).FinishAsync() : "");
				}
				catch (Exception exception)
				{
					this.State = -2;
					this.requestBuilder = null;
					this.Builder.SetException(exception);
					return;
				}
				this.State = -2;
				this.requestBuilder = null;
				this.Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}

			public int State;

			public AsyncTaskMethodBuilder Builder;

			public string ResourceId;

			public DriveFileService Owner;

			private TextBuffer3 requestBuilder;

			private bool HasMore;

			private TaskAwaiter pendingAwaiter;

			private TaskAwaiter<bool> hasMoreAwaiter;
		}

		private sealed class ListDrivesMachine : IAsyncStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				int num = this.State;
				try
				{
					if (num != 1 && num != 2)
					{
						TaskAwaiter requestAwaiter;
						if (num == 0)
						{
							requestAwaiter = this.pendingAwaiter;
							this.pendingAwaiter = default(TaskAwaiter);
							this.State = (num = -1);
						}
						else
						{
							this.Owner.WriteFieldSelection("drives(capabilities,createdTime,hidden,id,name,restrictions),nextPageToken");
							this.Owner.SetExtraHeaderIfNotEmpty("pageToken", this.Owner.fileName.T());
							this.Owner.SetExtraHeaderIfInt(this.Owner.maxSharedDriveResults != -1, "pageSize", this.Owner.maxSharedDriveResults);
							this.Owner.SetExtraHeaderIf(this.Owner.includeAllDrives, "useDomainAdminAccess", "true");
							requestAwaiter = this.Owner.SendHeaderAsync("/drive/v3/drives", 1, "").GetAwaiter();
							if (!requestAwaiter.IsCompleted)
							{
								this.State = (num = 0);
								this.pendingAwaiter = requestAwaiter;
								ListDrivesMachine stateMachine = this;
								this.Builder.AwaitUnsafeOnCompleted(ref requestAwaiter, ref stateMachine);
								return;
							}
						}
						requestAwaiter.GetResult();
						if (!this.Owner.AccumulatePages || this.Owner.fileName.H() == 0)
						{
							this.Owner.drives2.Clear();
						}
					}
					if (num != 2)
					{
						TaskAwaiter listAwaiter;
						if (num == 1)
						{
							listAwaiter = this.pendingAwaiter;
							this.pendingAwaiter = default(TaskAwaiter);
							this.State = (num = -1);
						}
						else
						{
							listAwaiter = this.Owner.ReadSharedDrivesAsync().GetAwaiter();
							if (!listAwaiter.IsCompleted)
							{
								this.State = (num = 1);
								this.pendingAwaiter = listAwaiter;
								ListDrivesMachine stateMachine = this;
								this.Builder.AwaitUnsafeOnCompleted(ref listAwaiter, ref stateMachine);
								return;
							}
						}
						listAwaiter.GetResult();
					}
					TaskAwaiter<bool> tokenAwaiter;
					if (num == 2)
					{
						tokenAwaiter = this.hasMoreAwaiter;
						this.hasMoreAwaiter = default(TaskAwaiter<bool>);
						this.State = (num = -1);
					}
					else
					{
						tokenAwaiter = this.Owner.ExtractHeader("/json/nextPageToken").GetAwaiter();
						if (!tokenAwaiter.IsCompleted)
						{
							this.State = (num = 2);
							this.hasMoreAwaiter = tokenAwaiter;
							ListDrivesMachine stateMachine = this;
							this.Builder.AwaitUnsafeOnCompleted(ref tokenAwaiter, ref stateMachine);
							return;
						}
					}
					this.HasMore = tokenAwaiter.GetResult();
					this.Owner.SetFileName(this.HasMore ? ((ElementAccessor)this.Owner).FinishAsync() : "");
				}
				catch (Exception exception)
				{
					this.State = -2;
					this.Builder.SetException(exception);
					return;
				}
				this.State = -2;
				this.Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}

			public int State;

			public AsyncTaskMethodBuilder Builder;

			public DriveFileService Owner;

			private bool HasMore;

			private TaskAwaiter pendingAwaiter;

			private TaskAwaiter<bool> hasMoreAwaiter;
		}

		private sealed class CreateParentsMachine : IAsyncStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				int num = this.State;
				try
				{
					if (num != 0 && num != 1)
					{
						this.Owner.ValidateNonEmpty(this.ResourceId, "Must specify a resource Id when calling this method.", true);
						this.parentBody = new ShareInfo();
					}
					try
					{
						if (num != 1)
						{
							TaskAwaiter permissionAwaiter;
							if (num == 0)
							{
								permissionAwaiter = this.pendingAwaiter;
								this.pendingAwaiter = default(TaskAwaiter);
								this.State = (num = -1);
							}
							else
							{
								this.Owner.DebugLogging = true;
								this.Owner.ResetBuffers();
								permissionAwaiter = this.Owner.ApplyPermissionAsync(this.ResourceId, "parents", this.parentBody).GetAwaiter();
								if (!permissionAwaiter.IsCompleted)
								{
									this.State = (num = 0);
									this.pendingAwaiter = permissionAwaiter;
									CreateParentsMachine stateMachine = this;
									this.Builder.AwaitUnsafeOnCompleted(ref permissionAwaiter, ref stateMachine);
									return;
								}
							}
							permissionAwaiter.GetResult();
						}
						TaskAwaiter createAwaiter;
						if (num == 1)
						{
							createAwaiter = this.pendingAwaiter;
							this.pendingAwaiter = default(TaskAwaiter);
							this.State = (num = -1);
						}
						else
						{
							createAwaiter = this.Owner.UpdateParentsAsync(this.ResourceId, this.parentBody.GetTarget(), this.ParentId).GetAwaiter();
							if (!createAwaiter.IsCompleted)
							{
								this.State = (num = 1);
								this.pendingAwaiter = createAwaiter;
								CreateParentsMachine stateMachine = this;
								this.Builder.AwaitUnsafeOnCompleted(ref createAwaiter, ref stateMachine);
								return;
							}
						}
						createAwaiter.GetResult();
					}
					finally
					{
						if (num < 0)
						{
							this.Owner.DebugLogging = false;
						}
					}
				}
				catch (Exception exception)
				{
					this.State = -2;
					this.parentBody = null;
					this.Builder.SetException(exception);
					return;
				}
				this.State = -2;
				this.parentBody = null;
				this.Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}

			public int State;

			public AsyncTaskMethodBuilder Builder;

			public string ResourceId;

			public string ParentId;

			public DriveFileService Owner;

			private ShareInfo parentBody;

			private TaskAwaiter pendingAwaiter;
		}

		private sealed class GetResourceMachine : IAsyncStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				int num = this.State;
				try
				{
					TaskAwaiter awaiter;
					if (num != 0)
					{
						this.Owner.ValidateNonEmpty(this.ResourceId, "Must specify a resource Id when calling this method.", true);
						awaiter = this.Owner.UpdateParentsAsync(this.ResourceId, this.PermissionId, "").GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							this.State = (num = 0);
							this.pendingAwaiter = awaiter;
							GetResourceMachine stateMachine = this;
							this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
							return;
						}
					}
					else
					{
						awaiter = this.pendingAwaiter;
						this.pendingAwaiter = default(TaskAwaiter);
						this.State = (num = -1);
					}
					awaiter.GetResult();
				}
				catch (Exception exception)
				{
					this.State = -2;
					this.Builder.SetException(exception);
					return;
				}
				this.State = -2;
				this.Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}

			public int State;

			public AsyncTaskMethodBuilder Builder;

			public string ResourceId;

			public string PermissionId;

			public DriveFileService Owner;

			private TaskAwaiter pendingAwaiter;
		}

		private sealed class SharedDrivePermissionMachine : IAsyncStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				int num = this.State;
				try
				{
					TaskAwaiter awaiter;
					if (num != 0)
					{
						this.Owner.ValidateNonEmpty(this.DriveId, "Must specify a shared drive Id when calling this method.", true);
						this.Owner.ValidateNonEmpty(this.PermissionId, "Must specify a permission Id when calling this method.", true);
						this.permissionBody = new MediaInfo();
						this.permissionBody.SetCaption(this.PermissionId);
						this.permissionBody.SetWidth(3);
						awaiter = this.Owner.ApplyConfigAsync(this.DriveId, this.permissionBody).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							this.State = (num = 0);
							this.pendingAwaiter = awaiter;
							SharedDrivePermissionMachine stateMachine = this;
							this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
							return;
						}
					}
					else
					{
						awaiter = this.pendingAwaiter;
						this.pendingAwaiter = default(TaskAwaiter);
						this.State = (num = -1);
					}
					awaiter.GetResult();
				}
				catch (Exception exception)
				{
					this.State = -2;
					this.permissionBody = null;
					this.Builder.SetException(exception);
					return;
				}
				this.State = -2;
				this.permissionBody = null;
				this.Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}

			public int State;

			public AsyncTaskMethodBuilder Builder;

			public string DriveId;

			public string PermissionId;

			public DriveFileService Owner;

			private MediaInfo permissionBody;

			private TaskAwaiter pendingAwaiter;
		}

		private sealed class GetResourceByIdMachine : IAsyncStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				int num = this.State;
				try
				{
					TaskAwaiter awaiter;
					if (num != 0)
					{
						this.Owner.ValidateNonEmpty(this.ResourceId, "Must specify a resource Id when calling this method.", true);
						awaiter = this.Owner.SetTrashedAsync(this.ResourceId, false).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							this.State = (num = 0);
							this.pendingAwaiter = awaiter;
							GetResourceByIdMachine stateMachine = this;
							this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
							return;
						}
					}
					else
					{
						awaiter = this.pendingAwaiter;
						this.pendingAwaiter = default(TaskAwaiter);
						this.State = (num = -1);
					}
					awaiter.GetResult();
				}
				catch (Exception exception)
				{
					this.State = -2;
					this.Builder.SetException(exception);
					return;
				}
				this.State = -2;
				this.Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}

			public int State;

			public AsyncTaskMethodBuilder Builder;

			public string ResourceId;

			public DriveFileService Owner;

			private TaskAwaiter pendingAwaiter;
		}

		private sealed class ExecuteRawRequestMachine : IAsyncStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				int num = this.State;
				try
				{
					if (num != 1 && num != 2)
					{
						TaskAwaiter sendAwaiter;
						if (num == 0)
						{
							sendAwaiter = this.pendingAwaiter;
							this.pendingAwaiter = default(TaskAwaiter);
							this.State = (num = -1);
						}
						else
						{
							this.httpMethodCode = this.Owner.ParseHttpAction(this.Method, 1);
							if (this.httpMethodCode != 1 && this.httpMethodCode != 3 && this.httpMethodCode != 2 && this.httpMethodCode != 5 && this.httpMethodCode != 7 && this.httpMethodCode != 6)
							{
								throw new MailException(202, "HttpMethod must be GET, HEAD, POST, PUT, PATCH, or DELETE.");
							}
							if (Defaults.o(this.RequestPath) == 0)
							{
								throw new MailException(202, "RequestPath must not be empty.");
							}
							this.requestBuilder = new TextBuffer3();
							this.requestBuilder.m("/drive/v3");
							if (this.RequestPath[0] != '/')
							{
								this.requestBuilder.W('/');
							}
							this.requestBuilder.a(this.RequestPath);
							this.Owner.StartTransfer(false, -1L, false);
							sendAwaiter = this.Owner.SendStringAsync(this.requestBuilder.T(), this.httpMethodCode, this.Body, false).GetAwaiter();
							if (!sendAwaiter.IsCompleted)
							{
								this.State = (num = 0);
								this.pendingAwaiter = sendAwaiter;
								ExecuteRawRequestMachine stateMachine = this;
								this.Builder.AwaitUnsafeOnCompleted(ref sendAwaiter, ref stateMachine);
								return;
							}
						}
						sendAwaiter.GetResult();
					}
					if (num != 2)
					{
						TaskAwaiter fragmentAwaiter;
						if (num == 1)
						{
							fragmentAwaiter = this.pendingAwaiter;
							this.pendingAwaiter = default(TaskAwaiter);
							this.State = (num = -1);
						}
						else
						{
							fragmentAwaiter = this.Owner.SendFragmentsAsync(this.Owner.fileBytes, false).GetAwaiter();
							if (!fragmentAwaiter.IsCompleted)
							{
								this.State = (num = 1);
								this.pendingAwaiter = fragmentAwaiter;
								ExecuteRawRequestMachine stateMachine = this;
								this.Builder.AwaitUnsafeOnCompleted(ref fragmentAwaiter, ref stateMachine);
								return;
							}
						}
						fragmentAwaiter.GetResult();
					}
					if (num == 2 || ((ElementAccessor)this.Owner).HasPendingData())
					{
						TaskAwaiter bodyAwaiter;
						if (num == 2)
						{
							bodyAwaiter = this.pendingAwaiter;
							this.pendingAwaiter = default(TaskAwaiter);
							this.State = (num = -1);
						}
						else
						{
							this.bodyBuilder = new TextBuffer3();
							this.Owner.ReadResponseBody(this.bodyBuilder);
							bodyAwaiter = this.Owner.HandleSuccess(this.bodyBuilder).GetAwaiter();
							if (!bodyAwaiter.IsCompleted)
							{
								this.State = (num = 2);
								this.pendingAwaiter = bodyAwaiter;
								ExecuteRawRequestMachine stateMachine = this;
								this.Builder.AwaitUnsafeOnCompleted(ref bodyAwaiter, ref stateMachine);
								return;
							}
						}
						bodyAwaiter.GetResult();
						this.bodyBuilder = null;
					}
				}
				catch (Exception exception)
				{
					this.State = -2;
					this.requestBuilder = null;
					this.Builder.SetException(exception);
					return;
				}
				this.State = -2;
				this.requestBuilder = null;
				this.Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}

			public int State;

			public AsyncTaskMethodBuilder Builder;

			public string Method;

			public string RequestPath;

			public string Body;

			public DriveFileService Owner;

			private int httpMethodCode;

			private TextBuffer3 requestBuilder;

			private TextBuffer3 bodyBuilder;

			private TaskAwaiter pendingAwaiter;
		}

		private sealed class SetDriveHiddenMachine : IAsyncStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				int num = this.State;
				try
				{
					TaskAwaiter awaiter;
					if (num != 0)
					{
						this.Owner.ValidateNonEmpty(this.DriveId, "Must specify a shared drive Id when calling this method.", true);
						this.requestBuilder = new TextBuffer3();
						this.requestBuilder.m("/drive/v3/drives");
						this.requestBuilder.W('/');
						this.requestBuilder.TF(this.DriveId);
						this.requestBuilder.a((this.Hide ? "/hide" : "/unhide"));
						awaiter = this.Owner.SendHeaderAsync(this.requestBuilder.T(), 2, "").GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							this.State = (num = 0);
							this.pendingAwaiter = awaiter;
							SetDriveHiddenMachine stateMachine = this;
							this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
							return;
						}
					}
					else
					{
						awaiter = this.pendingAwaiter;
						this.pendingAwaiter = default(TaskAwaiter);
						this.State = (num = -1);
					}
					awaiter.GetResult();
				}
				catch (Exception exception)
				{
					this.State = -2;
					this.requestBuilder = null;
					this.Builder.SetException(exception);
					return;
				}
				this.State = -2;
				this.requestBuilder = null;
				this.Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}

			public int State;

			public AsyncTaskMethodBuilder Builder;

			public string DriveId;

			public bool Hide;

			public DriveFileService Owner;

			private TextBuffer3 requestBuilder;

			private TaskAwaiter pendingAwaiter;
		}

		private sealed class ResourceCheckMachine : IAsyncStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				int num = this.State;
				try
				{
					TaskAwaiter awaiter;
					if (num != 0)
					{
						this.Owner.ValidateNonEmpty(this.ResourceId, "Must specify a resource Id when calling this method.", true);
						awaiter = this.Owner.SetTrashedAsync(this.ResourceId, true).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							this.State = (num = 0);
							this.pendingAwaiter = awaiter;
							ResourceCheckMachine stateMachine = this;
							this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
							return;
						}
					}
					else
					{
						awaiter = this.pendingAwaiter;
						this.pendingAwaiter = default(TaskAwaiter);
						this.State = (num = -1);
					}
					awaiter.GetResult();
				}
				catch (Exception exception)
				{
					this.State = -2;
					this.Builder.SetException(exception);
					return;
				}
				this.State = -2;
				this.Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}

			public int State;

			public AsyncTaskMethodBuilder Builder;

			public string ResourceId;

			public DriveFileService Owner;

			private TaskAwaiter pendingAwaiter;
		}

		private sealed class BatchPermissionsMachine : IAsyncStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				int num = this.State;
				try
				{
					if (num != 0)
					{
						this.Owner.ValidateNonEmpty(this.ResourceId, "Must specify a resource Id when calling this method.", true);
						this.Owner.ResetBuffers();
						this.Owner.DebugLogging = true;
						this.Index = 0;
					}
					while (num == 0 || this.Index < this.Owner.sharedDrives.Count)
					{
						if (num != 0)
						{
							this.Item = (MediaInfo)this.Owner.sharedDrives[this.Index];
						}
						try
						{
							TaskAwaiter awaiter;
							if (num != 0)
							{
								awaiter = this.Owner.ApplyConfigAsync(this.ResourceId, this.Item).GetAwaiter();
								if (!awaiter.IsCompleted)
								{
									this.State = (num = 0);
									this.pendingAwaiter = awaiter;
									BatchPermissionsMachine stateMachine = this;
									this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
									return;
								}
							}
							else
							{
								awaiter = this.pendingAwaiter;
								this.pendingAwaiter = default(TaskAwaiter);
								this.State = (num = -1);
							}
							awaiter.GetResult();
						}
						catch (Exception ex)
						{
							this.Error = ex;
							this.Owner.DebugLogging = false;
							this.messageBuilder = new TextBuffer3();
							this.messageBuilder.m("The following error occurred while processing the Permission item at index ");
							this.messageBuilder.r(this.Index);
							this.messageBuilder.a(": ");
							this.messageBuilder.a(MailException.DescribeError(this.Error));
							throw new MailException(MailException.GetErrorCode(this.Error), this.messageBuilder.T());
						}
						this.Item = null;
						this.Index++;
					}
					this.Owner.DebugLogging = false;
				}
				catch (Exception exception)
				{
					this.State = -2;
					this.Builder.SetException(exception);
					return;
				}
				this.State = -2;
				this.Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}

			public int State;

			public AsyncTaskMethodBuilder Builder;

			public string ResourceId;

			public DriveFileService Owner;

			private int Index;

			private MediaInfo Item;

			private Exception Error;

			private TextBuffer3 messageBuilder;

			private TaskAwaiter pendingAwaiter;
		}

		private sealed class ResourceCollectionMachine : IAsyncStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				int num = this.State;
				try
				{
					TaskAwaiter awaiter;
					if (num != 0)
					{
						this.Owner.ValidateNonEmpty(this.ResourceId, "Must specify a resource Id when calling this method.", true);
						this.Collection = this.Owner.FindPermission(this.ResourceId);
						if (this.Collection == null)
						{
							this.messageBuilder = new TextBuffer3();
							this.messageBuilder.m("Could not find an item in the Resource");
							this.messageBuilder.a("s collection property");
							this.messageBuilder.a(" with the specified resource Id.");
							throw new MailException(604, this.messageBuilder.T());
						}
						awaiter = this.Owner.UploadFileAsync("", "", this.Collection, true).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							this.State = (num = 0);
							this.pendingAwaiter = awaiter;
							ResourceCollectionMachine stateMachine = this;
							this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
							return;
						}
					}
					else
					{
						awaiter = this.pendingAwaiter;
						this.pendingAwaiter = default(TaskAwaiter);
						this.State = (num = -1);
					}
					awaiter.GetResult();
				}
				catch (Exception exception)
				{
					this.State = -2;
					this.Collection = null;
					this.Builder.SetException(exception);
					return;
				}
				this.State = -2;
				this.Collection = null;
				this.Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}

			public int State;

			public AsyncTaskMethodBuilder Builder;

			public string ResourceId;

			public DriveFileService Owner;

			private ShareInfo Collection;

			private TextBuffer3 messageBuilder;

			private TaskAwaiter pendingAwaiter;
		}

#if BATCH_REQUEST_MACHINE
		private sealed partial class BatchRequestMachine : IAsyncStateMachine
		{
			public int State;

			public AsyncTaskMethodBuilder Builder;

			public string DriveId;

			public string PermissionId;

			public int StartIndex;

			public int Count;

			public DriveFileService Owner;

			private TextBuffer3 requestBuilder;

			private int Position;

			private TaskAwaiter pendingAwaiter;
		}
#endif
	}
}
