using System;
using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle(LorneLix.Core.Strings.AssemblyTitle)]
[assembly: AssemblyDescription(LorneLix.Core.Strings.AssemblyDescription)]
[assembly: AssemblyCompany(LorneLix.Core.Strings.AssemblyCompany)]
[assembly: AssemblyProduct(LorneLix.Core.Strings.AssemblyProduct)]
[assembly: AssemblyCopyright(LorneLix.Core.Strings.AssemblyCopyright)]
[assembly: AssemblyVersion(LorneLix.Core.Strings.AssemblyVersion)]
[assembly: AssemblyInformationalVersion(LorneLix.Core.Strings.AssemblyInformationalVersion)]
#if DEBUG
[assembly: AssemblyConfiguration("Debug")]
#else
[assembly: AssemblyConfiguration("Release")]
#endif
[assembly: AssemblyFileVersion(LorneLix.Core.Strings.AssemblyFileVersion)]
[assembly: ComVisible(false)]
[assembly: CLSCompliant(true)]
[assembly: AssemblyKeyFile("../../key.snk")]
