using System.Collections.Generic;

namespace LorneLix.Data
{
  /// <summary>
  ///   An interface representing a class that has any number of possible string aliases.
  /// </summary>
  public interface IAliased
  {
    /// <summary>
    ///   Gets any possible string aliases of this instance.
    /// </summary>
    IList<string> Aliases { get; }
  }
}
