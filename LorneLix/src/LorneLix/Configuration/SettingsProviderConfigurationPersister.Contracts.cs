using System.CodeDom.Compiler;

namespace LorneLix.Configuration
{
	[GeneratedCode("Marked as GeneratedCode to prevent code analysis from complaining.", "0")]
	internal abstract class ConfigurationPersisterBaseContract : ConfigurationPersisterBase
	{
	}
}
