using System;

namespace Belvizo
{
    /// <summary>
    /// Sent to SchedulerRaised subscribers when an automatic backup is due; Itemtype is the
    /// [backup type] setting, handed to the upload worker as its argument.
    /// </summary>
    public class SchedulerEventArgs : EventArgs
    {
        private object _itemtype;
        public object Itemtype
        {
            get
            {
                return _itemtype;
            }
            set
            {
                _itemtype = value;
            }
        }
        public SchedulerEventArgs()
        {
        }
    }
}
