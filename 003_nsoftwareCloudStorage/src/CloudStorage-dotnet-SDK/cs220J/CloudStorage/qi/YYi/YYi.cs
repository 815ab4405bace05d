/*
 * Resolves slash-separated paths to item ids using a cache of two parallel lists, reseeded on each
 * reset with the root id read through n. On a miss, ResolvePath recurses to the parent. It then
 * lists the parent's children page by page through WJ, filtered by the query 'id' in parents, and
 * caches every child. Public methods resolve a path, pass the id to inherited calls, and then add
 * or remove cache entries to match. Events raised through NE are forwarded to an optional YYm
 * target.
 */
#pragma warning disable 1591

namespace cs220J
{
	internal sealed class YYi : Yph
	{
		private YYm eventTarget;
		/// <summary>
		/// Set true only while V resolves its path; the finally block resets it even when
		/// resolution throws.
		/// </summary>
		public bool B;

		/// <summary>
		/// Parallel lists: an id sits at the same index as its path, so additions and removals
		/// always touch both.
		/// </summary>
		private XOK cachedIds = new XOK();
		private XOK cachedPaths = new XOK();

		public YYi(object owner, object context, YYm target) : base(owner, context)
		{
			eventTarget = target;
			this.B = false;
		}

		override protected internal void NE(XOU ac)
		{
			// With no target, the event is dropped.
			if (eventTarget != null)
				eventTarget.S(ac);
		}

		private void ResetCache()
		{
			cachedIds.W();
			cachedPaths.W();
			YpB root = new YpB();

			// The root id is not fixed: it is read with n("root", "id", ...) after both lists are
			// cleared, on every reset.
			n("root", "id", root);
			cachedIds.i(root.U());
			cachedPaths.i("/");
		}

		private void AddToCache(string path, string id)
		{
			if (cachedPaths.M(path) < 0)
			{
				cachedPaths.i(path);
				cachedIds.i(id);
			}

		}

		private void RemoveFromCache(string path, bool recursive)
		{
			// After a removal, index-- re-tests the entry that shifted down into this slot. With
			// "/", "/a", "/a/b", removing index 1 moves "/a/b" to index 1, which is checked next.
			if (recursive)
			{
				XOs cachedPath = new XOs();

				for (int index = 0; index < cachedPaths.b(); index++)
				{
					cachedPath.p(cachedPaths.p(index));
					if (cachedPath.bW(path))
					{
						cachedPaths.n(index);
						cachedIds.n(index);
						index--;
					}
				}
			}
			else
			{
				int index = cachedPaths.M(path);
				if (index > -1)
				{
					cachedPaths.n(index);
					cachedIds.n(index);
				}
			}

		}

		private void LookupCache(string path, XOs id)
		{
			// An empty path means the root.
			if (((XOh)this).X(path) == 0)
				path = "/";

			int index = cachedPaths.M(path);
			if (index > -1)
			{
				id.p(cachedIds.p(index));
			}

		}

		private void ResolvePath(string path, XOs id, bool reset)
		{
			if (reset || cachedPaths.b() == 0)
			{
				this.ResetCache();
			}

			this.LookupCache(path, id);
			// A miss resolves the parent first, recursing to the cached root. The shared buffer
			// holds the parent's id until a match replaces it.
			if (id.V() == 0)
			{
				XOs parentPath = new XOs();
				XOs fileName = new XOs();
				XOs childPath = new XOs();

				Xzq.U(path, parentPath, fileName, false);
				this.ResolvePath(parentPath.f(), id, false);
				if (id.V() > 0)
				{
					XOs query = new XOs();

					// The filter is built after V() is cleared and set as "q"; a parent id P gives
					// 'P' in parents.
					this.V().Clear();
					query.d('\'');
					query.b(id.f());
					query.b("' in parents");
					W("q", query.f());
					bool found = false;
					do
					{
						// WJ fetches a page whose entries come from G(), and each is cached. The
						// break leaves only the foreach; the do loop runs while X(p()) is
						// non-zero, so later pages are still fetched and cached after a match.
						this.WJ();

						foreach (object entry in G())
						{
							YpB item = (YpB)entry;
							childPath.p(parentPath.f());
							childPath.d('/');
							childPath.b(item.a());
							this.AddToCache(childPath.f(), item.U());
							if (childPath.bb(path))
							{
								id.p(item.U());
								found = true;
								break;
							}

						}
					} while (((XOh)this).X(this.p()) > 0);

					if (!found)
					{

						// The buffer holding the parent's id is reset before the 604 error
						// carrying the path is thrown.
						id.d();

						XOs message = new XOs();

						message.p("File not found: ");
						message.b(path);

						throw new XOr(604, message.f());
					}

				}
			}

		}

		public void f(string path)
		{
			XOs id = new XOs();

			this.ResolvePath(path, id, false);
			if (id.V() > 0)
			{
				// Only this exact path leaves the cache; cached descendants stay.
				pg(id.f());
				RemoveFromCache(path, false);
			}

		}

		public void X(string path)
		{
			XOs id = new XOs();

			this.ResolvePath(path, id, false);
			if (id.V() > 0)
			{
				// Passes the id to k with an empty second argument; the cache is unchanged.
				k(id.f(), "");
			}

		}

		public bool d(string path)
		{
			XOs id = new XOs();

			// Every XOr from resolution is swallowed, so a missing path gives false instead of an
			// exception.
			try
			{
				this.ResolvePath(path, id, false);
			}
			catch (XOr)
			{
			}

			return id.V() > 0;
		}

		public void V(string path)
		{
			XOs id = new XOs();

			try
			{
				this.B = true;
				this.ResolvePath(path, id, false);
			}
			finally
			{
				this.B = false;
			}
			// Repeats ResolvePath's listing: the same 'id' in parents query, with WJ called until
			// X(p()) is 0.
			if (id.V() > 0)
			{
				XOs query = new XOs();

				V().Clear();
				query.d('\'');
				query.b(id.f());
				query.b("' in parents");
				W("q", query.f());
				do
				{
					this.WJ();
				} while (((XOh)this).X(this.p()) > 0);
			}

		}

		public void b(string parentPath, string folderName)
		{
			XOs parentId = new XOs();

			this.ResolvePath(parentPath, parentId, false);
			if (parentId.V() > 0)
			{
				string newId;
				YpB folder = new YpB();
				XOs folderPath = new XOs();

				// The new id from Q is read back into folder, and the cache key uses folder.a(),
				// not folderName.
				newId = this.Q(folderName, parentId.f());
				this.n(newId, "*", folder);
				folderPath.p(parentPath);
				folderPath.d('/');
				folderPath.b(folder.a());
				AddToCache(folderPath.f(), folder.U());
			}

		}

		public void p(string path)
		{
			XOs id = new XOs();

			this.ResolvePath(path, id, false);
			if (id.V() > 0)
			{
				pg(id.f());
				// Every cached entry matching path through bW is removed.
				RemoveFromCache(path, true);
			}

		}

		public void d(string path, string newName)
		{
			XOs id = new XOs();

			this.ResolvePath(path, id, false);
			if (id.V() > 0)
			{
				YpB item = new YpB();
				XOs parentPath = new XOs();
				XOs fileName = new XOs();

				this.n(id.f(), "*", item);
				item.b(newName);
				this.G().Clear();
				this.G().Add(item);
				pF(item.U());
				// The new key is the old parent plus the name read back from item after
				// b(newName). Entries cached beneath the old path keep their old keys.
				RemoveFromCache(path, false);
				Xzq.U(path, parentPath, fileName, false);
				parentPath.d('/');
				parentPath.b(item.a());
				AddToCache(parentPath.f(), item.U());
			}

		}

		public void M(string parentPath, string fileName)
		{
			XOs parentId = new XOs();

			this.ResolvePath(parentPath, parentId, false);
			if (parentId.V() > 0)
			{
				string newId;
				YpB parent = new YpB();
				YpB uploaded = new YpB();
				XOs filePath = new XOs();

				// The parent is passed through G(): the list is cleared, given one entry carrying
				// the parent id via JU, then cleared again after f returns the new id.
				this.G().Clear();
				parent.JU(parentId.f());
				this.G().Add(parent);
				newId = this.f(fileName, "");
				this.G().Clear();
				this.n(newId, "*", uploaded);
				// The key uses the name read back into uploaded, not fileName.
				filePath.p(parentPath);
				filePath.d('/');
				filePath.b(uploaded.a());
				AddToCache(filePath.f(), uploaded.U());
			}

		}
	}

}
