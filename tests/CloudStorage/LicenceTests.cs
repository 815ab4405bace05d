using System.ComponentModel;
using Xunit;

namespace BackEnd.Tests.CloudStorage
{
	// The library's licence check (nsoftware.CloudStorage.CloudStorage, as the component library calls it):
	// no licence is installed and no key exists, so the check refuses.
	public class LicenceTests
	{
		[Fact]
		public void CheckCtrlLicense_WithNoLicenceInstalled_RefusesAndReportsTheNode()
		{
			int verCode = -1;
			string origEntry = "unset";
			string nodeId = null;

			LicenseException refused = Assert.Throws<LicenseException>(() =>
				nsoftware.CloudStorage.CloudStorage.CheckCtrlLicense(96, ref verCode, ref origEntry, ref nodeId));

			Assert.Equal(1, verCode);
			Assert.Null(origEntry);
			Assert.False(string.IsNullOrEmpty(nodeId));
			Assert.Contains(nodeId, refused.Message);
		}

		[Fact]
		public void ComponentMethod_WithNoOrAMadeUpRuntimeKey_IsRefusedByItsRTKCheck()
		{
			var s3 = new nsoftware.CloudStorage.Amazons3();
			s3.Bucket = "backups";

			Assert.Throws<LicenseException>(() => s3.ListBuckets());
			// the refusal is not remembered as a pass: the next call is refused again
			Assert.Throws<LicenseException>(() => s3.CreateBucket());

			// a made-up key is refused as well, by the async components' methods too (Config once past its build answers)
			var b2 = new nsoftware.@async.CloudStorage.Backblazeb2();
			b2.RuntimeLicense = "made-up-runtime-key";
			Assert.Equal("22", b2.Config("MajorVersion").GetAwaiter().GetResult());
			Assert.Throws<LicenseException>(() => b2.ListAppKeys().GetAwaiter().GetResult());
			Assert.Throws<LicenseException>(() => b2.Config("MaxResults=1").GetAwaiter().GetResult());
			Assert.Throws<LicenseException>(() => b2.Authorize().GetAwaiter().GetResult());
		}

		// Digitalocean's and Googlestorage's licence providers are LicenseProviders: the components are created,
		// and their methods are then refused by RTKCheck.
		[Fact]
		public void DigitaloceanAndGooglestorage_AreCreated_AndTheirMethodsRefusedByRTKCheck()
		{
			var spaces = new nsoftware.CloudStorage.Digitalocean();
			var gcs = new nsoftware.CloudStorage.Googlestorage();
			spaces.Bucket = "backups";
			gcs.Bucket = "backups";

			Assert.Throws<LicenseException>(() => spaces.ListBuckets());
			Assert.Throws<LicenseException>(() => gcs.ListBuckets());
		}
	}
}
