/*
 * Declares a sealed subclass of YEp that adds no members of its own and only forwards its
 * constructors to the base class.
 */
namespace cs220J {
    using System.Security;    
    using System.Security.Cryptography.X509Certificates;    
    using System.Net.Security;    
    internal sealed class SealedEntry : YEp {
        #region Constructors        
        public SealedEntry()            : base(){        }        
        /// <summary>
        /// Passes both strings unchanged, in the same order, to the two-argument base constructor.
        /// </summary>
        public SealedEntry(string first, string second)            : base(first, second){        }        
        #endregion 
    }    
}
