/*
 * Event data holding a CancelDownload flag, false until set; FormNetworkConnection sends it set to
 * true when the user cancels.
 */
using System;

namespace Belvizo
{
    public class CancelDownloadEventArgs : EventArgs
    {
        private bool _bCancel;
        public bool CancelDownload
        {
            get
            {
                return _bCancel;
            }
            set
            {
                _bCancel = value;
            }
        }
        public CancelDownloadEventArgs()
        {
        }
    }
}
