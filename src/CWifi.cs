/*
 * Finds a power-managed device name in the registry and switches that device's power through
 * native coredll calls. XMOpenWifi sets the power directly to fully on (D0) or off (D4).
 * XMLockWifiStatus enters unattended mode and takes a forced D0 power requirement, keeping its
 * handle in the static m_hWifi. XMReleaseWifiStatus leaves unattended mode and releases that
 * handle, so it belongs after a lock. Every call looks the device name up again, so a device that
 * is gone from the registry yields an empty name.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace NorneRo
{
    class CWifi
    {
        /// <summary>
        /// Values cross to the native calls as plain ints: -1 for unspecified, then D0 through D4
        /// numbered 0 to 4.
        /// </summary>
        protected enum DevicePowerState
        {
            Unspecified = -1,
            D0,             // Full On: full power, full functionality
            D1,             // Low Power On: fully functional at low power/performance
            D2,             // Standby: partially powered with automatic wake
            D3,             // Sleep: partially powered with device initiated wake
            D4              // Off: unpowered
        };
        /// <summary>
        /// Flag values for the native power calls; the lock passes both together, the direct switch
        /// only POWER_NAME.
        /// </summary>
        protected const int POWER_NAME = 0x00000001;
        protected const int POWER_FORCE = 0x00001000;
        /// <summary>
        /// Message code for PowerPolicyNotify: the lock sends it with 1, the release with 0.
        /// </summary>
        private const int PPN_UNATTENDEDMODE = 3;

        [DllImport("coredll.dll", SetLastError = true)]
        protected static extern IntPtr SetPowerRequirement(string pvDevice, int DeviceState, int DeviceFlags, IntPtr pvSystemState, int StateFlags);
        [DllImport("coredll.dll", SetLastError = true)]
        protected static extern int SetDevicePower(string pvDevice, int dwDeviceFlags, DevicePowerState DeviceState);
        [DllImport("coredll.dll", SetLastError = true)]
        protected static extern int GetDevicePower(string pvDevice, int dwDeviceFlags, ref DevicePowerState DeviceState);
        [DllImport("coredll.dll", SetLastError = true)]
        protected static extern int DevicePowerNotify(string pvDevice, DevicePowerState state, int flags);
        [DllImport("coredll.dll", SetLastError = true)]
        protected static extern uint ReleasePowerRequirement(IntPtr hPowerReq);
        [DllImport("CoreDll.dll")]
        private static extern bool PowerPolicyNotify(int dwMessage, int onOrOff);

        /// <summary>
        /// Returns the first value name under the power State key that starts with the fixed key
        /// prefix and a backslash. It returns an empty string when the key is missing or nothing
        /// matches.
        /// </summary>
        static public string XMGetWifiName()//获取设备名
        {
            string deviceName = string.Empty;
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\Power\State");
            if (key == null) return deviceName;
            string[] as_vals = key.GetValueNames();
            foreach (string as_val in as_vals)
            {
                if (as_val.StartsWith(@"{98C5250D-C29A-4985-AE5F-AFE5367E5006}\"))
                {
                    deviceName = as_val;
                    // The first match wins, even if more names carry the same prefix.
                    break;
                }
            }
            if (key != null) key.Close();
            return deviceName;
        }
        static public bool XMCheckWifi()
        {
            return true;
        }

        static public bool XMOpenWifi(bool bOpen)
        {
            string deviceName = XMGetWifiName();
            // SetDevicePower's result of zero counts as success and any other value as failure;
            // for example, bOpen true asks for D0 and false asks for D4.
            if (SetDevicePower(deviceName, POWER_NAME, (bOpen) ? DevicePowerState.D0 : DevicePowerState.D4) != 0)
            {
                return false;
            }
            return true;

        }
        /// <summary>
        /// Requirement handle shared between lock and release; IntPtr.Zero means no requirement is
        /// held.
        /// </summary>
        static IntPtr m_hWifi;
        static public bool XMLockWifiStatus()//对已打开的wifi进行锁
        {
            string deviceName = XMGetWifiName();
            // With no matching device, neither unattended mode nor a requirement is taken.
            if (deviceName.Equals(""))
                return false;

            // A failed notify is only shown; the lock still goes on to request D0.
            if (!PowerPolicyNotify(PPN_UNATTENDEDMODE, 1))
            {
                MessageBox.Show("power polycy notify failed");
            }


            m_hWifi = SetPowerRequirement(deviceName,
                (int)DevicePowerState.D0,
                 POWER_NAME | POWER_FORCE,           //flags to align with the native code
                 IntPtr.Zero,                       //system state, none required
                 0);                                //state flags none required

            // A zero handle means the requirement was not granted, so the lock reports false.
            if (m_hWifi == IntPtr.Zero)
            {
                MessageBox.Show("zero");
                return false;
            }
            return true;
        }

        static public bool XMReleaseWifiStatus()
        {
            try
            {
                if (!PowerPolicyNotify(PPN_UNATTENDEDMODE, 0))
                {
                    MessageBox.Show("power polycy notify failed");
                }

                // Without a held handle, only the unattended-mode notify runs and true is
                // returned.
                if (m_hWifi != IntPtr.Zero)
                {
                    // A nonzero result from the release is reported as false.
                    if (0 != ReleasePowerRequirement(m_hWifi))
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are only shown, and the method still returns true.
                MessageBox.Show(e.Message);
            }
            return true;
        }

    }
}
