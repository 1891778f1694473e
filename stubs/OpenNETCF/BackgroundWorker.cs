// Stand-in for OpenNETCF.ComponentModel (OpenNETCF's BackgroundWorker for the Compact Framework),
// handing on to System.ComponentModel.BackgroundWorker. DoWork runs on a pool thread with this
// worker as the sender and OpenNETCF's own DoWorkEventArgs; its Result and Cancel are handed back.
using System;

namespace OpenNETCF.ComponentModel
{
    public delegate void DoWorkEventHandler(object sender, DoWorkEventArgs e);

    public class DoWorkEventArgs : System.ComponentModel.DoWorkEventArgs
    {
        public DoWorkEventArgs(object argument)
            : base(argument)
        {
        }
    }

    public class BackgroundWorker
    {
        private System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();

        public event DoWorkEventHandler DoWork;

        public BackgroundWorker()
        {
            this.worker.WorkerSupportsCancellation = true;
            this.worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker_DoWork);
        }

        public void RunWorkerAsync(object argument)
        {
            this.worker.RunWorkerAsync(argument);
        }

        public void CancelAsync()
        {
            this.worker.CancelAsync();
        }

        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            DoWorkEventArgs args = new DoWorkEventArgs(e.Argument);
            DoWorkEventHandler handler = this.DoWork;
            if (handler != null)
            {
                handler(this, args);
            }
            e.Result = args.Result;
            e.Cancel = args.Cancel;
        }
    }
}
