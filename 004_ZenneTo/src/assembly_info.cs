using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyVersion("2.2.2.3")]
