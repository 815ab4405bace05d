/*
 * Routes incoming datagrams to per-peer connections kept in a shared map keyed by address and
 * port. A datagram from an unknown peer creates a connection only if it is at least 1200 bytes
 * long and ValidateInitialPacket leaves it allowed. Later datagrams with the same key go straight
 * to the stored connection. Lookups by id go through GetConnection, which throws when the key is
 * absent.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace BlobStorage
{
	internal sealed class QuicEndpoint : ConnectionBase
	{
		public async Task StartAsync(bool flag)
		{
			await base.ActivateAsync(flag);
		}

		public override async Task ProcessPacketAsync(byte[] packet, string address, int port)
		{
			// The key joins address and port with a colon, e.g. host a and port 443 give "a:443".
			string key = address + ":" + port.ToString();
			ConnectionHandler connection = null;

			if (!connections.ContainsKey(key))
			{
				// A shorter first datagram is reported as error 1009 and dropped without creating
				// a connection.
				if (packet.Length < 1200)
				{
					//Ignore the QUIC initial packets that length < 1200
					this.FireError(1009, "Ignore the QUIC initial packets that length < " + 1200.ToString());
					return;
				}

				connection = CreateConnection(key);
				// The one-element array starts true and lets ValidateInitialPacket clear it to
				// refuse the peer before the connection is stored.
				bool[] allowed = new bool[] { true };

				this.ValidateInitialPacket(address, port, allowed);

				if (!allowed[0]) return;

				// The connection is stored before its first datagram is processed, so datagrams
				// for this key that arrive during the await find the same connection.
				ThreadUtil.SetValue(connections, key, connection);

				await connection.ProcessDatagramAsync(packet, address, port);
			}
			else
			{
				await GetConnection(key).ProcessDatagramAsync(packet, address, port);
			}
		}

		protected internal override async Task<string> ResolveAsync(ConfigEntry2 entry)
		{
			return await base.ResolveAsync(entry);
		}

		public async Task ShutdownAllAsync()
		{
			await this.StartAsync(false);
		}

		public async Task DeliverDatagramAsync(string connectionId, byte[] packet)
		{
			await GetConnection(connectionId).DeliverAsync(packet);
		}

		public async Task CloseConnectionAsync(string connectionId)
		{
			await GetConnection(connectionId).CloseAsync();
		}

		public async Task DisconnectAsync(string connectionId)
		{
			await GetConnection(connectionId).SendHandshakeDoneAsync();
		}

		/// <summary>
		/// An unknown id raises MailException 1008 instead of returning null, so each caller that
		/// looks up a connection fails at once when it is missing.
		/// </summary>
		protected internal ConnectionHandler GetConnection(string connectionId)
		{
			object value = ThreadUtil.GetValue(connections, connectionId);
			if (value == null)
			{
				throw new MailException(1008, "Invalid connectionID.");
			}

			return (ConnectionHandler)value;
		}

		private ConnectionHandler CreateConnection(string connectionId)
		{
			// Each connection gets its own new lock object and no owner.
			ConnectionHandler connection = new ConnectionHandler(null, new object(), this, connectionId);
			return connection;
		}

		public async Task SetupConnectionAsync(byte[] packet, string connectionId, int flags)
		{
			this.SetConnectionId(connectionId);
			this.SetFlags(flags);
			await this.HandleInitialPacketAsync(packet);
		}

		public void ValidateInitialPacket(string address, int port, bool[] allowed)
		{
		}
	}
}
