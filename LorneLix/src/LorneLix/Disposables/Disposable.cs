using System;

namespace LorneLix.Disposables
{
    /// <summary>
    /// Makes the disposables that subscriptions and registrations hand back.
    /// </summary>
    public static class Disposable
    {
        /// <summary>
        /// Does nothing when disposed; for a registration that holds nothing.
        /// </summary>
        public static IDisposable Empty { get; } = new EmptyDisposable();

        /// <summary>
        /// Runs the action on the first Dispose, or from the finaliser when it was never disposed.
        /// </summary>
        public static IDisposalInfo CreateWithFinaliser(Action dispose) => new FinalisedAnonymousDisposable(dispose);

        private sealed class EmptyDisposable : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
