namespace Belvizo
{
    using System;
    using System.Windows.Forms;

    internal static class Program
    {
        // Methods
        [MTAThread]
        private static void Main(string[] args)
        {
            // The command-line arguments go straight to the first form. The message loop runs
            // until that form closes.
            Application.Run(new frmSummary(args));
        }
    }
}
