/*
 * Supplies the item factories, event sinks and extra configuration keys that the generic
 * IDocumentEditor base needs for bucket, object and part listings, and relays each listing event
 * to a listener. ResolveTokenAsync handles the GoogleProjectId and OAuthAuthorization keys itself
 * and passes every other entry to the base. Each relay override forwards its arguments unchanged
 * and does nothing when no listener is set.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage
{
	internal sealed class ListingRelay : IDocumentEditor<BucketEntry2, IDocumentStyle, IDocumentLayout>
	{
		/// <summary>
		/// Each factory call returns a new instance of the concrete type named in the generic
		/// arguments, so the base never shares one item between entries.
		/// </summary>
		protected internal override BucketEntry2 CreateBucketItem()
		{
			return new BucketEntry2();
		}

		protected internal override IDocumentStyle CreateObjectItem()
		{
			return new IDocumentStyle();
		}

		protected internal override IDocumentLayout CreatePartItem()
		{
			return new IDocumentLayout();
		}

		/// <summary>
		/// The three sink getters hand the base the stored ObjectList fields directly, without
		/// copying.
		/// </summary>
		protected internal override ObjectList GetEventSink()
		{
			return this.eventSink;
		}

		protected internal override ObjectList GetDefaultSink()
		{
			return this.defaultSink;
		}

		protected internal override ObjectList GetFallbackSink()
		{
			return this.fallbackSink;
		}

		protected internal override async Task<string> ResolveTokenAsync(ConfigEntry2 entry)
		{
			string v;

			// A key-only entry reads the current value; an entry carrying a value stores
			// RawValue() and returns an empty string, so setting a key never echoes the value
			// back.
			if (entry.MatchesKey("GoogleProjectId"))
			{
				if (entry.IsKeyOnly())
				{
					v = GetGoogleProjectId();
				}
				else
				{
					SetGoogleProjectId(entry.RawValue());
					v = "";
				}
			}
			else if (entry.MatchesKey("OAuthAuthorization"))
			{
				if (entry.IsKeyOnly())
				{
					v = GetOAuthAuthorization();
				}
				else
				{
					SetOAuthAuthorization(entry.RawValue());
					v = "";
				}
			}
			else
			{
				// Keys not handled above fall through to the base, which keeps its own keys
				// working.
				v = await base.ResolveTokenAsync(entry);
			}

			return v;
		}

		public override void RelayBucketList(string bucketName, string creationDate, string ownerId, string ownerName)
		{
			if (this.listener != null)
			{
				this.listener.FireBucketList(bucketName, creationDate, ownerId, ownerName);
			}
		}

		/// <summary>
		/// interrupt is shared by reference, so a value the listener writes into it is visible to
		/// the caller after this returns.
		/// </summary>
		public override void FireFragmentComplete(int fragment, int fragmentCount, bool[] interrupt)
		{
			if (this.listener != null)
			{
				this.listener.FireFragmentComplete(fragment, fragmentCount, interrupt);
			}
		}

		public override void RelayMetadataList(string name, string value)
		{
			if (this.listener != null)
			{
				this.listener.FireMetadataList(name, value);
			}
		}

		public override void RelayObjectList(string bucketName, string objectName, string lastModified, long size, string etag, string ownerId, string ownerName, string storageClass, string versionId, bool isLatestVersion, bool isDeleted)
		{
			if (this.listener != null)
			{
				this.listener.FireObjectList(bucketName, objectName, lastModified, size, etag, ownerId, ownerName, storageClass, versionId, isLatestVersion, isDeleted);
			}
		}

		public override void RelayPartList(int partNumber, string objectName, string uploadId, long size, string lastModified, string etag, string checksum)
		{
			if (this.listener != null)
			{
				this.listener.FirePartList(partNumber, objectName, uploadId, size, lastModified, etag, checksum);
			}
		}

		public override void RelayPrefixList(string bucketName, string prefix)
		{
			if (this.listener != null)
			{
				this.listener.FirePrefixList(bucketName, prefix);
			}
		}
	}
}
