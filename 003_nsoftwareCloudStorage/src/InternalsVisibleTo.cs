// The tests drive the internal TlsConnection as a transport does.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("BackEnd.Tests")]
