/*
 * Keeps a stack of Xna lists where pushed scopes stay unallocated until something is added to
 * them. PushScope only counts pending empty scopes, Add turns them into null slots plus a real
 * list, PopScope unwinds either, and Find searches from the newest list back to the oldest.
 */
using System;
using System.Collections.Generic;

namespace cs220J
{
    internal sealed class NamespaceScopeStack
    {
        private IList<Xna> currentScope;
        private IList<IList<Xna>> scopes = new List<IList<Xna>>();
        private int emptyScopes = 0;

        public NamespaceScopeStack() { }

        public IList<Xna> GetCurrentScope() { return this.currentScope; }

        public void Clear() { scopes.Clear(); this.currentScope = null; emptyScopes = 0; }
        /// <summary>
        /// With three pending scopes, two null placeholders are added and the new list becomes the
        /// third, so later pops line up one per push.
        /// </summary>
        public void Add(Xna item) { if ((this.currentScope == null)) { if (emptyScopes > 0) { for (int j = 0; j < emptyScopes - 1; j++) { this.scopes.Add(null); } emptyScopes = 0; } ; this.currentScope = (IList<Xna>)new List<Xna>(); scopes.Add(this.currentScope); } this.currentScope.Add(item); }
        public void PushScope() { this.currentScope = null; emptyScopes++; }
        /// <summary>
        /// A pop that only cancels a pending empty scope leaves the list alone; currentScope then
        /// points at the last slot, which may be a null placeholder.
        /// </summary>
        public void PopScope() { bool wasEmpty = false; if (emptyScopes > 0) { emptyScopes--; if (emptyScopes != 0) return; wasEmpty = true; } int count = scopes.Count; if (!wasEmpty && count > 0) { count--; scopes.RemoveAt(count); } this.currentScope = count > 0 ? scopes[(count) - 1] : null; }
        /// <summary>
        /// A null prefix is searched as "", and null is returned when no list holds a match.
        /// </summary>
        public Xna Find(String prefix) { if (((Object)(prefix)) == null) prefix = ""; IList<Xna> scope; for (int j = scopes.Count - 1; j >= 0; j--) { scope = scopes[j]; if (scope != null) { for (int p = 0; p < scope.Count; p++) { Xna item = (Xna)scope[p]; if (prefix.Equals(item.W())) return item; } } } return null; }
    }
}
