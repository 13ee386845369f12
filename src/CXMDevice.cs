/*
 * Reads device facts for the rest of the program: screen size from the primary screen, a display
 * name through SystemParametersInfo, an OS label mapped from Environment.OSVersion, and a TAPI
 * query for general line information. All public members are static and independent, so they can
 * be called in any order. Only the TAPI path creates an instance, and it does so to reach the
 * private XMGetDeviceGeneralInfo. That path opens a line, queries it, and on every exit releases
 * the line and shuts TAPI down.
 */
using System;
using System.Runtime.InteropServices;
using OpenNETCF.Tapi;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;

namespace NorneRo
{
    /// <summary>
    /// Describe the device's information, such as serianl number, hardware version, software version, etc.
    /// </summary>
    class CXMDevice
    {
        /// <summary>
        /// Describe the device details
        /// </summary>
        private struct GeneralInfo
        {
            private string Manufacturer;
            private string Model;
            private string Revision;
            private string SerialNumber;
            private string SubscriberNumber;
        }

        /// <summary>
        /// Get telephone device genreal information
        /// </summary>
        /// <param name="hLigne"></param>
        /// <param name="lpLineGeneralInfo"></param>
        /// <returns></returns>
        [DllImport("cellcore.dll")]
        static extern int lineGetGeneralInfo(IntPtr hLigne, [In, Out] byte[] lpLineGeneralInfo);

        /// <summary>
        /// Query the general information about the device.
        /// <para>The returned device information is empty.</para> 
        /// </summary>
        /// <param name="l"></param>
        /// <returns></returns>
        private GeneralInfo XMGetDeviceGeneralInfo(Line l)
        {
            GeneralInfo gi = new GeneralInfo();

            // The buffer belongs to the caller and lineGetGeneralInfo fills it in place; its first
            // four bytes carry its own size so the native side knows how much room it has.
            byte[] lineGeneralInfo = new byte[512];
            BitConverter.GetBytes(512).CopyTo(lineGeneralInfo, 0);     //dwTotalSize = buf lenghth

            // A nonzero return counts as failure and becomes a Win32Exception whose message shows
            // the error in hex, for example 87 gives "TAPI error:57".
            if (lineGetGeneralInfo(l.hLine, lineGeneralInfo) != 0)
            {
                int nLastError = Marshal.GetLastWin32Error();
                throw new Win32Exception(nLastError, "TAPI error:" + nLastError.ToString("X"));
            }

            return gi;
        }

        /// <summary>
        /// Query the device through TAPI; the manufacturer string returned is empty.
        /// </summary>
        /// <returns></returns>
        public static string XMGetDeviceManufacture()
        {
            // str is never set to anything but empty, so the method always returns an empty
            // string; the catch swallows any TAPI exception.
            string str = string.Empty;
            Tapi t = null;
            Line l = null;

            try
            {
                // Initialize runs before CreateLine; if either throws, the catch runs and finally
                // still releases whatever was created.
                t = new Tapi();
                t.Initialize();

                // Line device 0 is opened with monitor privilege, and its handle is what
                // XMGetDeviceGeneralInfo passes to lineGetGeneralInfo.
                l = t.CreateLine(0, LINEMEDIAMODE.INTERACTIVEVOICE, LINECALLPRIVILEGE.MONITOR);
                CXMDevice dev = new CXMDevice();
                dev.XMGetDeviceGeneralInfo(l);
            }
            catch { str = ""; }
            finally
            {
                // The line is released before TAPI is shut down, the reverse of the order they
                // were created in; each release is guarded because the failure may have come
                // before that object existed.
                if (l != null)
                {
                    l.Dispose();
                }
                if (t != null)
                {
                    t.Shutdown();
                }
            }
            return str;
        }

        [DllImport("coredll.dll")]
        private static extern int SystemParametersInfo(int uAction, int uParam, StringBuilder lpvParam, int fuWinIni);

        /// <summary>
        /// Get device model which composed of manufacturer of device and model number of OEM.
        /// <para> for example: HTC Magician, Dopod 153(HTC Wizard). </para>
        /// </summary>
        /// <returns></returns>
        public static string XMGetDeviceOEMName()
        {
            StringBuilder stmp = new StringBuilder(256);
            // The same 256 passed as uParam bounds the buffer; the return value is ignored, so a
            // failing call yields the empty text the buffer started with.
            SystemParametersInfo(258, 256, stmp, 0);
            return stmp.ToString();
        }

        /// <summary>
        /// Get device system version.
        /// <para> for example: Windows Mobile5, 6.0, 6.1, 6.5 or 6.51. </para>
        /// </summary>
        /// <returns></returns>
        public static string XMGetDeviceOSVersion()
        {
            string str;

            // Only major 5 looks further at minor and build. Example: version 5.2 build 15000
            // fails Build below 14000, passes Build below 21000, and yields "Windows Mobile6.1".
            switch (Environment.OSVersion.Version.Major)
            {
                case 3:
                    str = "Windows Mobile2002";
                    break;
                case 4:
                    str = "Windows Mobile2003";
                    break;
                case 5:
                    if (Environment.OSVersion.Version.Minor == 1)
                    {
                        str = "Windows Mobile5";
                    }
                    else if (Environment.OSVersion.Version.Minor == 2)
                    {
                        // Bounds are tested in rising order, so the branches cover below 14000,
                        // 14000 to 20999, 21000 to 22999, and 23000 or more.
                        if (Environment.OSVersion.Version.Build < 14000)
                        {
                            str = "Windows Mobile6.0";
                        }
                        else if (Environment.OSVersion.Version.Build < 21000)
                        {
                            str = "Windows Mobile6.1";
                        }
                        else if (Environment.OSVersion.Version.Build < 23000)
                        {
                            str = "Windows Mobile6.5";
                        }
                        else
                        {
                            str = "Windows Mobile6.5SE(6.51)";
                        }
                    }
                    else
                    {
                        // Any minor other than 1 or 2 under major 5, including 0, lands here.
                        str = "Windows Mobile6.51 later";
                    }
                    break;
                default:
                    str = "Unknown";
                    break;
            }

            return str;
        }

        /// <summary>
        /// Get width of screen.
        /// </summary>
        /// <returns></returns>
        public static int XMGetDeviceWidth()
        {
            // Read on every call with no caching; this is the full screen in pixels, not a form's
            // client area.
            return Screen.PrimaryScreen.Bounds.Width; 
        }

        /// <summary>
        /// Get height of screen 
        /// </summary>
        /// <returns></returns>
        public static int XMGetDeviceHeight()
        {
            return Screen.PrimaryScreen.Bounds.Height;
        }
    }
}
