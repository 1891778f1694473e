/*
 * Carries a current progress value and a total to progress handlers as two plain integers; both
 * start at zero and are stored and returned with no range checks.
 */
using System;

namespace Belvizo
{
    /// <summary>
    /// Sent to updateProgressBar subscribers while a request is transferred.
    /// </summary>
    public class UpdateProgressEventArgs : EventArgs
    {
        private int _progressValue;
        private int _totalProgress;
        public int ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                _progressValue = value;
            }
        }
        public int TotalProgress
        {
            get
            {
                return _totalProgress;
            }
            set
            {
                _totalProgress = value;
            }
        }
        /// <summary>
        /// Sets nothing, so the sender must fill both properties before raising the event.
        /// </summary>
        public UpdateProgressEventArgs()
        {
        }
    }
}
