using System;

using System.Net.Sockets;


namespace BlobStorage
{
	internal sealed class HttpSession : SessionBase { 

		private AuthClient owner = null;

		private bool enabled = false;

		private TextBuffer3 requestBuffer = new TextBuffer3();

		public HttpSession(AuthClient client, object context) : base(client, context) {
			owner = client;
			SetConnectPending(true);
			SetBufferSize(65536);
		}


		public void SetEnabled(bool value) {
			this.enabled = value;
		}


		public bool IsEnabled() {
			return this.enabled;
		}

		public async System.Threading.Tasks.Task ConnectAsync(string path, int port) {
			await this.LoadAsync();
			this.ResetSession();
			if (!StringUtil.IsNullOrEmpty(path)) {
				this.SetLocalHost(path);
			}
			this.SetUseAnyAddressFallback(true);
			await this.StartListeningAsync(true);
			await this.SetAcceptingAsync(true);
		}

		public async System.Threading.Tasks.Task LoadAsync() {
			this.enabled = false;
			await this.SetAcceptingAsync(false);
			await this.ConnectInternalAsync(false, false);
			while (!this.IsClosed()) {
				await this.owner.WaitForTimeoutAsync();
				await this.PollAsync(20);
			}
			await this.StartListeningAsync(false);
		}

		protected internal override async System.Threading.Tasks.Task ReceiveAsync(string path, byte[] data, bool keepAlive) {
			if (!(this.enabled && data.Length != 0)) {
				return;
			}
			this.requestBuffer.Append(ByteSlicer.GetDefaultString(data));
			if (!keepAlive) {
				return;
			}
			if (this.requestBuffer.TT("GET ")) {
				if (!(this.requestBuffer.H() > 5 && this.requestBuffer.T().IndexOf(" ", 5, StringComparison.Ordinal) >= 0)) {
					return;
				}
				this.requestBuffer.L(4, this.requestBuffer.TP(" "));
				await this.owner.SendRequestAsync(path, this.requestBuffer.T());
			}
			this.requestBuffer.L();
		}

		protected internal override bool CanReceive() {
			return true;
		}

		protected internal override void AllowAll(string host, int port, bool[] accept) {
			accept[0] = true;
		}
	}
}
