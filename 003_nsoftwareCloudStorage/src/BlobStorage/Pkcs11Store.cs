using System;
using System.Collections.Generic;

namespace BlobStorage
{
	/// <summary>
	/// A PKCS#11 token as the async certificate store manager (CertStoreManager) uses it: the token session of
	/// the sync manager (Pkcs11Session) under the async code's member names, its slots as DeviceInfo entries
	/// and the slot event as a number (-1 when none is waiting).
	/// </summary>
	internal sealed class Pkcs11Store
	{
		private readonly Pkcs11Session session;

		public Pkcs11Store(object owner, object syncRoot)
		{
			this.session = new Pkcs11Session(owner, syncRoot);
		}

		public string GetLibraryPath()
		{
			return this.session.GetDllPath();
		}

		public void SetLibraryPath(string value)
		{
			this.session.SetDllPath(value);
		}

		public int CheckSlotEvent()
		{
			string slot = this.session.CheckSlotEvent();
			return slot.Length == 0 ? -1 : (int)ulong.Parse(slot);
		}

		public void RefreshSlots()
		{
			this.session.RefreshSlots();
		}

		// Id; slot description; manufacturer; token present (flag 1); token label; token model; token manufacturer
		public List<DeviceInfo> GetSlots()
		{
			List<DeviceInfo> devices = new List<DeviceInfo>();
			foreach (Pkcs11Session.SlotInfo slot in this.session.GetSlots())
			{
				devices.Add(new DeviceInfo((int)slot.SlotId, slot.SlotDescription, slot.Manufacturer, (slot.Flags & 1) != 0, slot.TokenLabel, slot.TokenModel, slot.TokenManufacturer));
			}
			return devices;
		}

		public void Open(string store, string pin)
		{
			this.session.Open(store, pin);
		}

		public ObjectList2 GetCertificates()
		{
			return this.session.GetCertificates();
		}

		public void Close()
		{
			this.session.Close();
		}
	}
}
