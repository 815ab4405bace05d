/*
 * Declares the same members as IBufferedTransform: an ICryptoTransform plus ReadOutput and
 * SetAuthData.
 */
namespace BlobStorage
{
	using System;
	using System.Security.Cryptography;

	internal interface IFinalTransform : ICryptoTransform, IDisposable
	{
		byte[] ReadOutput();
		void SetAuthData(byte[] data);
	}
}
