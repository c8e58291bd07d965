using System;
using System.IO;
using System.Reflection;

namespace LorneLix
{
    /// <summary>
    /// Reads the running program's product, company and version from the entry assembly (this
    /// assembly when there is none), as the programs' settings, licence and log folders use them.
    /// </summary>
    public static class AssemblyHelpers
    {
        private static Assembly ProgramAssembly => Assembly.GetEntryAssembly() ?? typeof(AssemblyHelpers).Assembly;

        public static string GetProduct() => ProgramAssembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;

        private static string GetCompany() => ProgramAssembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;

        public static string GetVersion() => ProgramAssembly.GetName().Version.ToString();

        /// <summary>
        /// CommonApplicationData\Company\Product\, created when missing; ends with a separator.
        /// </summary>
        public static string GetCommonApplicationDataDirectory()
        {
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), GetCompany() ?? string.Empty, GetProduct() ?? string.Empty);
            Directory.CreateDirectory(directory);
            return directory + Path.DirectorySeparatorChar;
        }
    }
}
