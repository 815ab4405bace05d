/*
 * Declares six sealed session classes that only hand a CloudFileClient to StorageSessionBase and
 * differ only in the interfaces they list. Those interfaces decide which engine reports to a
 * session, since each engine constructor keeps its owner as the event sink only when the owner
 * implements the interface it tests.
 */
namespace BlobStorage {
	/// <summary>
	/// Implements IAmazons3Events, which the ForwardingClient constructor tests for.
	/// </summary>
	internal sealed class S3CompatibleSession : StorageSessionBase<CredentialArgs, TransferArgs, ObjectArgs>, IAmazons3Events, IPartTransferEvents, IBucketListEvents, IBaseTransferEvents, ISslEvents {
		public S3CompatibleSession(CloudFileClient c) : base(c) {
		}
	}

	internal sealed class AzureStorageSession : StorageSessionBase<CredentialArgs, TransferArgs, ObjectArgs>, IDigitaloceanEvents, IPartTransferEvents, IBucketListEvents, IBaseTransferEvents, ISslEvents {
		public AzureStorageSession(CloudFileClient c) : base(c) {
		}
	}

	internal sealed class SwiftStorageSession : StorageSessionBase<CredentialArgs, TransferArgs, ObjectArgs>, IStorageComponent3, IBucketListEvents, IBaseTransferEvents, ISslEvents {
		public SwiftStorageSession(CloudFileClient c) : base(c) {
		}
	}

	/// <summary>
	/// Implements IIbmstorageEvents, which the IbmStorageBase constructor tests for.
	/// </summary>
	internal sealed class BackblazeSession : StorageSessionBase<CredentialArgs, TransferArgs, ObjectArgs>, IIbmstorageEvents, IPartTransferEvents, IBucketListEvents, IBaseTransferEvents, ISslEvents {
		public BackblazeSession(CloudFileClient c) : base(c) {
		}
	}

	internal sealed class OracleStorageSession : StorageSessionBase<CredentialArgs, TransferArgs, ObjectArgs>, IStorageComponent, IPartTransferEvents, IBucketListEvents, IBaseTransferEvents, ISslEvents {
		public OracleStorageSession(CloudFileClient c) : base(c) {
		}
	}

	/// <summary>
	/// Implements IWasabiEvents, which the S3ComplianceBase constructor tests for.
	/// </summary>
	internal sealed class DreamObjectsSession : StorageSessionBase<CredentialArgs, TransferArgs, ObjectArgs>, IWasabiEvents, IPartTransferEvents, IBucketListEvents, IBaseTransferEvents, ISslEvents {
		public DreamObjectsSession(CloudFileClient c) : base(c) {
		}
	}
}
