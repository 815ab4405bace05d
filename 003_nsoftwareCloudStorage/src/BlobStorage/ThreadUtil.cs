using System;
using System.Threading;

namespace BlobStorage
{
	/// <summary>
	/// Thread helpers of the async transport.
	/// </summary>
	internal static class ThreadUtil
	{
		// wait until woken on monitor or milliseconds pass: at once when the caller holds the monitor,
		// else as a task to await
		public static System.Threading.Tasks.Task WaitOrDelay(object monitor, int milliseconds)
		{
			if (Monitor.IsEntered(monitor))
			{
				Monitor.Wait(monitor, milliseconds);
				return System.Threading.Tasks.Task.FromResult(0);
			}
			return System.Threading.Tasks.Task.Delay(milliseconds);
		}

		// wake every thread waiting on monitor
		public static void PulseAll(object monitor)
		{
			lock (monitor)
			{
				Monitor.PulseAll(monitor);
			}
		}

		// copy length bytes of source from sourceIndex into destination at destinationIndex
		public static void CopyBytes(byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int length)
		{
			PlatformUtil.CopyBytes(source, sourceIndex, destination, destinationIndex, length);
		}

		// --- the XML and JSON readers (TextProcessor, StreamProcessor) read a body as text of a charset
		// (UTF-8 when the name is empty) ---
		public static System.IO.TextReader CreateReader(System.IO.Stream stream, string charset)
		{
			System.Text.Encoding encoding = string.IsNullOrEmpty(charset) ? new System.Text.UTF8Encoding(false) : System.Text.Encoding.GetEncoding(charset);
			return new System.IO.StreamReader(stream, encoding);
		}

		// --- the calls of the async socket connection (TcpClientConnection, ProxyConnection)
		// the address of a host name or literal; preferIPv6 picks an IPv6 address where there is one
		public static System.Net.IPAddress ResolveAddress(string host, bool preferIPv6)
		{
			System.Net.IPAddress address;
			if (System.Net.IPAddress.TryParse(host, out address)) return address;
			System.Net.IPAddress[] all = System.Net.Dns.GetHostAddresses(host);
			foreach (System.Net.IPAddress candidate in all)
			{
				if ((candidate.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) == preferIPv6) return candidate;
			}
			if (all.Length == 0) throw new MailException(102, "Cannot resolve host \"" + host + "\".");
			return all[0];
		}

		public static Thread GetCurrentThread()
		{
			return Thread.CurrentThread;
		}

		public static string GetPeerAddress(System.Net.Sockets.Socket socket)
		{
			return ((System.Net.IPEndPoint)socket.RemoteEndPoint).Address.ToString();
		}

		public static int GetPeerPort(System.Net.Sockets.Socket socket)
		{
			return ((System.Net.IPEndPoint)socket.RemoteEndPoint).Port;
		}

		// ---- CertificateBuilder's name table
		public static void SetValue(System.Collections.Hashtable table, object key, object value) { lock (table.SyncRoot) table[key] = value; }
		public static object GetValue(System.Collections.Hashtable table, object key) { lock (table.SyncRoot) return table[key]; }
		public static System.Collections.IEnumerator GetKeys(System.Collections.Hashtable table) { lock (table.SyncRoot) return new System.Collections.ArrayList(table.Keys).GetEnumerator(); }
		public static void CopyArray(System.Array source, int sourceIndex, System.Array destination, int destinationIndex, int length) { System.Array.Copy(source, sourceIndex, destination, destinationIndex, length); }

		public static object m(System.Collections.Hashtable table, object key) { return GetValue(table, key); }
		public static void i(System.Collections.Hashtable table, object key, object value) { SetValue(table, key, value); }

		// ---- CertStoreManager: the keys of a table
		public static System.Collections.IEnumerator GetKeyEnumerator(System.Collections.Hashtable table) { return PlatformUtil.GetDictionaryKeyEnumerator(table); }

		// ---- ServerSocketBase: the listening socket's own port and address, this machine's host name
		public static int GetLocalPort(System.Net.Sockets.Socket socket)
		{
			return ((System.Net.IPEndPoint)socket.LocalEndPoint).Port;
		}

		public static string GetLocalAddress(System.Net.Sockets.Socket socket)
		{
			return ((System.Net.IPEndPoint)socket.LocalEndPoint).Address.ToString();
		}

		public static string GetHostName()
		{
			return System.Net.Dns.GetHostName();
		}
}
}
