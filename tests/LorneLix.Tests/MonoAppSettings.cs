using System.Configuration;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace LorneLix.Tests
{
    /// <summary>
    /// Mono, in a process with no entry assembly (the test host, or an AppDomain a test makes), starts
    /// System.Web's HttpRuntime at the first web-service proxy, and that swaps the configuration system for
    /// the web one: appSettings read empty from then on. Before any test runs, this makes a first proxy and
    /// puts the application's configuration system back. (The programs have an entry assembly: no swap.)
    /// </summary>
    internal static class MonoAppSettings
    {
        [ModuleInitializer]
        internal static void Keep()
        {
            _ = ConfigurationManager.AppSettings;
            var field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            var system = field?.GetValue(null);
            new Probe().Dispose();
            field?.SetValue(null, system);
        }

        [WebServiceBinding(Name = "Probe", Namespace = "http://tempuri.org/")]
        private class Probe : SoapHttpClientProtocol
        {
        }
    }
}
