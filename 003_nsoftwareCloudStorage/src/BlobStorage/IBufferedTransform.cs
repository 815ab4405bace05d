/*
 * An ICryptoTransform that also exposes ReadOutput and takes extra authentication data through
 * SetAuthData.
 */
namespace BlobStorage
{
	using System;
	using System.Security.Cryptography;

	internal interface IBufferedTransform : ICryptoTransform, IDisposable
	{
		byte[] ReadOutput();
		void SetAuthData(byte[] data);
	}
}
