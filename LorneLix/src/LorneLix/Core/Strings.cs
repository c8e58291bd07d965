namespace LorneLix.Core
{
    /// <summary>
    /// The assembly attributes that AssemblyInfo.cs names.
    /// </summary>
    internal static class Strings
    {
        public const string AssemblyTitle = "LorneLix";
        public const string AssemblyDescription = "LorneLix general library";
        public const string AssemblyCompany = "LorneLix";
        public const string AssemblyProduct = "LorneLix Update Engine";
        public const string AssemblyCopyright = "Copyright © LorneLix";
        /// <summary>
        /// AssemblyVersion and AssemblyFileVersion need four numeric parts. The informational
        /// version is free text and here has three.
        /// </summary>
        public const string AssemblyVersion = "1.0.0.0";
        public const string AssemblyInformationalVersion = "1.0.0";
        public const string AssemblyFileVersion = "1.0.0.0";
    }
}
