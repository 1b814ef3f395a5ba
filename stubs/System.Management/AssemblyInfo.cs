// Stand-in for WMI on Mono: the identity of the framework's System.Management (version 4.0.0.0,
// delay-signed with its public key, key.snk), so that Mono loads this copy from the
// application's folder in place of its own, which throws NotImplementedException.
using System.Reflection;

[assembly: AssemblyTitle("System.Management (WMI stand-in for Mono)")]
[assembly: AssemblyVersion("4.0.0.0")]
[assembly: AssemblyFileVersion("4.0.0.0")]
