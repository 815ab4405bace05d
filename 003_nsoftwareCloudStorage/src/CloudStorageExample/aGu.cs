/*
 * Holds a cloud account's region, key id, key and endpoint, each in its own GFk field behind a
 * getter and setter pair; both constructors call Reset first, and the four-argument one then sets
 * every value.
 */
namespace cs220U
{
	internal sealed class CloudAccountInfo
	{
		// Fields
		private GFk region = new GFk();
        private GFk keyId = new GFk();
        private GFk key = new GFk();
        private GFk endpoint = new GFk();

		public CloudAccountInfo()
		{
			Reset();
		}

        public CloudAccountInfo(string keyId, string key, string endpoint, string region)
		{
			Reset();
			this.SetKeyId(keyId);
			SetKey(key);
            SetEndpoint(endpoint);
            this.SetRegion(region);
		}
		
		// Methods
		public void Reset()
		{
            region.E();
            this.keyId.E();
            key.E();
            endpoint.E();
		}

		public string GetRegion()
		{
			return region.M();
		}
		public void SetRegion(string value)
		{
            region.f(value);
		}

		public string GetKeyId()
		{
			return this.keyId.M();
		}
		public void SetKeyId(string value)
		{
            this.keyId.f(value);
		}

        public string GetKey()
		{
			return key.M();
		}
		public void SetKey(string value)
		{
            key.f(value);
		}

		public string GetEndpoint()
		{
			return endpoint.M();
		}
		public void SetEndpoint(string value)
		{
            endpoint.f(value);
		}

		public object Clone()
		{
			// MemberwiseClone copies the four field values into a new instance without running
			// either constructor or Reset.
			return MemberwiseClone();
		}
     }
}
