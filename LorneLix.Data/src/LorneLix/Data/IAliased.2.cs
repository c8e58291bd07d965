/*
 * Something that exposes a list of alias strings.
 */
using System.Collections.Generic;

namespace lornelix.Data
{
	public interface IAliased
	{
		IList<string> Aliases { get; }
	}
}
