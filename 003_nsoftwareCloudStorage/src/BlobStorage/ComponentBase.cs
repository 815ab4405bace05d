using System;

namespace BlobStorage
{
  /// <summary>
  /// Base of the transfer components: holds the stream the received data is written to.
  /// </summary>
  internal abstract class ComponentBase : ISslCertificateSettings
  {
    protected internal IStreamAdapter OutputStream = null;

    protected ComponentBase(object owner, object monitor) : base(owner, monitor)
    {
    }

    // The stream the received data goes to (null when it goes to a file or to memory).
    public IStreamAdapter H()
    {
      return OutputStream;
    }
  }
}
