using System;

namespace BlobStorage
{
  /// <summary>
  /// Base class (despite its name) of the objects that carry an operation timeout: the components cast their
  /// engine to it to read Timeout.
  /// </summary>
  internal abstract class ITimeoutSettings : ProviderBase
  {
    protected internal int Timeout = 60;

    protected ITimeoutSettings(object monitor) : base(monitor)
    {
    }

    public virtual int GetTimeout()
    {
      return Timeout;
    }

    public virtual void SetTimeout(int seconds)
    {
      if (seconds < 0) throw new MailProtocolException(202, "Timeout cannot be negative.");
      Timeout = seconds;
    }
  }
}
