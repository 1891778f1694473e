/*
 * Gathers device, platform and telephony details through native calls, keeps user settings as
 * "[label]=value" lines in one shared data file, writes log and error text files next to the
 * assembly, and parses server XML and MIME mail text into the program's item types. The settings
 * getters and setters all go through GetUserConfigFile and SaveUserConfigFile, which reopen the
 * file on every call, so no setting is cached in memory and each read reflects the file as it is
 * at that moment. Server responses pass through FindChildNode to reach the response element, then
 * through a parser per request that fills lists, ref or out parameters, or the data file itself.
 * Contact and calendar checksums use the same nibble-wise XOR step, so a stored value can be
 * compared with a fresh one. The public static lists and the private contact table are
 * process-wide state shared by every caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Microsoft.WindowsMobile.PocketOutlook;
namespace Belvizo
{
    /// <summary>
    /// Every member is static, so callers use the nested structs, enums and methods through the
    /// class name and never need an instance.
    /// </summary>
    class Utilities
    {
        #region Var


        #region Call Log

        #region Structs

        /// <summary>
        /// Explicit layout mirrors the native 64-byte call log record. The two 8-byte file times
        /// sit at offsets 4 and 12, without padding, so moving any offset shifts every field after
        /// it.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size=64)]
        public struct CALLLOGENTRY
        {
            /// <summary>
            /// The explicit Size makes Marshal.SizeOf on this type yield 64, whatever the field
            /// offsets add up to, so that is the figure a size field taken from Marshal.SizeOf
            /// holds.
            /// </summary>
            [FieldOffset(0)]      public uint cbSize;
            /// <summary>
            /// Kept as a raw 64-bit file time; DateTime.FromFileTime turns such a value into a
            /// local DateTime.
            /// </summary>
            [FieldOffset(4)]      public long ftStartTime;
            [FieldOffset(12)]     public long ftEndTime;
            [FieldOffset(20)]     public int iom; //incoming, outgoing, or missed call
            [FieldOffset(24)]     public byte flags;
            [FieldOffset(28)]     public Int16 cidt;
            /// <summary>
            /// These four fields arrive as raw native addresses, not managed strings, so their text
            /// has to be read from the pointer, for example with one of the Marshal.PtrToString
            /// methods.
            /// </summary>
            [FieldOffset(32)] public IntPtr pszNumber; //The phone number
            [FieldOffset(40)] public IntPtr pszName; //Name of contact if known
            [FieldOffset(48)] public IntPtr pszNameType; //Type of number i.e. Work/Home or Person/Org
            [FieldOffset(56)] public IntPtr pszNote;
        };

        #endregion

        #region Enum

        /// <summary>
        /// Its first three values match IOM, so casting between the two enums maps 0, 1 and 2 onto
        /// members of the same name, while 5 has no IOM counterpart and prints as a bare number.
        /// </summary>
        public enum CallLogsType : int
        {
            IOM_MISSED = 0,
            IOM_INCOMING = 1,
            IOM_OUTGOING = 2,
            IOM_OUTGOING_F = 5
        };

        public enum IOM : int
        {
            IOM_MISSED   = 0x00000000,
            IOM_INCOMING = 0x00000001,
            IOM_OUTGOING = 0x00000002,
        };

        /// <summary>
        /// Each value is a single bit; this is the type of the seek argument of PhoneSeekCallLog.
        /// </summary>
        public enum CALLLOGSEEK : int
        {
            CALLLOGSEEK_BEGINNING = 0x00000002,
            CALLLOGSEEK_END = 0x00000004,
		};

        public enum CALLERIDTYPE : int
        {
            CALLERIDTYPE_UNAVAILABLE = 0x00000000,
            CALLERIDTYPE_BLOCKED = 0x00000001,
            CALLERIDTYPE_AVAILABLE = 0x00000002,
        };

        #endregion

        #region DLL Import

        /// <summary>
        /// The call-log imports share one handle: PhoneOpenCallLog writes it through its ref
        /// argument, PhoneGetCallLogEntry and PhoneSeekCallLog take it by value, and
        /// PhoneCloseCallLog takes it last.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("phone.dll", EntryPoint = "PhoneOpenCallLog")]
        public static extern int PhoneOpenCallLog(ref IntPtr pHandle);

        [System.Runtime.InteropServices.DllImport("phone.dll", EntryPoint = "PhoneCloseCallLog")]
        public static extern int PhoneCloseCallLog(IntPtr pHandle);

        /// <summary>
        /// The entry is passed by ref, so the native side writes straight into the caller's 64-byte
        /// struct and the new field values are visible after the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("phone.dll", EntryPoint = "PhoneGetCallLogEntry")]
        public static extern int PhoneGetCallLogEntry(IntPtr pHandle, ref CALLLOGENTRY pEntry);

        #endregion

        #endregion

        #region Phone Call Information

        #region Structs
        /// <summary>
        /// Every field is pointer-sized, so the struct's size is six times IntPtr.Size, 24 bytes
        /// where pointers are 4 bytes wide; any string has to be a native pointer before it can go
        /// in.
        /// </summary>
        private struct PhoneMakeCallInfo
        {
            public IntPtr cbSize; //Required. Size of the structure. When calling the PhoneMakeCall function in C++, use sizeof (PHONEMAKECALLINFO).
            public IntPtr dwFlags; //Not Required. Flag.
            public IntPtr pszDestAddress; //Required. Phone number.
            public IntPtr pszAppName; //Required. Calling application.
            public IntPtr pszCalledParty; //Name of called party.
            public IntPtr pszComment; //Comment.
        } 
        #endregion

	
        #region DLL Imports
        /// <summary>
        /// Takes the call details by reference, so the struct must be fully filled, pointers
        /// included, before the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("phone.dll", EntryPoint = "PhoneMakeCall")]
        private static extern IntPtr PhoneMakeCall(ref PhoneMakeCallInfo ppmci);

        #endregion
        #endregion
        public struct PhoneCallFileName
        {
            public string szFileName;           //File Name
            public string Date;                 //Date of call log
            public string Time;                 //Time of call log
            public string phoneNo;              //Phone #
            public string MCC;                  //Mobile Country Code
            public string MNC;                  //Mobile Network Code
            public string LAC;                  //Location Area Code
            public string CellId;              //Cell ID
        }

        /// <summary>
        /// Action codes for SystemParametersInfo4Strings: GetPlatformType passes 257 and GetOemInfo
        /// passes 258, each with a StringBuilder that receives the text.
        /// </summary>
        private const int SPI_GETPLATFORMTYPE = 257;
        private const int SPI_GETOEMINFO = 258;
        /// <summary>
        /// The show command Minimize hands to ShowWindow.
        /// </summary>
        private const int SW_MINIMIZED = 6;

        /// <summary>
        /// Single-bit masks for the dwState argument of SHFullScreen; show and hide sit on
        /// neighbouring bits, so several can be OR-ed into one call, such as 0x0002 | 0x0008 to
        /// hide both the taskbar and the SIP button.
        /// </summary>
        private const uint SHFS_SHOWTASKBAR = 0x0001;
        private const uint SHFS_HIDETASKBAR = 0x0002;
        private const uint SHFS_SHOWSIPBUTTON = 0x0004;
        private const uint SHFS_HIDESIPBUTTON = 0x0008;
        private const uint SHFS_SHOWSTARTICON = 0x0010;
        private const uint SHFS_HIDESTARTICON = 0x0020;
        #endregion

        #region Function
        #region PInvoke

        /// <summary>
        /// Both CreateProcess imports bind the same native entry; this one takes its last argument
        /// as object, so a call passing a ProcessInfo picks the other overload, which is the more
        /// specific match.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.Dll", EntryPoint = "CreateProcess")]
        public static extern int CreateProcess(string strImageName, string strCmdLine, IntPtr pProcessAttributes, IntPtr pThreadAttributes, int bInheritsHandle, int dwCreationFlags, IntPtr pEnvironment, IntPtr pCurrentDir, byte[] bArray, object oProc);

        /// <summary>
        /// Binds the wide-character entry and marshals pvParam as a writable Unicode buffer; both
        /// callers pass the buffer's Capacity as uiParam with it.
        /// </summary>
        [DllImport("Coredll.dll", CharSet = CharSet.Unicode, EntryPoint = "SystemParametersInfoW")]
        static extern Int32 SystemParametersInfo4Strings(
            UInt32 uiAction,
            UInt32 uiParam,
            StringBuilder pvParam, /* Should back up SystemParametersInfoW here so that it matches project settings (Or explicitly state the W!) */
            UInt32 fWinIni);


        // Line application Entries
        [DllImport("Phone.dll", EntryPoint = "PhoneSeekCallLog")]
        public static extern IntPtr PhoneSeekCallLog(
            IntPtr hdb,
            CALLLOGSEEK seek,
            uint iRecord,
            ref System.UInt32 piRecord);

        #region Get Platform Info

        #region PInvoke
        /// <summary>
        /// Takes pvParam as an immutable string, which is marshalled in only, so unlike
        /// SystemParametersInfo4Strings it cannot bring text back to the caller.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SystemParametersInfo")]
        internal extern static int SystemParametersInfo(
            int uiAction,
            int uiParam,
            string pvParam,
            int fWinIni);
        #endregion
        #endregion

        #region ShowWindow
        /// <summary>
        /// Returns the native result as an int, which Minimize does not examine.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

        #endregion

        #region Full Screen
        /// <summary>
        /// dwState takes an OR of the SHFS_ masks declared above.
        /// </summary>
        [DllImport("aygshell.dll")]
        private static extern bool SHFullScreen(IntPtr hWnd, uint dwState);
        #endregion

        #region Launch Application
        public class ProcessInfo
        {
            // Note: Do not change the order of these fields!
            public IntPtr hProcess;
            public IntPtr hThread;
            public IntPtr ProcessID;
            public IntPtr ThreadID;
        }

        /// <summary>
        /// SetLastError is set, so after a zero return Marshal.GetLastWin32Error gives the native
        /// error code for this call.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int CreateProcess(
            string imageName,
            string cmdLine,
            IntPtr lpProcessAttributes,
            IntPtr lpThreadAttributes,
            int boolInheritHandles,
            int dwCreationFlags,
            IntPtr lpEnvironment,
            IntPtr lpszCurrentDir, byte[] si,
            ProcessInfo pi);

        // Closes an open object handle.
        [DllImport("coredll.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        // Waits until the specified object is in the signaled State or the time-out interval elapses.
        [DllImport("coredll.dll")]
        public static extern uint WaitForSingleObject(
            IntPtr hHandle, uint dwMilliseconds);

        // Retrieves the termination status of the specified process.
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int GetExitCodeProcess(
            IntPtr hProcess, ref int lpExitCode);
        #endregion

        #region Get Phone Info
        /// <summary>
        /// Both arrays are In, Out, so bytes the native side writes into deviceIDOuput land in the
        /// caller's array; GetDeviceID is the only caller here.
        /// </summary>
        [DllImport("coredll.dll")]
        private static extern int GetDeviceUniqueID([In, Out] byte[] appdata, int cbApplictionData, int dwDeviceIDVersion, [In, Out] byte[] deviceIDOuput, out uint pcbDeviceIDOutput);


        #endregion
        #region TAPI

        #region Struct
        /// <summary>
        /// Filled through the out argument of lineNegotiateAPIVersion; its four fields are
        /// pointer-sized.
        /// </summary>
        public struct LINEEXTENSIONID
        {
            public System.IntPtr dwExtensionID0;
            public System.IntPtr dwExtensionID1;
            public System.IntPtr dwExtensionID2;
            public System.IntPtr dwExtensionID3;
        };

        /// <summary>
        /// GetPhoneInfo puts Marshal.SizeOf of this struct into both size fields, so adding or
        /// reordering fields changes the size handed to lineInitializeEx.
        /// </summary>
        public struct LINEINITIALIZEEXPARAMS
        {
            public uint dwTotalSize;
            public uint dwNeededSize;
            public uint dwUsedSize;
            public uint dwOptions;
            public System.IntPtr hEvent;
            public System.IntPtr hCompletionPort;
            public uint dwCompletionKey;
        };


        /// <summary>
        /// GetPhoneInfo takes only Marshal.SizeOf of an instance, as the size of its first info
        /// buffer; the fields themselves are read from a byte buffer by fixed offsets, not through
        /// this class.
        /// </summary>
        public class LINEGENERALINFO
        {
            public int dwManufacturerOffset;
            public int dwManufacturerSize;
            public int dwModelOffset;
            public int dwModelSize;
            public int dwNeededSize;
            public int dwRevisionOffset;
            public int dwRevisionSize;
            public int dwSerialNumberOffset;
            public int dwSerialNumberSize;
            public int dwSubscriberNumberOffset;
            public int dwSubscriberNumberSize;
            public int dwTotalSize;
            public int dwUsedSize;
        }
        #endregion

        #region TAPI with COM DLL
        /// <summary>
        /// lineInitializeEx comes first: its out application handle goes to
        /// lineNegotiateAPIVersion, lineOpen and finally lineShutdown, while the line handle from
        /// lineOpen goes to lineGetGeneralInfo and then lineClose.
        /// </summary>
        [DllImport("coredll", EntryPoint = "lineInitializeEx")]
        public static extern int lineInitializeEx(out System.IntPtr lpm_hLineApp, System.IntPtr hInstance, System.IntPtr lpfnCallback, string lpszFriendlyAppName, out int lpdwNumDevs, ref int lpdwAPIVersion, ref LINEINITIALIZEEXPARAMS lpLineInitializeExParams);
        [DllImport("coredll", EntryPoint = "lineOpen")]
        public static extern int lineOpen(System.IntPtr m_hLineApp, int dwDeviceID, out System.IntPtr lphLine, int dwAPIVersion, int dwExtVersion, System.IntPtr dwCallbackInstance, int dwPrivileges, int dwMediaModes, System.IntPtr lpCallParams);
        [DllImport("coredll", EntryPoint = "lineNegotiateAPIVersion")]
        public static extern int lineNegotiateAPIVersion(System.IntPtr m_hLineApp, int dwDeviceID, int dwAPILowVersion, int dwAPIHighVersion, out int lpdwAPIVersion, out LINEEXTENSIONID lpExtensionId);
        /// <summary>
        /// Two overloads bind the same native lineGetGeneralInfo; the byte[] one lets the caller
        /// size the buffer freely and read it by offset, which is how GetPhoneInfo uses it.
        /// </summary>
        [DllImport("cellcore", EntryPoint = "lineGetGeneralInfo")]
        public static extern int lineGetGeneralInfo(System.IntPtr hLine, byte[] bytes);
        [DllImport("cellcore", EntryPoint = "lineGetGeneralInfo")]
        public static extern int lineGetGeneralInfo(System.IntPtr hLine, ref LINEGENERALINFO lineGeneralInfo);
        [DllImport("coredll", EntryPoint = "lineClose")]
        public static extern int lineClose(System.IntPtr hLine);
        [DllImport("coredll", EntryPoint = "lineShutdown")]
        public static extern int lineShutdown(System.IntPtr m_hLineApp);
        #endregion

        #endregion

        #endregion

        #endregion

        #region Static List
        /// <summary>
        /// Process-wide lists shared by every caller; no method of this class adds to or clears
        /// them, so their contents last until outside code changes them.
        /// </summary>
        public static List<Messages> MessageList = new List<Messages>();
        public static List<CallLogs> CallLogsList = new List<CallLogs>();
        public static List<Contacts> ContactsList = new List<Contacts>();

        public static List<Calendar> CalendarList = new List<Calendar>();
        /// <summary>
        /// Images, videos and audio all hold Gallery items, so only the list an item sits in tells
        /// its kind.
        /// </summary>
        public static List<Gallery> ImageList = new List<Gallery>();
        public static List<Gallery> VideoList = new List<Gallery>();
        public static List<Gallery> AudioList = new List<Gallery>();		
		#endregion

		#region Function
		
		/// <summary>
		/// Switches the form to a dialog frame with a control box and the minimise and maximise
		/// buttons, then minimises it through the native ShowWindow. Any exception, from a property
		/// setter or from the native call, is swallowed, so the form can end up restyled but not
		/// minimised.
		/// </summary>
		public static void Minimize(Form form)
        {
            try
            {
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.WindowState = FormWindowState.Normal;
                form.ControlBox = true;
                form.MinimizeBox = true;
                form.MaximizeBox = true;

                ShowWindow(form.Handle, SW_MINIMIZED);
            }
            catch
            {
                
            }
        }
		
		#region Utilties Function
        /// <summary>
        /// Fills a 50-character buffer through the native call and throws a plain Exception when
        /// the call returns 0, so callers such as IsPocketPC see the failure.
        /// </summary>
        public static string GetPlatformType()
        {
            StringBuilder Platform = new StringBuilder(50);
            if (SystemParametersInfo4Strings(SPI_GETPLATFORMTYPE,
                (uint)Platform.Capacity, Platform, 0) == 0)
            {
                throw new Exception("Error getting platform type.");
            }

            return Platform.ToString();
            
        }

        /// <summary>
        /// Unlike GetPlatformType, a zero return does not throw: "Default" is inserted in front of
        /// whatever the buffer holds, so if the native side wrote nothing the result is just
        /// "Default".
        /// </summary>
        public static string GetOemInfo()
        {
            StringBuilder OEMInfo = new StringBuilder(50);
            if (SystemParametersInfo4Strings(SPI_GETOEMINFO,
                (uint)OEMInfo.Capacity, OEMInfo, 0) == 0)
            {
                OEMInfo.Insert(0, "Default");
            }

            return OEMInfo.ToString();
        }

        /// <summary>
        /// The platform name is upper-cased and only its start is tested, so any name beginning
        /// with "pocket" in any case counts; an exception from GetPlatformType is not caught here
        /// and reaches the caller.
        /// </summary>
        public static bool IsPocketPC()
        {
            string platform = GetPlatformType().ToString().ToUpper();
            if(platform.ToUpper().StartsWith("POCKET"))
                return true;
            return false;
        }
        public static void GetPhoneInfo(out string manufacturer, out string model, out string revision,
                                               out string serialNumber,out string subscriberId)
        {
            const int TAPIV1_0 = 0x00010004;
            System.IntPtr m_hLineApp; // Handle to line application. This handle is returned from lineInitializeEx and is required with most other TAPI functions
            int numDevs;              // Retrieves the number of telephony devices. 
            // Passed by ref, so lineInitializeEx can write a version back into this local.
            int TAPI_CURRENT_VERSION = 0x00020000;
            const int LINEINITIALIZEEXOPTION_USEEVENT = 0x00000002;

            // Init params
            LINEINITIALIZEEXPARAMS LineInitializeExParams = new LINEINITIALIZEEXPARAMS();

            // Both size fields get Marshal.SizeOf of the struct itself; the event option is set
            // and no event or completion port handle is supplied.
            LineInitializeExParams.dwTotalSize = (uint)Marshal.SizeOf(LineInitializeExParams);
            LineInitializeExParams.dwNeededSize = LineInitializeExParams.dwTotalSize;
            LineInitializeExParams.dwOptions = LINEINITIALIZEEXOPTION_USEEVENT;
            LineInitializeExParams.hEvent = System.IntPtr.Zero;
            LineInitializeExParams.hCompletionPort = System.IntPtr.Zero;

            int result = lineInitializeEx(out m_hLineApp, System.IntPtr.Zero, System.IntPtr.Zero,
             null, out numDevs, ref TAPI_CURRENT_VERSION, ref LineInitializeExParams);

            // Only this failure throws: an ApplicationException carrying the numeric code.
            if (result != 0) // Non zero means failure
            {
                throw new System.ApplicationException(string.Format("lineInitializeEx failed!\n\nError Code:{0}", result.ToString()));
            }

            int apiVersion;
            const int TAPIV2_0 = 0x00020000;
            LINEEXTENSIONID lineExtensionId;

            // Asks for a version for device 0 between the two constants; since a failure is only
            // logged, apiVersion still goes into lineOpen below.
            result = lineNegotiateAPIVersion(m_hLineApp, 0, TAPIV1_0,
                TAPIV2_0, out apiVersion, out lineExtensionId);

            if (result != 0)
            {
                string errLog = string.Format("lineNegotiateAPIVersion failed!\n\nError Code: {0}", result.ToString());
                ErrLogging(errLog, Constants.ErrorLevel.ERROR);
            }

            const int LINECALLPRIVILEGE_MONITOR = 0x00000002;
            const int LINEMEDIAMODE_INTERACTIVEVOICE = 0x00000004;
            // hLine starts at zero and a failed open is only logged, so the info queries below
            // then run on whatever handle came back.
            System.IntPtr hLine = System.IntPtr.Zero;
            result = lineOpen(m_hLineApp, 0, out hLine, apiVersion, 0, System.IntPtr.Zero,
                LINECALLPRIVILEGE_MONITOR, LINEMEDIAMODE_INTERACTIVEVOICE, System.IntPtr.Zero);

            if (result != 0)
            {
                string errLog = string.Format("lineNegotiateAPIVersion failed!\n\nError Code: {0}", result.ToString());
                ErrLogging(errLog, Constants.ErrorLevel.ERROR);
            }

            // LineGeneralInfo
            int sizeOfStruct = Marshal.SizeOf(new LINEGENERALINFO());
            // The first four bytes are set to the buffer length, in machine byte order, before
            // each info call; a length of 300 becomes the bytes 2C 01 00 00 on a little-endian
            // device, and the rest of the buffer stays zero.
            byte[] lineGeneralInfoBuffer = new byte[sizeOfStruct];
            byte[] lgiBuffSizeBytes = BitConverter.GetBytes(sizeOfStruct);

            // Insert bufer size
            for (int i = 0; i < lgiBuffSizeBytes.Length; i++)
            {
                lineGeneralInfoBuffer[i] = lgiBuffSizeBytes[i];
            }

            // This first call only learns the room needed: its result is not checked, and the int
            // at byte offset 4 is taken as the full size for the second call.
            result = lineGetGeneralInfo(hLine, lineGeneralInfoBuffer);

            // If offset 4 reports 300, a new 300-byte buffer is made and its first four bytes
            // become 300 before the call is repeated.
            int realSize = BitConverter.ToInt32(lineGeneralInfoBuffer, 4);

            // Allocate max needed space
            lineGeneralInfoBuffer = new byte[realSize];

            // Insert bufer size
            lgiBuffSizeBytes = BitConverter.GetBytes(realSize);
            for (int i = 0; i < lgiBuffSizeBytes.Length; i++)
            {
                lineGeneralInfoBuffer[i] = lgiBuffSizeBytes[i];
            }

            // Get general info
            result = lineGetGeneralInfo(hLine, lineGeneralInfoBuffer);
            // On failure only the last Win32 error number is logged; the reads below still run on
            // the buffer as it stands.
            if (result != 0)
            {
                ErrLogging(Marshal.GetLastWin32Error().ToString(), Constants.ErrorLevel.ERROR);
            }

            int sizeOfBff;
            int offset;

            // Each string comes from a size and offset pair in the header: manufacturer at 12 and
            // 16, model 20 and 24, revision 28 and 32, serial number 36 and 40, subscriber 44 and
            // 48. The bytes are decoded as UTF-16 and cut at the first null character; for a size
            // of 10 at offset 60, bytes 60 to 69 give five characters, and a null fifth one leaves
            // four. A field with no null inside its bytes makes IndexOf return -1 and Substring
            // throw.
            sizeOfBff = System.BitConverter.ToInt32(lineGeneralInfoBuffer, 12);
            offset = System.BitConverter.ToInt32(lineGeneralInfoBuffer, 16);
            manufacturer = System.Text.Encoding.Unicode.GetString(lineGeneralInfoBuffer, offset, sizeOfBff);
            manufacturer = manufacturer.Substring(0, manufacturer.IndexOf('\0'));

            sizeOfBff = System.BitConverter.ToInt32(lineGeneralInfoBuffer, 20);
            offset = System.BitConverter.ToInt32(lineGeneralInfoBuffer, 24);
            model = System.Text.Encoding.Unicode.GetString(lineGeneralInfoBuffer, offset, sizeOfBff);
            model = model.Substring(0, model.IndexOf('\0'));

            sizeOfBff = System.BitConverter.ToInt32(lineGeneralInfoBuffer, 28);
            offset = System.BitConverter.ToInt32(lineGeneralInfoBuffer, 32);
            revision = System.Text.Encoding.Unicode.GetString(lineGeneralInfoBuffer, offset, sizeOfBff);
            revision = revision.Substring(0, revision.IndexOf('\0'));

            sizeOfBff = System.BitConverter.ToInt32(lineGeneralInfoBuffer, 36);
            offset = System.BitConverter.ToInt32(lineGeneralInfoBuffer, 40);
            serialNumber = System.Text.Encoding.Unicode.GetString(lineGeneralInfoBuffer, offset, sizeOfBff);
            serialNumber = serialNumber.Substring(0, serialNumber.IndexOf('\0'));

            sizeOfBff = System.BitConverter.ToInt32(lineGeneralInfoBuffer, 44);
            offset = System.BitConverter.ToInt32(lineGeneralInfoBuffer, 48);
            subscriberId = System.Text.Encoding.Unicode.GetString(lineGeneralInfoBuffer, offset, sizeOfBff);
            subscriberId = subscriberId.Substring(0, subscriberId.IndexOf('\0'));

            // Reached only when every step above returned without throwing; the line is closed
            // before the application handle it was opened under is shut down.
            lineClose(hLine);

            lineShutdown(m_hLineApp);

        }

        /// <summary>
        /// This function is use to determine whether platform version.
        /// </summary>
        /// <returns>
        /// true if the OS version is 5.2.1235 or later (Windows Mobile 6),
        /// false otherwise.
        /// </returns>
		public static Boolean isPlatformWM6()
		{
            Boolean WM6;
            OperatingSystem ver = Environment.OSVersion;
            // Writes the OS version to LOGGER.TXT on every call.
            Logging("OS Version : " + Environment.OSVersion.ToString());
            // Major, minor and build are each compared with their own constant, so all three parts
            // must be at least their thresholds; a version with a higher major but a lower minor
            // or build returns false.
            if (ver.Version.Major >= Constants.OS_VERSION_MAJOR && ver.Version.Minor >= Constants.OS_VERSION_MINOR && ver.Version.Build >= Constants.OS_VERSION_BUILD)
            {
                WM6 = true;
            }
            else
            {
                WM6 = false;
            }

            return WM6;
			
		}

		/// <summary>
		/// Return the Unique ID for the device (not the SIM) 
		/// that is running this application
		/// this is to be used to Validate other session calls by comparing the hashed ID etc.
		/// </summary>
		/// <returns></returns>
		public static string GetPhoneUniqueID()
		{
            // Each of the 20 bytes becomes two lowercase hex digits, so the result is 40
            // characters; bytes 0x0A and 0xFF, for example, give "0aff".
            byte[] deviceID = GetDeviceID("GetDeviceID__");
            StringBuilder strHash = new StringBuilder();

            for (int i = 0; i < deviceID.Length; i++)
                strHash.Append(String.Format("{0:x2}", deviceID[i]));

            return strHash.ToString();
		}

        /// <summary>
        /// Create a hash unique id for the device.
        /// </summary>
        /// <param name="AppString">
        /// Application specific data the device id is derived from.
        /// </param>
        /// <returns></returns>
        private static byte[] GetDeviceID(string AppString)
        {
            const int DEVICE_ID_VERSION = 1; // version of the device id algorithm

            // Each character is cast to byte, which keeps only its low eight bits; for an ASCII
            // string that is the character code itself, one byte per character.
            byte[] Appdata = new byte[AppString.Length];
            for (int i = 0; i < AppString.Length; i++)
            {
                Appdata[i] = (byte)AppString[i];
            }
            int ApplicationDataSize = Appdata.Length;

            // The buffer is fixed at 20 bytes and returned whole: the native return value and
            // bytesReturned are not checked, so the caller gets the buffer as it stands after the
            // call.
            byte[] outputBuffer = new byte[20];
            uint bytesReturned = 20;

            GetDeviceUniqueID(
                Appdata, ApplicationDataSize,
                DEVICE_ID_VERSION,
                outputBuffer, out bytesReturned
                );

            return outputBuffer;

        }

        /// <summary>
        /// Processing the HTTPResp stream
        /// </summary>
        /// <param name="resp">
        /// Stream
        /// </param>
        /// <param name="errMsg">
        /// Error Message that might have returned from the server
        /// </param>
        /// <returns>True or False</returns>
        public static bool processHttpResp(Stream resp, out string errMsg)
        {
            string _errMsg = null;
            bool _status = false;
            try
            {
                // Setting up a stream reader...
                NameValueCollection currentNode = new NameValueCollection();
                // The response is flattened into name and text pairs: each text node is stored
                // under the most recent element name, so nesting is lost, an element without text
                // gets no entry, and a repeated name keeps only its last text.
                string currentName = null;

                XmlTextReader xr = new XmlTextReader(resp);
                // This first Read moves onto the first node, and the loop's own Read then starts
                // from the node after it, so that first node, the XML declaration when there is
                // one, is never examined.
                xr.Read();

                while (xr.Read())
                {
                    switch (xr.NodeType)
                    {
                        //The element...
                        case XmlNodeType.Element:
                            currentName = xr.Name;
                            break;
                        case XmlNodeType.Text:
                            currentNode[currentName] = xr.Value;
                            break;
                        default:
                            break;
                    }
                }

                // Status becomes true when a STATUS value equals SUCCESS or a DESCRIPTION value
                // equals OK, both compared upper-cased;
                // <status>Failed</status><description>ok</description> therefore still returns
                // true, with errMsg set to "ok".
                foreach (string key in currentNode.Keys)
                {
                    if (key.ToUpper() == @"STATUS")
                    {
                        if (currentNode.Get(key).ToUpper() == "SUCCESS")
                        {
                            _status = true;
                        }

                    }
                    else if (key.ToUpper() == @"DESCRIPTION")
                    {
                        _errMsg = currentNode.Get(key).ToString();
                        if (_errMsg.ToUpper() == @"OK")
                        {
                            _status = true;
                        }
                    }
                }

                // errMsg is the DESCRIPTION text, or null when the response had none.
                errMsg = _errMsg;

            }
            catch (Exception)
            {
                // On an XML or read error errMsg gets this fixed text and the method returns
                // whatever _status held at that moment, false unless a status key had already been
                // matched.
                errMsg = @"exception error";
            }
            return _status;

        }

        /// <summary>
        /// Processing the HTTPResp stream
        /// </summary>
        /// <param name="resp">
        /// Stream
        /// </param>
        /// <param name="errMsg">
        /// Error Message that might have returned from the server
        /// </param>
        /// <param name="LocalID">
        /// Local ID that might have returned from the server
        /// </param>
        /// <param name="ContactID">
        /// Contact ID that might have returned from the server
        /// </param>
        /// <returns>True or False</returns>
        public static bool processSyncResp(Stream resp, out string errMsg,out string LocalID ,out string ContactID)
        {
            string _errMsg = null;
            string _contactId = null;
            string _localID = null;
           
            bool _status = false;
          
            try
            {
                // Setting up a stream reader...
                NameValueCollection currentNode = new NameValueCollection();
                string currentName = null;

                XmlTextReader xr = new XmlTextReader(resp);
                xr.Read();

                
                while (xr.Read())
                {
                    switch (xr.NodeType)
                    {
                        //The element...
                        case XmlNodeType.Element:
                            currentName = xr.Name;
                            break;
                        case XmlNodeType.Text:
                            currentNode[currentName] = xr.Value;
                            break;
                        default:
                            break;
                    }
                }

                // Same flattening and status test as processHttpResp, except that a DESCRIPTION of
                // OK does not count as success. LOCALID feeds LocalID, and CONTACTID and
                // CALENDARID both feed ContactID, so when both appear the one whose element first
                // appeared later in the document wins.
                foreach (string key in currentNode.Keys)
                {
                    if (key.ToUpper() == @"STATUS")
                    {
                        if (currentNode.Get(key).ToUpper() == "SUCCESS")
                        {
                            _status = true;
                        }
                    }
                    else if (key.ToUpper() == @"DESCRIPTION")
                    {
                        _errMsg = currentNode.Get(key).ToString();
                    }
                    else if (key.ToUpper() == @"LOCALID")
                    {
                        _localID = currentNode.Get(key).ToString();
                    }
                    else if (key.ToUpper() == @"CONTACTID" || key.ToUpper() == @"CALENDARID")
                    {    
                        _contactId = currentNode.Get(key).ToString();
                    }
                   
                            
                }

                // Keys not present leave these outputs null, while the exception path sets
                // ContactID and LocalID to empty strings, so null means absent and empty means the
                // parse failed.
                errMsg = _errMsg;
                ContactID = _contactId;
                LocalID = _localID;
            }
            catch (Exception)
            {
                ContactID = "";
                LocalID = "";
                errMsg = @"exception error";
                _status = false;
            }
            return _status;
        }

        /// <summary>
        /// Get all files (from specific folder) with specific extension.
        /// </summary>
        /// <param name="extName">
        /// It is a String array include file type that want to get.
        /// </param>
        /// <returns>
        /// File path that match condition.
        /// </returns>
        public static ArrayList SearchAllFile(string path, string[] extName)
        {
            // One full recursive walk runs per extension, so results are grouped by extension:
            // {"jpg", "png"} gives every "*.jpg" match first, then every "*.png" match. An empty
            // array gives an empty list and a null one throws.
            ArrayList fileNames = new ArrayList();
            String searchPattern = String.Empty;
            foreach (String extension in extName)
            {
                searchPattern = "*." + extension;
                ProcessDirectory(fileNames, path, searchPattern);
            }
            return fileNames;
        }

        /// <summary>
        /// Function for search file and sub directory
        /// </summary>
        /// <param name="data">
        /// Arraylist that hold all files that match condition.
        /// </param>
        /// <param name="targetDirectory">
        /// Path
        /// </param>
        /// <param name="searchPattern">
        /// File extension
        /// </param>
        public static void ProcessDirectory(ArrayList data,string targetDirectory,string searchPattern)
        {
            // Each call has its own catch, so a folder that cannot be listed loses only its own
            // files and subfolders while its siblings are still walked; if GetFiles succeeds but
            // GetDirectories fails, the files already added stay. The error itself is not
            // reported.
            try
            {
                // Process the list of files found in the directory.
                String[] fileEntries = Directory.GetFiles(targetDirectory, searchPattern);
                // Files of a folder are added before any subfolder is entered, so each folder's
                // matches precede those of its children.
                foreach (String fileName in fileEntries)
                {
                    data.Add(fileName);
                }

                // Recurse into subdirectories of this directory.
                String[] subdirectoryEntries = Directory.GetDirectories(targetDirectory);
                foreach (String subdirectory in subdirectoryEntries)
                    ProcessDirectory(data, subdirectory, searchPattern);
            }
              
            catch 
            {
                
            }
        }

        /// <summary>
        /// This function will resize picturebox and also re-distrubte it inside clientRect .
        /// </summary>
        /// <param name="bg">
        /// PictureBox that want to resize.
        /// </param>
        /// <param name="clientRect">
        /// Rectangle that picturebox want to resize to.
        /// </param>
        public static void Background(PictureBox bg, Rectangle clientRect)
        {
            // Only bg is checked; a bg whose Image is null throws on the first size read below.
            if (bg == null)
                return;

            Image image = bg.Image;
            // Location less than clientRect backgroundWidth
            int x = (clientRect.Width - image.Width) / 2;            
            // x centres the image horizontally and is negative when the image is wider; the width
            // runs to the right edge and is capped at the image width. With a 240-pixel client and
            // a 200-pixel image, x is 20 and the width 220, cut back to 200; with a 300-pixel
            // image, x is -30 and the width stays 270, so the box starts left of the client area.
            bg.Left = x;
            bg.Width = clientRect.Width - x;

            if (bg.Width > image.Width)
                bg.Width = image.Width;

            // The vertical placement repeats the same arithmetic with heights.
            int y = (clientRect.Height - image.Height) / 2;           
            bg.Top = y;
            bg.Height = clientRect.Height - y;
            if (bg.Height > image.Height)
                bg.Height = image.Height;
        }
        #endregion

        #region GET
        /// <summary>
        /// Get UserID
        /// config file = data.dat
        /// </summary>
        /// <returns>
        /// User ID
        ///</returns>
        public static string GetUserId()
        {
            // Returns an empty string when the key or the data file is missing, since
            // GetUserConfigFile never returns null.
            return GetUserConfigFile("[userid]");
        }

        #region Voice Call
        /// <summary>
        /// Get the value that display in UI about voice recording settings
        /// config file = data.dat
        /// </summary>
        /// <returns>
        /// int 
        /// </returns>
        public static int GetVoiceCallRecordingSettings()
        {
            // The initial 1 never survives: a parsed value replaces it, and a missing or
            // non-numeric setting makes Convert.ToInt32 throw, which turns it into 0.
            int value = 1;
            try
            {
                value = Convert.ToInt32(GetUserConfigFile("[voice recording]"));
            }
            catch
            {
                value = 0;
            }
            return value;
        }
        
        /// <summary>
        /// Get Speaker phone enable/disable setting
        /// config file = data.dat
        /// </summary>
        /// <returns>
        /// int 1-enable speaker phome 0 normal
        /// </returns>
        public static int GetSpeakerPhoneOn()
        {
            // A missing or non-numeric value leaves 0; any stored number, even 7, is returned
            // unchanged.
            int value = 0;
            try
            {
                value = Convert.ToInt32(GetUserConfigFile("[Speaker On]"));
            }
            catch
            {
                
            }
            return value;
        }
        #endregion

        /// <summary>
        /// Get Phone ID
        /// config file = data.dat
        /// </summary>
        /// <returns>
        /// Phone ID</returns>
        public static string GetPhoneId()
        {
            return GetUserConfigFile("[phoneid]");
        }

        /// <summary>
        /// Get last time, autobackup was running
        /// config file = data.dat
        /// </summary>
        /// <returns>
        /// date time</returns>
        public static string GetLastAutoBackupRun()
        {
            return GetUserConfigFile("[auto last]");
        }

        /// <summary>
        /// Get autobackup last date 
        /// config file = data.dat
        /// </summary>
        /// <returns>
        /// last date</returns>
        /// 
        public static string GetAutoBackupLastDate()
        {
            return GetUserConfigFile("[last auto backup date]");
        }
        /// <summary>
        /// Get autobackup last items
        /// config file = data.dat
        /// </summary>
        /// <returns>
        /// last items</returns>
        /// 
        public static string GetAutoBackupLastItem()
        {
            return GetUserConfigFile("[last auto backup summary]");
        }

        /// <summary>
        /// Get upload item type
        /// document, image ...wat so ever
        /// config file = data.dat
        /// </summary>
        /// <returns>
        /// string</returns>
        public static string GetUploadItemType()
        {

            return GetUserConfigFile("[backup type]");
        }

        /// <summary>
        /// Get last archive run - date time
        /// config file = data.dat
        /// </summary>
        /// <returns>
        /// date</returns>
        /// 
        public static string GetLastArchiveRun()
        {
            return GetUserConfigFile("[last_archive]");
        }
        /// <summary>
        /// Get scheduler info
        /// status,day ,time and frequency
        /// </summary>
        /// <param name="status"></param>
        /// <param name="frequency"></param>
        /// <param name="day"></param>
        /// <param name="time"></param>
        /// 
        public static void GetScheduler(ref string status, ref string frequency,
            ref string day, ref string time)
        {
            // Four separate reads, each of which reopens and rescans the data file.
            string tempStatus = GetUserConfigFile("[scheduler_status]");
            string tempFrequency = GetUserConfigFile("[scheduler_frequency]");
            string tempDay = GetUserConfigFile("[scheduler_day]");
            string tempTime = GetUserConfigFile("[scheduler_time]");

            status = tempStatus;
            frequency = tempFrequency;
            day = tempDay;
            time = tempTime;
        }

        /// <summary>
        /// Get file size
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetFileSize(Constants.BinaryType type)
        {
            // Types other than the three handled return "0", whereas a handled type with no stored
            // value returns an empty string.
            string size = "0";

            if (type == Constants.BinaryType.IMAGE)
            {
                size = GetUserConfigFile("[image size]");
            }
            else if (type == Constants.BinaryType.AUDIO)
            {
                size = GetUserConfigFile("[audio size]");
            }
            else if (type == Constants.BinaryType.VIDEO)
            {
                size = GetUserConfigFile("[video size]");
            }

            return size;

        }
        #endregion

        #region SET
        /// <summary>
        /// Set the file size for the binary type
        /// 
        /// config file = data.dat
        /// </summary>
        /// <param name="fileSize"></param>
        /// <param name="type"></param>
        public static void SetFileSize(string fileSize, Constants.BinaryType type)
        {
            // Any other type writes nothing.
            if (type == Constants.BinaryType.IMAGE)
            {
                SaveUserConfigFile("[image size]", fileSize);
            }
            else if (type == Constants.BinaryType.AUDIO)
            {
                SaveUserConfigFile("[audio size]", fileSize);
            }
            else if (type == Constants.BinaryType.VIDEO)
            {
                SaveUserConfigFile("[video size]", fileSize);
            }
        }
        /// <summary>
        /// Set last archive run
        /// config file = data.dat
        /// </summary>
        /// <param name="lastArchive"></param>
        /// 
        public static void SetLastArchiveRun(string lastArchive)
        {
            SaveUserConfigFile("[last_archive]", lastArchive);
        }

        /// <summary>
        /// Set User ID
        /// config file = data.dat
        /// </summary>
        /// <param name="userId">String</param>
        public static void SetUserId(string userId)
        {
            SaveUserConfigFile("[userid]", userId);

        }

        #region Voice Call
        /// <summary>
        /// Set Type of voice call recording
        /// </summary>
        /// <param name="type">
        /// Constants.RecordCall
        /// </param>
        public static void SetVoiceCallRecordingSettings(Constants.RecordCall type)
        {
            // The enum is stored as its underlying number, which GetVoiceCallRecordingSettings
            // reads back with Convert.ToInt32.
            int value = (int)type;
            SaveUserConfigFile("[voice recording]", value.ToString());

        }

        /// <summary>
        /// enable speaker phone to be used!
        /// </summary>
        /// <param name="On"> 1 is Enable , 0 is Disable</param>
        public static void SetSpeakerPhoneOn(int On)
        {
            // Stored as plain text, so any integer is kept and GetSpeakerPhoneOn returns it as is.
            SaveUserConfigFile("[Speaker On]", On.ToString());
        }
        #endregion

        /// <summary>
        /// Set auto backup last date
        /// config file = data.dat
        /// </summary>
        /// <param name="dateTime"></param>
        /// 
        public static void SetAutoBackupLastDate(string dateTime)
        {
            SaveUserConfigFile("[last auto backup date]", dateTime);
        }
        /// <summary>
        /// Set auto backup last items
        /// config file = data.dat
        /// </summary>
        /// <param name="items"></param>
        /// 
        public static void SetAutoBackupLastItem(string items)
        {
            SaveUserConfigFile("[last auto backup summary]", items);
        }

        /// <summary>
        /// Set Last time auto backup was run
        /// config file = data.dat
        /// </summary>
        /// <param name="time"></param>
        public static void SetLastAutoBackupRun(string time)
        {
            SaveUserConfigFile("[auto last]", time);
        }

        /// <summary>
        /// Get the Installation Directory of the main app.
        /// 
        /// config file = data.dat
        /// </summary>
        /// <returns></returns>
        public static string GetInstalledApp()
        {
            try
            {
                // GetUserConfigFile already catches its own read errors, so a missing key comes
                // back as an empty string from the inner call.
                return GetUserConfigFile("[App Dir]");
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// set name of the app installed.
        /// 
        /// config file = data.dat
        /// </summary>
        public static void SetInstalledApp()
        {
            // GetDir gives the folder of the assembly holding this class, so the stored path is
            // that folder at the moment of the call.
            SaveUserConfigFile("[App Dir]", GetDir());

        }

        /// <summary>
        /// Returns the directory of the installation folder
        /// of the Call Recording Listener.
        /// 
        /// config file = data.dat
        /// </summary>
        /// <returns>Directory path.</returns>
        public static string GetInstalledListenerApp()
        {
            try
            {
                return GetUserConfigFile("[Listener Dir]");
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Save the installation folder path of the
        /// Call Recording Listener.
        /// 
        /// config file = data.dat
        /// </summary>
        public static void SetInstalledListenerApp()
        {
            // Stores the same folder that SetInstalledApp stores, under a different key; which key
            // is written depends only on which of the two methods runs.
            SaveUserConfigFile("[Listener Dir]", GetDir());
        }

        /// <summary>
        /// Set scheduler info
        /// </summary>
        /// <param name="status"></param>
        /// <param name="frequency"></param>
        /// <param name="day"></param>
        /// <param name="time"></param>
        public static void SetScheduler(string status, string frequency,
            string day, string time)
        {
            // Each key is saved by its own read and rewrite of the file, four passes in all; a
            // failure partway is swallowed inside SaveUserConfigFile and can leave some keys
            // updated and others not.
            SaveUserConfigFile("[scheduler_status]", status);
            SaveUserConfigFile("[scheduler_frequency]", frequency);
            SaveUserConfigFile("[scheduler_day]", day);
            SaveUserConfigFile("[scheduler_time]", time);

        }

        /// <summary>
        /// Allow user to set wifi to wifi network ONLY
        /// </summary>
        /// <param name="status"></param>
        public static void SetWifiModeOnly(bool status)
        {
            // bool.ToString gives "True" or "False", which GetWifiModeOnly parses back.
            SaveUserConfigFile("[Wifi Only]", status.ToString());
        }

        public static bool GetWifiModeOnly()
        {
            string sval;
            // Convert.ToBoolean accepts "True" and "False" in any case; an empty or other value
            // throws and is read as false.
            sval = GetUserConfigFile("[Wifi Only]");
            try
            {
                return Convert.ToBoolean(sval);
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// Set Phone ID - not the devices!!
        /// config file = data.dat
        /// </summary>
        /// <param name="phoneId">String</param>
        public static void SetPhoneId(string phoneId)
        {
            SaveUserConfigFile("[phoneid]", phoneId);

        }

        /// <summary>
        /// The type of item if want to auto upload.
        /// eg. documents, image...
        /// 
        /// config file = data.dat
        /// </summary>
        /// <param name="itemType"></param>
        public static void SetUploadItemType(string itemType)
        {
            SaveUserConfigFile("[backup type]", itemType);
        }

        /// <summary>
        /// Save the Custom (System) Message to file.
        /// </summary>
        /// <param name="msg">Message (up to 200 chars) to save</param>
        public static void SetSystemMessage(string msg)
        {
            // The message is saved as one line, so a message containing a line break is read back
            // only up to that break; nothing here limits its length.
            SaveUserConfigFile("[system message]", msg);
        }

        /// <summary>
        /// Retrieve the Custom (System) Message saved in file.
        /// </summary>
        /// <returns>Parsed Message</returns>
        public static string GetSystemMessage() 
        {
            return GetUserConfigFile("[system message]");
        }

        /// <summary>
        /// Get the username of the logged in user
        /// config file = data.dat
        /// </summary>
        /// <returns>String</returns>
        public static string GetUserName()
        {
            return GetUserConfigFile("[username]");
        }

        /// <summary>
        /// Get the password of the logged in user
        /// config file = data.dat
        /// </summary>
        /// <returns>String</returns>
        public static string GetPassword()
        {
            return GetUserConfigFile("[password]");
        }

        /// <summary>
        /// this function is call file path
        /// type = means which type is needed to get from what location.
        /// e.g image from > [image path] >> /my documents/photo/
        /// </summary>
        /// <param name="type">Constant</param>
        /// <returns>return the directory that need to retrieve from data.dat</returns>
        public static string GetPath(Constants.BinaryType type)
        {
            // An unmatched type leaves the key empty, and since every line starts with the empty
            // string, GetUserConfigFile then returns the file's first line minus its first
            // character.
            string strPath = "";
            if (type == Constants.BinaryType.IMAGE)
            {
                strPath = "[image path]";
            }
            else if (type == Constants.BinaryType.VIDEO)
            {
                strPath = "[video path]";
            }
            else if (type == Constants.BinaryType.AUDIO)
            {
                strPath = "[audio path]";
            }
            else if (type == Constants.BinaryType.CALL_LOG_AUDIO)
            {
                strPath = "[call log path]";
            }
            string returnPath = GetUserConfigFile(strPath);
            // A single backslash is put in front, so a stored My Documents\Photo becomes \My
            // Documents\Photo and an empty value becomes just a backslash.
            returnPath = "\\" + returnPath;
            return returnPath;

        }

        /// <summary>
        /// this function is call file path
        /// type = means which type is needed to get from what location.
        /// e.g image from > [image restore path] >> /my documents/photo/
        /// </summary>
        /// <param name="type">Constant</param>
        /// <returns>return the directory that need to retrieve from data.dat</returns>
        public static string GetRestorePath(Constants.BinaryType type)
        {
            // Call-log audio, like any other unmatched type, leaves the key empty and so gets the
            // file's first line minus its first character.
            string strPath = "";
            if (type == Constants.BinaryType.IMAGE)
            {
                strPath = "[image restore path]";
            }
            else if (type == Constants.BinaryType.VIDEO)
            {
                strPath = "[video restore path]";
            }
            else if (type == Constants.BinaryType.AUDIO)
            {
                strPath = "[audio restore path]";
            }

            return @"\" + GetUserConfigFile(strPath);
        }

        /// <summary>
        /// Get the Server Path for accessing the Server Files: Incl. WSDL
        /// config file = data.dat
        /// </summary>
        /// <returns></returns>
        public static string GetServerPath()
        {
            return GetUserConfigFile("[url]");
        }

        /// <summary>
        /// Save the Server Path for accessing the Server Files: Incl. WSDL
        /// config file = data.dat
        /// </summary>
        /// <param name="path"></param>
        public static void SetServerPath(string path)
        {
            SaveUserConfigFile("[url]", path);
        }

        /// <summary>
        /// Get Default Language from config file
        /// config file = data.dat
        /// </summary>
        /// <returns></returns>
        public static string GetDefaultLanguage()
        {
            return GetUserConfigFile("[LANG]");

        }

        /// <summary>
        /// Set Default Language to config file.
        /// config file = data.dat
        /// </summary>
        /// <param name="language"></param>
        public static void SetDefaultLanguage(string language)
        {
            SaveUserConfigFile("[LANG]", language);
        }

        /// <summary>
        /// If user already has a ID , we can log him / her directly
        /// without asking for login name and passsword
        /// config file = data.dat
        /// </summary>
        /// <returns></returns>
        public static bool HaveUserID()
        {
            // True for any non-empty value, even a single space.
            bool bHaveUserId = false;
            try
            {
                if (GetUserConfigFile("[userid]").Length > 0)
                {
                    bHaveUserId = true;
                }
            }
            catch
            {
            }

            return bHaveUserId;
        }

        /// <summary>
        /// Check whether the given section has a value in the config file
        /// config file = data.dat
        /// </summary>
        /// <returns></returns>
        public static bool IsSectionExist(string section)
        {
            bool bHaveUserId = false;
            try
            {
                // Matching is by line prefix, so a section passed without its closing bracket,
                // such as "[user", also matches a line starting "[userid]"; an empty section tests
                // the first line of the file instead.
                if (GetUserConfigFile(section).Length > 0)
                {
                    bHaveUserId = true;
                }
            }
            catch
            {
            }

            return bHaveUserId;
        }

        /// <summary>
        /// If user already has a TAG in the config file then we can proceed straight to send the
        /// data/media to the server, without prompting this user for TAG details.
        /// config file = data.dat
        /// </summary>
        /// <returns></returns>
        public static bool HaveUserTag()
        {
            bool bHaveUserTag = false;
            try
            {
                // SetTagList with an empty list stores an empty value, which makes this false,
                // while a single tag stores "tag," and makes it true.
                if (GetUserConfigFile("[tags]").Length > 0)
                {
                    bHaveUserTag = true;
                }
            }
            catch { }

            return bHaveUserTag;
        }

        /// <summary>
        /// If user already has a GROUP in the config file then we can proceed straight to send the
        /// data/media to the server, without prompting this user for GROUP details.
        /// config file = data.dat
        /// </summary>
        /// <returns></returns>
        public static bool HaveUserGroup()
        {
            bool bHaveUserGroup = false;
            try
            {
                // The same test as HaveUserTag, on the group key.
                if (GetUserConfigFile("[group]").Length > 0)
                {
                    bHaveUserGroup = true;
                }
            }
            catch { }

            return bHaveUserGroup;
        }
        /// <summary>
        /// Set Path for type.
        /// </summary>
        /// <param name="path">String</param>
        /// <param name="type">Constants</param>
        public static void SetPath(string path, Constants.BinaryType type)
        {

            // An unmatched type leaves the key empty; every line then matches, so
            // SaveUserConfigFile replaces the file's last line with "=" followed by the path, or
            // appends that text when the file is missing or empty.
            string strPath = "";

            if (type == Constants.BinaryType.IMAGE)
            {
                strPath = "[image path]";
            }
            else if (type == Constants.BinaryType.VIDEO)
            {
                strPath = "[video path]";
            }
            else if (type == Constants.BinaryType.AUDIO)
            {
                strPath = "[audio path]";
            }
            else if (type == Constants.BinaryType.CALL_LOG_AUDIO)
            {
                strPath = "[call log path]";
            }

            SaveUserConfigFile(strPath, path);
        }

        /// <summary>
        /// Set the value of the restore path
        /// 
        /// config file = data.dat
        /// </summary>
        /// <param name="type"></param>
        /// <param name="path"></param>
        public static void SetRestorePath(string path, Constants.BinaryType type)
        {
            // Call-log audio, and any other unmatched type, reaches SaveUserConfigFile with an
            // empty key and so replaces the last line of the file.
            string strPath = "";

            if (type == Constants.BinaryType.IMAGE)
            {
                strPath = "[image restore path]";
            }
            else if (type == Constants.BinaryType.VIDEO)
            {
                strPath = "[video restore path]";
            }
            else if (type == Constants.BinaryType.AUDIO)
            {
                strPath = "[audio restore path]";
            }

            SaveUserConfigFile(strPath, path);

        }
        #endregion
        /// <summary>
        /// pocketoutlook.contact  return time is local time not UTC time.
        /// if insert into server must convert to UTC time.
        /// </summary>
        /// <param name="srcDateTime">
        /// DateTime - the time need to convert.
        /// </param>
        /// <returns>
        /// Return a DateTime that had been converted.
        /// </returns>
        public static DateTime ConvertCallLogsTime(DateTime srcDateTime)
        {
            // A DateTime whose Kind is Unspecified is treated as local time by ToUniversalTime.
            return srcDateTime.ToUniversalTime();
        }

        #region Formatter
        /// <summary>
        /// FormatPhoneNumber
        /// </summary>
        /// <param name="phone">
        /// String phone Number
        /// </param>
        /// <returns>
        /// Phone number without ()- and spaces
        /// </returns>
        public static string FormatPhoneNumber(string phone)
        {
            // Drops every '(', ')', '-' and space one character at a time, so "(012) 345-6789"
            // becomes "0123456789" while '+' and '.' are kept. The trims afterwards can still
            // remove other leading or trailing whitespace such as tabs; a null phone throws.
            string strReturn = "";
            for (int i = 0; i < phone.Length; i++)
            {
                string text = phone.Substring(i, 1);

                if (text != "(" && text != ")" && text != "-" && text != " ")
                {
                    strReturn = strReturn + phone.Substring(i, 1);
                }
            }

            strReturn = strReturn.TrimStart();
            strReturn = strReturn.TrimEnd();

            return strReturn;

        }
        

        /// <summary>
        /// this function is create yyyy-mm-dd formating 
        /// </summary>
        /// <param name="dateTime">
        /// DateTime
        /// </param>
        /// <returns>
        /// Formating yyyy-mm-dd
        /// </returns>
        public static string FormatDate(DateTime dateTime)
        {
            // MM is the month, whereas mm would be minutes; the year, month and day come from the
            // current culture's calendar.
            return dateTime.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// this function is create HH:mm:ss formating
        /// </summary>
        /// <param name="dateTime">
        /// DateTime
        /// </param>
        /// <returns>
        /// Formating HH:mm:ss
        /// </returns>
        public static string FormatTime(DateTime dateTime)
        {
            // HH is the 24-hour clock, so 2:05 in the afternoon comes out as 14:05:00.
            return dateTime.ToString("HH:mm:ss");
        }

        #endregion Formatter

       
        #region Data file read/write

        /// <summary>
        /// Get Data from data.dat
        /// </summary>
        /// <param name="section"> Section tat need to retrieve from data.dat
        /// </param>
        /// <returns>
        /// return string</returns>
        public static string GetUserConfigFile(string section)
        {
            //Get executing dll dir
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
            //folder use to access that running ad
            string strFilePath = @"\rsevenShared\data.dat";
            // The file is a fixed absolute path at the device root, not under the assembly folder,
            // so every program reading it shares the same settings.
            string data = "";

            // A missing file, a missing key and a read error all give an empty string, so callers
            // cannot tell them apart.
            try
            {
                //If found data.dat folder
                if (File.Exists(strFilePath))
                {
                    //open data.dat file to read
                    Stream StreamObj = File.Open(strFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    TextReader Rs = new StreamReader(StreamObj);

                    //check config section
                    while ((data = Rs.ReadLine()) != null)
                    {
                        // The first line starting with the section wins, and the match is by
                        // prefix; Substring skips the section plus one character, normally '='.
                        // For the line "[userid]=53" and section "[userid]", eight characters plus
                        // one are skipped, leaving "53". A line that is exactly the section with
                        // nothing after it makes Substring throw, and the result becomes empty.
                        if (data.StartsWith(section))
                        {
                            data = data.Substring(section.Length + 1);
                            break;
                        }
                    }

                    Rs.Close();
                    StreamObj.Close();

                    // Reaching the end of the file without a match leaves data null from the last
                    // ReadLine.
                    if (data == null)
                    {
                        //return empty string if config section not there.
                        data = "";
                    }
                }
            }
            catch
            {
                data = "";
            }
            return data;

        }
        
        /// <summary>
        /// Save Data to data.dat
        /// </summary>
        /// <param name="section">data.dat is using[label] and value format.
        /// therefore section is "[label]" and data is "value"</param>
        /// <param name="data">value that need to save to data.dat</param>
        public static void SaveUserConfigFile(string section, string data)
        {//Get executing dll dir
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);

            //folder use to access that running ad
            string strFilePath = @"\rsevenShared\data.dat";


            //declare a Stream Object
            Stream StreamObj = null;
            // iFound ends as the index of the last matching line, so with duplicate keys only the
            // last is replaced, while GetUserConfigFile keeps reading the first one and its old
            // value.
            int iFound = -1;
            ArrayList arrTemp = new ArrayList();

            try
            {
                //If no first time.
                //found folder
                if (File.Exists(strFilePath))
                {
                    //open ini file to read
                    StreamObj = File.Open(strFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    TextReader Rs = new StreamReader(StreamObj);


                    //update the section if section found
                    //if not found create new section
                    //sample
                    //[userid]=userid is section
                    //53 is value
                    string Line;
                    while ((Line = Rs.ReadLine()) != null)
                    {

                        arrTemp.Add(Line);
                        if (Line.StartsWith(section))
                        {
                            iFound = arrTemp.Count - 1;
                        }


                    }

                    // Closing the FileStream releases the file before it is reopened for writing
                    // below.
                    StreamObj.Close();

                }

                //have config section
                //update the config section
                if (iFound >= 0)
                {
                    // FileMode.Create empties the file, and every saved line is written back in
                    // order with only one line changed, so lines keep their positions: with
                    // [userid]=53 followed by [LANG]=en, saving [LANG] as fr rewrites both lines
                    // with [userid]=53 still first.
                    StreamObj = File.Open(strFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                    TextWriter Ts = new StreamWriter(StreamObj);
                    // The value is written as is, so a value containing a line break splits into
                    // separate lines, and only the part before the break is read back under this
                    // key.
                    arrTemp[iFound] = section + "=" + data;
                    int i = 0;
                    while (i < arrTemp.Count)
                    {
                        Ts.WriteLine(arrTemp[i++]);
                    }

                    Ts.Close();
                    StreamObj.Close();
                }
                else//need to create new section
                {
                    // No matching line, or no file: the pair is appended, and FileMode.Append
                    // creates a missing file; the folder itself must already exist, otherwise the
                    // error is swallowed below and nothing is saved.
                    StreamObj = File.Open(strFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    TextWriter Ts = new StreamWriter(StreamObj);
                    Ts.WriteLine(section + "=" + data);

                    Ts.Close();
                    StreamObj.Close();
                }
            }
            catch (Exception)
            {
            }
        }
		/// <summary>
        /// Reading and writing Stream Tog
        /// </summary>
        /// <param name="readStream">
        /// Readable Stream
        /// </param>
        /// <param name="writeStream">
        /// Writable Stream
        /// </param>
		public static void ReadWriteStream(Stream readStream, Stream writeStream)
        {
            // Copies in 256-byte chunks until Read returns 0, so a 600-byte source is written as
            // 256, 256 and 88 bytes. Both streams are closed at the end, so callers cannot use
            // either afterwards; an exception mid-copy leaves both open.
            int Length = 256;
            Byte[] buffer = new Byte[Length];
            int bytesRead = readStream.Read(buffer, 0, Length);
            // write the required bytes

            while (bytesRead > 0)
            {

                writeStream.Write(buffer, 0, bytesRead);
                bytesRead = readStream.Read(buffer, 0, Length);

            }
            readStream.Close();
            writeStream.Close();
			
        }
		#endregion Data file save and read
		#region Log file save and read


        /// <summary>
        /// Check if the Debug Flag is set
        /// </summary>
        /// <returns></returns>
        public static bool GetDebugFlag()
        {
            bool bHaveDebugFlag = false;
            // Any non-empty value turns the flag on, including "0" or "false".
            string s = GetUserConfigFile("[logging]");
            if (!string.IsNullOrEmpty(s))
            {
                bHaveDebugFlag = true;
            }
            return bHaveDebugFlag;
        }

        /// <summary>
        /// Perform logging to file - based on file size
        /// </summary>
        /// <param name="Log"></param>
        public static void Logging(String Log)
        {
            // hh is the 12-hour clock and no AM or PM marker is written, so morning and evening
            // entries show the same hour. Each entry is the stamped text, a line break and a
            // dashed separator line.
            String strLog = DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss") + "\t\t: " + Log.ToString() + "\r\n";
            strLog += "----------------------------------------------------------------------------";
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);

            string strFilePath = path + @"\LOGGER.TXT";

            try
            {
                // LOGGER.TXT is deleted once it passes 1,048,576 bytes, so the next write starts a
                // fresh file; a missing file makes FileInfo.Length throw, which the catch ignores.
                FileInfo fiDel = new FileInfo(strFilePath);

                //Delete the log file if it has gone > 1MB in size.
                if (fiDel.Length > 1048576L)
                {
                    fiDel.Delete();
                }
            }
            catch { }

            // The append itself is outside any try, so a failure to open or write the log reaches
            // the caller.
            Stream StreamObj = File.Open(strFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            TextWriter Ts = new StreamWriter(StreamObj);

            
            Ts.WriteLine(strLog);

            Ts.Close();
            StreamObj.Close();
        }

        public static string WriteAttachmentFile(string fileName, string binary)
        {
            
            // The file goes in the assembly folder under the given name, FileMode.Create replaces
            // any earlier file of that name, and the full path is returned.
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
            string strFilePath = appPath + @"\" + fileName;
            Stream StreamObj = File.Open(strFilePath,FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
           
            BinaryWriter bw = new BinaryWriter(StreamObj);
            // Written as characters (UTF-8), so the file holds the text alone, with no length
            // prefix.
            bw.Write(binary.ToCharArray());
            bw.Close();
            StreamObj.Close();

            return strFilePath;
           
        }
        #endregion Log file save and read
        /// <summary>
        /// View a string and returns all its numbers
        /// (Ignores all characters)
        /// </summary>
        /// <param name="text"></param>
        /// <returns>
        /// string
        /// </returns>
        public static string GetNumber(string text)
        {
            // numOnly starts null, and string concatenation treats null as empty, so the first
            // digit starts the string; text with no digits returns null, not an empty string. For
            // "+60 (12) 3" the result is "60123".
            string numOnly = null;

            for (int i = 0; i < text.Length; i++)
            {
                string character = text.Substring(i, 1);

                //Only find the numbers
                if (Char.IsDigit(character, 0))
                {
                    numOnly += character;
                }
            }

            //return the string that contained only numbers.
            return numOnly;
        }
        
        /// <summary>
        /// This function is resize bitmap
        /// </summary>
        /// <param name="b">
        /// Bitmap that need to be resize
        /// </param>
        /// <param name="nWidth">
        /// Width
        /// </param>
        /// <param name="nHeight">
        /// Height
        /// </param>
        /// <returns></returns>
		public static Bitmap ResizeBitmap(Bitmap b, int nWidth, int nHeight)
        {
            // Stretches the whole source onto the new size, so the aspect ratio changes unless the
            // caller keeps it: a 200x100 source resized to 100x100 is squeezed horizontally. The
            // source is left untouched, and the caller owns the returned bitmap.
            Bitmap resized = new Bitmap(nWidth, nHeight);
            using (Graphics g = Graphics.FromImage(resized))
            {
                g.DrawImage(b, new Rectangle(0, 0, nWidth, nHeight),
                               new Rectangle(0, 0, b.Width, b.Height),
                               GraphicsUnit.Pixel);
            }
            return resized;
        }

		#region Dir Handling
		/// <summary>
        /// Get executing directory
        /// </summary>
        /// <returns></returns>
        public static string GetDir()
        {
            // Folder of the assembly holding this class; Logging, ErrLogging and
            // WriteAttachmentFile build the same path inline.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);

        }
		
		public static void CalculateDownloadTime(double fileSizeKB, int speed, ref int timeHour, ref int timeMinute, ref int timeSec)
        {
            // A zero size gives zero without dividing; a non-zero size with a speed of 0 divides
            // to infinity, and Convert.ToInt32 then throws an OverflowException.
            double totalminute = 0;
            if (fileSizeKB != 0)
                totalminute = (fileSizeKB * 8.192) / speed;

            // The value is split with 3600 and 60, so it is handled as a count of seconds: 1000 KB
            // at a speed of 64 gives 8192 / 64 = 128, which is 0 hours, 2 minutes and 8 seconds.
            // Convert.ToInt32 rounds to the nearest whole number, halves to even, so 128.5 becomes
            // 128.
            timeHour = Convert.ToInt32(totalminute) / 3600;
            timeMinute = (Convert.ToInt32(totalminute) % 3600 / 60);
            timeSec = Convert.ToInt32(totalminute) % 60;
        }
		
		#endregion Dir handling
        /// <summary>
        /// Retrieve the saved Tags from config file and
        /// split into and array list
        /// config file = data.dat
        /// </summary>
        /// <returns>
        /// ArrayList return
        /// </returns>
        public static ArrayList GetTagList()
        {
            ArrayList tags = new ArrayList();
            string s = Utilities.GetUserConfigFile("[tags]");
            char[] delimiter = new char[] { ',' };      // two parameters
            // Splitting "work,home," gives "work", "home" and an empty piece; the empty piece,
            // from the trailing comma SetTagList writes, is dropped below, as is an empty stored
            // value. Spaces around a tag are not trimmed.
            string[] split = s.Split(delimiter);        // one parameter

            foreach (string st in split)
            {
                if (st.Length > 0)
                {
                    tags.Add(st);
                }
            }

            return tags;
        }
        /// <summary>
        /// Retrieve the saved Groups from config file and
        /// split into and hash table
        /// config file = data.dat
        /// </summary>
        /// <returns>
        /// Hashtable return
        /// </returns>
        public static Hashtable GetGroupList()
        {
            // Keys are group ids and values group names, both strings, and the Hashtable keeps no
            // order; "12;Family,15;Work," maps 12 to Family and 15 to Work.
            Hashtable groups = new Hashtable();
            string s = Utilities.GetUserConfigFile("[group]");
            char[] delimiter = new char[] { ',' };      // two parameters
            string[] split = s.Split(delimiter);        // one parameter

            foreach (string st in split)
            {
                if (st.Length > 0)
                {
                    // Each group entry is "id;name". An entry with no ';' has only one part, so
                    // groupParts[1] throws; a repeated id makes Hashtable.Add throw.
                    char[] delLine = new char[] { ';' }; //belvizoGRoupID;belvizoGroupName
                    // An entry with more than one ';' keeps only its first two parts.
                    string[] groupParts = st.Split(delLine);        // one parameter
                    if (groupParts[0] != null && groupParts[1] != null)
                        groups.Add(groupParts[0], groupParts[1]);
                }
            }

            return groups;
        }

        /// <summary>
        /// Retrieve the Send Profile Groups from config file and
        /// split into array list
        /// config file = data.dat
        /// </summary>
        /// <returns>
        /// ArrayList return
        /// </returns>
        public static ArrayList GetSendList()
        {
            // Each comma-separated profile is split on '|' into positional fields, in the order
            // SetSendList writes and ParseSendProfileXML fills: send id, service name, eight
            // numeric flags, album name.
            ArrayList slist = new ArrayList();
            string s = Utilities.GetUserConfigFile("[send]");
            char[] delimiter = new char[] { ',' };      // two parameters
            char[] fieldDelimiter = new char[] { '|' };      // two parameters

            string[] split = s.Split(delimiter);        // one parameter

            foreach (string st in split)
            {
                if (st.Length > 0)
                {
                    string[] fields = st.Split(fieldDelimiter);
                    Constants.SEND_PROFILE_STRUCT slstruct = new Constants.SEND_PROFILE_STRUCT();
                    slstruct.sendid = fields[0];
                    slstruct.servicename = fields[1];
                    // Each numeric field is parsed in its own try, so a missing, empty or
                    // non-numeric one leaves that member at its default and the others still
                    // parse.
                    try
                    {
                        slstruct.image = Convert.ToInt32(fields[2].ToString());
                    }
                    catch { }
                    try
                    {
                        slstruct.video = Convert.ToInt32(fields[3].ToString());
                    }
                    catch { }
                    try
                    {
                        slstruct.audio = Convert.ToInt32(fields[4].ToString());
                    }
                    catch { }
                    try
                    {
                        slstruct.sms = Convert.ToInt32(fields[5].ToString());
                    }
                    catch { }
                    try
                    {
                        slstruct.mail = Convert.ToInt32(fields[6].ToString());
                    }
                    catch { }
                    try
                    {
                        slstruct.contact = Convert.ToInt32(fields[7].ToString());
                    }
                    catch { }
                    try
                    {
                        slstruct.calendar = Convert.ToInt32(fields[8].ToString());
                    }
                    catch { }
                    try
                    {
                        slstruct.calllog = Convert.ToInt32(fields[9].ToString());
                    }
                    catch { }
                    // fields[1] and fields[10] are read without a guard, so a profile with fewer
                    // than eleven fields throws an IndexOutOfRangeException that reaches the
                    // caller; the trailing '|' from SetSendList adds a twelfth, empty field, which
                    // is not read.
                    slstruct.albumName = fields[10].ToString();

                    slist.Add(slstruct);

                }
            }

            return slist;
        }
        

        /// <summary>
        /// Replace the Tags in the config file with the new value
        /// config file = data.dat
        /// </summary>
        public static void SetTagList(ArrayList tag)
        {
            string stags = "";
            // Each tag is followed by a comma, so ["work", "home"] is saved as "work,home,"; a tag
            // containing a comma would come back from GetTagList as two tags. Every element must
            // be a string, or the foreach cast throws.
            foreach (string t in tag)
            {
                stags = stags + t + ",";
            }
            Utilities.SaveUserConfigFile("[tags]", stags);
        }

        /// <summary>
        /// Replace the Group in the config file with the new value
        /// config file = data.dat
        /// </summary>
        public static void SetGroupList(ArrayList groups)
        {
            string sgroups = "";
            // Same format as SetTagList; GetGroupList splits each entry on ';' into id and name,
            // so entries take the "id;name" form.
            foreach (string t in groups)
            {
                sgroups = sgroups + t + ",";
            }
            Utilities.SaveUserConfigFile("[group]", sgroups);
        }

        /// <summary>
        /// Replace the Send Profiles in the config file with the new value
        /// config file = data.dat
        /// </summary>
        public static void SetSendList(ArrayList profiles)
        {
            string sprofiles = "";
            // Each element must be a string array; its items are each followed by '|' and the
            // profile ends with ','. An eleven-item array like those ParseSendProfileXML builds is
            // saved as "id|name|...|album|,", and null items, which ParseSendProfileXML leaves for
            // missing elements, become empty text.
            foreach (string[] sList in profiles)
            {
                foreach (string t in sList)
                {
                    sprofiles = sprofiles + t + "|";
                }
                sprofiles = sprofiles + ",";
            }
            Utilities.SaveUserConfigFile("[send]", sprofiles);
        }

        /// <summary>
        /// User defined system message box.
        /// </summary>
        /// <param name="errLevel">
        /// Level of the error.
        /// </param>
        /// <param name="errMsg">
        /// Error message to be displayed an logged.
        /// </param>
        public static void DisplayError(Constants.ErrorLevel errLevel, String errMsg)
        {
            // INFORMATION only shows a box, ERROR shows a box and logs, and every other level,
            // such as WARNING or CRITICAL, is logged without a box.
            if (errLevel == Constants.ErrorLevel.INFORMATION)
            {
                MessageBox.Show(errMsg, "Privodex", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }

            else if (errLevel == Constants.ErrorLevel.ERROR)
            {
                MessageBox.Show(errMsg, "Privodex", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                ErrLogging(errMsg, errLevel);
            }

            else
                ErrLogging(errMsg,errLevel);
        }



        /// <summary>
        /// Write an error entry to ERROR.TXT
        /// </summary>
        public static void ErrLogging(String Log, Constants.ErrorLevel errlevel)
        {
            string strlvl = "";
            // An unrecognised level leaves the label empty; DateTime.Now is formatted with the
            // current culture's default pattern, unlike the fixed pattern Logging uses.
            if (errlevel == Constants.ErrorLevel.CRITICAL)
            {
                strlvl = "CRITICAL ";
            }
            else if (errlevel == Constants.ErrorLevel.WARNING)
            {
                strlvl = "WARNING ";
            }
            else if (errlevel == Constants.ErrorLevel.ERROR)
            {
                strlvl = "ERROR ";
            }
            else if (errlevel == Constants.ErrorLevel.INFORMATION)
            {
                strlvl = "INFORMATION ";
            }
            String strLog = DateTime.Now + @": " + strlvl + @" - " + Log.ToString();
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
            string strFilePath = path + @"\ERROR.TXT";

            // ERROR.TXT is appended to without the size check LOGGER.TXT gets, and a failure to
            // open or write it reaches the caller.
            Stream StreamObj = File.Open(strFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            TextWriter Ts = new StreamWriter(StreamObj);

            Ts.WriteLine(strLog);

            Ts.Close();
            StreamObj.Close();

        }

        /// <summary>
        /// Find the child node based on name provided.
        /// </summary>
        /// <param name="parentNode">
        /// Node
        /// </param>
        /// <param name="named">
        /// Name of the node
        /// </param>
        /// <returns></returns>
        public static XmlNode FindChildNode(XmlNode parentNode, string named)
        {
            // Searches direct children only, returns null when none matches and throws when two
            // share the name, so every child is examined even after a match. Callers here pass the
            // XmlDocument, whose children include the root element, and use the result without a
            // null check, so a document whose root is not named response fails with a
            // NullReferenceException.
            XmlNode match = null;

            foreach (XmlNode child in parentNode.ChildNodes)
            {
                if (named == child.Name)
                {
                    if (match != null)
                        throw new Exception("MarkupParser::FindChildNode - duplicate child name detected");
                    else
                        match = child;
                }
            }

            return match;
        }

        /// <summary>
        /// The conents of the Syn message.
        /// </summary>
        /// <param name="stream"></param> - xml data
        /// <param name="Msg"></param> - Error Message
        /// <param name="syncItems"></param> - This will contain the altered contact list
        /// <returns></returns>
        public static bool ParseSyncItems(Stream stream, out String Msg, out ArrayList syncItems)
        {
            
            bool bStatus = false;
            string strDescr = "";
            // syncItems is created before the try, so the caller always receives a list, possibly
            // partial, even when parsing fails.
            syncItems = new ArrayList();

            //arr to hold all mediaId that been altered by server side
            ArrayList arrMediaCache = new ArrayList();
            
            //arr to hold all contactId that been altered by server side
            ArrayList arrContactCache = new ArrayList();

            // Status and description come from the response element's direct children, and each
            // child of data becomes at most one item. Contacts and calendars are deduplicated
            // through arrContactCache and media through arrMediaCache, SMS items are always added,
            // and call-log elements are skipped. Any exception ends the whole parse, and items
            // already added stay in syncItems.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(stream);

                XmlNode responseNode = Utilities.FindChildNode(doc, @"response");

                foreach (System.Xml.XmlNode node in responseNode.ChildNodes)
                {
                    //error message Status
                    if (node.Name == @"status")
                    {
                        //SUCCESS - success
                        if (node.InnerText.ToUpper() == "SUCCESS")
                            bStatus = true;
                    }
                    else if (node.Name == @"description")//SUCCESS if success
                    {
                        //failure message
                        strDescr = node.InnerText.ToString();
                    }
                    else if (node.Name == @"data")//full message content
                    {
                        XmlNodeList dataNodeList = node.ChildNodes;

                        foreach (XmlNode itemNode in dataNodeList)
                        {
                            // Reset for every item element, so a duplicate suppresses only its own
                            // item.
                            bool filterAdded = false;

                            //<media> = media
                            //<contact> = conatct
                            //<calendar> - calendar events
                            //<sms> - messages
                            if (itemNode.Name == @"contact")
                            {
                                //get all value in <contact> node
                                XmlNodeList ctList = itemNode.ChildNodes;

                                ContactDL cont = null;

                                string contactID = null;
                                string contactItemName = null;
                                string contactitemValue = null;

                                foreach (XmlNode fieldNode in ctList)
                                {
                                    //get <contactid>
                                    if (fieldNode.Name == @"contactid")
                                    {
                                        // The ContactDL is created on the contactid element, so
                                        // contactid must come before any item element; an item
                                        // seen first finds cont null, and the
                                        // NullReferenceException ends the parse.
                                        cont = new ContactDL();

                                        contactID = fieldNode.InnerText.ToString();

                                        //filter duplicate contact 
                                        if (!arrContactCache.Contains(contactID))
                                        {
                                            //save contactID to arr
                                            arrContactCache.Add(contactID);
                                        }
                                        else
                                        {
                                            //contactID found
                                            filterAdded = true;
                                            // Leaves the field loop at once, so the fields of a
                                            // repeated contact are never read.
                                            break;
                                        }

                                    }
                                    //get <item1> to <item15> 
                                    else if (fieldNode.Name.StartsWith(@"item"))
                                    {
                                        XmlNodeList itemList = fieldNode.ChildNodes;

                                        // contactitemValue is not reset between item elements, so
                                        // an item without a details child stores the previous
                                        // item's value; with several details children the last one
                                        // wins.
                                        contactItemName = fieldNode.Name;

                                        //get all elements from <item>
                                        foreach (XmlNode detailNode in itemList)
                                        {
                                            switch (detailNode.Name)
                                            {
                                                //get <details> = value from <item>
                                                case "details":
                                                    contactitemValue = detailNode.InnerText.ToString();
                                                    break;
                                            }
                                        }

                                        cont.contactId = contactID;
                                        cont.itemsContact[contactItemName] = contactitemValue;
                                    }

                                }

                                if (!filterAdded)
                                    syncItems.Add(cont);

                            }
                            else if (itemNode.Name == @"calendar")
                            {
                                XmlNodeList calList = itemNode.ChildNodes;
                                Calendar cal = new Calendar();

                                string strDate = "";
                                string strTime = "";
                                string strEndDate = "";
                                string strEndTime = "";

                                foreach (XmlNode fieldNode in calList)
                                {
                                    // Most numeric fields go through Convert without a guard, so
                                    // one malformed number ends the whole parse; only
                                    // calendarstatus and calendarsensitivity fall back to 0.
                                    switch (fieldNode.Name)
                                    {
                                        case "calendarid":
                                            // Calendar ids are cached as boxed ints and contact
                                            // ids as strings in the same list; an int never equals
                                            // a string, so the two kinds cannot filter each other
                                            // out.
                                            cal.calendarID = Convert.ToInt32(fieldNode.InnerText.ToString());
                                            if (!arrContactCache.Contains(cal.calendarID))
                                            {
                                                //save calendarID to arr
                                                arrContactCache.Add(cal.calendarID);
                                            }
                                            else
                                            {
                                                //calendarID found
                                                filterAdded = true;
                                            }
                                            break;
                                        case "localid":
                                            cal.itemID = Convert.ToInt64(fieldNode.InnerText.ToString());
                                            break;
                                        case "calendartypeid":
                                            cal.calendarTypeID = Convert.ToInt32(fieldNode.InnerText.ToString());
                                            break;
                                        case "calendarsubject":
                                            cal.subject = fieldNode.InnerText.ToString();
                                            break;
                                        case "calendardetails":
                                            cal.calendarDetails = fieldNode.InnerText.ToString();
                                            break;
                                        case "monday":
                                            cal.dayMon = Convert.ToInt32(fieldNode.InnerText.ToString());
                                            break;
                                        case "tuesday":
                                            cal.dayTue = Convert.ToInt32(fieldNode.InnerText.ToString());
                                            break;
                                        case "wednesday":
                                            cal.dayWed = Convert.ToInt32(fieldNode.InnerText.ToString());
                                            break;
                                        case "thursday":
                                            cal.dayThur = Convert.ToInt32(fieldNode.InnerText.ToString());
                                            break;
                                        case "friday":
                                            cal.dayFri = Convert.ToInt32(fieldNode.InnerText.ToString());
                                            break;
                                        case "saturday":
                                            cal.daySat = Convert.ToInt32(fieldNode.InnerText.ToString());
                                            break;
                                        case "sunday":
                                            cal.daySun = Convert.ToInt32(fieldNode.InnerText.ToString());
                                            break;
                                        case "startdate":
                                            strDate = fieldNode.InnerText.ToString();
                                            break;
                                        case "starttime":
                                            strTime = fieldNode.InnerText.ToString();
                                            break;
                                        case "enddate":
                                            strEndDate = fieldNode.InnerText.ToString();
                                            break;
                                        case "endtime":
                                            strEndTime = fieldNode.InnerText.ToString();
                                            break;
                                        case "dayofmonth":
                                            cal.dayOfMonth = Convert.ToInt32(fieldNode.InnerText.ToString());
                                            break;
                                        case "monthofyear":
                                            cal.monthOfYear = Convert.ToInt32(fieldNode.InnerText.ToString());
                                            break;
                                        case "category":
                                            cal.categories = fieldNode.InnerText.ToString();
                                            break;
                                        case "calendarstatus":
                                            try
                                            {
                                                cal.calStatus = Convert.ToInt32(fieldNode.InnerText.ToString());
                                            }
                                            catch { cal.calStatus = 0; }
                                            break;
                                        case "calendarsensitivity":
                                            try
                                            {
                                                cal.sensitivity = Convert.ToInt32(fieldNode.InnerText.ToString());
                                            }
                                            catch { cal.sensitivity = 0; }
                                            break;
                                        case "alarm":
                                            // The text is parsed as an int first, so "0" gives
                                            // false and any other number true, while the text
                                            // "true" throws.
                                            cal.alarm = Convert.ToBoolean((Convert.ToInt32(fieldNode.InnerText.ToString())));
                                            break;
                                        case "repeatuntil":
                                            cal.repeatUntil = fieldNode.InnerText.ToString();
                                            break;
                                        case "checksum":
                                            cal.checkSum = Convert.ToInt32(fieldNode.InnerText.ToString());
                                            break;
                                        case "location":
                                            cal.location = fieldNode.InnerText.ToString();
                                            break;
                                    }
                                }

                                // Date and time are joined with a space and parsed with the
                                // current culture; when both parts of a pair are missing the text
                                // is a single space, which throws and ends the parse. A repeated
                                // calendar is still parsed in full, dates included, before being
                                // skipped.
                                cal.startDateTime = Convert.ToDateTime(strDate + " " + strTime);
                                cal.endDateTime = Convert.ToDateTime(strEndDate + " " + strEndTime);

                                if (!filterAdded)
                                    syncItems.Add(cal);

                            }
                            else if (itemNode.Name == @"calllogs" || itemNode.Name == @"calllogsdetails")
                            {
                                //skip callog
                            }
                            else if (itemNode.Name == @"sms")
                            {
                                // SMS items have no duplicate filter, so every sms element is
                                // added.
                                XmlNodeList smsList = itemNode.ChildNodes;
                                Messages sms = new Messages();
                                foreach (XmlNode fieldNode in smsList)
                                {
                                    // typeid and direction both write MsgDirection, so whichever
                                    // comes later wins; number, text and notes go through
                                    // HttpUtility.UrlDecode, while the date and time stay as
                                    // received.
                                    switch (fieldNode.Name)
                                    {
                                        case "typeid":
                                            sms.MsgDirection = fieldNode.InnerText.ToString();
                                            break;
                                        case "notes":
                                            sms.Notes = HttpUtility.UrlDecode(fieldNode.InnerText.ToString());
                                            break;
                                        case "datecreated":
                                            sms.MessageDate = fieldNode.InnerText.ToString();
                                            break;
                                        case "timecreated":
                                           sms.MessageTime = fieldNode.InnerText.ToString();
                                            break;
                                        case "details1":
                                           sms.Number = HttpUtility.UrlDecode(fieldNode.InnerText.ToString());
                                            break;
                                        case "details2":
                                            sms.Data = HttpUtility.UrlDecode(fieldNode.InnerText.ToString());
                                            break;
                                        case "direction":
                                            sms.MsgDirection = fieldNode.InnerText.ToString();
                                            break;
                                    }

                                }

                                syncItems.Add(sms);

                            }
                            else if (itemNode.Name == @"media")
                            {
                                XmlNodeList mediaList = itemNode.ChildNodes;
                                Gallery media = new Gallery();
                                foreach (XmlNode fieldNode in mediaList)
                                {
                                    switch (fieldNode.Name)
                                    {
                                        case "allitemid":
                                            // A malformed id makes Convert.ToInt32 throw, which
                                            // ends the parse.
                                            media.allItemId = Convert.ToInt32(fieldNode.InnerText.ToString());
                                            break;
                                        case "type":
                                            media.downloadType = fieldNode.InnerText.ToString();
                                            break;
                                        case "details1":
                                            media.fileName = HttpUtility.UrlDecode(fieldNode.InnerText.ToString());
                                            break;
                                        case "details2":
                                            media.fullPath = HttpUtility.UrlDecode(fieldNode.InnerText.ToString());
                                            break;
                                    }

                                }
                                //filter same item with id.
                                if (!arrMediaCache.Contains(media.allItemId))
                                {
                                    // Media is deduplicated only by allitemid; the boxed ints
                                    // compare by value, so of two media elements with id 42 only
                                    // the first is kept.
                                    arrMediaCache.Add(media.allItemId);
                                    syncItems.Add(media);
                                }
                               
                            }

                        }

                    }

                }
            }
            catch (Exception)
            {
                // On any error the reader takes whatever the stream still holds from its current
                // position, writes it to LOGGER.TXT and closes the stream along with itself.
                StreamReader sr = new StreamReader(stream);
                string remainingText = sr.ReadToEnd();
                Utilities.Logging(remainingText);
                sr.Close();
                
            }

            // Msg is the description text even on failure, and the return value is whatever status
            // had been read before an error.
            Msg = strDescr;

            return bStatus;

        }

        /// <summary>
        /// Calculate the Contact Thumbprint
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        public static long CalcContactCheckSum(Microsoft.WindowsMobile.PocketOutlook.Contact app)
        {
            
            // The fields are concatenated in a fixed order with no separator, so moving text from
            // one field to the next, as with first and last names "Ann" and "e" against "An" and
            // "ne", gives the same string and the same checksum; null text adds nothing.
            string ValueToMd5 = "";
            long iXORValue = 0;

            //Operational assignments go here:
            ValueToMd5 += app.Title;
            ValueToMd5 += app.FirstName;
            ValueToMd5 += app.MiddleName;
            ValueToMd5 += app.LastName;
            ValueToMd5 += app.Nickname;
            ValueToMd5 += app.Suffix;
            ValueToMd5 += app.CompanyName;
            ValueToMd5 += app.Department;
            ValueToMd5 += app.JobTitle;
            ValueToMd5 += app.FileAs;
            ValueToMd5 += app.BusinessTelephoneNumber;
            ValueToMd5 += app.BusinessFaxNumber;
            ValueToMd5 += app.IM1Address;
            ValueToMd5 += app.Email1Address;
            ValueToMd5 += app.MobileTelephoneNumber;
            ValueToMd5 += app.RingTone;
            ValueToMd5 += app.OfficeLocation;
            ValueToMd5 += app.HomeTelephoneNumber;
            ValueToMd5 += app.Categories;
            ValueToMd5 += app.PagerNumber;
            ValueToMd5 += app.CarTelephoneNumber;
            ValueToMd5 += app.HomeFaxNumber;
            ValueToMd5 += app.CompanyTelephoneNumber;
            ValueToMd5 += app.Business2TelephoneNumber;
            ValueToMd5 += app.Home2TelephoneNumber;
            ValueToMd5 += app.RadioTelephoneNumber;
            ValueToMd5 += app.IM2Address;
            ValueToMd5 += app.IM3Address;
            ValueToMd5 += app.Email2Address;
            ValueToMd5 += app.Email3Address;
            ValueToMd5 += app.AssistantName;
            ValueToMd5 += app.AssistantTelephoneNumber;
            ValueToMd5 += app.Manager;
            ValueToMd5 += app.GovernmentId;
            ValueToMd5 += app.AccountName;
            ValueToMd5 += app.CustomerId;

           
            // Dates are formatted as year, month and day only, so a change to the time of day of
            // the birthday or anniversary leaves the checksum unchanged.
            ValueToMd5 += app.Birthday.ToString("yyyy-MM-dd");
            ValueToMd5 += app.Anniversary.ToString("yyyy-MM-dd");
            ValueToMd5 += app.Spouse;
          
            
            ValueToMd5 += app.Children;
            ValueToMd5 += app.BusinessAddressStreet;
            ValueToMd5 += app.BusinessAddressCity;
            ValueToMd5 += app.BusinessAddressState;
            ValueToMd5 += app.BusinessAddressPostalCode;
            ValueToMd5 += app.BusinessAddressCountry;

            ValueToMd5 += app.HomeAddressStreet;
            ValueToMd5 += app.HomeAddressCity;
            ValueToMd5 += app.HomeAddressState;
            ValueToMd5 += app.HomeAddressPostalCode;
            ValueToMd5 += app.HomeAddressCountry;

            ValueToMd5 += app.OtherAddressStreet;
            ValueToMd5 += app.OtherAddressCity;
            ValueToMd5 += app.OtherAddressState;
            ValueToMd5 += app.OtherAddressPostalCode;
            ValueToMd5 += app.OtherAddressCountry;
            
            try
            {
                // If reading the picture throws, its size is left out and the checksum covers the
                // text fields alone.
                ValueToMd5 += app.Picture.Height.ToString();
                ValueToMd5 += app.Picture.Width.ToString();
            }
            catch
            {
                
            }

            //For the Checksum-valid for detecting changes in a single record comparison.
            for (int i = 0; i < ValueToMd5.Length; i++)
            {
                // Each character feeds its low four bits and then its next four through the same
                // step, so only the low eight bits of a character count. Starting from 0 with "A"
                // (65): the low nibble 1 gives 1 × 4225 = 4225; then (4225 ^ 4) & 15 is 5, and
                // (4225 >> 4) ^ (5 × 4225) is 264 ^ 21125 = 21389.
                string val = ValueToMd5.Substring(i, 1);

                char c;

                c = Convert.ToChar(val);
                long x;

                x = (iXORValue ^ c) & 15;     // Xor with next character of string
                // Shifts bind tighter than ^, and x × 4225 is at most 15 × 4225 = 63375, so the
                // value stays below 65536 whatever the input length.
                iXORValue = iXORValue >> 4 ^ x * 4225;

                x = (iXORValue ^ (c >> 4)) & 15; // Xor with next character of string
                iXORValue = iXORValue >> 4 ^ x * 4225;

                
            }

            // Returned as a long, though the value always fits in 16 bits.
            return iXORValue;

        }

        #region QuotedPrintable
        /*
         * This method converts an encoded quoted-printable string to a decoded string
         * embedded = in the encoded string will be encoded a second time
         * If a line of quoted-printable text ends with = then it will be continued to the next line
         */
        internal static string QuotedPrintableDecode(string qpstring)
        {
            StringBuilder qpstringBuilder = new StringBuilder();
            Boolean appendNewLine = true; //so much of a hack, but can't see an alternative

            for (int i = 0; i < qpstring.Length; i++)
            {
                char srcChar = qpstring[i];
                // A '=' followed by at least two more characters is read as a two-digit hex code
                // and emitted as the single char with that code, so "Caf=E9" becomes "Café"; a
                // multi-byte sequence comes out as one char per byte, not as the combined
                // character. A '=' with just one character after it is kept, so "a=b" stays "a=b".
                // Bad hex digits make int.Parse throw to the caller.
                if (srcChar == '=')
                {
                    if (i < qpstring.Length - 2)
                    {
                        string hex = new string(new char[2] { qpstring[i + 1], qpstring[i + 2] });
                        int parsedHex = int.Parse(hex, System.Globalization.NumberStyles.HexNumber);
                        qpstringBuilder.Append((char)parsedHex);
                        i += 2;
                    }
                    else if (i == qpstring.Length - 1)
                        appendNewLine = false; // a dodgy trailing = sign, with no characters after it. This ISN'T part of the RFC, BUT we'll handle it anyway.
                    else
                        qpstringBuilder.Append(qpstring[i]);
                }
                else
                    qpstringBuilder.Append(qpstring[i]);
            }
            // append line if this line doesn't end with a =
            if (appendNewLine)
                qpstringBuilder.Append("\r\n");

            // Every result ends with "\r\n" unless the input ends in a lone '=', so decoding line
            // by line keeps line breaks while a trailing '=' joins the line to the next.
            return qpstringBuilder.ToString();
        }

        /*
         * quoted-printable can be encoded in a MIME header using the following style:
         * This method will parse that style
         */
        internal static string ParseEncodedMimeHeader(string header)
        {
            // Handles encoded words of the form =?charset?B|Q?text?=. Base64 bytes are decoded in
            // the declared charset.
            StringBuilder qpstringBuilder = new StringBuilder();
            // inQuote marks that the previous character was '='. A '=' is never appended when
            // seen, so one not followed by '?' is dropped: "a=b" becomes "ab".
            Boolean inQuote = false;


            for (int i = 0; i < header.Length; i++)
            {
                char srcChar = header[i];
                if (srcChar == '=')
                    inQuote = true;
                else if (srcChar == '?' && inQuote != false)
                {
                    i++;
                    // Three '?' are searched in turn for the charset, the encoding letter and the
                    // text; a missing one makes IndexOf return -1 and Substring throw to the
                    // caller. For "=?UTF-8?B?SGk=?=" the parts are UTF-8, B and SGk=, which
                    // decodes to "Hi".
                    int nextPos = header.IndexOf('?', i);
                    string charSet = header.Substring(i, nextPos - i);
                    i = nextPos + 1;

                    nextPos = header.IndexOf('?', i);
                    string encoding = header.Substring(i, nextPos - i);
                    i = nextPos + 1;

                    nextPos = header.IndexOf('?', i);
                    string content = header.Substring(i, nextPos - i);
                    // on the final '=': the loop's increment steps past it
                    i = nextPos + 1;

                    // A letter other than B or Q drops the word's text entirely, and a charset
                    // that GetEncoding rejects throws; Q text gets the trailing "\r\n" from
                    // QuotedPrintableDecode unless it ends in '='.
                    switch (encoding.ToUpper())
                    {
                        case "B": //base64 encoded
                            {
                                byte[] datastream = Convert.FromBase64String(content);
                                Encoding enc = Encoding.GetEncoding(charSet);
                                qpstringBuilder.Append(enc.GetString(datastream, 0, datastream.Length));
                                break;
                            }
                        case "Q": //quoted-printable encoded
                            {
                                qpstringBuilder.Append(QuotedPrintableDecode(content));
                                break;
                            }
                    }
                    inQuote = false;
                    //Don't append the final =
                }
                else
                {
                    inQuote = false;
                    qpstringBuilder.Append(srcChar);
                }
            }
            return qpstringBuilder.ToString();
        }
        #endregion

        /// <summary>
        /// Values are set explicitly, so QuotedPrintable is 0 and thus the default of an unassigned
        /// field; ParseMime assigns Unknown explicitly before any header is read.
        /// </summary>
        internal enum TransferEncoding
        {
            Base64 = 1,
            QuotedPrintable = 0,
            SevenBit = 2,
            Unknown = -1
        }; //enum

        public enum MessageFormat : int
        {
            Unknown = 0,
            Text = 1,
            Html = 2
        };

        /// <summary>
        /// Inside this class the bare name NumberStyles means this nested enum, so
        /// QuotedPrintableDecode names System.Globalization.NumberStyles in full to reach the
        /// library type. The composite members are ORs of the single bits: Any 511 is all nine bits
        /// from 1 to 256, HexNumber 515 is 512 + 2 + 1, Integer 7 is 1 + 2 + 4, and Number 111 is 1
        /// + 2 + 4 + 8 + 32 + 64.
        /// </summary>
        [Serializable]
        [ComVisible(true)]
        [Flags]
        public enum NumberStyles : int
        {
            AllowCurrencySymbol = 256,
            AllowDecimalPoint = 32,
            AllowExponent = 128,
            AllowHexSpecifier = 512,
            AllowLeadingSign = 4,
            AllowLeadingWhite = 1,
            AllowParentheses = 16,
            AllowThousands = 64,
            AllowTrailingSign = 8,
            AllowTrailingWhite = 2,
            Any = 511,
            Currency = 383,
            Float = 167,
            HexNumber = 515,
            Integer = 7,
            None = 0,
            Number = 111
        };

        /// <summary>
        /// Extract mime content
        /// </summary>
        /// <param name="stream"></param> - mime content
        /// <returns></returns>
        public static string ParseMime(string stream)
        {
            // Encoding.ASCII turns every non-ASCII character of the input into '?', so only ASCII
            // reaches the UTF-8 reader, which reads pure ASCII bytes unchanged.
            byte[] bytes = Encoding.ASCII.GetBytes(stream);
            MemoryStream mstream = new MemoryStream(bytes);

            StringBuilder sb = new StringBuilder();
            try
            {
                StreamReader maildataReader = new StreamReader(mstream, Encoding.UTF8);
                TransferEncoding currentTransferEncoding = TransferEncoding.Unknown;
                string currentCharSet = null;
                string boundary = null;
                // Header lines are read until the first empty one; each non-empty header line is
                // also tested for charset= and boundary=, whatever header it belongs to.
                string hdrLine = maildataReader.ReadLine();
                string plainSection = null;
                Encoding currentEncoding = Encoding.UTF8;

                //Parse header information, the header ends at the first empty line
                while (!string.IsNullOrEmpty(hdrLine))
                {
                    // To, CC and BCC lines are matched only so that they fall into no other
                    // branch.
                    if (hdrLine.ToLower().StartsWith("to:") && hdrLine.Length > 3)
                    {
                        //recipient is not needed
                    }
                    else if (hdrLine.ToLower().StartsWith("delivered-to:") && hdrLine.Length > 13)
                        ParseEncodedMimeHeader(hdrLine.Substring(14, hdrLine.Length - 14));
                    else if (hdrLine.IndexOf("for ") > -1)
                    {
                        if (plainSection == null)
                        {
                            int pos = hdrLine.IndexOf("for ") + 4;
                            int end = hdrLine.IndexOf(';', pos);
                            int length = (end > -1) ? (end - pos) : (hdrLine.Length - pos);
                            plainSection = hdrLine.Substring(pos, length).Trim(new char[] { '"' });
                        }
                    }
                    //CC / BCC are not needed
                    else if ((hdrLine.ToLower().StartsWith("cc:") & hdrLine.Length > 3)
                          || (hdrLine.ToLower().StartsWith("bcc:") & hdrLine.Length > 4))
                    {
                    }
                    else if (hdrLine.ToLower().StartsWith("content-type:"))
                    {
                        string currentContentType = hdrLine.Substring(14, hdrLine.Length - 14);
                        if (currentContentType.IndexOf(';') > -1)
                            currentContentType = currentContentType.Substring(0, currentContentType.IndexOf(';'));
                    }
                    else if (hdrLine.StartsWith("Content-Transfer-Encoding:"))
                    {
                        // The header name must match in this exact case, and Substring(27) skips
                        // the 26-character name plus one space, so "Content-Transfer-Encoding:
                        // base64" yields "base64". Any other value falls to Unknown, which is
                        // decoded like 7bit, and a line with nothing after the colon makes
                        // Substring throw, ending the parse with nothing collected.
                        string cte = hdrLine.Substring(27, hdrLine.Length - 27);
                        switch (cte)
                        {
                            case "7bit":
                                currentTransferEncoding = TransferEncoding.SevenBit;
                                break;
                            case "quoted-printable":
                                currentTransferEncoding = TransferEncoding.QuotedPrintable;
                                break;
                            case "base64":
                                currentTransferEncoding = TransferEncoding.Base64;
                                break;
                            default:
                                currentTransferEncoding = TransferEncoding.Unknown;
                                break;
                        }
                    }
                    // The value runs to the next ';' or the end of the line with quotes trimmed,
                    // so charset="utf-8" gives utf-8; a name GetEncoding rejects falls back to
                    // UTF-8.
                    if (hdrLine.IndexOf("charset=") > -1)
                    {
                        int pos = hdrLine.IndexOf("charset=") + 8;
                        int end = hdrLine.IndexOf(';', pos);
                        int length = (end > -1) ? (end - pos) : (hdrLine.Length - pos);
                        currentCharSet = hdrLine.Substring(pos, length).Trim(new char[] { '"' });
                        try
                        {
                            currentEncoding = Encoding.GetEncoding(currentCharSet);
                        }
                        catch { currentEncoding = Encoding.UTF8; }
                    }
                    //get boundry
                    if (hdrLine.IndexOf("boundary=") > -1)
                    {
                        // The boundary is later found by substring search, so any line containing
                        // it counts, with or without the leading dashes.
                        int pos = hdrLine.IndexOf("boundary=") + 9;
                        int end = hdrLine.IndexOf(';', pos);
                        int length = (end > -1) ? (end - pos) : (hdrLine.Length - pos);
                        boundary = hdrLine.Substring(pos, length).Trim(new char[] { '"' });
                    }
                    hdrLine = maildataReader.ReadLine();
                }

                //Read the body parts until some text was extracted
                while (sb.Length < 1 && hdrLine != null)
                {
                    // Parts are tried until some text is collected: with a boundary the reader
                    // skips to the next boundary line, reads that part's headers and decodes its
                    // body, and a part that yields nothing sends it on to the next part.
                    if (boundary != null)
                    {
                        //Skip to main message data (where boundaries begin)
                        while (hdrLine != null && hdrLine.IndexOf(boundary) == -1)
                            hdrLine = maildataReader.ReadLine();

                        // Ran out of lines before another boundary, so whatever was collected,
                        // possibly nothing, is returned; the finally block still closes the memory
                        // stream.
                        if (hdrLine == null)
                        {
                            //no more parts in the mime
                            return sb.ToString();
                        }

                        hdrLine = maildataReader.ReadLine();
                        while (hdrLine != null)
                        {
                            // A part's headers end at a blank line or at a line holding the
                            // boundary; the transfer encoding and charset found here replace the
                            // message-level ones and carry into every later part.
                            if (hdrLine.IndexOf(boundary) > -1 || hdrLine == "")
                                break; //Second Boundary found (for most emails) - i/e. End of part header

                            else if (hdrLine.StartsWith("Content-Transfer-Encoding"))
                            {
                                string cte = hdrLine.Substring(27, hdrLine.Length - 27);
                                switch (cte)
                                {
                                    case "7bit":
                                        currentTransferEncoding = TransferEncoding.SevenBit;
                                        break;
                                    case "quoted-printable":
                                        currentTransferEncoding = TransferEncoding.QuotedPrintable;
                                        break;
                                    case "base64":
                                        currentTransferEncoding = TransferEncoding.Base64;
                                        break;
                                    default:
                                        currentTransferEncoding = TransferEncoding.Unknown;
                                        break;
                                }
                            }
                            else if (hdrLine.ToLower().StartsWith("content-type:"))
                            {
                                string currentContentType = hdrLine.Substring(14, hdrLine.Length - 14);
                                if (currentContentType.IndexOf(';') > -1)
                                    currentContentType = currentContentType.Substring(0, currentContentType.IndexOf(';'));
                            }
                            //needed for later boundary
                            if (hdrLine.IndexOf("charset=") > -1)
                            {
                                int pos = hdrLine.IndexOf("charset=") + 8;
                                int end = hdrLine.IndexOf(';', pos);
                                int length = (end > -1) ? (end - pos) : (hdrLine.Length - pos);
                                currentCharSet = hdrLine.Substring(pos, length).Trim(new char[] { '"' });
                                try
                                {
                                    currentEncoding = Encoding.GetEncoding(currentCharSet);
                                }
                                catch { currentEncoding = Encoding.UTF8; }
                            }
                            if (hdrLine.IndexOf("boundary=") > -1)
                            {
                                int pos = hdrLine.IndexOf("boundary=") + 9;
                                int end = hdrLine.IndexOf(';', pos);
                                int length = (end > -1) ? (end - pos) : (hdrLine.Length - pos);
                                // A nested boundary= replaces the outer one, with quotes and ';'
                                // trimmed, so later searches look only for the inner boundary.
                                boundary = hdrLine.Substring(pos, length).Trim(new char[] { '"', ';' });
                            }

                            hdrLine = maildataReader.ReadLine();
                        }
                    }

                    // Skips the line that ended the headers, normally the blank separator, so
                    // decoding starts on the first body line; without a boundary this is the line
                    // after the message headers.
                    hdrLine = maildataReader.ReadLine();
                    string tempString;
                    byte[] itemBytes;

                    //Begin extracting data from the email
                    while (hdrLine != null)
                    {
                        // Without a boundary the body runs to the end of the input; with one it
                        // stops at the next boundary line, which stays in hdrLine for the next
                        // pass of the outer loop.
                        if (boundary != null && hdrLine.IndexOf(boundary) > -1)
                            break; //End of message..
                        switch (currentTransferEncoding)
                        {
                            case TransferEncoding.SevenBit:
                            case TransferEncoding.Unknown:
                                {
                                    // For UTF-8 each line has entities replaced by CleanText and
                                    // gets a line break; for another charset the line is turned
                                    // back into UTF-8 bytes and decoded with that charset.
                                    if (currentEncoding is UTF8Encoding)
                                    {
                                        sb.Append(CleanText(hdrLine));
                                        sb.Append("\r\n");
                                    }
                                    else
                                    {
                                        //just reconverting ascii to UTF and then primary encoding.
                                        byte[] buff = Encoding.UTF8.GetBytes(hdrLine);
                                        tempString = currentEncoding.GetString(buff, 0, buff.Length);
                                        sb.Append(tempString);
                                        sb.Append("\r\n");//Add the new line there too.
                                    }
                                    
                                } break;
                            case TransferEncoding.QuotedPrintable:
                                {
                                    // Decoded one line at a time; QuotedPrintableDecode adds the
                                    // line break itself unless the line ends in '=', so soft
                                    // breaks join lines.
                                    sb.Append(QuotedPrintableDecode(hdrLine)); //Single Level QP Encoded...
                                } break;
                            case TransferEncoding.Base64:
                                {
                                    // Each base64 line is decoded on its own, so it must be a
                                    // whole number of four-character groups; a line that is not
                                    // makes Convert throw, and the catch below keeps what was
                                    // collected so far as the result.
                                    itemBytes = Convert.FromBase64String(hdrLine); //And now we just copy the bytes into the string
                                    sb.Append(currentEncoding.GetString(itemBytes, 0, itemBytes.Length));
                                } break;
                        }
                        hdrLine = maildataReader.ReadLine();
                    }
                }
                maildataReader.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                if (mstream != null)
                {
                    mstream.Close();
                    mstream = null;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// This should be the target for cleaning any weird embedded HTML characters
        /// </summary>
        /// <param name="dirtyString"></param>
        /// <returns></returns>
        internal static string CleanText(string dirtyString)
        {
            // Only these four entities are replaced: right and left single quotes both become a
            // plain apostrophe, and any other entity, such as &rdquo;, stays as written.
            return dirtyString.Replace("&rsquo;", "'").Replace("&lsquo;", "'").Replace("&ldquo;", "\"").Replace("&ndash;", "-");
        }

        /// <summary>
        /// Calculate the CheckSum of a calendar event
        /// </summary>
        /// <param name="obj">
        /// Calendar Object 
        /// </param>
        /// <param name="calendarTypeId">
        /// CalendarTypeId, see Constants.CalendarTypeID
        /// (Appointment or Task)
        /// </param>
        /// <returns></returns>
        /// 
        public static int CalcCalendarCheckSum(object obj, int calendarTypeId)
        {
            
            string strToCheckSum = "";
            long iXORValue = 0;

            // A type id matching neither case leaves the string empty, so the result is 0; an obj
            // of the wrong class for the given id throws InvalidCastException.
            switch (calendarTypeId)
            {
                case (int) Constants.CalendarTypeID.APPOINTMENT:
                    Microsoft.WindowsMobile.PocketOutlook.Appointment appt = (Microsoft.WindowsMobile.PocketOutlook.Appointment)obj;
                    strToCheckSum += appt.Body;
                    strToCheckSum += appt.Categories;
                    strToCheckSum += Convert.ToString(appt.IsRecurring);
                    strToCheckSum += appt.Location;
                    // Start and end go through the current culture's default date format, so the
                    // same item can give a different checksum under a different culture or date
                    // setting.
                    strToCheckSum += appt.End.ToString();
                    strToCheckSum += appt.Start.ToString();
                    strToCheckSum += appt.Subject;
                    strToCheckSum += Convert.ToString((int)appt.Sensitivity);
                    break;
                case (int) Constants.CalendarTypeID.TASK:
                    Microsoft.WindowsMobile.PocketOutlook.Task task = (Microsoft.WindowsMobile.PocketOutlook.Task)obj;
                    strToCheckSum += task.Body;
                    strToCheckSum += task.Categories;
                    strToCheckSum += Convert.ToString(task.IsRecurring);
                    strToCheckSum += task.StartDate.ToString();
                    strToCheckSum += task.DueDate.ToString();
                    strToCheckSum += Convert.ToString(task.Complete);
                    strToCheckSum += task.Subject;
                    strToCheckSum += Convert.ToString((int)task.Sensitivity);
                    break;
            }

            // Same nibble-wise step as CalcContactCheckSum; the value stays below 65536, so the
            // final Convert.ToInt32 cannot overflow.
            for (int i = 0; i < strToCheckSum.Length; i++)
            {
                string val = strToCheckSum.Substring(i, 1);
                char c = Convert.ToChar(val);

                long x;

                x = (iXORValue ^ c) & 15;     // Xor with next character of string
                iXORValue = iXORValue >> 4 ^ x * 4225;

                x = (iXORValue ^ (c >> 4)) & 15; // Xor with next character of string
                iXORValue = iXORValue >> 4 ^ x * 4225;

            }

            return Convert.ToInt32(iXORValue);

        }

        public static DateTime RetrieveLinkerTimestamp()
        {
           
            // Reads the first 2048 bytes of an executable with a fixed name in the assembly
            // folder, so the time returned is that file's, whichever assembly calls.
            string filePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + @"\rseven.exe";
            byte[] b = new byte[2048];
            System.IO.Stream s = null;

            try
            {
                s = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                    s.Close();
            }

            // Offset 60 of a PE file holds the position of the PE header, and the COFF time stamp,
            // seconds since the Unix epoch, lies 8 bytes past it, after the 4-byte signature, the
            // machine field and the section count. A header offset beyond 2036 puts the read past
            // the buffer and throws.
            int headerOffset = System.BitConverter.ToInt32(b, 60);
            int secondsSince1970 = System.BitConverter.ToInt32(b, headerOffset + 8);
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
            dt = dt.AddSeconds(secondsSince1970);
            // Only whole hours of the local UTC offset are added, so at UTC+05:30 the time shifts
            // by 5 hours and the 30 minutes are lost.
            dt = dt.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(dt).Hours);
            return dt;
        }

        /// <summary>
        /// This method will get Gmt id as local gmt id from WM.
        /// </summary>
        /// <returns>
        /// Gmt Id or 0 if exception
        /// </returns>
        public static int GetGmtId()
        {
            int gmtId = 0;
            try
            {
                #region Gmt Profile
                // The shared table is filled once, while empty: ids 1 to 53 run from 00:00:00 to
                // 13:00:00 in quarter hours and ids 54 to 105 from -00:15:00 to -13:00:00, so each
                // id always maps to the same offset.
                if (Constants.gmtProfile.Count == 0)
                {
                    Constants.gmtProfile.Add(1, @"00:00:00");
                    Constants.gmtProfile.Add(2, @"00:15:00");
                    Constants.gmtProfile.Add(3, @"00:30:00");
                    Constants.gmtProfile.Add(4, @"00:45:00");
                    Constants.gmtProfile.Add(5, @"01:00:00");
                    Constants.gmtProfile.Add(6, @"01:15:00");
                    Constants.gmtProfile.Add(7, @"01:30:00");
                    Constants.gmtProfile.Add(8, @"01:45:00");
                    Constants.gmtProfile.Add(9, @"02:00:00");
                    Constants.gmtProfile.Add(10, @"02:15:00");
                    Constants.gmtProfile.Add(11, @"02:30:00");
                    Constants.gmtProfile.Add(12, @"02:45:00");
                    Constants.gmtProfile.Add(13, @"03:00:00");
                    Constants.gmtProfile.Add(14, @"03:15:00");
                    Constants.gmtProfile.Add(15, @"03:30:00");
                    Constants.gmtProfile.Add(16, @"03:45:00");
                    Constants.gmtProfile.Add(17, @"04:00:00");
                    Constants.gmtProfile.Add(18, @"04:15:00");
                    Constants.gmtProfile.Add(19, @"04:30:00");
                    Constants.gmtProfile.Add(20, @"04:45:00");
                    Constants.gmtProfile.Add(21, @"05:00:00");
                    Constants.gmtProfile.Add(22, @"05:15:00");
                    Constants.gmtProfile.Add(23, @"05:30:00");
                    Constants.gmtProfile.Add(24, @"05:45:00");
                    Constants.gmtProfile.Add(25, @"06:00:00");
                    Constants.gmtProfile.Add(26, @"06:15:00");
                    Constants.gmtProfile.Add(27, @"06:30:00");
                    Constants.gmtProfile.Add(28, @"06:45:00");
                    Constants.gmtProfile.Add(29, @"07:00:00");
                    Constants.gmtProfile.Add(30, @"07:15:00");
                    Constants.gmtProfile.Add(31, @"07:30:00");
                    Constants.gmtProfile.Add(32, @"07:45:00");
                    Constants.gmtProfile.Add(33, @"08:00:00");
                    Constants.gmtProfile.Add(34, @"08:15:00");
                    Constants.gmtProfile.Add(35, @"08:30:00");
                    Constants.gmtProfile.Add(36, @"08:45:00");
                    Constants.gmtProfile.Add(37, @"09:00:00");
                    Constants.gmtProfile.Add(38, @"09:15:00");
                    Constants.gmtProfile.Add(39, @"09:30:00");
                    Constants.gmtProfile.Add(40, @"09:45:00");
                    Constants.gmtProfile.Add(41, @"10:00:00");
                    Constants.gmtProfile.Add(42, @"10:15:00");
                    Constants.gmtProfile.Add(43, @"10:30:00");
                    Constants.gmtProfile.Add(44, @"10:45:00");
                    Constants.gmtProfile.Add(45, @"11:00:00");
                    Constants.gmtProfile.Add(46, @"11:15:00");
                    Constants.gmtProfile.Add(47, @"11:30:00");
                    Constants.gmtProfile.Add(48, @"11:45:00");
                    Constants.gmtProfile.Add(49, @"12:00:00");
                    Constants.gmtProfile.Add(50, @"12:15:00");
                    Constants.gmtProfile.Add(51, @"12:30:00");
                    Constants.gmtProfile.Add(52, @"12:45:00");
                    Constants.gmtProfile.Add(53, @"13:00:00");
                    Constants.gmtProfile.Add(54, @"-00:15:00");
                    Constants.gmtProfile.Add(55, @"-00:30:00");
                    Constants.gmtProfile.Add(56, @"-00:45:00");
                    Constants.gmtProfile.Add(57, @"-01:00:00");
                    Constants.gmtProfile.Add(58, @"-01:15:00");
                    Constants.gmtProfile.Add(59, @"-01:30:00");
                    Constants.gmtProfile.Add(60, @"-01:45:00");
                    Constants.gmtProfile.Add(61, @"-02:00:00");
                    Constants.gmtProfile.Add(62, @"-02:15:00");
                    Constants.gmtProfile.Add(63, @"-02:30:00");
                    Constants.gmtProfile.Add(64, @"-02:45:00");
                    Constants.gmtProfile.Add(65, @"-03:00:00");
                    Constants.gmtProfile.Add(66, @"-03:15:00");
                    Constants.gmtProfile.Add(67, @"-03:30:00");
                    Constants.gmtProfile.Add(68, @"-03:45:00");
                    Constants.gmtProfile.Add(69, @"-04:00:00");
                    Constants.gmtProfile.Add(70, @"-04:15:00");
                    Constants.gmtProfile.Add(71, @"-04:30:00");
                    Constants.gmtProfile.Add(72, @"-04:45:00");
                    Constants.gmtProfile.Add(73, @"-05:00:00");
                    Constants.gmtProfile.Add(74, @"-05:15:00");
                    Constants.gmtProfile.Add(75, @"-05:30:00");
                    Constants.gmtProfile.Add(76, @"-05:45:00");
                    Constants.gmtProfile.Add(77, @"-06:00:00");
                    Constants.gmtProfile.Add(78, @"-06:15:00");
                    Constants.gmtProfile.Add(79, @"-06:30:00");
                    Constants.gmtProfile.Add(80, @"-06:45:00");
                    Constants.gmtProfile.Add(81, @"-07:00:00");
                    Constants.gmtProfile.Add(82, @"-07:15:00");
                    Constants.gmtProfile.Add(83, @"-07:30:00");
                    Constants.gmtProfile.Add(84, @"-07:45:00");
                    Constants.gmtProfile.Add(85, @"-08:00:00");
                    Constants.gmtProfile.Add(86, @"-08:15:00");
                    Constants.gmtProfile.Add(87, @"-08:30:00");
                    Constants.gmtProfile.Add(88, @"-08:45:00");
                    Constants.gmtProfile.Add(89, @"-09:00:00");
                    Constants.gmtProfile.Add(90, @"-09:15:00");
                    Constants.gmtProfile.Add(91, @"-09:30:00");
                    Constants.gmtProfile.Add(92, @"-09:45:00");
                    Constants.gmtProfile.Add(93, @"-10:00:00");
                    Constants.gmtProfile.Add(94, @"-10:15:00");
                    Constants.gmtProfile.Add(95, @"-10:30:00");
                    Constants.gmtProfile.Add(96, @"-10:45:00");
                    Constants.gmtProfile.Add(97, @"-11:00:00");
                    Constants.gmtProfile.Add(98, @"-11:15:00");
                    Constants.gmtProfile.Add(99, @"-11:30:00");
                    Constants.gmtProfile.Add(100, @"-11:45:00");
                    Constants.gmtProfile.Add(101, @"-12:00:00");
                    Constants.gmtProfile.Add(102, @"-12:15:00");
                    Constants.gmtProfile.Add(103, @"-12:30:00");
                    Constants.gmtProfile.Add(104, @"-12:45:00");
                    Constants.gmtProfile.Add(105, @"-13:00:00");
                }
                #endregion
                
                TimeZone z = TimeZone.CurrentTimeZone;
                TimeSpan ts = z.GetUtcOffset(DateTime.Now);
                // TimeSpan.ToString gives hh:mm:ss with a leading '-' for negative spans, the same
                // shape as the table, so +05:30 matches id 23 and -05:00 id 73. An offset beyond
                // 13 hours or with seconds finds nothing and leaves 0, which differs from id 1,
                // the zero offset.
                string strLocalGmt = ts.ToString();

                //Get Gmt id from Gmt profile
                foreach (DictionaryEntry de in Constants.gmtProfile)
                {
                    if (strLocalGmt == (string)de.Value)
                    {
                        gmtId = Convert.ToInt32(de.Key);
                        break;
                    }
                }
            }
            catch { }
            
            return gmtId;
        }

        /// <summary>
        /// prepareRestoreCommand function will insert userID into command
        /// </summary>
        /// <param name="restoreCommand">
        /// String that command need to insert userID </param>
        /// <param name="sessionID">
        /// SessionID
        /// </param>
        /// <returns>
        /// Return string.</returns>
        public static string prepareRestoreCommand(string restoreCommand, string sessionID)
        {
            string retValue = null;
            // Values are joined without URL encoding, so none may contain '&' or '='. With user id
            // 53, command list and session abc the result is
            // userID=53&command=list&sessionID=abc&mimeType=text/text; the user id comes from the
            // data file and is empty when none was saved, and only the command is logged.
            retValue = "userID=" + GetUserId() + "&command=" + restoreCommand
                        + "&sessionID=" + sessionID + "&mimeType=" + "text/text";
            Utilities.Logging("command=" + restoreCommand);
            
            return retValue;
        }
		#endregion
        
        #region Contact
        /// <summary>
        /// Filled on first use and shared by the whole process; while it holds any entry,
        /// GetContactList returns it unchanged, so contacts added or removed later are not seen.
        /// </summary>
        private static Hashtable ContactList = new Hashtable();

        public static Hashtable GetContactList()
        {
            // An empty contact store leaves the table empty, so every call then reopens the
            // session and scans again.
            if (ContactList.Count > 0)
                return ContactList;
            else
            {
                OutlookSession session = new OutlookSession();
                ContactCollection coll = session.Contacts.Items;

                foreach (Contact contact in coll)
                {
                    // The item id goes through its text form to a long key; a repeated key makes
                    // Hashtable.Add throw, which leaves the table partly filled, and later calls
                    // return that partial table.
                    long key = Convert.ToInt64(contact.ItemId.ToString());
                    string value = contact.FileAs;

                    ContactList.Add(key, value);//don' change/update while running.
                }
                session.Dispose();
            }
            return ContactList;

        }
        #endregion

        /// <summary>
        /// Parse Tag XML
        /// The tag request will return Tag or the Group of the login user.
        /// </summary>
        /// <param name="stream"></param> - xml data
        /// <returns></returns>
        public static ArrayList ParseTagXML(Stream stream)
        {
            // Loading and the response lookup sit outside any try, so malformed XML or a missing
            // response element reaches the caller.
            XmlDocument doc = new XmlDocument();
            doc.Load(stream);
            ArrayList tagResult = new ArrayList();

            XmlNode responseNode = Utilities.FindChildNode(doc, @"response");

            foreach (System.Xml.XmlNode node in responseNode.ChildNodes)
            {
                // Each response child has its own try, so an error inside one ends only that
                // child's remaining items.
                try
                {
                    // Status and description do not change what is returned; the result carries no
                    // success flag.
                    switch (node.Name)
                    {
                        //error message Status
                        case "status":
                            break;
                        //error message, if any
                        case "description":
                            string errMsg = node.InnerText.ToString();
                            break;
                        //where the actual data arrives in
                        case "data":
                            XmlNodeList dataNodeList = node.ChildNodes;

                            string groupname = "";
                            string groupId = "";

                            foreach (XmlNode itemNode in dataNodeList)
                            {
                                switch (itemNode.Name)
                                {
                                    // Tag words come from grandchildren named tagword under each
                                    // child of tags, in document order.
                                    case "tags":
                                        XmlNodeList tagNodes = itemNode.ChildNodes;
                                        foreach (XmlNode tagNode in tagNodes)
                                        {
                                            XmlNodeList subTagNodes = tagNode.ChildNodes;

                                            foreach (XmlNode subTagNode in subTagNodes)
                                            {
                                                if (subTagNode.Name == @"tagword")
                                                {
                                                    tagResult.Add(subTagNode.InnerText.ToString());
                                                }
                                            }
                                        }
                                        break;

                                    //When a Group List is Requested use the defined
                                    //<data> area in the Sample XML file to parse in logged
                                    //in user AGROUPS.
                                    case "data":
                                        // A nested "data" element carries groups as id and name
                                        // pairs. The id must come before the name, and each pair
                                        // is added only once, as "id;name". A new id starts a new
                                        // pair, so it waits for its own name.
                                        XmlNodeList grpNodes = itemNode.ChildNodes;
                                        groupname = "";
                                        groupId = "";
                                        foreach (XmlNode grpNode in grpNodes)
                                        {
                                            if (grpNode.Name == @"arkibgroupid")
                                            {
                                                groupId = grpNode.InnerText.ToString();
                                                groupname = "";
                                            }
                                            if (grpNode.Name == @"groupname" && groupId.Length > 0)
                                            {
                                                groupname = grpNode.InnerText.ToString();
                                            }
                                            // For
                                            // <arkibgroupid>12</arkibgroupid><groupname>Family</groupname>
                                            // the entry "12;Family" is added, the form
                                            // GetGroupList later splits.
                                            if (groupId.Length > 0 && groupname.Length > 0)
                                            {
                                                string strGroup = groupId + ";" + groupname;
                                                if (!tagResult.Contains(strGroup))
                                                    tagResult.Add(strGroup);
                                            }
                                        }

                                        break;
                                    // Image, audio, video and message texts go into the same list
                                    // as tags and groups, so the caller must know which request it
                                    // made to read the entries.
                                    case "image": //image url
                                        tagResult.Add(itemNode.InnerText.ToString());
                                        break;
                                    case "audio": //audio url
                                        tagResult.Add(itemNode.InnerText.ToString());
                                        break;
                                    case "video": //video url
                                        tagResult.Add(itemNode.InnerText.ToString());
                                        break;
                                    case "message": //connection setup message
                                        tagResult.Add(itemNode.InnerText.ToString());
                                        break;

                                }

                            }
                            break;
                    }

                }
                catch
                {

                }

            }

            return tagResult;
        }

        /// <summary>
        /// Parse SendProfile XML
        /// The sendprofile request will return the user
        /// sendid => service name
        /// </summary>
        /// <param name="stream"></param> - xml data
        /// <returns></returns>
        public static ArrayList ParseSendProfileXML(Stream stream)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(stream);
            ArrayList profiles = new ArrayList();

            XmlNode responseNode = Utilities.FindChildNode(doc, @"response");

            // Nothing here catches errors, so any XML error reaches the caller; several data
            // elements give several profiles in document order.
            foreach (System.Xml.XmlNode node in responseNode.ChildNodes)
            {
                switch (node.Name)
                {

                    case "status": //error message Status
                        break;
                    case "description": //error message, if any
                        string errMsg = node.InnerText.ToString();
                        break;
                    case "data": //where is make sense
                        XmlNodeList dataNodeList = node.ChildNodes;
                        // One eleven-slot array per data element, in the same order GetSendList
                        // reads back after SetSendList saves it; a slot whose element is missing
                        // stays null.
                        string[] arrSetProfile = new string[11];
                        
                        foreach (XmlNode fieldNode in dataNodeList)
                        {
                            switch (fieldNode.Name)
                            {
                                case "sendid":
                                    arrSetProfile[0] = fieldNode.InnerText.ToString();
                                    break;
                                case "servicename":
                                    arrSetProfile[1] = fieldNode.InnerText.ToString();
                                    break;
                                case "image":
                                    arrSetProfile[2] = fieldNode.InnerText.ToString();
                                    break;
                                case "video":
                                    arrSetProfile[3] = fieldNode.InnerText.ToString();
                                    break;
                                case "audio":
                                    arrSetProfile[4] = fieldNode.InnerText.ToString();
                                    break;
                                case "sms":
                                    arrSetProfile[5] = fieldNode.InnerText.ToString();
                                    break;
                                case "mail":
                                    arrSetProfile[6] = fieldNode.InnerText.ToString();
                                    break;
                                case "contact":
                                    arrSetProfile[7] = fieldNode.InnerText.ToString();
                                    break;
                                case "calendar":
                                    arrSetProfile[8] = fieldNode.InnerText.ToString();
                                    break;
                                case "calllog":
                                    arrSetProfile[9] = fieldNode.InnerText.ToString();
                                    break;
                                case "name":
                                    arrSetProfile[10] = fieldNode.InnerText.ToString();
                                    break;
                            }

                        }

                        profiles.Add(arrSetProfile);
                        break;

                }

            }

            return profiles;
        }

        /// <summary>
        /// Results come back through ref parameters, which keep their incoming values when the
        /// response omits them; bLogon is only ever set to true, so it has to be passed in as
        /// false. The user id is written to the data file at once through SetUserId rather than
        /// returned.
        /// </summary>
        public static void ParseLoginXML(Stream stream, ref bool bLogon, ref string sessionID,
            ref string fileuploadlimit, ref string totalfileuploaded, ref string accStatus)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(stream);

            XmlNode responseNode = Utilities.FindChildNode(doc, @"response");

            foreach (System.Xml.XmlNode node in responseNode.ChildNodes)
            {
                try
                {
                    switch (node.Name)
                    {
                        //error message Status
                        case "status":
                            if (node.InnerText.ToString().ToUpper() == "SUCCESS")
                                bLogon = true;
                            break;
                        //error message, if any
                        case "description":
                            string errMsg = node.InnerText.ToString();
                            break;
                        //where the actual data arrives in
                        case "data":
                            XmlNodeList dataNodeList = node.ChildNodes;


                            foreach (XmlNode fieldNode in dataNodeList)
                            {
                                try
                                {
                                    switch (fieldNode.Name)
                                    {
                                        case "sessionid":
                                            sessionID = fieldNode.InnerText.ToString();
                                            break;
                                        case "userid":
                                            SetUserId(fieldNode.InnerText.ToString());
                                            break;
                                        case "fileuploadlimit":
                                            fileuploadlimit = fieldNode.InnerText.ToString();
                                            break;
                                        // The element name is matched exactly as written here, so
                                        // the server's element must use this same spelling.
                                        case "totalfileuploded":
                                            totalfileuploaded = fieldNode.InnerText.ToString();
                                            break;
                                        case "paystatus":
                                            accStatus = fieldNode.InnerText.ToString();
                                            break;
                                    }
                                }
                                catch { }
                            }
                            break;
                    }

                }
                catch { }

            }
        }

        public static string GetMD5HashFromFile(string fileName)
        {
            // A FileStream given only a FileMode opens for read and write, so a read-only or
            // locked file throws.
            FileStream file = new System.IO.FileStream(fileName, FileMode.Open);
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            StringBuilder sb = new StringBuilder();
            // Each of the 16 digest bytes becomes two lowercase hex digits, giving a 32-character
            // string.
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
