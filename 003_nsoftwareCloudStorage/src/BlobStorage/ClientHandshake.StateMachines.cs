using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace BlobStorage
{
	// The state machines of the handshake's messages (the [AsyncStateMachine] members of
	// Internal/ClientHandshake.cs): each runs the message's work, as its member's callers ask, and completes
	// the member's task with its outcome.
	internal sealed partial class ClientHandshake
	{
		// the server asks the client for another key share (HelloRetryRequest) (ProcessPendingRecords)
		private struct HelloRetryRequestMachine : IAsyncStateMachine
		{
			public int state;
			public AsyncTaskMethodBuilder builder;
			public ClientHandshake owner;
			public TlsContext connectionState;
			public int hrrGroup;
			public int selectedCipherSuite;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (state != 0)
					{
						awaiter = owner.SendHelloRetryRequestAsync(connectionState, hrrGroup, selectedCipherSuite).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							state = 0;
							builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					state = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					state = -2;
					builder.SetException(e);
					return;
				}
				builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}
		}

		// one handshake message (ReadHandshakeMessage)
		private struct ReadHandshakeMessageState : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Client;
			public MessageBuffer Reader;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Client.ProcessHandshakeMessage(Reader).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// the server's flight after the ClientHello (ProcessAlert)
		private struct ClientFinishedFlow : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Handshake;
			public HttpProxySettings Context;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Handshake.RunClientFinishedFlowAsync(Context).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// ServerHello (ReadExtensions)
		private struct ReadExtensionsState : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Handshake;
			public MessageBuffer Reader;
			public int Remaining;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Handshake.ReadServerHelloAsync(Reader, Remaining).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// Certificate (ReceiveMessage)
		private struct CertificateStateMachine : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Owner;
			public MessageBuffer Reader;
			public int Remaining;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Owner.ProcessCertificate(Reader, Remaining).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// CertificateVerify (ReadCertificate)
		private struct CertificateVerifyStateMachine : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Owner;
			public MessageBuffer Reader;
			public int Phase;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Owner.ProcessCertificateVerify(Reader, Phase).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// ServerKeyExchange (ReadFinished)
		private struct ReadFinishedState : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Owner;
			public MessageBuffer Reader;
			public int messageLength;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Owner.ProcessServerKeyExchange(Reader, messageLength).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// TLS 1.3 CertificateRequest (ReadClientHello)
		private struct CertificateRequestStateMachine : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Owner;
			public MessageBuffer Reader;
			public int Y;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Owner.ProcessCertificateRequest13(Reader, Y).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// TLS 1.2 CertificateRequest (ReadKeyUpdate)
		private struct CertificateRequestV12StateMachine : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Owner;
			public MessageBuffer Reader;
			public int Phase;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Owner.ProcessCertificateRequest12(Reader, Phase).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// the Diffie-Hellman ServerKeyExchange (ReadServerKeyExchange)
		private struct DhKeyExchangeStateMachine : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Owner;
			public MessageBuffer Reader;
			public int Phase;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Owner.ReadCertificateRequest(Reader, Phase).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// ServerHelloDone and the client's flight (SendAlert)
		private struct SendAlertState : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder builder;
			public ClientHandshake owner;
			public int flightIndex;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = owner.ProcessServerHelloDone(flightIndex).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					builder.SetException(e);
					return;
				}
				builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}
		}

		// Finished (ReadChangeCipherSpec)
		private struct FinishedReceiver : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder builder;
			public ClientHandshake owner;
			public MessageBuffer message;
			public int verifyDataLength;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = owner.ReceiveFinished(message, verifyDataLength).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					builder.SetException(e);
					return;
				}
				builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}
		}

		// ClientKeyExchange (server) (ReadApplicationData)
		private struct ClientKeyExchangeSender : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder builder;
			public ClientHandshake owner;
			public MessageBuffer message;
			public int exchangeMode;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = owner.ReadClientKeyExchange(message, exchangeMode).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					builder.SetException(e);
					return;
				}
				builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}
		}

		// the end of the handshake: the negotiated parameters (ReadSessionTicket)
		private struct NegotiatedParamsReporter : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder builder;
			public ClientHandshake owner;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = owner.ReportNegotiatedParameters().GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					builder.SetException(e);
					return;
				}
				builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}
		}

		// the SSL 2 ClientHello (ReadClientFinished)
		private struct ReadClientFinishedState : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder builder;
			public ClientHandshake owner;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = owner.SendSsl2ClientHello().GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					builder.SetException(e);
					return;
				}
				builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}
		}

		// the ClientHello (WriteServerHello)
		private struct ClientHelloSender : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder builder;
			public ClientHandshake owner;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = owner.SendClientHello().GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					builder.SetException(e);
					return;
				}
				builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}
		}

		// the ServerHello (SendFinished)
		private struct SendFinishedState : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder builder;
			public ClientHandshake owner;
			public TlsContext serverHello;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = owner.SendServerHello(serverHello).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					builder.SetException(e);
					return;
				}
				builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}
		}

		// ServerHelloDone (ReadHandshake)
		private struct PendingFlightSender : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Owner;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Owner.SendServerHelloDoneAsync().GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// the TLS 1.2 CertificateRequest (ReadAlert)
		private struct ReadAlertState : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Owner;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Owner.SendCertificateRequestAsync().GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// the TLS 1.3 CertificateRequest (WriteChangeCipherSpec)
		private struct SendDistinguishedNamesAsync : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Owner;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Owner.SendTls13CertificateRequestAsync().GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// ChangeCipherSpec (ReadServerDone)
		private struct ReadServerDoneState : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Owner;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Owner.SendChangeCipherSpecAsync().GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// Finished (SendCertificate)
		private struct SendCertificateState : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Owner;
			public TlsContext keyContext;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Owner.SendFinishedAsync(keyContext).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// an alert (level, description) (SendRecords)
		private struct SendRecordAsync : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Owner;
			public int firstValue;
			public int secondValue;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Owner.SendAlertAsync(firstValue, secondValue).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// the local Certificate (DrainPending)
		private struct DrainPendingState : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Owner;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Owner.SendCertificateAsync().GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// the ServerKeyExchange of the cipher suite's key exchange (ReadVerifyData)
		private struct ReadVerifyDataState : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Owner;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Owner.SendServerKeyExchangeAsync().GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// the RSA ServerKeyExchange (ProcessHeartbeat)
		private struct ProcessHeartbeatState : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Owner;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Owner.SendRsaServerKeyExchangeAsync().GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// the Diffie-Hellman ServerKeyExchange (ReadEarlyData)
		private struct ReadEarlyDataState : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Owner;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Owner.SendDhServerKeyExchangeAsync().GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// the elliptic-curve Diffie-Hellman ServerKeyExchange (ReadKeyShare)
		private struct ReadKeyShareState : IAsyncStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Owner;
			private TaskAwaiter awaiter;

			public void MoveNext()
			{
				try
				{
					if (State != 0)
					{
						awaiter = Owner.SendEcdhServerKeyExchangeAsync().GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = 0;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					State = -2;
					awaiter.GetResult();
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				Builder.SetResult();
			}

			public void SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		// the fields of the ClientKeyExchange flight's state machine (its MoveNext is in the CSharpSmb piece)
		private sealed partial class ReadServerFlight
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ClientHandshake Owner;
			private TaskAwaiter Awaiter;
			private int Flight;
		}
	}
}
