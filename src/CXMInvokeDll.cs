/*
 * Wraps the entry points of a native library in static C# methods that carry strings and raw
 * memory across the interop boundary, for contacts, SIM phonebook entries, messages, calendar,
 * tasks, applications, ringtones, wallpaper and Wi-Fi state. Nearly every entry point has the same
 * shape: an input byte count and pointer, a by-reference output count and output pointer, and a
 * trailing pointer that the wrappers always pass as zero. A wrapper encodes its string argument
 * into unmanaged memory, calls the entry point, copies any returned buffer into a managed string
 * where it needs one, and then releases the unmanaged memory. Every int-returning wrapper hands
 * back the output count written by the native call and discards the entry point's own int result.
 * The class has no fields, so calls carry no state between them and can come in any order.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;//XmlNode

namespace NorneRo
{
    /// <summary>
    /// Holds only private extern bindings and the public static wrappers that call them; nothing is
    /// cached, so each wrapper builds and frees its own buffers within a single call.
    /// </summary>
    class CXMInvokeDll
    {

        #region dllInvoke
        /// <summary>
        /// Shared signature: cbInput is the byte size of the data at pInput, pcbOutput receives the
        /// count the wrappers return, and pOutBuffer receives a pointer that some wrappers read and
        /// then free themselves, so that memory must come from the native side.
        /// </summary>
        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevContactNoImgExport(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevDelContactsFromOutlook(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevSendSMSFromMobile(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevDelAllContactFromOutlook(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMGetSingleContactByOid(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevInsertContactIntoOutlook(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevContactsInsert2SIM(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevDelContactsFromSIM(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevUpdateContactsFromOutlook(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevUpdateContactsFromSIM(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevContactInfoExport(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevPhoneBookFromSIMInfoExport(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevBackupSMS(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevExportCalendar(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevExportTask(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevDeleteSMS(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevImportSMS(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevImportTask(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevImportCalendar(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevContactInfoImport(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevContactsImport2SIM(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevExportSMS(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevDelAllContactsFromSIM(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevDeviceInfoEx(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevListApplications(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevUninstallApplication(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevGetAllRingtone(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevSetWallPaper(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int XMDevSetRingtones(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);

        /// <summary>
        /// Unlike the other bindings this one takes no arguments and returns bool directly, which
        /// the default marshaling treats as a four-byte Win32 BOOL.
        /// </summary>
        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool XMCheckWiFiStatus();

        /// <summary>
        /// Uses the common buffer signature even though its wrapper sends no input and reads no
        /// output pointer.
        /// </summary>
        [DllImport(@"\XMediaWMAssist.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int DevStopMsgIntercept(int cbInput, IntPtr pInput, ref int pcbOutput, ref IntPtr pOutBuffer,
            IntPtr pStream);


        #endregion

        #region ----------------xmediaWMAssist
        /// <summary>
        /// Sends no input; the native side returns a zero-terminated UTF-16 string through
        /// pOutBuffer, which is copied into strOut and then released with FreeHGlobal, so the
        /// native allocation must match that allocator.
        /// </summary>
        public static int XMContactNoImgExport(out string strOut)
        {
            int nRet = 0;
            int cbInput = 0;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            // new IntPtr() equals IntPtr.Zero; the native call replaces it through the ref
            // argument.
            IntPtr pOutBuffer = new IntPtr();
            XMDevContactNoImgExport(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            // PtrToStringUni copies up to the first zero character and yields null when the
            // pointer is still zero, so strOut is null if no reply buffer came back.
            strOut = Marshal.PtrToStringUni(pOutBuffer);
            Marshal.FreeHGlobal(pOutBuffer);
            return nRet;
        }

        /// <summary>
        /// Encodes strIn as UTF-16 to measure it, two bytes per code unit, so "abcde" gives cbInput
        /// 10; a null strIn throws ArgumentNullException here, before any native call.
        /// </summary>
        public static int XMDelContactsFromOutlook(string strIn)
        {
            int nRet = 0;
            byte[] bufferSrc = Encoding.Unicode.GetBytes(strIn);
            int cbInput = bufferSrc.Length;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            // The text is rebuilt from those bytes and copied into a BSTR; it stays valid until
            // FreeBSTR below, so the native side can read it for the whole call. The reply pointer
            // is never read.
            pInput = Marshal.StringToBSTR(Encoding.Unicode.GetString(bufferSrc, 0, bufferSrc.Length));

            XMDevDelContactsFromOutlook(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            Marshal.FreeBSTR(pInput);
            return nRet;
        }

        /// <summary>
        /// Same input handling as XMDelContactsFromOutlook: BSTR in, UTF-16 byte count alongside,
        /// and only the output count returned.
        /// </summary>
        public static int XMSendSMSFromMobile(string strIn)
        {
            int nRet = 0;
            byte[] bufferSrc = Encoding.Unicode.GetBytes(strIn);
            int cbInput = bufferSrc.Length;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            pInput = Marshal.StringToBSTR(Encoding.Unicode.GetString(bufferSrc, 0, bufferSrc.Length));
            XMDevSendSMSFromMobile(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            Marshal.FreeBSTR(pInput);
            return nRet;
        }

        /// <summary>
        /// No input and no reply buffer: pOutBuffer starts at zero and is neither read nor freed,
        /// so the result is only the count written by the native call.
        /// </summary>
        public static int XMDelAllContactFromOutlook()
        {
            int nRet = 0;
            int cbInput = 0;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = IntPtr.Zero;
            XMDevDelAllContactFromOutlook(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            return nRet;
        }

        /// <summary>
        /// Passes strIn as a BSTR with its UTF-16 byte length, then copies the reply as a
        /// zero-terminated UTF-16 string and frees it with FreeBSTR, so here the reply must be a
        /// BSTR allocation, unlike XMContactNoImgExport, which frees its reply with FreeHGlobal.
        /// </summary>
        public static int XMXMGetSingleContactByOid(string strIn, out string strOut)
        {
            int nRet = 0;
            byte[] bufferSrc = Encoding.Unicode.GetBytes(strIn);
            int cbInput = bufferSrc.Length;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            pInput = Marshal.StringToBSTR(Encoding.Unicode.GetString(bufferSrc, 0, bufferSrc.Length));
            XMGetSingleContactByOid(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            // The input BSTR is freed before the reply is read; the two buffers are separate, so
            // this order has no effect on strOut.
            Marshal.FreeBSTR(pInput);
            strOut = Marshal.PtrToStringUni(pOutBuffer);
            Marshal.FreeBSTR(pOutBuffer);
            return nRet;
        }

        /// <summary>
        /// Same in/out handling as XMXMGetSingleContactByOid: BSTR input, zero-terminated UTF-16
        /// reply freed with FreeBSTR.
        /// </summary>
        public static int XMInsertContactIntoOutlook(string strIn, out string strOut)
        {
            int nRet = 0;
            byte[] bufferSrc = Encoding.Unicode.GetBytes(strIn);
            int cbInput = bufferSrc.Length;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            pInput = Marshal.StringToBSTR(Encoding.Unicode.GetString(bufferSrc, 0, bufferSrc.Length));
            XMDevInsertContactIntoOutlook(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            Marshal.FreeBSTR(pInput);
            strOut = Marshal.PtrToStringUni(pOutBuffer);
            Marshal.FreeBSTR(pOutBuffer);
            return nRet;
        }

        /// <summary>
        /// Same in/out handling as XMXMGetSingleContactByOid, with the reply released by FreeBSTR
        /// after it is copied into strOut.
        /// </summary>
        public static int XMContactsInsert2SIM(string strIn, out string strOut)
        {
            int nRet = 0;
            byte[] bufferSrc = Encoding.Unicode.GetBytes(strIn);
            int cbInput = bufferSrc.Length;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            pInput = Marshal.StringToBSTR(Encoding.Unicode.GetString(bufferSrc, 0, bufferSrc.Length));
            XMDevContactsInsert2SIM(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            Marshal.FreeBSTR(pInput);
            strOut = Marshal.PtrToStringUni(pOutBuffer);
            Marshal.FreeBSTR(pOutBuffer);
            return nRet;
        }

        /// <summary>
        /// Sends strIn as a BSTR with its UTF-16 byte length; the reply pointer is not read, and
        /// the result is the native output count.
        /// </summary>
        public static int XMUpdateContactsFromOutlook(ref string strIn)
        {
            int nRet = 0;
            byte[] bufferSrc = Encoding.Unicode.GetBytes(strIn);
            int cbInput = bufferSrc.Length;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            pInput = Marshal.StringToBSTR(Encoding.Unicode.GetString(bufferSrc, 0, bufferSrc.Length));
            XMDevUpdateContactsFromOutlook(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            Marshal.FreeBSTR(pInput);
            return nRet;
        }

        /// <summary>
        /// Input-only wrapper with the same BSTR handling; returns the native output count.
        /// </summary>
        public static int XMUpdateContactsFromSIM(string strIn)
        {
            int nRet = 0;
            byte[] bufferSrc = Encoding.Unicode.GetBytes(strIn);
            int cbInput = bufferSrc.Length;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            pInput = Marshal.StringToBSTR(Encoding.Unicode.GetString(bufferSrc, 0, bufferSrc.Length));
            XMDevUpdateContactsFromSIM(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            Marshal.FreeBSTR(pInput);
            return nRet;
        }

        /// <summary>
        /// //导出所有通讯录
        /// </summary>
        /// <param name="strOut"></param>
        /// <returns></returns>
        public static int XMContactInfoExport(out string strOut)
        {
            // Same output handling as XMContactNoImgExport: no input, a zero-terminated UTF-16
            // reply copied into strOut, then released with FreeHGlobal.
            int nRet = 0;
            int cbInput = 0;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            XMDevContactInfoExport(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            strOut = Marshal.PtrToStringUni(pOutBuffer);
            Marshal.FreeHGlobal(pOutBuffer);
            return nRet;
        }

        /// <summary>
        /// No input; the reply is read as zero-terminated UTF-16 and released with FreeHGlobal, as
        /// in XMContactInfoExport.
        /// </summary>
        public static int XMPhoneBookFromSIMInfoExport(out string strOut)
        {
            int nRet = 0;
            int cbInput = 0;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            XMDevPhoneBookFromSIMInfoExport(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            strOut = Marshal.PtrToStringUni(pOutBuffer);
            Marshal.FreeHGlobal(pOutBuffer);
            return nRet;
        }

        /// <summary>
        /// No input; reply handling matches XMContactInfoExport, with the result being the native
        /// output count.
        /// </summary>
        public static int XMBackupSMS(out string strOut)
        {
            int nRet = 0;
            int cbInput = 0;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            XMDevBackupSMS(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            strOut = Marshal.PtrToStringUni(pOutBuffer);
            Marshal.FreeHGlobal(pOutBuffer);
            return nRet;
        }

        /// <summary>
        /// 从SIM卡中删除联系人资料
        /// </summary>
        /// <param name="strIn"></param>
        /// <returns></returns>
        public static int XMDelContactsFromSIM(string strIn)
        {
            // Input-only: strIn goes across as a BSTR with cbInput equal to twice its length, and
            // the reply pointer is ignored.
            int nRet = 0;
            byte[] bufferSrc = Encoding.Unicode.GetBytes(strIn);
            int cbInput = bufferSrc.Length;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            pInput = Marshal.StringToBSTR(Encoding.Unicode.GetString(bufferSrc, 0, bufferSrc.Length));
            XMDevDelContactsFromSIM(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            Marshal.FreeBSTR(pInput);
            return nRet;
        }

        /// <summary>
        /// No input; the zero-terminated UTF-16 reply is copied into strOut and then freed with
        /// FreeHGlobal.
        /// </summary>
        public static int XMExportCalendar(out string strOut)
        {
            int nRet = 0;
            int cbInput = 0;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            XMDevExportCalendar(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            strOut = Marshal.PtrToStringUni(pOutBuffer);
            Marshal.FreeHGlobal(pOutBuffer);
            return nRet;
        }

        /// <summary>
        /// Same pattern as XMExportCalendar: no input, UTF-16 reply, FreeHGlobal release.
        /// </summary>
        public static int XMExportTask(out string strOut)
        {
            int nRet = 0;
            int cbInput = 0;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            XMDevExportTask(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            strOut = Marshal.PtrToStringUni(pOutBuffer);
            Marshal.FreeHGlobal(pOutBuffer);
            return nRet;
        }

        /// <summary>
        /// Input-only BSTR wrapper; returns the native output count and does not read pOutBuffer.
        /// </summary>
        public static int XMDeleteSMS(string strIn)
        {
            int nRet = 0;
            byte[] bufferSrc = Encoding.Unicode.GetBytes(strIn);
            int cbInput = bufferSrc.Length;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            pInput = Marshal.StringToBSTR(Encoding.Unicode.GetString(bufferSrc, 0, bufferSrc.Length));
            XMDevDeleteSMS(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            Marshal.FreeBSTR(pInput);
            return nRet;
        }

        /// <summary>
        /// Input-only BSTR wrapper with the same byte-count rule, for example "xy" gives cbInput 4.
        /// </summary>
        public static int XMImportSMS(string strIn)
        {
            int nRet = 0;
            byte[] bufferSrc = Encoding.Unicode.GetBytes(strIn);
            int cbInput = bufferSrc.Length;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            pInput = Marshal.StringToBSTR(Encoding.Unicode.GetString(bufferSrc, 0, bufferSrc.Length));
            XMDevImportSMS(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            Marshal.FreeBSTR(pInput);
            return nRet;
        }

        /// <summary>
        /// Input-only BSTR wrapper; the BSTR is freed right after the native call returns.
        /// </summary>
        public static int XMImportTask(string strIn)
        {
            int nRet = 0;
            byte[] bufferSrc = Encoding.Unicode.GetBytes(strIn);
            int cbInput = bufferSrc.Length;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            pInput = Marshal.StringToBSTR(Encoding.Unicode.GetString(bufferSrc, 0, bufferSrc.Length));
            XMDevImportTask(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            Marshal.FreeBSTR(pInput);
            return nRet;
        }

        /// <summary>
        /// Input-only BSTR wrapper; returns the native output count.
        /// </summary>
        public static int XMImportCalendar(string strIn)
        {
            int nRet = 0;
            byte[] bufferSrc = Encoding.Unicode.GetBytes(strIn);
            int cbInput = bufferSrc.Length;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            pInput = Marshal.StringToBSTR(Encoding.Unicode.GetString(bufferSrc, 0, bufferSrc.Length));
            XMDevImportCalendar(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            Marshal.FreeBSTR(pInput);
            return nRet;
        }

        /// <summary>
        /// Builds its own buffer instead of a BSTR: one flag byte followed by the raw UTF-16 bytes
        /// of strIn, with no terminator and no length prefix.
        /// </summary>
        public static int XMContactInfoImport(bool bClear, string strIn)
        {
            int nRet = 0;
            byte[] bufferSrc = Encoding.Unicode.GetBytes(strIn);
            // The extra byte holds the flag; for example "AB" encodes to 4 bytes, so cbInput is 5
            // and the buffer reads 01 41 00 42 00 when bClear is true.
            int cbInput = bufferSrc.Length + 1;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            pInput = Marshal.AllocHGlobal(cbInput);
            // Convert.ToByte maps true to 1 and false to 0, written at offset 0.
            Marshal.WriteByte(pInput, Convert.ToByte(bClear));
            for (int i = 0; i < (bufferSrc.Length); i++)
            {
                // Each text byte is shifted one position to the right to leave room for the flag
                // byte.
                Marshal.WriteByte(pInput, i + 1, bufferSrc[i]);
            }
            XMDevContactInfoImport(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            // The buffer came from AllocHGlobal, so it is released with FreeHGlobal rather than
            // FreeBSTR.
            Marshal.FreeHGlobal(pInput);
            return nRet;
        }

        /// <summary>
        /// Input-only BSTR wrapper, handled like XMDelContactsFromSIM.
        /// </summary>
        public static int XMContactsImport2SIM(string strIn)
        {
            int nRet = 0;
            byte[] bufferSrc = Encoding.Unicode.GetBytes(strIn);
            int cbInput = bufferSrc.Length;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            pInput = Marshal.StringToBSTR(Encoding.Unicode.GetString(bufferSrc, 0, bufferSrc.Length));
            XMDevContactsImport2SIM(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            Marshal.FreeBSTR(pInput);
            return nRet;
        }

        /// <summary>
        /// 手机信息调出
        /// </summary>
        /// <param name="strIn"></param>
        /// <param name="strOut"></param>
        /// <returns></returns>
        public static int XMExportSMS(string strIn, out string strOut)
        {
            // Sends strIn as a BSTR and reads a zero-terminated UTF-16 reply into strOut; the
            // reply is freed with FreeHGlobal, unlike the FreeBSTR used by
            // XMXMGetSingleContactByOid.
            int nRet = 0;
            byte[] bufferSrc = Encoding.Unicode.GetBytes(strIn);
            int cbInput = bufferSrc.Length;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            pInput = Marshal.StringToBSTR(Encoding.Unicode.GetString(bufferSrc, 0, bufferSrc.Length));
            XMDevExportSMS(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            strOut = Marshal.PtrToStringUni(pOutBuffer);
            Marshal.FreeBSTR(pInput);
            Marshal.FreeHGlobal(pOutBuffer);
            return nRet;
        }

        /// <summary>
        /// No input and no reply buffer; returns only the count written by the native call.
        /// </summary>
        public static int XMDelAllContactsFromSIM()
        {
            int nRet = 0;
            int cbInput = 0;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = IntPtr.Zero;
            XMDevDelAllContactsFromSIM(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            return nRet;
        }

        /// <summary>
        /// 调出真机信息
        /// </summary>
        /// <param name="strOut"></param>
        /// <returns></returns>
        public static int XMDeviceInfoEx(out string strOut)
        {
            // The reply is read with PtrToStringBSTR, which takes its length from the prefix
            // stored before the pointer instead of scanning for a zero, so the native side must
            // return a BSTR; it is freed with FreeBSTR.
            int nRet = 0;
            int cbInput = 0;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            XMDevDeviceInfoEx(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            strOut = Marshal.PtrToStringBSTR(pOutBuffer);
            Marshal.FreeBSTR(pOutBuffer);
            return nRet;
        }

        /// <summary>
        /// //获取真机软件信息
        /// </summary>
        /// <param name="strOut"></param>
        /// <returns></returns>
        public static int XMListApplications(out string strOut)
        {
            // No input; a zero-terminated UTF-16 reply is copied into strOut and released with
            // FreeHGlobal.
            int nRet = 0;
            int cbInput = 0;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            XMDevListApplications(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            strOut = Marshal.PtrToStringUni(pOutBuffer);
            Marshal.FreeHGlobal(pOutBuffer);
            return nRet;
        }

        /// <summary>
        /// //卸载指定程序
        /// </summary>
        /// <param name="strIn"></param>
        /// <returns></returns>
        public static int XMUninstallApplication(string strIn)
        {
            // Encodes the name as ASCII, one byte per character; characters outside ASCII become
            // '?', and a null strIn throws before any allocation.
            int nRet = 0;
            byte[] bufferSrc = Encoding.ASCII.GetBytes(strIn);
            int cbInput = bufferSrc.Length;
            // An empty name returns -3000 at once, so the native call and the allocation are
            // skipped.
            if (cbInput <= 0)
                return -3000;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();

            // The buffer is one byte longer than the copied data: the extra byte at offset
            // cbInput ends the name with a zero.
            pInput = Marshal.AllocHGlobal(cbInput + 1);
            // A zero pointer from the allocation returns -3036 without calling the native side.
            if (IntPtr.Zero == pInput)
                return -3036;

            // For example "app" copies 3 bytes, the terminator goes at offset 3, and cbInput stays
            // 3, so the count passed excludes the terminator.
            Marshal.Copy(bufferSrc, 0, pInput, cbInput); 
            Marshal.WriteByte(pInput, cbInput, 0);

            XMDevUninstallApplication(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            // No reply is read, so only the input buffer is released.
            Marshal.FreeHGlobal(pInput); 

            return nRet;
        }

        /// <summary>
        /// //获取铃声信息
        /// </summary>
        /// <param name="strOut"></param>
        /// <returns></returns>
        public static int XMGetAllRingtone(out string strOut)
        {
            // Reads the reply as a length-prefixed BSTR and frees it with FreeBSTR, as in
            // XMDeviceInfoEx.
            int nRet = 0;
            int cbInput = 0;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            XMDevGetAllRingtone(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            strOut = Marshal.PtrToStringBSTR(pOutBuffer);
            Marshal.FreeBSTR(pOutBuffer);
            return nRet;
        }

        /// <summary>
        /// The image path is never passed to the native call; the file is staged instead under
        /// \Windows with a name built from the screen size, and the native entry point runs with no
        /// input.
        /// </summary>
        public static int XMSetWallPaper(string strFullFileName)
        {
            int nRet = 0;
            // Deletes every \Windows file matching stwater*.*, ignoring any failure, so earlier
            // staged images with other sizes or extensions do not stay beside the new one unless a
            // delete fails. This runs before the copy, so if the copy throws the old images are
            // already gone.
            string[] stwaterfiles = Directory.GetFiles(@"\Windows", "stwater*.*");
            foreach (string stwaterfile in stwaterfiles)
            { 
                try
                {
                    File.Delete(stwaterfile);
                }
                catch { }
            } 

            // Uses the primary screen's pixel bounds at call time; a 240 by 320 screen with a
            // source ending in .jpg gives \Windows\stwater_240_320.jpg.
            int width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            int height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            // GetExtension includes the leading dot and returns an empty string when there is
            // none, which gives a name such as stwater_240_320.
            string picfile = Path.GetExtension(strFullFileName);
            string destPath = string.Format(@"\Windows\stwater_{0}_{1}{2}", width, height, picfile);
            // Overwrites any existing file of that name; if the source is missing this throws, and
            // the native call is never made.
            File.Copy(strFullFileName, destPath, true);
             
            int cbInput = 0;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            XMDevSetWallPaper(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            return nRet;
        }

        /// <summary>
        /// Sends the file path as a BSTR with cbInput equal to twice its length, for example 30
        /// bytes for a 15-character path; the reply pointer is not read.
        /// </summary>
        public static int XMSetRingtones(string strFullFileName)
        {
            int nRet = 0;
            IntPtr pInput = IntPtr.Zero;
            int cbOutput = 0;
            IntPtr pOutBuffer = new IntPtr();
            byte[] bufferSrc = Encoding.Unicode.GetBytes(strFullFileName);
            int cbInput = bufferSrc.Length;
            pInput = Marshal.StringToBSTR(Encoding.Unicode.GetString(bufferSrc, 0, bufferSrc.Length));

            XMDevSetRingtones(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            Marshal.FreeBSTR(pInput);
            return nRet;
        }

        /// <summary>
        /// Returns the native bool unchanged, with no buffers to build or free.
        /// </summary>
        public static bool XMXMCheckWiFiStatus()
        {
            return XMCheckWiFiStatus();
        }

        /// <summary>
        /// Passes no input and reads no reply; the result is the count written by the native call.
        /// </summary>
        public static int XMStopMsgIntercept()
        {
            int nRet = 0;
            IntPtr pInput = IntPtr.Zero;
            int cbInput = 0;
            int cbOutput = 0;
            IntPtr pOutBuffer = IntPtr.Zero;
            DevStopMsgIntercept(cbInput, pInput, ref cbOutput, ref pOutBuffer, IntPtr.Zero);
            nRet = cbOutput;
            return nRet;
        }

        #endregion
    }
}
