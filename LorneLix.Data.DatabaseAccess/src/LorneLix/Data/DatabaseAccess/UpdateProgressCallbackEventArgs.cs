/*
 * Event data carrying a single progress value, fixed at construction and exposed read-only through
 * Progress.
 */
using System;

namespace LorneLix.Data.DatabaseAccess
{
    public class UpdateProgressCallbackEventArgs : System.EventArgs
    {
        private float _Progress;
        public UpdateProgressCallbackEventArgs(float progress)
        {
            _Progress = progress;
        }
        #region Public Properties

        public float Progress
        {
            get { return _Progress; }
        }

        #endregion
    }
}
