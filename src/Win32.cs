using System;
using System.Runtime.InteropServices;    //needed for the attributes like DLLimport


namespace USB_HID_1
{
    /************************************************************************
    Win32 - the user32 declarations that Form1 uses to be told when a HID
    device is plugged in or out.
    ************************************************************************/
    public class Win32
    {
        public const uint WM_DEVICECHANGE = 0x0219;
        public const uint DBT_DEVICEARRIVAL = 0x8000;
        public const uint DBT_DEVICEREMOVECOMPLETE = 0x8004;
        public const Int32 DBT_DEVTYP_DEVICEINTERFACE = 5;
        /// <summary>
        /// Registering with this class limits the notifications to HID device interfaces.
        /// </summary>
        public static readonly Guid GUID_DEVINTERFACE_HID = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");

        /// <summary>
        /// Sequential layout makes the fields match the native struct. dbcc_size must hold the
        /// marshalled size before registering. dbcc_name holds only the first character of the
        /// name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public Int32 dbcc_size;
            public Int32 dbcc_devicetype;
            public Int32 dbcc_reserved;
            public Guid dbcc_classguid;
            public Int16 dbcc_name;
        }

        /// <summary>
        /// This returns IntPtr.Zero on failure. SetLastError lets GetLastError report why.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(
                IntPtr hRecipient,          /* [in] window that gets WM_DEVICECHANGE */
                IntPtr NotificationFilter,  /* [in] DEV_BROADCAST_DEVICEINTERFACE */
                Int32 Flags                 /* [in] 0: notify a window handle */
                );

        /// <summary>
        /// Every handle registered must be passed back here once.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterDeviceNotification(
                IntPtr Handle               /* [in] what RegisterDeviceNotification returned */
                );

        // The error that the last user32 call above left behind.
        public static int GetLastError()
        {
            // GetLastWin32Error keeps the error captured at the call, which the runtime could
            // otherwise overwrite.
            return Marshal.GetLastWin32Error();
        }
    }
}
