using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Belvizo
{
    /// <summary>
    /// The cell tower the phone is camped on. All four numbers are 0 when the radio gives none.
    /// </summary>
    public class CellTower
    {
        public uint TowerId { get; set; }
        public uint LocationAreaCode { get; set; }
        public uint MobileCountryCode { get; set; }
        public uint MobileNetworkCode { get; set; }
    }

    /// <summary>
    /// Asks the radio interface layer (ril.dll) for the current cell tower. The answer comes back
    /// through the result callback, so the request waits for it (at most 5 seconds).
    /// </summary>
    public static class CellTowerLocationProvider
    {
        private const uint RIL_RESULT_OK = 1;

        /// <summary>
        /// The leading fields of the radio's cell tower record.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RILCELLTOWERINFO
        {
            public uint cbSize;
            public uint dwParams;
            public uint dwMobileCountryCode;
            public uint dwMobileNetworkCode;
            public uint dwLocationAreaCode;
            public uint dwCellID;
        }

        private delegate void RILRESULTCALLBACK(uint dwCode, int hrCmdID, IntPtr lpData, uint cbData, uint dwParam);
        private delegate void RILNOTIFYCALLBACK(uint dwCode, IntPtr lpData, uint cbData, uint dwParam);

        [DllImport("ril.dll")]
        private static extern int RIL_Initialize(uint dwIndex, RILRESULTCALLBACK pfnResult, RILNOTIFYCALLBACK pfnNotify, uint dwNotificationClasses, uint dwParam, out IntPtr lphRil);

        [DllImport("ril.dll")]
        private static extern int RIL_GetCellTowerInfo(IntPtr hRil);

        [DllImport("ril.dll")]
        private static extern int RIL_Deinitialize(IntPtr hRil);

        public static CellTower GetCellTowerInfo()
        {
            CellTower tower = new CellTower();
            ManualResetEvent done = new ManualResetEvent(false);
            RILRESULTCALLBACK callback = delegate(uint dwCode, int hrCmdID, IntPtr lpData, uint cbData, uint dwParam)
            {
                if (dwCode == RIL_RESULT_OK && lpData != IntPtr.Zero && cbData >= Marshal.SizeOf(typeof(RILCELLTOWERINFO)))
                {
                    RILCELLTOWERINFO info = (RILCELLTOWERINFO)Marshal.PtrToStructure(lpData, typeof(RILCELLTOWERINFO));
                    tower.TowerId = info.dwCellID;
                    tower.LocationAreaCode = info.dwLocationAreaCode;
                    tower.MobileCountryCode = info.dwMobileCountryCode;
                    tower.MobileNetworkCode = info.dwMobileNetworkCode;
                }
                done.Set();
            };
            IntPtr hRil;
            if (RIL_Initialize(1, callback, null, 0, 0, out hRil) >= 0)
            {
                if (RIL_GetCellTowerInfo(hRil) >= 0)
                {
                    done.WaitOne(5000, false);
                }
                RIL_Deinitialize(hRil);
            }
            GC.KeepAlive(callback);
            return tower;
        }
    }
}
