/*
 * Extends EngineBase with bucket and object compliance settings, appends, and copies driven by
 * headers. Each request method follows the same order: PrepareRequest, build the URL from a bucket
 * and a key, add headers, then send. Compliance state lives in two data objects. ParseCompliance
 * fills them from a server reply, and WriteCompliance writes them into an XML body.
 * overwriteOnRename, set through the OverwriteOnRename config entry, decides whether copies send
 * an Overwrite header. Reset returns all three to their defaults.
 */
using System;
using System.Text;

namespace BlobStorage {
	internal sealed partial class S3ComplianceBase : EngineBase<CredentialArgs, TransferArgs, ObjectArgs> {
		public S3ComplianceBase(object o, object o2) : base(o, o2, 3) {
			folderList = new ObjectList2();
			objectList = new ObjectList2();
			partList = new ObjectList2();
			// Both compliance objects must exist before ResetSettings runs, because it calls Reset
			// on each of them.
			bucketCompliance = new BucketComplianceData();
			objectCompliance = new ObjectComplianceData();
			events = null;
			if(o is IWasabiEvents) events = (IWasabiEvents)o;
			ResetSettings();
		}

		private void ResetSettings() {
			// Copies send Overwrite by default until OverwriteOnRename is set to false.
			overwriteOnRename = true;
			bucketCompliance.Reset();
			objectCompliance.Reset();
		}

		protected internal override CredentialArgs CreateBucketInfo() {
			return new CredentialArgs();
		}

		protected internal override TransferArgs CreateObjectInfo() {
			return new TransferArgs();
		}

		protected internal override ObjectArgs CreatePartInfo() {
			return new ObjectArgs();
		}

		protected internal override ObjectList2 GetFolderList() {
			return folderList;
		}

		protected internal override ObjectList2 GetObjectList() {
			return objectList;
		}

		protected internal override ObjectList2 GetPartList() {
			return partList;
		}

        public BucketComplianceData GetBucketCompliance() {
			return bucketCompliance;
		}

        public void SetBucketCompliance(BucketComplianceData xxz) {
			// Replaces the bucket data that ParseCompliance fills and WriteCompliance sends.
			bucketCompliance = xxz;
		}

        public ObjectComplianceData GetObjectCompliance() {
			return objectCompliance;
		}

        public void SetObjectCompliance(ObjectComplianceData xkb) {
			objectCompliance = xkb;
		}

		public override void Reset() {
			// Base state is reset first; then overwriteOnRename and both compliance objects go
			// back to their defaults.
			base.Reset();
			ResetSettings();
		}

        protected internal override string GetConfigValue(ConfigEntry name) {
			if(name.NameEquals("OverwriteOnRename")) {
				// A flag-style entry returns the current value as bool.ToString text ('True' or
				// 'False'). Otherwise the entry is parsed with AsBool, stored, and an empty string
				// is returned.
				if(name.IsFlag()) return overwriteOnRename.ToString();
				overwriteOnRename = name.AsBool();
			}
			else {
				// These six names raise error 202 as unknown here; all other names go to the base
				// class.
				if(name.NameEquals("EnableTransferAcceleration") || name.NameEquals("UseTransferAcceleration") || name.NameEquals("StorageClass") || name.NameEquals("ProductToken") || name.NameEquals("UserToken") || name.NameEquals("UseServerSideEncryption")) {
					throw new MailProtocolException(202, "Unknown config property name \"" + name.GetName() + "\".");
				}
				return base.GetConfigValue(name);
			}
			return "";
		}

        public void AppendObject(string str) {
			PrepareRequest();
			TextBuffer Char = new TextBuffer();
			BuildRequestUrl(Bucket.GetString(), str, Char);
			// Adds an 'append' header with an empty value and sends UploadData to the URL built
			// from the current bucket and str.
			AddExtraHeader("append", "");
			SendRequestData(Char.GetString(), 5, UploadData);
		}

		public void ParseCompliance(string objectName) {
			PrepareRequest();
			TextBuffer Char = new TextBuffer();
			BuildRequestUrl(Bucket.GetString(), objectName, Char);
			AddExtraHeader("compliance", "");
			SendRequestText(Char.GetString(), 1, "");
			// The reply is read as a bucket configuration first, and as an object configuration
			// only if that root is absent. If neither root is present, neither object changes.
			if(SelectXPath("/BucketComplianceConfiguration")) {
				// Resetting before filling means any element missing from the reply keeps its
				// default instead of a value from an earlier call.
				bucketCompliance.Reset();
				if(HasXPath("/BucketComplianceConfiguration/Status")) {
					bucketCompliance.SetStatus(GetXText());
				}
				if(HasXPath("/BucketComplianceConfiguration/LockTime")) {
					bucketCompliance.SetLockTime(GetXText());
				}
				if(HasXPath("/BucketComplianceConfiguration/IsLocked")) {
					bucketCompliance.SetIsLocked(GetXText());
				}
				if(HasXPath("/BucketComplianceConfiguration/RetentionDays")) {
					// RetentionDays is read as an integer; every other element is kept as text.
					bucketCompliance.SetRetentionDays(GetXTextInt());
				}
				if(HasXPath("/BucketComplianceConfiguration/ConditionalHold")) {
					bucketCompliance.SetConditionalHold(GetXText());
				}
				if(HasXPath("/BucketComplianceConfiguration/DeleteAfterRetention")) {
					bucketCompliance.SetDeleteAfterRetention(GetXText());
				}
			} else if(SelectXPath("/ObjectComplianceConfiguration")) {
				objectCompliance.Reset();
				if(HasXPath("/ObjectComplianceConfiguration/RetentionTime")) {
					objectCompliance.SetRetentionTime(GetXText());
				}
				if(HasXPath("/ObjectComplianceConfiguration/ConditionalHold")) {
					objectCompliance.SetConditionalHold(GetXText());
				}
				if(HasXPath("/ObjectComplianceConfiguration/LegalHold")) {
					objectCompliance.SetLegalHold(GetXText());
				}
				if(HasXPath("/ObjectComplianceConfiguration/SHA256")) {
					objectCompliance.SetSha256(GetXText());
				}
			}
		}

		public void CopyObject(string str, string str2) {
			PrepareRequest();
			TextBuffer Char = new TextBuffer();
			// str becomes the bucket part of the URL with an empty key. CopyObjectCore differs: it
			// uses the current Bucket and passes str as the key.
			BuildRequestUrl(str, "", Char);
			SetCookie("Destination", str2);
			SendRequestText(Char.GetString(), 8, "");
		}
	
		public void CopyObjectWithPrefix(string str, string str2) {
			CopyObjectCore(str, str2, true);
		}

		public void CopyObjectWithoutPrefix(string str, string str2) {
			CopyObjectCore(str, str2, false);
		}

		public void WriteCompliance(string objectName) {
			PrepareRequest();
			TextBuffer Char = new TextBuffer();
			XmlBuilder xml = new XmlBuilder();
			BuildRequestUrl(Bucket.GetString(), objectName, Char);
			AddExtraHeader("compliance", "");
			xml.SetIndent(false);
			// An empty objectName writes the bucket configuration; any other name writes that
			// object's configuration.
			if(GetLength(objectName) == 0) {
				xml.StartElement("BucketComplianceConfiguration");
				xml.WriteElement("Status", bucketCompliance.GetStatus());
				// When the Status just written equals 'disabled', the remaining bucket elements
				// are left out.
				if(!xml.LastValueEquals("disabled")) {
					xml.WriteElement("LockTime", bucketCompliance.GetLockTime());
					// RetentionDays is written only when above -1, so -1 leaves it out while 0 is
					// still sent.
					if(bucketCompliance.GetRetentionDays() > -1) {
						xml.WriteElementInt("RetentionDays", bucketCompliance.GetRetentionDays());
					}
					xml.WriteElement("ConditionalHold", bucketCompliance.GetConditionalHold());
					xml.WriteElement("DeleteAfterRetention", bucketCompliance.GetDeleteAfterRetention());
				}
				xml.EndElement("BucketComplianceConfiguration");
			}
			else {
				xml.StartElement("ObjectComplianceConfiguration");
				xml.WriteElement("RetentionTime", objectCompliance.GetRetentionTime());
				xml.WriteElement("ConditionalHold", objectCompliance.GetConditionalHold());
				xml.WriteElement("LegalHold", objectCompliance.GetLegalHold());
				xml.EndElement("ObjectComplianceConfiguration");
			}
			SendRequestText(Char.GetString(), 5, xml.GetXml());
		}

		private void CopyObjectCore(string str, string str2, bool bool_0) {
			PrepareRequest();
			TextBuffer Char = new TextBuffer();
			BuildRequestUrl(Bucket.GetString(), str, Char);
			SetCookie("Destination", str2);
			// Overwrite is sent only while overwriteOnRename is true, which is its default.
			if(overwriteOnRename) {
				SetCookie("Overwrite", "true");
			}
			if(bool_0) {
				// Setting bool_0 adds X-Wasabi-Prefix as 'true'; this is the only difference
				// between CopyObjectWithPrefix and CopyObjectWithoutPrefix.
				SetCookie("X-Wasabi-Prefix", "true");
			}
			SendRequestText(Char.GetString(), 8, "");
		}
	
		public override void FireFragmentComplete(int num_0, int num_1, bool[] bools) {
			// events is null unless the owner implements IWasabiEvents, in which case these
			// callbacks do nothing.
			if(events != null) {
				events.FireFragmentComplete(num_0, num_1, bools);
			}
		}

		public override void FirePartEntry(int num, string str, string str_0, long num_0, string str_1, string str_2, string str_3) {
			if(events != null) {
				events.FirePartList(num, str, str_0, num_0, str_1, str_2, str_3);
			}
		}
	}
}
