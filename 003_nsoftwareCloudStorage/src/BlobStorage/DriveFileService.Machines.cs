using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace BlobStorage
{
	// DriveFileService's methods whose bodies stand as hand-expanded state machines in nsoftware.import-420's piece:
	// each starts its machine and returns its task. And the state of ListPermissionsMachine, whose MoveNext stands there.
	internal partial class DriveFileService
	{
		private sealed partial class ListPermissionsMachine
		{
			public int State;

			public AsyncTaskMethodBuilder Builder;

			public string FileId;

			public DriveFileService Owner;

			private TextBuffer3 requestBuilder;

			private bool HasMore;

			private TaskAwaiter awaiter;

			private TaskAwaiter<bool> boolAwaiter;
		}

		public Task ListPermissions(string fileId)
		{
			ListPermissionsMachine m = new ListPermissionsMachine { Owner = this, FileId = fileId, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			m.Builder.Start(ref m);
			return m.Builder.Task;
		}

		public Task ListResources()
		{
			EnsureAccessMachine m = new EnsureAccessMachine { Owner = this, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			m.Builder.Start(ref m);
			return m.Builder.Task;
		}

		public Task ListRevisions(string resourceId)
		{
			ListRevisionsMachine m = new ListRevisionsMachine { Owner = this, ResourceId = resourceId, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			m.Builder.Start(ref m);
			return m.Builder.Task;
		}

		public Task ListSharedDrives()
		{
			ListDrivesMachine m = new ListDrivesMachine { Owner = this, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			m.Builder.Start(ref m);
			return m.Builder.Task;
		}

		public Task MoveResource(string resourceId, string newParentIds)
		{
			CreateParentsMachine m = new CreateParentsMachine { Owner = this, ResourceId = resourceId, ParentId = newParentIds, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			m.Builder.Start(ref m);
			return m.Builder.Task;
		}

		public Task RemoveParents(string resourceId, string parentIds)
		{
			GetResourceMachine m = new GetResourceMachine { Owner = this, ResourceId = resourceId, PermissionId = parentIds, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			m.Builder.Start(ref m);
			return m.Builder.Task;
		}

		public Task RemoveSharedDriveMember(string sharedDriveId, string permissionId)
		{
			SharedDrivePermissionMachine m = new SharedDrivePermissionMachine { Owner = this, DriveId = sharedDriveId, PermissionId = permissionId, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			m.Builder.Start(ref m);
			return m.Builder.Task;
		}

		public Task RestoreResource(string resourceId)
		{
			GetResourceByIdMachine m = new GetResourceByIdMachine { Owner = this, ResourceId = resourceId, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			m.Builder.Start(ref m);
			return m.Builder.Task;
		}

		public Task SendCustomRequest(string httpMethod, string requestPath, string requestBody)
		{
			ExecuteRawRequestMachine m = new ExecuteRawRequestMachine { Owner = this, Method = httpMethod, RequestPath = requestPath, Body = requestBody, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			m.Builder.Start(ref m);
			return m.Builder.Task;
		}

		public Task ToggleSharedDriveHidden(string sharedDriveId, bool hidden)
		{
			SetDriveHiddenMachine m = new SetDriveHiddenMachine { Owner = this, DriveId = sharedDriveId, Hide = hidden, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			m.Builder.Start(ref m);
			return m.Builder.Task;
		}

		public Task TrashResource(string resourceId)
		{
			ResourceCheckMachine m = new ResourceCheckMachine { Owner = this, ResourceId = resourceId, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			m.Builder.Start(ref m);
			return m.Builder.Task;
		}

		public Task UpdatePermissions(string resourceId)
		{
			BatchPermissionsMachine m = new BatchPermissionsMachine { Owner = this, ResourceId = resourceId, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			m.Builder.Start(ref m);
			return m.Builder.Task;
		}

		public Task UpdateResource(string resourceId)
		{
			ResourceCollectionMachine m = new ResourceCollectionMachine { Owner = this, ResourceId = resourceId, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			m.Builder.Start(ref m);
			return m.Builder.Task;
		}
	}
}
