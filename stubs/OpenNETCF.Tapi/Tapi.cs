// Stand-in for the phone's telephony API (the device's phone line): a line with no handle.
using System;

namespace OpenNETCF.Tapi
{
    public enum LINEMEDIAMODE { INTERACTIVEVOICE = 0x4 }

    public enum LINECALLPRIVILEGE { MONITOR = 0x2 }

    public class Line : IDisposable
    {
        public IntPtr hLine { get { return IntPtr.Zero; } }

        public void Dispose()
        {
        }
    }

    public class Tapi
    {
        public void Initialize()
        {
        }

        public Line CreateLine(int deviceId, LINEMEDIAMODE mediaMode, LINECALLPRIVILEGE privilege)
        {
            return new Line();
        }

        public void Shutdown()
        {
        }
    }
}
