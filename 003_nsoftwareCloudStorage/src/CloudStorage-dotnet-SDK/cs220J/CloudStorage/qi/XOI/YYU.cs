/*
 * Maps slash-separated paths to item ids and keeps each path and id it learns in two parallel
 * lists, seeded with the root. Every public method first calls ResolvePath. ResolvePath recurses
 * to the nearest cached ancestor, then pages through that ancestor's listing with cb and caches
 * every child until the requested path matches. If no child matches, it throws a 604 "File not
 * found" error. The resolved id then goes to inherited calls, and the cache is updated to follow
 * deletes, renames and new folders and files.
 */
#pragma warning disable 1591

namespace cs220J
{
	internal sealed class YYU : YXK
	{
		/// <summary>
		/// Set true only while U resolves its path, and reset in a finally block so an exception
		/// during resolution cannot leave it set.
		/// </summary>
		public bool qkr;

		/// <summary>
		/// cachedIds and cachedPaths are parallel lists: an id sits at the same index as its path,
		/// so every add or remove must touch both.
		/// </summary>
		private XOK cachedIds = new XOK();
		private XOK cachedPaths = new XOK();

		public YYU(object owner, object context) : base(owner, context)
		{
			qkr = false;
		}

		private void ResetCache()
		{
			cachedPaths.W();
			cachedIds.W();
			// Seeding the root gives recursive resolution a cache hit to stop at; "/" maps to the
			// fixed id "d:0".
			cachedPaths.i("/");
			cachedIds.i("d:0");
		}

		private void AddToCache(string path, string id)
		{
			// When the path is already found in the cache, nothing is added and the first id
			// recorded for it is kept.
			if (cachedPaths.M(path) < 0)
			{
				cachedPaths.i(path);
				cachedIds.i(id);
			}
		}

		private void RemoveFromCache(string path, bool recursive)
		{
			if (recursive)
			{
				XOs cachedPath = new XOs();

				for (int index = 0; index < cachedPaths.b(); index++)
				{
					cachedPath.p(cachedPaths.p(index));
					// After a removal the next entry shifts into this index, so index-- makes the
					// loop test it instead of skipping it. With "/", "/a", "/a/b", removing index
					// 1 moves "/a/b" to index 1, which is checked next.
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
			// An empty path is treated as the root.
			if (this.X(path) == 0)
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
			// On a miss the parent is resolved first, recursing up to the seeded root. The same id
			// buffer receives the parent's id, which a match then overwrites with the child's.
			if (id.V() == 0)
			{
				XOs parentPath = new XOs();
				XOs fileName = new XOs();
				XOs childPath = new XOs();
				Xzq.U(path, parentPath, fileName, false);
				ResolvePath(parentPath.f(), id, false);
				if (id.V() > 0)
				{
					bool found = false;
					do
					{
						// Each pass lists one page of the parent by its id and caches every entry
						// it sees, so siblings resolve later without another listing. Paging stops
						// on a match or once X(l()) is 0.
						cb(id.f());

						foreach (object entry in Xf())
						{
							YXi item = (YXi)entry;
							childPath.p(parentPath.f());
							childPath.d('/');
							childPath.b(item.bu());
							AddToCache(childPath.f(), item.M());
							if (childPath.bb(path))
							{
								id.p(item.M());
								found = true;
								break;
							}

						}
					} while (!found && this.X(this.l()) > 0);
					if (found) base.Q("");

					if (!found)
					{

						// No page held the path, so the buffer holding the parent's id is reset
						// before the 604 error carrying the path is thrown.
						id.d();

						XOs message = new XOs();

						message.p("File not found: ");
						message.b(path);

						throw new XOr(604, message.f());
					}

				}
			}
		}

		/// <summary>
		/// Passes the id to cc and drops only this exact path from the cache; cached descendants
		/// stay.
		/// </summary>
		public void i(string path)
		{
			XOs id = new XOs();

			ResolvePath(path, id, false);
			if (id.V() > 0)
			{
				cc(id.f());
				this.RemoveFromCache(path, false);
			}

		}

		/// <summary>
		/// Hands the id to cW and leaves the cache unchanged.
		/// </summary>
		public void W(string path)
		{
			XOs id = new XOs();

			ResolvePath(path, id, false);
			if (id.V() > 0)
			{
				cW(id.f());
			}

		}

		public bool Q(string path)
		{
			XOs id = new XOs();

			try
			{
				ResolvePath(path, id, false);
			}
			catch (XOr error)
			{
				// The error is swallowed only when X(Mp()) is non-zero and e gives 0 against "404"
				// or "200"; the result then depends on whether id was left non-empty.
				if (this.X(Mp()) == 0 || (e(this.pn(Mp()), "404") != 0 && e(this.pn(Mp()), "200") != 0))
				{
					throw error;
				}

			}

			return id.V() > 0;
		}

		public void U(string path)
		{
			XOs id = new XOs();

			try
			{
				this.qkr = true;
				ResolvePath(path, id, false);
			}
			finally
			{
				this.qkr = false;
			}
			// Uses the same paging as ResolvePath: cb runs on the id until X(l()) reaches 0.
			if (id.V() > 0)
			{
				do
				{
					cb(id.f());
				} while (this.X(this.l()) > 0);
			}

		}

		public void V(string parentPath, string folderName)
		{
			XOs parentId = new XOs();

			ResolvePath(parentPath, parentId, false);
			if (parentId.V() > 0)
			{
				string newId;
				YXi folder = new YXi();
				XOs folderPath = new XOs();

				// The cache key uses the name read back into folder by l, not folderName.
				newId = this.X(folderName, parentId.f());
				this.l(newId, folder);
				folderPath.p(parentPath);
				folderPath.d('/');
				folderPath.b(folder.bu());
				AddToCache(folderPath.f(), folder.M());
			}

		}

		public void k(string path)
		{
			XOs id = new XOs();

			ResolvePath(path, id, false);
			if (id.V() > 0)
			{
				cc(id.f());
				// Unlike i, every cached entry matching path through bW is removed.
				this.RemoveFromCache(path, true);
			}

		}

		public void p(string path, string newName)
		{
			XOs id = new XOs();

			ResolvePath(path, id, false);
			if (id.V() > 0)
			{
				YXi item = new YXi();
				XOs parentPath = new XOs();
				XOs fileName = new XOs();

				this.l(id.f(), item);
				item.k(newName);
				this.Xf().Clear();
				this.Xf().Add(item);
				ct(item.M());
				// The old key is dropped and the new key is the old parent plus the name read back
				// from item after k(newName). Entries cached beneath the old path keep their old
				// keys.
				this.RemoveFromCache(path, false);
				Xzq.U(path, parentPath, fileName, false);
				parentPath.d('/');
				parentPath.b(item.bu());
				AddToCache(parentPath.f(), item.M());
			}

		}

		public void i(string parentPath, string fileName)
		{
			XOs parentId = new XOs();

			ResolvePath(parentPath, parentId, false);
			if (parentId.V() > 0)
			{
				string newId;
				XOs filePath = new XOs();

				newId = base.V(fileName, parentId.f());
				filePath.p(parentPath);
				filePath.b("/");
				filePath.b(fileName);
				// Unlike V, the key uses fileName as passed, paired with the id returned by
				// base.V.
				AddToCache(filePath.f(), newId);
			}

		}

		public void e(string path)
		{
			XOs id = new XOs();

			ResolvePath(path, id, false);
			if (id.V() > 0)
			{
				YXi item = new YXi();

				// The loaded item becomes the only entry in Xf before ct is called with the id;
				// the cache is unchanged.
				this.l(id.f(), item);
				Xf().Clear();
				Xf().Add(item);
				this.ct(id.f());
			}

		}
	}

}
