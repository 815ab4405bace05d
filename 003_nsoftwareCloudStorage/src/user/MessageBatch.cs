using System;


namespace BlobStorage
{
	internal sealed class MessageBatch {

		private AuthClient owner = null;

		private object syncRoot = null;

		private int pending = 0;

		private ObjectList connectionIds = new ObjectList();
		private ObjectList requests = new ObjectList();

		internal async System.Threading.Tasks.Task FlushAsync() {
			int state = this.pending;
			this.pending = 0;
			if (state == 1) {
				for (int i = 0; i < this.requests.Count; i++) {
					await this.owner.SendRequestAsync(this.connectionIds[i].ToString(), this.requests[i].ToString());
				}
				this.requests.Clear();
				this.connectionIds.Clear();
			}
			ThreadUtil.u(this.syncRoot);
		}

		internal bool IsEmpty() {
			return this.pending == 0;
		}

		internal void Add(string c, string d) {
			this.pending = 1;
			this.connectionIds.Add(c);
			this.requests.Add(d);
		}

		internal MessageBatch(AuthClient c, object d) {
			this.owner = c;
			this.syncRoot = d;
		}
	}
}
