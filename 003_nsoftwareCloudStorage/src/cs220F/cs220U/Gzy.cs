/*
 * Sealed internal subclass of Gzo that only adds constructors.
 */
namespace cs220U {
    internal sealed class Gzy : Gzo {
        public Gzy() {}
        /// <summary>
        /// Forwards both strings unchanged, in order, to Gzo's constructor.
        /// </summary>
        public Gzy(string first, string second) : base(first, second) {}
    }
}
