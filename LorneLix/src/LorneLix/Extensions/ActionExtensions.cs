/*
 * Runs a delegate only when it is not null, which spares callers a null check before invoking an
 * optional callback.
 */
#region Usings

using System;
using System.Linq.Expressions;

#endregion

namespace LorneLix.Extensions
{
    public static class ActionExtensions
    {
        #region Methods

        public static void InvokeIfNotNull(this Action action)
        {
            if (action != null)
                action();
        }

        #endregion
    }
}
