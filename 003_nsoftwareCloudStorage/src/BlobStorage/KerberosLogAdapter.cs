namespace BlobStorage {
  /* *
   * Forwards Kerberos log messages to the session log.
   * */
  internal  sealed class KerberosLogAdapter : CredentialPair {
    private HttpClientSession session = null;
    public KerberosLogAdapter(
      object owner, 
      object context, 
      HttpClientSession logSession
      ) : base(owner, context) {
      session = logSession;
    }

    /* *
     * Callback for logging messages.
     * */
    public override void OnKerberosError(
      int level, 
      string message, 
      string source
      ) {
      if (session != null) {      
        session.o(level, "[Kerberos] " + message , "Kerberos");
      }      
    }
    /* *
     * Callback for external library logging messages.
     * */
    public override void OnKerberosTrace(
      int direction, 
      string description
      ) {
      if (session != null) {      
        session.o(3, "[Kerberos] Direction: " + direction.ToString() + ", Description: " + description, "Kerberos");
      }   
    }
    new public void ClearLogger() {
      session = null;
    }
  }
}
