using System;
using System.Security.Cryptography;
using System.Text;

namespace BlobStorage
{
	/// <summary>
	/// Identifier of this machine, reported by Config("NodeID") and in licence messages.
	/// </summary>
	internal static class NodeIdentity
	{
		public static string B()
		{
			using (SHA1 sha = SHA1.Create())
			{
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()));
				StringBuilder id = new StringBuilder();
				for (int i = 0; i < 8; i++)
				{
					if (i > 0 && i % 2 == 0) id.Append('-');
					id.Append(hash[i].ToString("X2"));
				}
				return id.ToString();
			}
		}

		public static string GetNodeId()
		{
			return B();
		}
	}
}
