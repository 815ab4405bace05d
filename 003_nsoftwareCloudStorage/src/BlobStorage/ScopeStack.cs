using BlobStorage;

namespace BlobStorage
{
	internal sealed class ScopeStack
	{
		private ObjectList2 stateList = new ObjectList2(); // Arraylist
		// data members
		private WriterScope headGuy = null;
		private int defaultState = 0; // 0 = start

		// functions
		public void Push(int type)
		{
			// type should be object (0) or array (1)
			if (type == 0 || type == 1)
			{
				stateList.Add(new WriterScope(type));
				this.headGuy = (WriterScope)stateList[stateList.Count - 1];
			}
		}

		// remove the most recently added scope
		public void Pop()
		{
			if (stateList.Count > 0)
			{
				stateList.RemoveAt(stateList.Count - 1);
				this.headGuy = stateList.Count > 0 ? (WriterScope)stateList[stateList.Count - 1] : null;
				// no scope left open: the document is done
				if (this.headGuy == null) defaultState = 4;  // 4 = CONTEXT_DONE
			}
		}

		public void Increment()
		{
			this.headGuy.Count++;
		}

		public int CountInScope()
		{
			return this.headGuy.Count;
		}

		public int Depth()
		{
			return stateList.Count;
		}

		public bool HasScope()
		{
			return this.headGuy != null;
		}

		public void ClearScopes()
		{
			stateList.Clear();
			this.headGuy = null;
			defaultState = 0; // start
		}

		public int CurrentState()
		{
			if (this.headGuy == null)
				return defaultState;
			else
				return this.headGuy.State;
		}

		public void SetState(int context)
		{
			if (this.headGuy != null)
				this.headGuy.State = context;
			else
				defaultState = context;
		}

		// --- StreamProcessor's names for the same operations ---
		public void Clear()
		{
			ClearScopes();
		}

		public void CountItem()
		{
			Increment();
		}

		public int ItemCount()
		{
			return CountInScope();
		}

		// nothing written yet
		public bool IsIdle()
		{
			return this.headGuy == null && defaultState == 0;
		}
	}
}
