/*
 * Reads identity data of a Windows CE device through native calls and caches it in static fields.
 * Manufacturer, model, revision, serial number and subscriber id all come from one TAPI session
 * opened by GetTapiInfo. InitTapiInfo runs that session once under a lock, and each of those
 * properties calls InitTapiInfo first. UID comes from the KernelIoControl device-id query rendered
 * as hex, and OemInfo from SystemParametersInfo; both are computed on first read and then kept,
 * while IP is looked up on every read. Each query swallows its errors and yields empty text, or
 * partial TAPI values, instead of throwing.
 */
using System;
using System.Text;
using System.Net;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Dallevia.IO
{
    public class Device
    {
        #region Constantes

        /// <summary>
        /// Win32 error codes that GetDeviceID compares against GetLastWin32Error; 50 also sets the
        /// OEM info buffer capacity.
        /// </summary>
        private const int ERROR_NOT_SUPPORTED = 50;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        #endregion

        #region Variables

        /// <summary>
        /// Guards the one-time TAPI query in InitTapiInfo.
        /// </summary>
        private static object _Lock = new object();

        /// <summary>
        /// null means not yet read. UID and OemInfo fill their fields on first access, and
        /// InitTapiInfo fills the TAPI fields.
        /// </summary>
        static string _UID = null;
        static string _OemInfo = null;
        static string _Manufacturer = null;
        static string _Model = null;
        static string _Revision = null;
        static string _SerialNumber = null;
        static string _SubsciberId = null;

        /// <summary>
        /// Set after the first TAPI query even when that query failed, so failed values are never
        /// retried.
        /// </summary>
        private static bool _TapiInfoInit = false;

        #endregion

        #region Clases y Estructuras

        /// <summary>
        /// SystemParametersInfo action codes; only SPI_GETOEMINFO is passed in this class.
        /// </summary>
        private enum SystemParametersInfoActions : uint
        {
            SPI_GETPLATFORMTYPE = 0x0101,
            SPI_GETOEMINFO = 0x0102
        }
        /// <summary>
        /// P/Invoke declarations for the TAPI line calls, taken from coredll, with
        /// lineGetGeneralInfo taken from cellcore.
        /// </summary>
        private class Tapi
        {
            [System.Runtime.InteropServices.DllImport("coredll")]
            public static extern int lineInitializeEx(out IntPtr lpm_hLineApp,
                                                        IntPtr hInstance,
                                                        IntPtr lpfnCallback,
                                                        string lpszFriendlyAppName,
                                                        out int lpdwNumDevs,
                                                        ref int lpdwAPIVersion,
                                                        ref LINEINITIALIZEEXPARAMS lpLineInitializeExParams);

            [System.Runtime.InteropServices.DllImport("coredll")]
            public static extern int lineOpen(IntPtr m_hLineApp,
                                                int dwDeviceID,
                                                out IntPtr lphLine,
                                                int dwAPIVersion,
                                                int dwExtVersion,
                                                IntPtr dwCallbackInstance,
                                                int dwPrivileges,
                                                int dwMediaModes,
                                                IntPtr lpCallParams);

            [System.Runtime.InteropServices.DllImport("coredll")]
            public static extern int lineNegotiateAPIVersion(IntPtr m_hLineApp,
                                                            int dwDeviceID,
                                                            int dwAPILowVersion,
                                                            int dwAPIHighVersion,
                                                            out int lpdwAPIVersion,
                                                            out LINEEXTENSIONID lpExtensionId);
            [System.Runtime.InteropServices.DllImport("cellcore")]
            public static extern int lineGetGeneralInfo(IntPtr hLine, byte[] bytes);

            [System.Runtime.InteropServices.DllImport("cellcore")]
            public static extern int lineGetGeneralInfo(IntPtr hLine,
                                                       ref LINEGENERALINFO lineGenerlInfo);

            [System.Runtime.InteropServices.DllImport("coredll")]
            public static extern int lineClose(IntPtr hLine);

            [System.Runtime.InteropServices.DllImport("coredll")]
            public static extern int lineShutdown(IntPtr m_hLineApp);
        }

        /// <summary>
        /// Managed mirror of the lineInitializeEx parameter block; its marshaled size is written
        /// into it before the call.
        /// </summary>
        private struct LINEINITIALIZEEXPARAMS
        {
            public uint dwTotalSize;
            public uint dwNeededSize;
            public uint dwUsedSize;
            public uint dwOptions;
            public IntPtr hEvent;
            public IntPtr hCompletionPort;
            public uint dwCompletionKey;
        }

        private struct LINEEXTENSIONID
        {
            public IntPtr dwExtensionID0;
            public IntPtr dwExtensionID1;
            public IntPtr dwExtensionID2;
            public IntPtr dwExtensionID3;
        }

        /// <summary>
        /// Only its marshaled size (13 ints, 52 bytes) is used, to size the first
        /// lineGetGeneralInfo buffer; the reply is parsed by byte offset rather than through these
        /// fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class LINEGENERALINFO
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

        #region Iniciar/Recuperar Información Tapi (IMEI, Marca, Modelo, Revisión, ...)

        /// <summary>
        /// The flag is checked inside the lock, so concurrent first reads run GetTapiInfo only once
        /// and all see the same results.
        /// </summary>
        private static void InitTapiInfo()
        {
            lock (_Lock)
            {
                if (!_TapiInfoInit)
                {
                    // Writes straight into the cached fields through out parameters.
                    GetTapiInfo(out _Manufacturer, out _Model,out _Revision, out _SerialNumber, out _SubsciberId);
                    _TapiInfoInit = true;
                }
            }
        }
        /// <summary>
        /// Opens a TAPI line and reads its general info block in this order: lineInitializeEx,
        /// lineNegotiateAPIVersion, lineOpen, then two lineGetGeneralInfo calls. Each checked step
        /// throws on a nonzero code, and the catch swallows it. The outputs then keep the empty
        /// strings set at the start, plus any values already decoded.
        /// </summary>
        private static void GetTapiInfo(out string manufacturer, out string model, out string revision, out string serialNumber, out string subsciberId)
        {
            IntPtr hObject = IntPtr.Zero;
            IntPtr hLine = IntPtr.Zero;
            manufacturer = string.Empty;
            model = string.Empty;
            revision = string.Empty;
            serialNumber = string.Empty;
            subsciberId = string.Empty;

            #region(Recuperar Datos)

            try
            {
                int dwHowMany;
                int dwDeviceID;
                int dwAPIVersion = 0x00020000;
                int dwAPIHighVersion;
                int dwAPIVersionOut;
                int dwPrivileges;
                int dwMediaModes;
                int dwInfoBufferSize;

                LINEINITIALIZEEXPARAMS initParms = new LINEINITIALIZEEXPARAMS();
                // dwTotalSize and dwNeededSize both carry the marshaled size of the block.
                initParms.dwTotalSize = (UInt32)Marshal.SizeOf(initParms);
                initParms.dwNeededSize = initParms.dwTotalSize;
                initParms.dwOptions = 0x0002; /* LINEINITIALIZEEXOPTION_USEHIDDENWINDOW */
                initParms.hEvent = IntPtr.Zero;
                initParms.hCompletionPort = IntPtr.Zero;
                LINEEXTENSIONID extensionID;

                int err = Tapi.lineInitializeEx(out hObject,           /* LPHLINEAPP lphLineApp */
                                                          IntPtr.Zero,        /* HINSTANCE hInstance */
                                                          IntPtr.Zero,          /* LINECALLBACK lpfnCallback */
                                                          null,               /* LPCTSTR lpszFriendlyAppName */
                                                          out dwHowMany,      /* LPDWORD lpdwNumDevs */
                                                          ref dwAPIVersion,             /* LPDWORD lpdwAPIVersion */
                                                          ref initParms);         /* LPLINEINITIALIZEEXPARAMS lpLineInitializeExParams */

                // A nonzero result is an error code; the message carries it into an exception,
                // which the catch below discards.
                if (err != 0)
                {
                    throw new ApplicationException(string.Format("lineInitializeEx failed!\n\nError Code:{0}", err.ToString()));
                }

                // Asks device 0 for a version between 0x00010004 and 0x00020000; the agreed
                // version comes back in dwAPIVersionOut, and lineOpen uses that one.
                dwAPIVersion = 0x00010004;
                dwAPIHighVersion = 0x00020000;
                dwDeviceID = 0;
                err = Tapi.lineNegotiateAPIVersion(hObject,
                    dwDeviceID,
                    dwAPIVersion,
                    dwAPIHighVersion,
                    out dwAPIVersionOut,
                    out extensionID);
                if (err != 0)
                {
                    throw new ApplicationException(string.Format("lineNegotiateAPIVersion failed!\n\nError Code: {0}", err.ToString()));
                }

                dwPrivileges = 0x00000002;
                dwMediaModes = 0x00000004;
                // Opens device 0 with the negotiated version; lineGetGeneralInfo needs hLine, and
                // finally closes it.
                err = Tapi.lineOpen(hObject,
                                                0,
                                                out hLine,
                                                dwAPIVersionOut,
                                                0,
                                                IntPtr.Zero,
                                                dwPrivileges,
                                                dwMediaModes,
                                                IntPtr.Zero);
                if (err != 0)
                {
                    throw new ApplicationException(string.Format("lineNegotiateAPIVersion failed!\n\nError Code: {0}", err.ToString()));
                }

                // First pass: a 52-byte buffer whose first four bytes hold its own size in machine
                // byte order, so the call can report how many bytes it needs.
                dwInfoBufferSize = Marshal.SizeOf(new LINEGENERALINFO());
                byte[] bytes = new byte[dwInfoBufferSize];
                byte[] bytes1 = BitConverter.GetBytes(dwInfoBufferSize);
                for (int i = 0; i < bytes1.Length; i++)
                {
                    bytes[i] = bytes1[i];
                }
                // This call's result is not checked; only the needed size at byte offset 4 is read
                // from its reply.
                err = Tapi.lineGetGeneralInfo(hLine, bytes);

                // Second pass: reallocates the buffer to the needed size, writes that size into
                // the first four bytes again, and repeats the call to get the strings.
                dwInfoBufferSize = BitConverter.ToInt32(bytes, 4);
                bytes = new byte[dwInfoBufferSize];
                bytes1 = BitConverter.GetBytes(dwInfoBufferSize);
                for (int i = 0; i < bytes1.Length; i++)
                {
                    bytes[i] = bytes1[i];
                }
                err = Tapi.lineGetGeneralInfo(hLine, bytes);
                // This call's failure is checked; the exception text is the last Win32 error
                // number.
                if (err != 0)
                {
                    throw new ApplicationException(Marshal.GetLastWin32Error().ToString());
                }

                // The reply header holds a size/offset pair for each field, starting at byte 12:
                // manufacturer 12/16, model 20/24, revision 28/32, serial 36/40, subscriber 44/48.
                // Each field is decoded as UTF-16, so size 10 at offset 52 yields five characters
                // starting at byte 52.
                int size = BitConverter.ToInt32(bytes, 12);
                int offset = BitConverter.ToInt32(bytes, 16);
                manufacturer = Encoding.Unicode.GetString(bytes, offset, size);
                // Cuts the text at the first NUL, so a terminator counted in the size does not
                // remain in the result.
                if (manufacturer.IndexOf('\0') > -1) manufacturer = manufacturer.Substring(0, manufacturer.IndexOf('\0'));

                size = BitConverter.ToInt32(bytes, 20);
                offset = BitConverter.ToInt32(bytes, 24);
                model = Encoding.Unicode.GetString(bytes, offset, size);
                if (model.IndexOf('\0') > -1) model = model.Substring(0, model.IndexOf('\0'));

                size = BitConverter.ToInt32(bytes, 28);
                offset = BitConverter.ToInt32(bytes, 32);
                revision = Encoding.Unicode.GetString(bytes, offset, size);
                if (revision.IndexOf('\0') > -1) revision = revision.Substring(0, revision.IndexOf('\0'));

                size = BitConverter.ToInt32(bytes, 36);
                offset = BitConverter.ToInt32(bytes, 40);
                serialNumber = Encoding.Unicode.GetString(bytes, offset, size);
                if (serialNumber.IndexOf('\0') > -1) serialNumber = serialNumber.Substring(0, serialNumber.IndexOf('\0'));

                size = BitConverter.ToInt32(bytes, 44);
                offset = BitConverter.ToInt32(bytes, 48);
                subsciberId = Encoding.Unicode.GetString(bytes, offset, size);
                if (subsciberId.IndexOf('\0') > -1) subsciberId = subsciberId.Substring(0, subsciberId.IndexOf('\0'));
            }
            catch { }
            finally
            {
                // Runs even after a failure, including when hLine or hObject is still zero.
                Tapi.lineClose(hLine);
                Tapi.lineShutdown(hObject);
            }
            #endregion
        }

        #endregion

        #region Recuperar OEMInfo, UID, IP

        /// <summary>
        /// Returns onError when the native call returns 0 or throws, for example when the entry
        /// point can't be loaded.
        /// </summary>
        private static string GetOemInfo(string onError)
        {
            string oemInfo = string.Empty;
            try
            {
                // Capacity of 50 characters, passed as uiParam so the call knows the buffer
                // length.
                System.Text.StringBuilder info = new System.Text.StringBuilder(ERROR_NOT_SUPPORTED);

                if (SystemParametersInfo4Strings((uint)SystemParametersInfoActions.SPI_GETOEMINFO, (uint)info.Capacity,
                                                    info, 0) == 0)
                {
                    // if calls returns false, set value to onError
                    oemInfo = onError;
                }
                else
                    oemInfo = info.ToString();
            }
            catch
            {
                oemInfo = onError;
            }
            return oemInfo;
        }
        private static string GetOemInfo()
        {
            return GetOemInfo(string.Empty);
        }

        /// <summary>
        /// Builds the UID as hex of the preset ID bytes, a dash, then hex of the platform ID bytes,
        /// growing the output buffer until KernelIoControl succeeds. Any error, including an
        /// unsupported query, results in an empty string.
        /// </summary>
        private static string GetDeviceID()
        {
            byte[] outbuffer;
            int bytesReturned;
            bool success;
            int err;
            int dwPresetIDOffset;
            int dwPresetIDSize;
            int dwPlatformIDOffset;
            int dwPlatformIDSize;
            int outsize;
            StringBuilder hexed;
            string sHexed;

            try
            {
                // Starts with 20 bytes, enough for the size field and the four offset/size ints
                // read below, and writes the buffer size into the first four bytes.
                outbuffer = new Byte[20];
                success = false;
                outsize = outbuffer.Length;
                BitConverter.GetBytes(outsize).CopyTo(outbuffer, 0);
                bytesReturned = 0;

                // call KernelIoControl to find out how much space we need to allocate
                while (!success)
                {
                    // SetLastError on the import lets GetLastWin32Error report why a call failed.
                    success = KernelIoControl(IOCTL_HAL_GET_DEVICEID, IntPtr.Zero, 0, outbuffer, outsize, ref bytesReturned);
                    if (!success)
                    {
                        err = Marshal.GetLastWin32Error();
                        switch (err)
                        {
                            case ERROR_NOT_SUPPORTED:
                                throw new NotSupportedException("IOCTL_HAL_GET_DEVICEID is not supported on this device", new Win32Exception(err));

                            case ERROR_INSUFFICIENT_BUFFER:
                                // adjust buffer
                                outsize = BitConverter.ToInt32(outbuffer, 0);
                                outbuffer = new Byte[outsize];
                                BitConverter.GetBytes(outsize).CopyTo(outbuffer, 0);
                                break;
                            default:
                                throw new Win32Exception(err, "Unexpected error");
                        }
                    }
                }

                // transform outbuffer into hex string
                dwPresetIDOffset = BitConverter.ToInt32(outbuffer, 4);
                // Header after the size field: preset ID offset at 4 and its size at 8, platform
                // ID offset at 12 and its size at 16.
                dwPresetIDSize = BitConverter.ToInt32(outbuffer, 8);
                dwPlatformIDOffset = BitConverter.ToInt32(outbuffer, 12);
                dwPlatformIDSize = BitConverter.ToInt32(outbuffer, 16);

                hexed = new StringBuilder();
                for (int i = dwPresetIDOffset; i < (dwPresetIDOffset + dwPresetIDSize); i++)
                {
                    // Each byte becomes two uppercase hex digits; for example, preset bytes 0A FF
                    // and platform byte 01 give "0AFF-01".
                    hexed.Append(string.Format("{0:X2}", outbuffer[i]));
                }
                hexed.Append("-");
                for (int i = dwPlatformIDOffset; i < (dwPlatformIDOffset + dwPlatformIDSize); i++)
                {
                    hexed.Append(string.Format("{0:X2}", outbuffer[i]));
                }

                sHexed = hexed.ToString();
            }
            catch
            {
                sHexed = string.Empty;
            }

            return sHexed;
        }

        public static string IP
        {
            get
            {
                // Takes the first address the host name resolves to, without caching; any lookup
                // failure gives an empty string.
                try { return Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString(); }
                catch { return string.Empty; }
            }
        }
        public static string UID
        {
            get
            {
                // GetDeviceID returns empty rather than null on failure, so a failed read is
                // cached too and never repeated. No lock guards this check.
                if (_UID == null)
                    _UID = GetDeviceID();
                return _UID;
            }
        }
        public static string OemInfo
        {
            get
            {
                // Same caching as UID: the empty onError result is kept as well.
                if (_OemInfo == null)
                    _OemInfo = GetOemInfo();
                return _OemInfo;
            }
        }

        #endregion

        #region Declaración Funciones Externas

        /// <summary>
        /// SystemParametersInfoW takes a StringBuilder so that SPI_GETOEMINFO can write UTF-16 text
        /// into it.
        /// </summary>
        [DllImport("Coredll.dll", EntryPoint = "SystemParametersInfoW", CharSet = CharSet.Unicode)]
        private static extern int SystemParametersInfo4Strings(uint uiAction, uint uiParam, StringBuilder pvParam, uint fWinIni);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool KernelIoControl(Int32 dwIoControlCode,
           IntPtr lpInBuf,
           Int32 nInBufSize,
           Byte[] lpOutBuf,
           Int32 nOutBufSize,
           ref Int32 lpBytesReturned);

        static int METHOD_BUFFERED = 0;
        static int FILE_ANY_ACCESS = 0;
        static int FILE_DEVICE_HAL = 0x00000101;
        /// <summary>
        /// Evaluates to (0x101 &lt;&lt; 16) | (21 &lt;&lt; 2) = 0x01010054, since the access and
        /// method parts are zero. Static fields initialize in textual order, so the three fields
        /// above must stay before this one.
        /// </summary>
        static int IOCTL_HAL_GET_DEVICEID = (FILE_DEVICE_HAL << 16) | (FILE_ANY_ACCESS << 14) | (21 << 2) | (METHOD_BUFFERED);

        #endregion

        #region Device Serial number
        /// <summary>
        /// Dispositivo
        /// </summary>
        public static string Manufacturer
        {
            get
            {
                // Each of these properties triggers the one-time TAPI query. The first read blocks
                // on the native calls, and after a failed query the values stay empty.
                InitTapiInfo();
                return _Manufacturer;
            }
        }
        /// <summary>
        /// Modelo
        /// </summary>
        public static string Model
        {
            get
            {
                InitTapiInfo();
                return _Model;
            }
        }
        /// <summary>
        /// Revisión
        /// </summary>
        public static string Revision
        {
            get
            {
                InitTapiInfo();
                return _Revision;
            }
        }
        /// <summary>
        /// IMEI
        /// </summary>
        public static string SerialNumber
        {
            get
            {
                InitTapiInfo();
                return _SerialNumber;
            }
        }
        /// <summary>
        /// Subscriber Id
        /// </summary>
        public static string SubsciberId
        {
            get
            {
                InitTapiInfo();
                return _SubsciberId;
            }
        }
        #endregion
    }
}
