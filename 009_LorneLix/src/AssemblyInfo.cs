using System;
using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle(lornelix.Core.Strings.AssemblyTitle)]
[assembly: AssemblyDescription(lornelix.Core.Strings.AssemblyDescription)]
[assembly: AssemblyCompany(lornelix.Core.Strings.AssemblyCompany)]
[assembly: AssemblyProduct(lornelix.Core.Strings.AssemblyProduct)]
[assembly: AssemblyCopyright(lornelix.Core.Strings.AssemblyCopyright)]
[assembly: AssemblyVersion(lornelix.Core.Strings.AssemblyVersion)]
[assembly: AssemblyInformationalVersion(lornelix.Core.Strings.AssemblyInformationalVersion)]
#if DEBUG
[assembly: AssemblyConfiguration("Debug")]
#else
[assembly: AssemblyConfiguration("Release")]
#endif
[assembly: AssemblyFileVersion(lornelix.Core.Strings.AssemblyFileVersion)]
[assembly: ComVisible(false)]
[assembly: CLSCompliant(true)]
[assembly: AssemblyKeyFile("../../key.snk")]
