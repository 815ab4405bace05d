using System;
using System.IO;


using System.Threading.Tasks;



namespace BlobStorage
{
internal class TransferClient : ProxyConnection
{
  internal TransferClient(Object attributes, Object sInst) : this(attributes, null, sInst)
  {
  }


  protected internal static byte[] SpaceBytes = StringUtil.Pd(" ");
  protected internal static byte[] DashBytes = StringUtil.Pd("-");
  protected internal int retryCount2;
  public virtual int GetRetryCount()
  {
    return this.retryCount2;
  }

  public virtual void SetRetryCount(int value)
  {
    this.retryCount2 = value;
  }

  protected internal ByteBuffer2 buffer = new ByteBuffer2();
  protected internal string receivedLine = null;
  protected internal BodyStream sourceStream = null;
  protected internal string sourcePath = "";
  protected internal string targetPath = "";
  protected internal int writeErrorMode = 0;
  public virtual string GetTargetPath()
  {
    return this.targetPath;
  }

  public virtual void SetTargetPath(string path)
  {
    this.targetPath = StringUtil.EmptyIfNull(path);
    if (this.targetPath.Length != 0)
    {
      this.localStream = null;
    }
  }

  protected internal BodyStream localStream = null;
  private FileWriter fileWriter = null;
  internal long bytesTransferred = 0;

  public BodyStream GetEcdheCurves()
  {
    return this.localStream;
  }

  public void SetLocalStream(BodyStream stream)
  {
    this.localStream = stream;
  }

  public void SetTlsExtensions(string path)
  {
    this.sourcePath = StringUtil.EmptyIfNull(path);
    if (this.sourcePath.Length != 0)
    {
      this.sourceStream = null;
    }
  }



  public virtual async Task SetSourceStreamAsync(BodyStream stream)
  {
    this.sourceStream = stream;
  }







  protected internal TransferChunk[] chunks = new TransferChunk[] { new TransferChunk(), new TransferChunk() };
  internal int idleMarker = 0;
  internal TransferClient(Object attributes, System.Net.Sockets.Socket sock, Object sInst) : base(attributes, sock, sInst)
  {
    this.SetTimeout(60);
    this.SetSynchronizeEvents(true);
  }

  internal override void UpdateEffectiveVersion()
  {
    this.effectiveVersion = this.GetTlsVersion();
    if (this.effectiveVersion == 0)
    {
      this.effectiveVersion = this.GetRemotePort() == this.idleMarker ? 2 : 1;
    }
  }

  internal override void ResetSession()
  {
    base.ResetSession();
    this.handshakeCount = 1;
  }

  internal async Task SendBytesAsync2(byte[] data)
  {
    await this.SendChunkAsync(data, 1);
    await this.ResetState3();
  }

  internal async Task SendHeadersAsync(string command, string terminator)
  {
    await this.SendTextAsync(command, null, terminator);
  }

  internal async Task SendTextAsync(string command, string argument, string terminator)
  {
    if (command != null)
    {
      if (argument != null && argument.Length > 0)
      {
        command = command + " " + argument;
      }

      await this.OpenPathAsync(command + terminator);
    }

    await this.ResetState3();
  }

  internal async Task SendCommandAsync(string text, int mode)
  {
    await this.SendChunkAsync(this.bcj.e(text), mode);
  }

  internal async Task OpenPathAsync(string text)
  {
    await this.WriteStreamAsync(text, null);
  }

  internal async Task WriteStreamAsync(string text, BodyStream target)
  {
    await this.ProcessChunkAsync(this.bcj.e(text), 1, target);
  }

  internal async Task FlushBytesAsync(byte[] data)
  {
    await this.SendChunkAsync(data, 1);
  }

  internal override async Task SendChunkAsync(byte[] data, int mode)
  {
    await this.ProcessBlockAsync(data, 0, data.Length, mode, null);
  }

  internal async Task ProcessChunkAsync(byte[] data, int mode, BodyStream target)
  {
    await this.ProcessBlockAsync(data, 0, data.Length, mode, target);
  }

  internal async Task ProcessBlockAsync(byte[] data, int offset, int count, int mode, BodyStream target)
  {
    if (target == null)
    {
      await this.l(data, offset, count, mode);
    }
    else
    {
      try
      {
        await target.T(data, offset, count);
        if (mode != 1)
        {
          await this.ReportChunkAsync(count, data);
        }
      }
      catch (IOException ex)
      {
        throw new MailException(304, ex.Message);
      }
    }
  }

  internal virtual async Task FinishAsync()
  {
    if (!this.IsConnected())
    {
      await this.Rs(false);
      this.buffer.Reset();
      await this.ConnectInternalAsync(true, true);
    }
  }

  internal async Task ConnectAsync()
  {
    await this.Rs(true);
    do
    {
      await this.WaitForTimeoutAsync();
    }
    while (this.IsConnected());
  }

  protected internal static string ExtractHeader(string text)
  {
    if (text == null || text.Length == 0)
    {
      return "";
    }

    string padded = (text.EndsWith("\r", System.StringComparison.Ordinal)) ? text + "\n\r\n" : text + "\r\n\r\n";
    int end = padded.IndexOf("\r\n\r\n", System.StringComparison.Ordinal);
    return ByteSlicer.Slice(padded, 0, end + 2);
  }

  protected internal bool GetTimeout()
  {
    return this.localStream != null || this.targetPath.Length != 0;
  }

  protected internal long GetUseMasterThread()
  {
    if (this.sourceStream != null)
    {
      try
      {
        try
        {
          Stream Stream = this.sourceStream.t;
          if (Stream.Length == 0L && Stream.Position == 0L && Stream is MemoryStream && this.sourceStream.qN() > 0)
          {
            return this.sourceStream.qN();
          }
          return Stream.Length - Stream.Position;
        }
        catch (IOException) {}
        return this.sourceStream.qN();
      }
      catch (Exception)
      {
        return 0L;
      }
    }
    else if (this.sourcePath != null && this.sourcePath.Length > 0)
    {
      FileInfoHelper info = new FileInfoHelper(this.sourcePath);
      if (!info.e())
      {
        throw new MailException(303, "Specified file does not exist.");
      }
      return info.U();
    }
    else
    {
      return 0L;
    }
  }

  protected internal virtual void OpenForWrite(long offset)
  {
    try
    {
      if (offset == 0L)
      {
        FileInfoHelper info = new FileInfoHelper(this.targetPath);
        if (info.e())
        {
          info.x();
        }
      }

      this.fileWriter = new FileWriter(this.targetPath, "w");
      this.fileWriter.T(offset);
      if (offset > 0L)
      {
        this.fileWriter.r(offset);
      }
    }
    catch (IOException)
    {
      MailException error = new MailException(304, "Cannot open/write file \"" + this.targetPath + "\".");
      switch (this.writeErrorMode)
      {
        case 0:
          throw error;
        case 1:
          this.FireAndKeepError(error);
          break;
      }
    }
  }

  protected internal async Task WriteBlockAsync(byte[] data, byte[] suffix)
  {

    await this.WriteSegmentAsync(data, 0, data.Length, suffix);
  }

  protected internal async Task WriteSegmentAsync(byte[] data, int offset, int count, byte[] suffix)
  {
    if (localStream != null)
    {
      try
      {
        await localStream.T(data, offset, count);
        if (suffix.Length > 0)
        {
          localStream.Cs(suffix);
        }
      }
      catch (IOException)
      {
        this.GetRecordFileName();
        throw new MailException(304, "Cannot write to local stream.");
      }
    }
    else if (fileWriter != null)
    {
      try
      {
        await fileWriter.r(data, offset, count);
        if (suffix.Length > 0)
        {
          fileWriter.P(suffix);
        }
      }
      catch (IOException)
      {
        this.GetRecordFileName();
        throw new MailException(304, "Cannot write file \"" + this.targetPath + "\".");
      }
    }
  }

  protected internal void GetRecordFileName()
  {
    if (this.localStream != null && this.IsAllowResume())
    {
      try
      {
        this.localStream.qv();
      }
      catch (IOException) {}
      finally
      {
        this.localStream = null;
      }
    }

    if (this.fileWriter != null)
    {
      try
      {
        this.fileWriter.a();
      }
      catch (IOException) {}
      finally
      {
        this.fileWriter = null;
      }
    }
  }

  protected internal async Task SendFileDataAsync(string path, int mode, int format, bool flag)
  {
    await this.SendRangeAsync(path, mode, format, flag, null);
  }

  protected internal async Task SendRangeAsync(string path, int mode, int format, bool flag, BodyStream target)
  {
    if (this.sourceStream == null)
    {
      await this.OpenFileAsync(path, mode, format, flag, target);
    }
    else
    {
      await this.ReceiveStreamAsync(this.sourceStream, mode, format, flag, target);
    }
  }

  protected internal async Task SendTextRangeAsync(string path, int mode, int format, bool flag)
  {
    await this.OpenFileAsync(path, mode, format, flag, null);
  }

  protected internal async Task OpenFileAsync(string path, int mode, int format, bool flag, BodyStream target)
  {
    BodyStream Stream = null;
    try
    {
      Stream = new StreamWrapper(new FileReadStream(path));
      if (format == 1)
      {
        Stream = new ProgressStream2(Stream);
      }

      await this.ReceiveStreamAsync(Stream, mode, format, flag, target);
    }
    catch (IOException)
    {
      throw new MailException(303, "Cannot open file \"" + this.targetPath + "\".");
    }
    finally
    {
      if (Stream != null)
      {
        try
        {
          Stream.qv();
        }
        catch (Exception)
        {
        }
        Stream = null;
      }
    }
  }

  protected internal async Task SendStreamAsync(BodyStream source, int mode, int format, bool flag)
  {
    await this.ReceiveStreamAsync(source, mode, format, flag, null);
  }

  protected internal async Task ReceiveStreamAsync(BodyStream source, int mode, int format, bool flag, BodyStream target)
  {
    try
    {
      await this.CopyStreamAsync(source, mode, target);
    }
    finally
    {
      if (this.sourceStream == null || this.IsAllowResume())
      {
        try
        {
          source.qv();
        }
        catch (Exception)
        {
        }
      }
    }
  }

  private async Task CopyStreamAsync(BodyStream source, int mode, BodyStream target)
  {
    byte[] chunk = new byte[this.GetOutBufferSize() == 0 ? 65536 : this.GetOutBufferSize()];
    try
    {
      while (true)
      {
        int read;
        try
        {
          read = await source.a(chunk, 0, chunk.Length);
        }
        catch (IOException ex)
        {
          throw new MailException(305, ex.Message);
        }

        if (read <= 0)
        {
          break;
        }

        await this.ProcessBlockAsync(chunk, 0, read, mode, target);
      }
    }
    finally
    {
      chunk = null;
    }
  }

  internal bool TryReceive()
  {
    return this.TryReceiveLine(true);
  }

  internal bool TryReceiveLine(bool consume)
  {
    int index = -1;
    int terminatorLength = 0;
    byte[] terminator = this.EI();
    if (terminator.Length != 0)
    {
      index = this.buffer.FindFirst(terminator);
      terminatorLength = terminator.Length;
    }

    if (index != -1 & consume)
    {
      byte[] data = this.buffer.GetBuffer();
      this.receivedLine = this.DecodeText(data, 0, index);
      this.buffer.RemoveRange(0, index + terminatorLength);
    }

    return index != -1;
  }

  internal virtual async Task ResetState3()
  {
    this.ThrowPendingError();
    this.receivedLine = null;
    if (buffer.GetLength() > 0 && this.TryReceive())
    {
      return;
    }

    await this.Rs(true);
    await this.PollAsync(0);
    while (this.receivedLine == null)
    {
      if (!this.IsConnected())
      {
        throw this.heldError == null ? new MailException(32000, "Connection closed.") : this.heldError;
      }

      await this.WaitForTimeoutAsync();
    }
  }

  internal virtual async Task RunLoopAsync()
  {
    this.ThrowPendingError();
    this.receivedLine = null;
    if (this.buffer.GetLength() > 0)
    {
      if (this.TryReceive())
      {
        return;
      }
    }

    await this.Rs(true);
    await this.WaitForTimeoutAsync();
    await this.Rs(false);
  }

  protected internal virtual string DecodeText(byte[] data, int offset, int count)
  {
    return ByteSlicer.GetDefaultString(data, offset, count);
  }

  public override async Task UploadDataAsync(byte[] data, bool complete)
  {
    // reading stops before the line is given: the caller may ask for its next line as soon as it has this one
    if (this.buffer.GetLength() == 0 & complete)
    {
      await this.Rs(false);
      this.receivedLine = this.DecodeText(data, 0, data.Length);
    }
    else
    {
      this.buffer.AppendOrAssign(data);
      if (complete)
      {
        this.buffer.AppendText(ByteSlicer.GetDefaultString(this.EI()));
      }

      if (!this.TryReceiveLine(false))
      {
        return;
      }

      await this.Rs(false);
      this.TryReceive();
    }
  }

  public override async Task ReportChunkAsync(int count, byte[] data)
  {
    if (this.heldError == null)
    {
      this.bytesTransferred = this.bytesTransferred + count;
      this.OnBlockReceived(0, this.bytesTransferred, data);
    }
  }

  public override void FireError(int code, string description)
  {
  }

  public virtual void OnErrorMessage(int code, string description)
  {
  }

  public virtual void FireStartTransfer(int direction)
  {
  }

  public virtual void ReportBlock(int direction, long total, byte[] data, int offset, int count)
  {
    this.OnBlockReceived(direction, total, StringUtil.SubArray(data, offset, count));
  }

  public virtual void OnBlockReceived(int direction, long total, byte[] data)
  {
  }

  public virtual void FireEndTransfer(int direction)
  {
  }
}
}
