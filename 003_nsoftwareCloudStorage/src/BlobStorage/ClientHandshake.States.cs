/*
 * Runs the client handshake's asynchronous steps as IAsyncStateMachine classes, each driven by an
 * AsyncTaskMethodBuilder and resumed through MoveNext. The steps pick a flight handler, send
 * key-exchange messages (an encrypted pre-master secret, or an ECDH or DH public key), sign and
 * send a verify message, validate a peer certificate chain, check or produce key-exchange
 * signatures, and choose a protocol version. State is -1 while a machine runs, 0 or 1 while it is
 * suspended on a stored awaiter, and -2 once it has finished. All machines read and change the
 * shared Owner and its currentSession. Results and exceptions reach callers only through Builder.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.CompilerServices;
using nsoftware.Sys.Internal.Public;
using nsoftware.CloudStorage;
#pragma warning disable 1591
#pragma warning disable 219
namespace BlobStorage{
  internal sealed partial class ClientHandshake:IAsyncStreamReader{
    private sealed partial class ReadServerFlight:IAsyncStateMachine{
      /// <summary>
      /// Resume states 0, 1 and 2 all wait on the same TaskAwaiter type, so they share one resume
      /// branch. Only a first entry (State -1 or any other value) chooses which step to await.
      /// </summary>
      void IAsyncStateMachine.MoveNext(){
        int num=State;
        try
        {
          TaskAwaiter awaiter;
          switch (num)
          {
          case 0:
          case 1:
          case 2:
            awaiter=Awaiter;
            // The stored awaiter is reset before GetResult, so a resumed machine keeps no
            // reference to the finished task.
            Awaiter=default(TaskAwaiter);
            State=num=-1;
            break;
          default:
            // The unsigned checks below fold two-sided ranges into one compare. For flight 2,
            // (uint)(2-1)=1 <= 1 selects ReadNewSessionTicket. For flight 0, (uint)(0-1) wraps to
            // 4294967295, so it fails both ranges and falls through to ReadEndOfEarlyData.
            Flight=Owner.currentSession.WriteState.Suite.pv();
            int flight=Flight;
            int nextState;
            if ((uint)(flight-1)<=1u)
            {
              awaiter=Owner.ReadNewSessionTicket().GetAwaiter();
              nextState=0;
            }
            else if ((uint)(flight-11)<=4u)
            {
              awaiter=Owner.WriteEncryptedExtensions().GetAwaiter();
              nextState=1;
            }
            else
            {
              awaiter=Owner.ReadEndOfEarlyData().GetAwaiter();
              nextState=2;
            }
            if (!awaiter.IsCompleted)
            {
              // The resume state records which branch was taken. On resumption only GetResult and
              // DeriveKeyBlock run, so the branch choice is not repeated.
              State=num=nextState;
              Awaiter=awaiter;
              ReadServerFlight stateMachine=this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter,ReadServerFlight>(ref awaiter,ref stateMachine);
              return;
            }
            break;
          }
          // GetResult rethrows a failure from the awaited step, so DeriveKeyBlock runs only after
          // that step has succeeded.
          awaiter.GetResult();
          Owner.DeriveKeyBlock(Owner.currentSession);
        }
        catch(Exception exception)
        {
          State=-2;
          Builder.SetException(exception);
          return;
        }
        State=-2;
        Builder.SetResult();
      }
      /// <summary>
      /// Left empty: each machine is a class, so the builder already refers to this same instance.
      /// </summary>
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine){
      }
    }
    /// <summary>
    /// Despite its name, this machine builds and sends a message holding the pre-master secret
    /// encrypted with the session's public key, then turns that secret into the master secret.
    /// </summary>
    private sealed class ReadNewSessionTicketState:IAsyncStateMachine{
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public ClientHandshake Owner;
      private byte[] PreMasterSecret;
      private MessageBuffer Writer;
      private TaskAwaiter Awaiter;
      void IAsyncStateMachine.MoveNext(){
        int num=State;
        try
        {
          TaskAwaiter awaiter;
          if (num!=0)
          {
            // 48 random bytes, of which the first two are then overwritten with the high and low
            // bytes of CipherSuiteId. For example, a value of 0x0303 gives leading bytes 0x03,
            // 0x03.
            PreMasterSecret=CipherFactory.RandomBytes(48);
            PreMasterSecret[0]=(byte)(Owner.currentSession.CipherSuiteId>>8);
            PreMasterSecret[1]=(byte)(Owner.currentSession.CipherSuiteId&0xFF);
            Writer=Owner.TX((byte)16);
            // EncryptPublicKey writes its output into Writer, so Writer already holds the message
            // body when Ts is awaited.
            Owner.currentSession.EncryptPublicKey(PreMasterSecret,Writer);
            awaiter=Owner.Ts(Writer).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State=num=0;
              Awaiter=awaiter;
              ReadNewSessionTicketState stateMachine=this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter,ReadNewSessionTicketState>(ref awaiter,ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter=Awaiter;
            Awaiter=default(TaskAwaiter);
            State=num=-1;
          }
          awaiter.GetResult();
          Owner.Ty("ClientKeyExchange message with encrypted pre-master-secret sent");
          // ClearBytes runs only after SetMasterSecret has been handed the array. If the two calls
          // were swapped, SetMasterSecret would receive the cleared bytes.
          Owner.SetMasterSecret(PreMasterSecret);
          Owner.ClearBytes(PreMasterSecret);
        }
        catch(Exception exception)
        {
          State=-2;
          // References are dropped on both the failure path and the success path, so a finished
          // machine holds no secret or message buffer.
          PreMasterSecret=null;
          Writer=null;
          Builder.SetException(exception);
          return;
        }
        State=-2;
        PreMasterSecret=null;
        Writer=null;
        Builder.SetResult();
      }
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine){
      }
    }
    /// <summary>
    /// Generates a fresh elliptic-curve key pair, sends its public key behind a one-byte length,
    /// and derives the master secret from the computed shared secret only after the send completes.
    /// </summary>
    private sealed class SendEcdhKeyExchange:IAsyncStateMachine{
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public ClientHandshake Owner;
      private byte[] PublicKey;
      private int PublicKeyLength;
      private MessageBuffer Writer;
      private byte[] ExchangeMessage;
      private TaskAwaiter Awaiter;
      void IAsyncStateMachine.MoveNext(){
        int num=State;
        try
        {
          TaskAwaiter awaiter;
          if (num!=0)
          {
            Owner.currentSession.PrivateKey.GenerateKeyPair();
            PublicKey=Owner.currentSession.PrivateKey.GetPublicKey();
            PublicKeyLength=PublicKey.Length;
            Writer=Owner.TX((byte)16);
            // The length is written through WriteByteValue, as a single byte ahead of the key
            // bytes.
            Writer.WriteByteValue(PublicKeyLength);
            Writer.WriteBytes(PublicKey);
            awaiter=Owner.Ts(Writer).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State=num=0;
              Awaiter=awaiter;
              SendEcdhKeyExchange stateMachine=this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter,SendEcdhKeyExchange>(ref awaiter,ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter=Awaiter;
            Awaiter=default(TaskAwaiter);
            State=num=-1;
          }
          awaiter.GetResult();
          Owner.Ty("ClientKeyExchange message with Elliptic Curve Diffie-Hellman public key sent");
          // ComputeSharedSecret is called only after Ts has completed, using the key pair
          // generated at the start of this machine.
          ExchangeMessage=Owner.currentSession.PrivateKey.ComputeSharedSecret();
          Owner.SetMasterSecret(ExchangeMessage);
          Owner.ClearBytes(ExchangeMessage);
        }
        catch(Exception exception)
        {
          State=-2;
          PublicKey=null;
          Writer=null;
          ExchangeMessage=null;
          Builder.SetException(exception);
          return;
        }
        State=-2;
        PublicKey=null;
        Writer=null;
        ExchangeMessage=null;
        Builder.SetResult();
      }
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine){
      }
    }
    /// <summary>
    /// Despite its name, this machine sends a Diffie-Hellman public key with a 16-bit length
    /// prefix. It then sets the master secret from the shared secret after passing it through
    /// StripLeadingZero.
    /// </summary>
    private sealed class ReadEndOfEarlyDataState:IAsyncStateMachine{
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public ClientHandshake Owner;
      private byte[] PublicKey;
      private MessageBuffer Writer;
      private byte[] ExchangeMessage;
      private TaskAwaiter Awaiter;
      void IAsyncStateMachine.MoveNext(){
        int num=State;
        try
        {
          TaskAwaiter awaiter;
          if (num!=0)
          {
            Owner.currentSession.PrivateKey.GenerateKeyPair();
            PublicKey=Owner.currentSession.PrivateKey.GetPublicKey();
            Writer=Owner.TX((byte)16);
            // An odd-length key has its first byte skipped. For a 257-byte key, 256 is written as
            // the length and WriteRange is handed index 1 and count 256. A 256-byte key is written
            // whole with length 256.
            if ((PublicKey.Length&1)!=0)
            {
              Writer.WriteUInt16(PublicKey.Length-1);
              Writer.WriteRange(PublicKey,1,PublicKey.Length-1);
            }
            else
            {
              Writer.WriteUInt16(PublicKey.Length);
              Writer.WriteBytes(PublicKey);
            }
            awaiter=Owner.Ts(Writer).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State=num=0;
              Awaiter=awaiter;
              ReadEndOfEarlyDataState stateMachine=this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter,ReadEndOfEarlyDataState>(ref awaiter,ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter=Awaiter;
            Awaiter=default(TaskAwaiter);
            State=num=-1;
          }
          awaiter.GetResult();
          Owner.Ty("ClientKeyExchange message with Diffie-Hellman public key sent");
          ExchangeMessage=Owner.currentSession.PrivateKey.ComputeSharedSecret();
          // The stripped array goes to SetMasterSecret, while ClearBytes is applied to the
          // original ExchangeMessage array.
          Owner.SetMasterSecret(TlsContext.StripLeadingZero(ExchangeMessage));
          Owner.ClearBytes(ExchangeMessage);
        }
        catch(Exception exception)
        {
          State=-2;
          PublicKey=null;
          Writer=null;
          ExchangeMessage=null;
          Builder.SetException(exception);
          return;
        }
        State=-2;
        PublicKey=null;
        Writer=null;
        ExchangeMessage=null;
        Builder.SetResult();
      }
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine){
      }
    }
    /// <summary>
    /// Signs the recorded handshake messages and sends the signature, preceded by an algorithm
    /// identifier for TLS 1.2 or TLS 1.3. Resume state 0 waits on signing and state 1 waits on the
    /// send.
    /// </summary>
    private sealed class SendCertificateVerify:IAsyncStateMachine{
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public ClientHandshake Owner;
      private MessageBuffer Writer;
      private byte[] Hash;
      private byte[] ToVerify;
      private byte[] Signature;
      private byte[] SignedHash;
      private bool UseRsa;
      private string HashName;
      private TaskAwaiter<byte[]> HashAwaiter;
      private TaskAwaiter SignAwaiter;
      void IAsyncStateMachine.MoveNext(){
        int num=State;
        try
        {
          // On a first entry with ecCurveParams null, nothing is sent and the task completes at
          // once without error.
          if (num==0||num==1||Owner.ecCurveParams!=null)
          {
            TaskAwaiter signAwaiter;
            if (num==1)
            {
              signAwaiter=SignAwaiter;
              SignAwaiter=default(TaskAwaiter);
              State=num=-1;
            }
            else
            {
              TaskAwaiter<byte[]> hashAwaiter;
              if (num==0)
              {
                hashAwaiter=HashAwaiter;
                HashAwaiter=default(TaskAwaiter<byte[]>);
                State=num=-1;
              }
              else
              {
                Writer=Owner.TX((byte)15);
                // Every branch below derives ToVerify from these handshake bytes. Only the SSL 3
                // branch also mixes in the master secret.
                Hash=Owner.GetHandshakeMessages();
                Owner.LogHexDump("Calc certificate verify, hsMessages:",Hash);
                ToVerify=null;
                if (Owner.currentSession.IsSsl3())
                {
                  ToVerify=Owner.ComputeLegacyVerifyData(null,Owner.currentSession.MasterSecret,Hash);
                }
                else if (Owner.currentSession.IsTls13())
                {
                  ToVerify=Owner.currentSession.ComputeVerifyData(Hash,true);
                }
                else if (Owner.currentSession.Certificate.cN()==1)
                {
                  ToVerify=Owner.currentSession.ComputeDigest(Hash);
                }
                else
                {
                  ToVerify=CipherFactory.CreateTlsHash("SHA1").ComputeHash(Hash);
                }
                Owner.LogHexDump("Calc certificate verify, toVerify:",ToVerify);
                hashAwaiter=Owner.currentSession.SignDataAsync(ToVerify).GetAwaiter();
                if (!hashAwaiter.IsCompleted)
                {
                  State=num=0;
                  HashAwaiter=hashAwaiter;
                  SendCertificateVerify stateMachine=this;
                  Builder.AwaitUnsafeOnCompleted<TaskAwaiter<byte[]>,SendCertificateVerify>(ref hashAwaiter,ref stateMachine);
                  return;
                }
              }
              // The signed bytes move into Signature and SignedHash is cleared, so only one field
              // holds them afterwards.
              SignedHash=hashAwaiter.GetResult();
              Signature=SignedHash;
              SignedHash=null;
              Owner.LogHexDump("Calc certificate verify, signature:",Signature);
              if (Owner.currentSession.IsTls12())
              {
                // HashName can move beyond sha1 only when UseRsa is true. A non-RSA certificate
                // therefore always produces "sha1-dsa", while RSA with HashIndex 2 produces
                // "sha384-rsa".
                UseRsa=Owner.currentSession.Certificate.cN()==1;
                HashName="sha1";
                if (UseRsa&&Owner.currentSession.HashIndex==1)
                {
                  HashName="sha256";
                }
                if (UseRsa&&Owner.currentSession.HashIndex==2)
                {
                  HashName="sha384";
                }
                Writer.WriteBytes(ClientHandshake.ParseHashSignatureAlgorithms(HashName+(UseRsa?"-rsa":"-dsa")));
                HashName=null;
              }
              else if (Owner.currentSession.IsTls13())
              {
                // TLS 1.3 writes the session's 16-bit VerifyAlgorithm instead of a parsed name.
                // Other versions write no algorithm bytes at all.
                Writer.WriteUInt16(Owner.currentSession.VerifyAlgorithm);
              }
              // Every version ends the message with a 16-bit signature length followed by the
              // signature bytes.
              Writer.WriteUInt16(Signature.Length);
              Writer.WriteBytes(Signature);
              signAwaiter=Owner.Ts(Writer).GetAwaiter();
              if (!signAwaiter.IsCompleted)
              {
                State=num=1;
                SignAwaiter=signAwaiter;
                SendCertificateVerify stateMachine=this;
                Builder.AwaitUnsafeOnCompleted<TaskAwaiter,SendCertificateVerify>(ref signAwaiter,ref stateMachine);
                return;
              }
            }
            signAwaiter.GetResult();
          }
        }
        catch(Exception exception)
        {
          State=-2;
          Writer=null;
          Hash=null;
          ToVerify=null;
          Signature=null;
          Builder.SetException(exception);
          return;
        }
        State=-2;
        Writer=null;
        Hash=null;
        ToVerify=null;
        Signature=null;
        Builder.SetResult();
      }
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine){
      }
    }
    /// <summary>
    /// Converts the DER certificates to PEM and verifies the chain. It then asks the owner's client
    /// or server callback whether to accept the chain. When that callback declines, the machine
    /// awaits SendRecords(2, 46) and throws error 280.
    /// </summary>
    private sealed class ValidateServerCertificate:IAsyncStateMachine{
      public int State;
      public AsyncTaskMethodBuilder<bool> Builder;
      public CertificateHandle2 Context;
      public ObjectList Certificates;
      public ClientHandshake Owner;
      /// <summary>
      /// OcspErrors and Messages are one-element arrays passed into VerifyChainCoreAsync. Their
      /// first slots are read back afterwards as its textual outputs.
      /// </summary>
      private string[] OcspErrors;
      private string[] Messages;
      private ObjectList CertificateChain;
      private string PemChain;
      private int CheckRequested;
      private uint StatusCode;
      private string Side;
      private bool Accepted;
      /// <summary>
      /// Index is a field rather than a local, but the loop that uses it contains no await.
      /// </summary>
      private int Index;
      private uint Status;
      private string ErrorMessage;
      private TaskAwaiter<uint> StatusAwaiter;
      private TaskAwaiter Awaiter;
      void IAsyncStateMachine.MoveNext(){
        int num=State;
        bool result=false;
        try
        {
          TaskAwaiter awaiter=default(TaskAwaiter);
          bool rejected;
          // Resume state 1 only happens on the rejection path, so rejected is restored as true
          // rather than recomputed.
          if (num==1)
          {
            awaiter=Awaiter;
            Awaiter=default(TaskAwaiter);
            State=num=-1;
            rejected=true;
          }
          else
          {
            TaskAwaiter<uint> statusAwaiter;
            if (num==0)
            {
              statusAwaiter=StatusAwaiter;
              StatusAwaiter=default(TaskAwaiter<uint>);
              State=num=-1;
            }
            else
            {
              OcspErrors=new string[1];
              Messages=new string[1];
              CertificateChain=new ObjectList();
              PemChain="";
              // Each certificate is stored as a PEM string in CertificateChain, and PemChain joins
              // them with CRLF. Two certificates therefore give "PEM1\r\nPEM2" with no trailing
              // separator, and an empty list gives "".
              for (Index=0;Index<Certificates.Count;Index++)
              {
                if (PemChain.Length>0)
                {
                  PemChain+="\r\n";
                }
                CertificateChain.Add(ByteSlicer.GetDefaultString(ByteSlicer.ToPem((byte[])Certificates[Index],"CERTIFICATE")));
                PemChain+=(string)CertificateChain[Index];
              }
              CheckRequested=Owner.secureRenegotiation.T();
              // pskIdentity is passed only for a client whose ccd has bit 0x80000000 clear.
              // signatureHashList is passed only for a client on TLS 1.2. In every other case an
              // empty string goes in its place.
              statusAwaiter=CertificateBuilder.VerifyChainCoreAsync(Context,CertificateChain,Owner.cco,Owner.secureRenegotiation.M,Owner.cdf,Owner.ccd,(Owner.isClient&&(Owner.ccd&0x80000000L)==0L)?Owner.pskIdentity:"",(Owner.isClient&&Owner.currentSession.IsTls12())?Owner.signatureHashList:"",OcspErrors,Messages,CheckRequested,Owner.cdo).GetAwaiter();
              if (!statusAwaiter.IsCompleted)
              {
                State=num=0;
                StatusAwaiter=statusAwaiter;
                ValidateServerCertificate stateMachine=this;
                Builder.AwaitUnsafeOnCompleted<TaskAwaiter<uint>,ValidateServerCertificate>(ref statusAwaiter,ref stateMachine);
                return;
              }
            }
            Status=statusAwaiter.GetResult();
            StatusCode=Status;
            // The success line is logged only when a check was requested and the status equals
            // HostNameMatcher.Ok.
            if (CheckRequested!=0&&StatusCode==HostNameMatcher.Ok)
            {
              Owner.Ty("OCSP/CRL check OK.");
            }
            if (!StringUtil.IsNullOrEmpty(OcspErrors[0]))
            {
              Owner.a(280,OcspErrors[0]);
            }
            // Status 280 ends validation immediately, before the accept callback gets a chance to
            // override it.
            if (StatusCode==280)
            {
              Owner.Ty(Messages[0]);
              throw new MailException(280,Messages[0]);
            }
            Side=(Owner.isClient?"Server":"Client");
            // Any other non-Ok status is logged and reported through Owner.a, but validation
            // continues. The callback below still decides the outcome.
            if (StatusCode!=HostNameMatcher.Ok)
            {
              ErrorMessage="Error verifying "+Side+" certificate: "+StringUtil.ToHexString(StatusCode,4,true)+" "+Messages[0];
              Owner.Ty(ErrorMessage);
              Owner.a(280,ErrorMessage);
              ErrorMessage=null;
            }
            Accepted=false;
            // The callback receives the PEM chain after StringUtil.Pd, the context, the numeric
            // status and the first message. K is used on the client side and F on the server side.
            Accepted=(Owner.isClient?Owner.K(StringUtil.Pd(PemChain),Context,StatusCode,Messages[0]):Owner.F(StringUtil.Pd(PemChain),Context,StatusCode,Messages[0]));
            rejected=!Accepted;
            if (rejected)
            {
              awaiter=Owner.SendRecords(2,46).GetAwaiter();
              if (!awaiter.IsCompleted)
              {
                State=num=1;
                Awaiter=awaiter;
                ValidateServerCertificate stateMachine=this;
                Builder.AwaitUnsafeOnCompleted<TaskAwaiter,ValidateServerCertificate>(ref awaiter,ref stateMachine);
                return;
              }
            }
          }
          if (rejected)
          {
            awaiter.GetResult();
            Owner.Ty(Side+" certificate validation failed. Aborting connection...");
            throw new MailException(280,Side+" certificate validation failed. Connection aborted.");
          }
          // A normal return is reached only when Accepted is true, because rejection always
          // throws. The task result is therefore true whenever it completes without an exception.
          result=Accepted;
        }
        catch(Exception exception)
        {
          State=-2;
          OcspErrors=null;
          Messages=null;
          CertificateChain=null;
          PemChain=null;
          Side=null;
          Builder.SetException(exception);
          return;
        }
        State=-2;
        OcspErrors=null;
        Messages=null;
        CertificateChain=null;
        PemChain=null;
        Side=null;
        Builder.SetResult(result);
      }
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine){
      }
    }
    /// <summary>
    /// Checks the peer's signature over img, ServerRandom and ServerParams. On failure it awaits
    /// SendRecords(1, 40) and then throws error 276.
    /// </summary>
    private sealed class VerifyKeyExchangeSignature:IAsyncStateMachine{
      public int State;
      public AsyncTaskMethodBuilder Builder;
      public byte[] ServerParams;
      public MessageBuffer Writer;
      public string SignatureAlgorithm;
      public bool IsClient;
      public ClientHandshake Owner;
      private byte[] Digest;
      private HashAlgorithm Hasher;
      private byte[] SignatureSeed;
      private bool verified;
      private TaskAwaiter<bool> VerifyAwaiter;
      private TaskAwaiter Awaiter;
      void IAsyncStateMachine.MoveNext(){
        int num=State;
        try
        {
          TaskAwaiter awaiter=default(TaskAwaiter);
          bool failed;
          if (num==1)
          {
            awaiter=Awaiter;
            Awaiter=default(TaskAwaiter);
            State=num=-1;
            failed=true;
          }
          else
          {
            TaskAwaiter<bool> verifyAwaiter;
            if (num==0)
            {
              verifyAwaiter=VerifyAwaiter;
              VerifyAwaiter=default(TaskAwaiter<bool>);
              State=num=-1;
            }
            else
            {
              // The three byte arrays are concatenated in this order and hashed with the
              // HashAlgorithm that TE returns for SignatureAlgorithm. Changing the order changes
              // the digest being checked.
              Digest=HostNameMatcher.Concat(Owner.currentSession.img,Owner.currentSession.ServerRandom,ServerParams);
              Hasher=Owner.TE(SignatureAlgorithm);
              Digest=Hasher.ComputeHash(Digest);
              // Writer is read here, not written: a 16-bit length is read first and then exactly
              // that many signature bytes.
              SignatureSeed=Writer.ReadBytes(Writer.ReadUInt16());
              verifyAwaiter=Owner.currentSession.CheckSignatureAsync(Digest,SignatureSeed,SignatureAlgorithm,IsClient).GetAwaiter();
              if (!verifyAwaiter.IsCompleted)
              {
                State=num=0;
                VerifyAwaiter=verifyAwaiter;
                VerifyKeyExchangeSignature stateMachine=this;
                Builder.AwaitUnsafeOnCompleted<TaskAwaiter<bool>,VerifyKeyExchangeSignature>(ref verifyAwaiter,ref stateMachine);
                return;
              }
            }
            verified=verifyAwaiter.GetResult();
            failed=!verified;
            if (failed)
            {
              awaiter=Owner.SendRecords(1,40).GetAwaiter();
              if (!awaiter.IsCompleted)
              {
                State=num=1;
                Awaiter=awaiter;
                VerifyKeyExchangeSignature stateMachine=this;
                Builder.AwaitUnsafeOnCompleted<TaskAwaiter,VerifyKeyExchangeSignature>(ref awaiter,ref stateMachine);
                return;
              }
            }
          }
          // The exception is thrown only after the SendRecords task has completed, so it is raised
          // after that send has finished.
          if (failed)
          {
            awaiter.GetResult();
            throw new MailException(276,"Failed to verify key exchange signature");
          }
        }
        catch(Exception exception)
        {
          State=-2;
          Digest=null;
          Hasher=null;
          SignatureSeed=null;
          Builder.SetException(exception);
          return;
        }
        State=-2;
        Digest=null;
        Hasher=null;
        SignatureSeed=null;
        Builder.SetResult();
      }
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine){
      }
    }
    /// <summary>
    /// Concatenates img, ServerRandom and Input, hashes them with TE(HashName), and returns the
    /// bytes from SignDataAsync. The result is therefore the signature itself, not the hash.
    /// </summary>
    private sealed class ComputeSignatureHash:IAsyncStateMachine{
      public int State;
      public AsyncTaskMethodBuilder<byte[]> Builder;
      public byte[] Input;
      public string HashName;
      public ClientHandshake Owner;
      private byte[] Buffer;
      private byte[] Result;
      private TaskAwaiter<byte[]> HashAwaiter;
      void IAsyncStateMachine.MoveNext(){
        int num=State;
        byte[] result;
        try
        {
          TaskAwaiter<byte[]> awaiter;
          if (num!=0)
          {
            Buffer=HostNameMatcher.Concat(Owner.currentSession.img,Owner.currentSession.ServerRandom,Input);
            // Buffer is replaced by its own hash, so only the digest is passed to SignDataAsync.
            Buffer=Owner.TE(HashName).ComputeHash(Buffer);
            awaiter=Owner.currentSession.SignDataAsync(Buffer).GetAwaiter();
            if (!awaiter.IsCompleted)
            {
              State=num=0;
              HashAwaiter=awaiter;
              ComputeSignatureHash stateMachine=this;
              Builder.AwaitUnsafeOnCompleted<TaskAwaiter<byte[]>,ComputeSignatureHash>(ref awaiter,ref stateMachine);
              return;
            }
          }
          else
          {
            awaiter=HashAwaiter;
            HashAwaiter=default(TaskAwaiter<byte[]>);
            State=num=-1;
          }
          Result=awaiter.GetResult();
          result=Result;
        }
        catch(Exception exception)
        {
          State=-2;
          Buffer=null;
          Builder.SetException(exception);
          return;
        }
        State=-2;
        // Only Buffer is cleared. Result keeps its reference, since it is the value being
        // returned.
        Buffer=null;
        Builder.SetResult(result);
      }
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine){
      }
    }
    /// <summary>
    /// Picks the highest enabled protocol value that does not exceed the requested Version. If none
    /// fits, it awaits SendRecords(2, 40) and throws error 276, naming the lowest enabled version.
    /// </summary>
    private sealed class NegotiateVersion:IAsyncStateMachine{
      public int State;
      public AsyncTaskMethodBuilder<short> Builder;
      public short Version;
      public ClientHandshake Owner;
      private TaskAwaiter Awaiter;
      void IAsyncStateMachine.MoveNext(){
        int num=State;
        short result=0;
        try
        {
          TaskAwaiter awaiter=default(TaskAwaiter);
          bool rejected=false;
          if (num!=0)
          {
            // Values below 768 are rejected with error 278 before any enabled-version checks or
            // records are sent.
            if (Version<768)
            {
              throw new MailException(278,"SSL 2.0 not supported");
            }
            // The checks run from 771 down to 768, and the first match wins. For a request of 772
            // with r() and D() false but G() true, the result is 770. For a request of 769 with
            // only V() true, the result is 768.
            if ((Owner.r()||Owner.D())&&Version>=771)
            {
              result=771;
            }
            else if (Owner.G()&&Version>=770)
            {
              result=770;
            }
            else if (Owner.o()&&Version>=769)
            {
              result=769;
            }
            else if (Owner.V()&&Version>=768)
            {
              result=768;
            }
            else
            {
              awaiter=Owner.SendRecords(2,40).GetAwaiter();
              if (!awaiter.IsCompleted)
              {
                State=num=0;
                Awaiter=awaiter;
                NegotiateVersion stateMachine=this;
                Builder.AwaitUnsafeOnCompleted<TaskAwaiter,NegotiateVersion>(ref awaiter,ref stateMachine);
                return;
              }
              // If SendRecords completes synchronously, rejected is set here. That leads to the
              // same throw that the resume branch for state 0 reaches.
              rejected=true;
            }
          }
          else
          {
            awaiter=Awaiter;
            Awaiter=default(TaskAwaiter);
            State=num=-1;
            rejected=true;
          }
          if (rejected)
          {
            awaiter.GetResult();
            // The message reports the requested version together with Owner.GetMinVersion(), so
            // both values appear in the error.
            throw new MailException(276,"Client wants "+Owner.GetVersionName(Version)+" protocol, but the lowest enabled protocol is "+Owner.GetVersionName(Owner.GetMinVersion()));
          }
        }
        catch(Exception exception)
        {
          State=-2;
          Builder.SetException(exception);
          return;
        }
        State=-2;
        Builder.SetResult(result);
      }
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine){
      }
    }
  }
}
