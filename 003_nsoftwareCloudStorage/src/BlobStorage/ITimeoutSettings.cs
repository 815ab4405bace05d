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

    protected internal override string ApplyConfig(ConfigEntry entry)
    {
      return GetProperty(entry);
    }

    // The settings of this level and below it; the ones not known here go to the base.
    protected internal virtual string GetProperty(ConfigEntry entry)
    {
      return base.ApplyConfig(entry);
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

    // Amazons3/S3: Timeout as the components read it
    public int J()
    {
      return GetTimeout();
    }
  
    // Cloudfiles: CloudFileClient overrides this to stop its provider's running transfer; nothing runs at this level
    public virtual void Interrupt()
    {
    }

    // Cloudfiles: CloudFileClient sets its provider engine's timeout by this short name
    public void Kv(int seconds)
    {
      SetTimeout(seconds);
    }

    // Cloudfiles: the component's Timeout; CloudFileClient's own GetTimeout/SetTimeout hold another setting
    public int GetTimeoutValue()
    {
      return GetTimeout();
    }

    public void SetTimeoutValue(int seconds)
    {
      SetTimeout(seconds);
    }
  }
}
