/*
 * Declares four delegate types in the sender-plus-arguments event pattern, each pairing an object
 * sender with its own arguments class.
 */
namespace Belvizo
{
    public delegate void SchedulerEventHandler(object sender, SchedulerEventArgs e);
    
    public delegate void CancelDownloadingHandler(object sender, CancelDownloadEventArgs e);

    public delegate void UpdateSyncDataHandler(object sender, UpdateSyncDataEventArgs e);

    public delegate void UpdateProgressHandler(object sender, UpdateProgressEventArgs e);

}
