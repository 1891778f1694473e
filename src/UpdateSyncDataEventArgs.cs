using System;

namespace Belvizo
{
    /// <summary>
    /// Sent to updateSyncData subscribers: the summary line of one kind of data (dataType is the
    /// tab index) and whether its search is still running.
    /// </summary>
    public class UpdateSyncDataEventArgs : EventArgs
    {
        public int dataType;
        public string line;
        public bool processing;
        public UpdateSyncDataEventArgs()
        {
        }
    }
}
