/*
 * Two separate helpers share this namespace. SystemProxy asks WinHTTP which proxy applies to a
 * URL. It prefers the current user's automatic configuration script and otherwise falls back to
 * DHCP and DNS discovery. The Asn classes read and write ASN.1 tag-length-value elements.
 * AsnElement parses a header and then content, keeping its progress in fields so a call that runs
 * out of bytes can stop and be resumed. Subclasses fix the expected tag and turn raw content into
 * values in OnDecoded, and AsnSet runs child elements made by CreateItem through the same Parse
 * path until its declared length is used up.
 */
namespace cs220U {
	using System;
	using System.Text;
	using System.Runtime.InteropServices;

	internal sealed class SystemProxy {
		[DllImport("winhttp.dll", SetLastError=true)]
		private static extern bool WinHttpGetIEProxyConfigForCurrentUser(ref LPWinHttpIEProxyConfig refConfig);
		
		[DllImport("Winhttp.dll", SetLastError=true)]
		private static extern IntPtr WinHttpOpen(string pwszUserAgent, uint dwAccessType, [MarshalAs(UnmanagedType.LPWStr)] string pwszProxyName, [MarshalAs(UnmanagedType.LPWStr)] string pwszProxyBypass, uint dwFlags);
		
		[DllImport("winhttp.dll",SetLastError=true, CharSet=CharSet.Unicode)]
		private static extern bool WinHttpGetProxyForUrl(IntPtr hSession,  [MarshalAs(UnmanagedType.LPWStr)] string lpcwszUrl,ref WinHttpAutoProxyOptions pAutoProxyOptions,out WinHttpProxyInfo pProxyInfo);

		[DllImport("winhttp.dll", SetLastError=true)]
		private static extern bool WinHttpCloseHandle(IntPtr hInternet);

		/// <summary>
		/// Field order follows the native structure because C# structs use sequential layout by
		/// default, and each string is marshalled as a wide-character pointer.
		/// </summary>
		struct LPWinHttpIEProxyConfig {
			[MarshalAs(UnmanagedType.Bool)]
			public bool Auto;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string AutoConfigURL;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string Proxy;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string ProxyBypass;
		}
		
		struct WinHttpProxyInfo
		{
			public uint AccessType;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string Proxy;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string ProxyBypass;
		}
		
		struct WinHttpAutoProxyOptions
		{
			public uint DWFLAGS;
			public uint AutoDetectFlags;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string AutoConfigUrl;
			public uint _Reserved1;
			public uint _Reserved2;
			public bool AutoLogonIfChallenged;
		}

		/// <summary>
		/// Returns the proxy string WinHTTP resolves for url. It returns an empty string when no
		/// proxy is found, when WinHttpGetProxyForUrl returns false, or when WinHttpOpen gives a
		/// zero handle.
		/// </summary>
		public static string GetSystemProxy(string url, GFk logger) {
			
			LPWinHttpIEProxyConfig ieProxy = new LPWinHttpIEProxyConfig();
			string ieAutoConfigURL = "";
			// The catch lets a missing or failing winhttp entry point fall through to the
			// discovery branch, as if no script URL were configured.
			try {
				WinHttpGetIEProxyConfigForCurrentUser(ref ieProxy);
				ieAutoConfigURL = ieProxy.AutoConfigURL;
			}
			catch (Exception) {
				ieAutoConfigURL = "";
			}
			
			WinHttpAutoProxyOptions options = new WinHttpAutoProxyOptions();
			WinHttpProxyInfo proxyInfo = new WinHttpProxyInfo();
			IntPtr hInternet=IntPtr.Zero;
			// A configured script URL takes priority, and AutoDetectFlags stays 0 so only that
			// script decides the proxy.
			if ((ieAutoConfigURL!=null) && (ieAutoConfigURL.Length>0)) {
				logger.f("System AutoConfigURL: "+ieAutoConfigURL);
				hInternet = WinHttpOpen("", 0 , null, null, 0);
				options.DWFLAGS = 0x2;//WINHTTP_AUTOPROXY_CONFIG_URL;
				options.AutoConfigUrl=ieAutoConfigURL;
				options.AutoDetectFlags = 0x0;//Ignore all methods of auto discover to make sure we use the AutoConfigURL
				options.AutoLogonIfChallenged=false;
				options._Reserved1=0;
				options._Reserved2=0;
			}
			else {
				hInternet = WinHttpOpen("" , (uint) 1 , null, null, 0);
				options.DWFLAGS = 0x1;//WINHTTP_AUTOPROXY_AUTO_DETECT; to auto discover
				options.AutoConfigUrl="";
				options.AutoDetectFlags = 0x3;//Auto discover proxies using DHCP & DNS
				options.AutoLogonIfChallenged = true;
				options._Reserved1=0;
				options._Reserved2=0;
			}

			if (hInternet != IntPtr.Zero) {
				try {
					if (WinHttpGetProxyForUrl(hInternet, url, ref options, out proxyInfo)) {
						// Only AccessType 3 with a non-empty Proxy counts as a hit; every other
						// result is logged and ends in an empty string.
						if ((proxyInfo.AccessType == 3) && (proxyInfo.Proxy.Length > 0)) {
							logger.M("\r\nFound proxy for \""+url+"\". Proxy server: "+proxyInfo.Proxy);
                            return proxyInfo.Proxy;
						}
						else {
							logger.M("\r\nDid not find proxy for \""+url+"\".");
							return "";
						}
					}
				}
				finally {
					// The handle is closed on both return paths inside the try.
					WinHttpCloseHandle(hInternet);
				}
			}
			return "";
		}
	}

	internal class AsnElement {
		/// <summary>
		/// The parse-state fields persist between Parse calls. Nothing shown resets them, so one
		/// instance decodes one element.
		/// </summary>
		internal int tag = 5; internal byte[] content = new byte[ 0 ]; internal bool verifyTag = true; internal bool option = true; internal int headerLength = 0; internal int readTag = 0; internal int contentLength = 0;
		internal bool indefiniteLength = false; internal bool headerRead = false; internal bool complete = false;
		public void SetTag( int value ) {
			tag = value;
		}
		public void SetVerifyTag( bool value ) {
			verifyTag = value;
		}
		public void SetOption( bool value ) {
			option = value;
		}
		public bool GetOption() {
			return option;
		}
		public virtual void Encode( GuF encoder ) {
			encoder.OP( this.content, tag );
		}
		/// <summary>
		/// Parses the whole array from index 0 and throws unless the element finished, so truncated
		/// input is an error here even though Parse alone would just stop.
		/// </summary>
		public void Decode( byte[] data ) {
			Parse( data, 0 );
			if ( !complete ) {
				throw new GFF( 447, "No more data." );
			}
		}
		/// <summary>
		/// Resumable: if the header or content is not yet fully available, the returned offset
		/// marks where parsing stopped and the state fields record how far it got.
		/// </summary>
		public virtual int Parse( byte[] data, int offset ) {
			if ( complete ) {
				return offset;
			}
			if ( !headerRead ) {
				offset = ParseHeader( data, offset );
				if ( !headerRead ) {
					return offset;
				}
				// A definite zero length has no content to read, so the element completes without
				// OnDecoded.
				if ( !indefiniteLength && contentLength == 0 ) {
					complete = true;
					return offset;
				}
				if ( verifyTag ) {
					CheckTag();
				}
			}
			offset = ParseContent( data, offset );
			if ( complete ) {
				OnDecoded();
			}
			return offset;
		}
		protected internal virtual int ParseContent( byte[] data, int offset ) {
			if ( indefiniteLength ) {
				throw new GFF( 702, "Not implemented." );
			}
			// Content is set and offset advanced only when all contentLength bytes are present;
			// otherwise offset comes back unchanged for a later retry.
			if ( headerRead && !( offset + contentLength > data.Length ) ) {
				this.content = GFh.C( data, offset, contentLength );
				offset += contentLength;
				complete = true;
			}
			else {
				return offset;
			}
			offset = ParseEnd( data, offset );
			return offset;
		}
		protected internal virtual void OnDecoded() {
		}
		public int ParseHeader( byte[] data, int offset ) {
			// With fewer than two bytes no header can be read; headerRead stays false so Parse
			// returns early.
			if ( ( data.Length - offset ) < 2 ) {
				return offset;
			}
			readTag = ByteAt( data, offset++ );
			int headerSize = 1;
			// Tag numbers needing the multi-byte high-tag form are rejected.
			if ( ( readTag & 0x1F ) == 0x1F ) {
				throw new GFF( 305, "Unsupported version." );
			}
			int lengthByte = ByteAt( data, offset++ );
			headerSize++;
			// A tag and length of zero, ignoring bit 0x20, is taken as a finished empty element.
			complete = ( ( readTag & ~0x20 ) == 0 ) && ( ( lengthByte & ~0x20 ) == 0 );
			if ( complete ) {
				return offset;
			}
			// Long form: the low seven bits give the number of length bytes, e.g. 0x82 0x01 0x00
			// gives contentLength 256 and headerSize 4; 0x80 alone means indefinite length.
			if ( ( lengthByte & 0x80 ) > 0 ) {
				lengthByte = (byte)( lengthByte & ~0x80 );
				indefiniteLength = lengthByte == 0;
				if ( indefiniteLength ) {
					headerRead = true;
					return offset;
				}
				if ( lengthByte > 4 ) {
					throw new GFF( 446, "Error decoding." );
				}
				contentLength = 0;
				// If the length bytes are not all present, the offset is rewound to the tag byte
				// so the whole header is re-read next time.
				if ( ( offset + lengthByte ) > data.Length ) {
					return ( offset - 2 );
				}
				for ( int i = 0 ; i < lengthByte ; i++ ) {
					contentLength = ( contentLength << 8 ) | ByteAt( data, offset++ );
					headerSize++;
				}
			}
			else {
				// Short form: a byte below 0x80 is the length itself, e.g. 0x05 gives
				// contentLength 5 and headerSize 2.
				contentLength = lengthByte;
			}
			headerRead = true;
			headerLength = headerSize;
			return offset;
		}
		protected internal int ByteAt( byte[] data, int index ) {
			return data[ index ] & 0xFF;
		}
		public virtual byte[] ToBytes() {
			GuC encoded = ToEncoded();
			return encoded.U;
		}
		public GuC ToEncoded() {
			GuF encoder = new GuF();
			Encode( encoder );
			return encoder.ND();
		}
		/// <summary>
		/// Bit 0x20 is masked on both sides, so 0x31 and 0x11 match but 0x31 and 0x30 do not.
		/// </summary>
		protected internal void CheckTag() {
			int found = ( readTag & ~0x20 );
			if ( found != ( tag & ~0x20 ) ) {
				throw new GFF( 222, "ASN type mismatch. Expected: " + tag + " Found: " + readTag );
			}
		}
		public void AdoptTag() {
			tag = readTag;
		}
		/// <summary>
		/// For indefinite length, two zero bytes must follow. If fewer than two bytes remain, it
		/// returns without completing; any other pair throws.
		/// </summary>
		public int ParseEnd( byte[] data, int offset ) {
			if ( indefiniteLength ) {
				if ( ( offset + 1 ) < data.Length ) {
					if ( ( ByteAt( data, offset ) == 0 ) && ( ByteAt( data, offset + 1 ) == 0 ) ) {
						offset += 2;
					}
					else {
						throw new GFF( 446, "Error decoding." );
					}
				}
				else {
					return offset;
				}
			}
			complete = true;
			return offset;
		}
	}

	internal sealed class AsnAny : AsnElement {
		/// <summary>
		/// Tag checking is off and OnDecoded adopts the read tag, so any element is accepted and
		/// keeps its own tag.
		/// </summary>
		public AsnAny() {
			verifyTag = false;
		}
		protected internal override void OnDecoded() {
			AdoptTag();
		}
	}

	internal class AsnGeneric : AsnElement {
	}

	internal class AsnInteger : AsnElement {
		internal int value; 
		public AsnInteger() {
			this.SetTag( 2 );
		}
		public override void Encode( GuF encoder ) {
			encoder.Oi(value, this.tag);
		}
		protected internal override void OnDecoded() {
			if ( this.contentLength > 4 ) {
				throw new GFF( 446, "Error decoding." );
			}
			// The value starts at -1 when the first byte's top bit is set, sign-extending it. For
			// example, 0xFF 0x7F gives -256|0xFF = -1, then -256|0x7F = -129.
			value = ( ( this.content[ 0 ] & 0x80 ) != 0 ? -1 : 0 );
			for (int i = 0; i < contentLength; i++) {
				value = (value << 8) | ( ( this.content[ i ] & 0xFF ) );
			}
		}
	}

	internal class AsnBigInteger : AsnElement {
		public AsnBigInteger() {
			this.tag = 2;
		}
		public override void Encode( GuF encoder ) {
			    encoder.Oe(this.content, this.tag);
		}
	}

	internal class AsnObjectId : AsnElement {
		internal string oid;
		public AsnObjectId() {
			tag = 6;
		}
		public override void Encode( GuF encoder ) {
			encoder.OX(oid, tag);
		}
		protected internal override void OnDecoded() {
            oid = Join(ReadSubidentifiers());
		}
		/// <summary>
		/// Slot 0 of stack is left free so the first encoded subidentifier can be split into two.
		/// For example, 0x2A 0x86 0x48 reads 42 and then (6&lt;&lt;7)+0x48 = 840, and 42 splits
		/// into 42/40 = 1 and 42%40 = 2, so Join gives "1.2.840".
		/// </summary>
		private int[] ReadSubidentifiers() {
			int[] stack = new int[255];
			if ( contentLength == 0 ) {
				throw new GFF( 446, "Error decoding." );
			}
			int index = 0;
			int sp = contentLength;
			int count = 1;
			while ( sp > 0 ) {
				int value = 0;
				int b;
				do {
					b = ( this.content[ index++ ] & 0xFF );
					// If any of the top seven bits is already set, the next 7-bit shift would
					// overflow an int, so decoding stops.
					if ( ( value & 0xFE000000L ) != 0 ) {
						throw new GFF( 446, "Error decoding: subidentifier too loong." );
					}
					value = ( value << 7 ) + ( ( b & ~0x80 ) );
					sp--;
				}
				while ( ( b & 0x80 ) != 0 );
				// With slot 0 reserved, at most 254 subidentifiers can be stored before this limit
				// throws.
				if ( count == 255 ) {
					throw new GFF( 446, "Error decoding: MaxObjID value (" + 255 + ") has been reached." );
				}
				stack[ count++ ] = value;
			}
			int[] result = new int[ count ];
			aps.N( stack, 0, result, 0, count );
			int first = result[ 1 ];
			result[ 0 ] = first / 40;
			result[ 1 ] = first % 40;
			return result;
		}
		private static string Join( int[] ids ) {
			StringBuilder buf = new StringBuilder();
			for (int length = ids.Length, i = 0; i < length; i++) {
				// Masking with the uint constant widens the result to long, so a negative int
				// prints as its unsigned value.
				buf.Append( 0xFFFFFFFF & ids[ i ] );
				if ( i < ( length - 1 ) ) {
					buf.Append('.');
				}
			}
			return buf.ToString();
		}
	}

	internal sealed class AsnTime : AsnElement {
		internal static byte[] buffer;
		internal string value = "";
		public AsnTime() {
			tag = 23;
			SetVerifyTag( false );
		}
		public AsnTime( string text ) {
			tag = 23;
			value = text;
			SetVerifyTag( false );
		}
		/// <summary>
		/// A 13-character tag-23 value gets a century prefix: a two-digit year below 50 gets "20"
		/// and any other gets "19", so "491231235959Z" becomes "20491231235959Z". A 15-character
		/// tag-24 value is used as is, and any other combination throws.
		/// </summary>
		public string GetDate() {
			string date = "";
			if ((tag == 23) && (value.Length == 13)) {
				String sub = GFh.t(value, 0, 2);
				if (int.Parse(sub) < 50) date = ("20" + value); else date = ("19" + value);
			}
			else {
				if ((tag == 24) && (value.Length == 15)) {
					date = value;
				}
				else {
					throw new GFF("Could not parse the ASN.1 Date.");
				}
			}
			// A result ending in Z is passed to GFh.NP with the Z character; anything else is
			// returned as built.
			return date.EndsWith("Z", StringComparison.Ordinal) ? GFh.NP( date, new char[]{ 'Z' } ) : date ;
		}
		public override void Encode( GuF encoder ) {
			encoder.OP( GFh.CR( value ), tag );
		}
		protected internal override void OnDecoded() {
			value = GFh.Cg( this.content );
			// Taking the read tag is what lets GetDate tell tag 23 from tag 24, since tag checking
			// is off for this type.
			this.tag = readTag;
		}
	}

	internal class AsnOctetString : AsnElement {
		public AsnOctetString() {
			tag = 4;
		}
		public AsnOctetString( byte[] data ) {
			tag = 4;
			this.content = data;
		}
		public override void Encode( GuF encoder ) {
			encoder.OP( this.content, tag );
		}
	}

	internal sealed class AsnIA5String : AsnOctetString {
		public AsnIA5String() {
			tag = 22;
		}
	}

	internal sealed class AsnUtf8String : AsnElement {
		public AsnUtf8String() {
			tag = 12;
		}
		public override void Encode( GuF encoder ) {
			encoder.OP( this.content, tag );
		}
	}

	internal sealed class AsnBitString : AsnElement {
		public AsnBitString() {
			tag = 3;
		}
		public AsnBitString( byte[] data ) {
			tag = 3;
			this.content = data;
		}
		public override void Encode( GuF encoder ) {
			encoder.OA( this.content, tag );
		}
	}

	internal abstract class AsnSet : AsnElement {
		/// <summary>
		/// consumed totals the header and content bytes of finished children and is compared with
		/// this set's contentLength.
		/// </summary>
		int consumed = 0;
		internal aet items = new aet();
		public AsnSet() {
			tag = 0x31;
		}
		public override abstract void Encode( GuF encoder );
		public void Add( AsnElement item ) {
			items.Add(item);
		}
		public int ItemCount() {
			return items.Count;
		}
		public AsnElement Get( int index ) {
			return (AsnElement)items[ index ];
		}
		/// <summary>
		/// Resumes the last child if it is unfinished; otherwise it asks CreateItem for a new one.
		/// It returns early whenever a child runs out of bytes.
		/// </summary>
		protected internal override int ParseContent( byte[] data, int offset ) {
			while ( !complete ) {
				AsnElement item;
				int count = items.Count;
				if ( ( count > 0 ) && !Get( count - 1 ).complete ) {
					item = Get( count - 1 );
				}
				else {
					item = CreateItem();
					items.Add( item );
				}
				// Children are not tag-checked and adopt whatever tag they read.
				item.SetVerifyTag( false );
				offset = item.Parse( data, offset );
				if ( !item.complete ) {
					return offset;
				}
				item.AdoptTag();
				offset = Advance( item.headerLength + item.contentLength, data, offset );
			}
			return offset;
		}
		/// <summary>
		/// A definite-length set completes once consumed reaches contentLength. An indefinite one
		/// completes only when two zero bytes follow, and they are skipped.
		/// </summary>
		protected internal int Advance( int length, byte[] data, int offset ) {
			consumed += length;
			if ( indefiniteLength ) {
				if ( ( data.Length > ( offset + 1 ) ) && ( ByteAt( data, offset ) == 0 ) && ( ByteAt( data, offset + 1 ) == 0 ) ) {
					complete = true;
					offset += 2;
				}
			}
			else {
				if ( !( consumed < contentLength ) ) {
					complete = true;
				}
			}
			return offset;
		}
		protected internal abstract AsnElement CreateItem();
	}
}
