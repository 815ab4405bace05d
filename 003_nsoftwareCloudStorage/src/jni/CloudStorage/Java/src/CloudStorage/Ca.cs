/*
 * Two sealed partial classes, XzV and YEr, specialise the generic base Xza<XzF, YEX, YEY>. Each
 * has three factory overrides that return fresh XzF, YEX and YEY instances, and three overrides
 * that return YtB objects. Each event override forwards its arguments to a stored reference and
 * does nothing when that reference is null. XzV also handles two configuration keys in Fh and
 * passes every other key to the base. YXF and YYY add only constructors that hand their YYm owner
 * to YXa.
 */
using System;
using nsoftware.async;

namespace cs220J
{
	internal sealed partial class XzV : Xza<XzF, YEX, YEY>
	{
		protected internal override XzF Nw()
		{
			return new XzF();
		}

		protected internal override YEX NR()
		{
			return new YEX();
		}

		protected internal override YEY NB()
		{
			return new YEY();
		}

		protected internal override YtB Nu()
		{
			return U;
		}

		protected internal override YtB ND()
		{
			return J;
		}

		protected internal override YtB Nv()
		{
			return E;
		}

		/// <summary>
		/// Fh returns the result of Ju or Ax when config.U() is true. Otherwise it passes
		/// config.f() to XX or Aw and returns an empty string.
		/// </summary>
		protected internal override String Fh(XOi config)
		{
			if (config.d("GoogleProjectId")) {
				if (config.U()) return this.Ju();
				this.XX(config.f());
			}
			else if (config.d("OAuthAuthorization")) {
				if (config.U()) return this.Ax();
				this.Aw(config.f());
			}
			else {
				// Keys other than the two names above are resolved by the base implementation.
				return base.Fh(config);
			}
			return "";
		}

		public override void sN(String bucketName, String creationDate, String ownerId, String ownerName)
		{
			// When o is null the event is dropped silently, and the same holds for every
			// forwarding method in XzV.
			if (this.o != null) {
				this.o.FireBucketList(bucketName, creationDate, ownerId, ownerName);
			}
		}
	
		/// <summary>
		/// The interrupt array is passed by reference, so anything the receiver writes into it is
		/// visible to the caller.
		/// </summary>
		public override void FireFragmentComplete(int fragment, int fragmentCount, bool[] interrupt)
		{
			if (this.o != null) {
				this.o.FireFragmentComplete(fragment, fragmentCount, interrupt);
			}
		}
	
		public override void oD(String name, String value)
		{
			if (this.o != null) {
				this.o.FireMetadataList(name, value);
			}
		}
	
		public override void F(String bucketName, String objectName, String lastModified, long size, String eTag, String ownerId, String ownerName, String uploadId, String versionId, bool latestVersion, bool deleted)
		{
			if (this.o != null) {
				this.o.FireObjectList(bucketName, objectName, lastModified, size, eTag, ownerId, ownerName, uploadId, versionId, latestVersion, deleted);
			}
		}
	
		public override void t(int partNumber, String objectName, String uploadId, long size, String eTag, String lastModified, String data)
		{
			if (this.o != null) {
				this.o.FirePartList(partNumber, objectName, uploadId, size, eTag, lastModified, data);
			}
		}
		
		public override void ov(String prefix, String data)
		{
			if (this.o != null) {
				this.o.FirePrefixList(prefix, data);
			}
		}
	};

	internal sealed partial class YEr : Xza<XzF, YEX, YEY>
	{
		/// <summary>
		/// Each instance gets its own three YtB objects, which Nu, ND and Nv return. XzV returns U,
		/// J and E instead.
		/// </summary>
		public YEr(Object owner, Object syncRoot) : base(owner, syncRoot, 0)
		{
			this.B = new YtB();
			this.G = new YtB();
			this.V = new YtB();
			this.q = null;
			// q stays null unless the owner implements YdK, and then both event overrides below do
			// nothing.
			if (owner is YdK) this.q = (YdK)owner;
		}
	
		protected internal override XzF Nw()
		{
			return new XzF();
		}
		
		protected internal override YEX NR()
		{
			return new YEX();
		}
	
		protected internal override YEY NB()
		{
			return new YEY();
		}
	
		protected internal override YtB Nu()
		{
			return this.B;
		}
	
		protected internal override YtB ND()
		{
			return this.G;
		}
	
		protected internal override YtB Nv()
		{
			return this.V;
		}
	
		public override void FireFragmentComplete(int fragment, int fragmentCount, bool[] interrupt)
		{
			if (this.q != null) {
				this.q.FireFragmentComplete(fragment, fragmentCount, interrupt);
			}
		}
	
		public override void t(int partNumber, String objectName, String uploadId, long size, String eTag, String lastModified, String data)
		{
			if (this.q != null) {
				this.q.FirePartList(partNumber, objectName, uploadId, size, eTag, lastModified, data);
			}
		}
	};

	internal sealed class YXF : YXa<XzF, YEX, YEY>, YdK, YEh, YEU, YEK, XUY
	{
		public YXF(YYm owner) : base(owner)
		{
		} 
	}

	internal sealed class YYY : YXa<XzF, YEX, YEY>, Yda, YEh, YEU, YEK, XUY
	{
		public YYY(YYm owner) : base(owner)
		{
		}
	}
}
