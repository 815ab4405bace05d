namespace BlobStorage
{
	internal sealed class NameValuePair : CloneableBase {

		private string name;

		private string value;

		private bool isEncoded;

		public NameValuePair() : this("", "", true) {}

		public NameValuePair(string c, string d) : this(c, d, true) {}

		public NameValuePair(string c, string d, bool e) {
			this.name = c;
			this.value = d;
			this.isEncoded = e;
		}

		public string Name() {
			return this.name;
		}

		public string Value() {
			return this.value;
		}

		public bool IsEncoded() {
			return this.isEncoded;
		}

		public void SetName(string c) {
			this.name = c;
		}

		public void SetValue(string c) {
			this.value = c;
		}

		public override object Clone() {
			return base.MemberwiseClone();
		}
	}
}
