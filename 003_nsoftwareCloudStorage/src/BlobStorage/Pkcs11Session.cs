using System;
using System.Collections.Generic;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace BlobStorage
{
	/// <summary>
	/// A PKCS#11 token of the certificate manager through its library (Pkcs11Interop): the slots and their
	/// tokens, slot events, and the certificates of a token opened with its PIN. The store is given as
	/// "library path" or "library path;slot id".
	/// </summary>
	internal sealed class Pkcs11Session
	{
		internal sealed class SlotInfo
		{
			public ulong SlotId;
			public string SlotDescription = "";
			public string Manufacturer = "";
			public ulong Flags;
			public string TokenLabel = "";
			public string TokenManufacturer = "";
			public string TokenModel = "";
		}

		private readonly object syncRoot;
		private readonly Pkcs11InteropFactories factories = new Pkcs11InteropFactories();
		private readonly List<SlotInfo> slots = new List<SlotInfo>();
		private string dllPath = "";
		private IPkcs11Library library;
		private ISession session;

		public Pkcs11Session(object owner, object syncRoot)
		{
			this.syncRoot = syncRoot ?? new object();
		}

		public string GetDllPath()
		{
			return this.dllPath;
		}

		public void SetDllPath(string value)
		{
			lock (this.syncRoot)
			{
				this.Close();
				this.dllPath = value ?? "";
			}
		}

		private IPkcs11Library Library()
		{
			if (this.library == null)
			{
				if (this.dllPath.Length == 0) throw new MailProtocolException(271, "No PKCS#11 library is set (PKCS11DllPath).");
				this.library = this.factories.Pkcs11LibraryFactory.LoadPkcs11Library(this.factories, this.dllPath, AppType.MultiThreaded);
			}
			return this.library;
		}

		// the slot an event came on, or empty when none is waiting
		public string CheckSlotEvent()
		{
			lock (this.syncRoot)
			{
				bool eventOccured;
				ulong slotId;
				this.Library().WaitForSlotEvent(WaitType.NonBlocking, out eventOccured, out slotId);
				return eventOccured ? slotId.ToString() : "";
			}
		}

		public void RefreshSlots()
		{
			lock (this.syncRoot)
			{
				this.slots.Clear();
				foreach (ISlot slot in this.Library().GetSlotList(SlotsType.WithOrWithoutTokenPresent))
				{
					ISlotInfo info = slot.GetSlotInfo();
					SlotInfo entry = new SlotInfo();
					entry.SlotId = info.SlotId;
					entry.SlotDescription = info.SlotDescription;
					entry.Manufacturer = info.ManufacturerId;
					entry.Flags = info.SlotFlags.Flags;
					if (info.SlotFlags.TokenPresent)
					{
						ITokenInfo token = slot.GetTokenInfo();
						entry.TokenLabel = token.Label;
						entry.TokenManufacturer = token.ManufacturerId;
						entry.TokenModel = token.Model;
					}
					this.slots.Add(entry);
				}
			}
		}

		public List<SlotInfo> GetSlots()
		{
			return this.slots;
		}

		public void Open(string store, string pin)
		{
			lock (this.syncRoot)
			{
				string[] parts = (store ?? "").Split(';');
				this.Close();
				this.dllPath = parts[0].Trim();
				ISlot chosen = null;
				foreach (ISlot slot in this.Library().GetSlotList(SlotsType.WithTokenPresent))
				{
					if (parts.Length < 2 || parts[1].Trim().Length == 0 || slot.GetSlotInfo().SlotId.ToString() == parts[1].Trim())
					{
						chosen = slot;
						break;
					}
				}
				if (chosen == null) throw new MailProtocolException(271, "Cannot open certificate store: no PKCS#11 token found.");
				this.session = chosen.OpenSession(SessionType.ReadOnly);
				if (!string.IsNullOrEmpty(pin))
				{
					this.session.Login(CKU.CKU_USER, pin);
				}
			}
		}

		// the token's certificates
		public ObjectList2 GetCertificates()
		{
			ObjectList2 result = new ObjectList2();
			lock (this.syncRoot)
			{
				List<IObjectAttribute> template = new List<IObjectAttribute>();
				template.Add(this.factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE));
				foreach (IObjectHandle found in this.session.FindAllObjects(template))
				{
					List<IObjectAttribute> values = this.session.GetAttributeValue(found, new List<CKA> { CKA.CKA_VALUE });
					result.Add(new CertificateHandle(values[0].GetValueAsByteArray()));
				}
			}
			return result;
		}

		public void Close()
		{
			if (this.session != null)
			{
				try { this.session.Logout(); } catch (Pkcs11Exception) { }
				this.session.Dispose();
				this.session = null;
			}
			if (this.library != null)
			{
				this.library.Dispose();
				this.library = null;
			}
		}
	}
}
