/*
 * Wraps the native controlcan.dll CAN API for one channel chosen by m_devtype, m_devIndex and
 * m_canIndex, which no method in this class ever changes. Open works as a toggle: on a closed
 * instance it opens, initializes and starts the channel, and on an open one it closes the device.
 * Close resets and then closes, trying up to ten times. Send builds and transmits one standard
 * data frame, while Recv pulls one pending frame into the shared m_recobj and hands back its raw
 * 24-byte image through StructToBytes. The m_bOpen flag, 0 or 1, is the state that Start, Reset,
 * IsOpen, Send and Close check.
 */
using log4net;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using PriviNix.RadarUpdateTools.Radar;
using PriviNix.RadarUpdateTools.Common.Config;
using PriviNix.RadarUpdateTools.Multilanguage;
using System.Windows;
using System.Windows.Interop;

namespace PriviNix.RadarUpdateTools.Protocols
{
    public class CanInterface
    {
        private ILog c_ilgLog = log4net.LogManager.GetLogger(typeof(CanInterface));

        public uint CanDeviceID = 0;


        /// <summary>
        /// Pack = 1 removes padding, so the marshaled size is 4+4+1+1+1+1+1+8+3 = 24 bytes, the
        /// length Recv returns; ID occupies bytes 0–3, DataLen byte 12 and Data bytes 13–20.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct VCI_CAN_OBJ
        {
            public uint ID;
            public uint TimeStamp;
            public byte TimeFlag;
            public byte SendType;
            public byte RemoteFlag;
            public byte ExternFlag;
            public byte DataLen;
            /// <summary>
            /// A fixed buffer of exactly 8 payload bytes held inline, so writing to it needs an
            /// unsafe context, and Send caps count at 8 to stay inside it.
            /// </summary>
            public unsafe fixed byte Data[8];
            public unsafe fixed byte Reserved[3];
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct VCI_CAN_STATUS
        {
            public byte ErrInterrupt;
            public byte regMode;
            public byte regStatus;
            public byte regALCapture;
            public byte regECCapture;
            public byte regEWLimit;
            public byte regRECounter;
            public byte regTECounter;
            /// <summary>
            /// ByValArray makes the marshaler copy Reserved as 4 inline bytes rather than a
            /// pointer; the 20-, 40- and 8-byte arrays below are marshaled the same way.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Reserved;
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct VCI_ERR_INFO
        {
            public uint ErrCode;
            public byte Passive_ErrData1;
            public byte Passive_ErrData2;
            public byte Passive_ErrData3;
            public byte ArLost_ErrData;
        }
        /// <summary>
        /// Passed by ref to VCI_InitCAN in Open; the order and types of its fields set the
        /// marshaled layout the native call reads, so reordering them changes what the library
        /// receives.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VCI_INIT_CONFIG
        {
            public uint AccCode;
            public uint AccMask;
            public uint Reserved;
            public byte Filter;
            public byte Timing0;
            public byte Timing1;
            public byte Mode;
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct VCI_BOARD_INFO
        {
            public ushort hw_Version;
            public ushort fw_Version;
            public ushort dr_Version;
            public ushort in_Version;
            public ushort irq_Num;
            public byte can_Num;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] str_Serial_Num;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 40)]
            public byte[] str_hw_Type;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CAN_Context
        {
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Reserved;
        }

        /// <summary>
        /// A missing controlcan.dll raises DllNotFoundException on the first call. Open catches it
        /// around all its calls, and Recv catches it only after VCI_GetReceiveNum.
        /// </summary>
        [DllImport("controlcan.dll")]
        static extern uint VCI_OpenDevice(UInt32 DeviceType, UInt32 DeviceInd, UInt32 Reserved);

        [DllImport("controlcan.dll")]
        static extern uint VCI_CloseDevice(UInt32 DeviceType, UInt32 DeviceInd);

        [DllImport("controlcan.dll")]
        static extern uint VCI_InitCAN(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd, ref VCI_INIT_CONFIG pInitConfig);

        [DllImport("controlcan.dll")]
        static extern uint VCI_ReadBoardInfo(UInt32 DeviceType, UInt32 DeviceInd, ref VCI_BOARD_INFO pInfo);

        [DllImport("controlcan.dll")]
        static extern uint VCI_ReadErrInfo(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd, ref VCI_ERR_INFO pErrInfo);

        [DllImport("controlcan.dll")]
        static extern uint VCI_ReadCANStatus(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd, ref VCI_CAN_STATUS pCANStatus);

        [DllImport("controlcan.dll")]
        static extern uint VCI_GetReference(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd, UInt32 RefType, ref byte pData);

        [DllImport("controlcan.dll")]
        static extern uint VCI_SetReference(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd, UInt32 RefType, ref byte pData);

        [DllImport("controlcan.dll")]
        static extern uint VCI_GetReceiveNum(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd);

        [DllImport("controlcan.dll")]
        static extern uint VCI_ClearBuffer(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd);

        [DllImport("controlcan.dll")]
        static extern uint VCI_StartCAN(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd);

        [DllImport("controlcan.dll")]
        static extern uint VCI_ResetCAN(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd);

        [DllImport("controlcan.dll")]
        static extern uint VCI_Transmit(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd, ref VCI_CAN_OBJ pSend, UInt32 Len);

        [DllImport("controlcan.dll")]
        static extern uint VCI_Receive(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd, ref VCI_CAN_OBJ pReceive, UInt32 Len, Int32 WaitTime);

        uint m_devtype = 4;//USBCAN
        /// <summary>
        /// Set to 1 in Open just before VCI_StartCAN, and back to 0 by Open's close branch or by a
        /// successful Close; it is public, so outside code can change it as well.
        /// </summary>
        public uint m_bOpen = 0;
        uint m_devIndex = 0;
        uint m_canIndex = 0;

        /// <summary>
        /// Copies any marshalable struct into a new array of its unmanaged size by way of a
        /// temporary HGlobal block, which the finally frees even if StructureToPtr throws; for a
        /// VCI_CAN_OBJ the result is 24 bytes.
        /// </summary>
        public byte[] StructToBytes(object structObj)
        {
            int size = Marshal.SizeOf(structObj);
            IntPtr bufferIntPtr = Marshal.AllocHGlobal(size);
            try
            {
                // false because the block is freshly allocated and holds no earlier structure
                // whose contents would have to be released.
                Marshal.StructureToPtr(structObj, bufferIntPtr, false);
                byte[] bytes = new byte[size];
                Marshal.Copy(bufferIntPtr, bytes, 0, size);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(bufferIntPtr);
            }
        }

        List<TargetInfo> radarTargetList = new List<TargetInfo>();
        /// <summary>
        /// Start and Reset do nothing while m_bOpen is 0, and they ignore the native result.
        /// </summary>
        void Start()
        {
            if (m_bOpen == 0) return;
            VCI_StartCAN(m_devtype, m_devIndex, m_canIndex);
        }
        void Reset()
        {
            if (m_bOpen == 0) return;
            VCI_ResetCAN(m_devtype, m_devIndex, m_canIndex);
        }
        public bool IsOpen()
        {
            return m_bOpen == 1;
        }
        /// <summary>
        /// An already open instance is only closed, not reinitialized, so reopening takes a second
        /// call. If open or init fails, a message box shows StringResource.FailedTopen and m_bOpen
        /// stays 0.
        /// </summary>
        public void Open()
        {
            MainWindow.Multi();
            try
            {
                if (m_bOpen == 1)
                {
                    VCI_CloseDevice(m_devtype, m_devIndex);
                    m_bOpen = 0;
                    return;
                }
                if (VCI_OpenDevice(m_devtype, m_devIndex, 0) == 0)
                {
                    MessageBox.Show(StringResource.FailedTopen);
                    return;
                }
                VCI_INIT_CONFIG init_config = new VCI_INIT_CONFIG();
                init_config.AccCode = 0;
                init_config.AccMask = 0xFFFFFFFF;
                init_config.Timing0 = 0x00;
                // The comparison is case-sensitive: TG equal to "true" gives Timing1 0x14, and any
                // other value, "True" included, gives 0x1c, with Timing0 fixed at 0x00.
                string channel = ConfigImpl.getConfigProperties("TG");
                if (channel.Equals("true"))
                {
                    init_config.Timing1 = 0x14;
                }
                else
                {
                    init_config.Timing1 = 0x1c;
                }
                init_config.Filter = 1;
                init_config.Mode = 0;



                // On init failure the device opened above is closed again, so the next Open starts
                // from a closed device.
                if (VCI_InitCAN(m_devtype, m_devIndex, m_canIndex, ref init_config) == 0)
                {
                    VCI_CloseDevice(m_devtype, m_devIndex);
                    MessageBox.Show(StringResource.FailedTopen);
                    return;
                }
                // Because the flag is set before VCI_StartCAN, a failed start still shows the
                // message while IsOpen returns true and the device stays open; the next Open or
                // Close closes it.
                m_bOpen = 1;
                if (VCI_StartCAN(m_devtype, m_devIndex, m_canIndex) == 0)
                {
                    MessageBox.Show(StringResource.FailedTopen);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the config lookup or the native calls end here. They are logged
                // with no message box, and m_bOpen keeps whatever value it had reached.
                c_ilgLog.Error("CAN打开失败" + ex.Message);
            }
        }
        /// <summary>
        /// Calls VCI_ResetCAN up to ten times back to back with no delay, and only a return of 1
        /// clears m_bOpen and closes the device. If all ten resets fail, the device and the flag
        /// stay open; on a closed instance nothing is called.
        /// </summary>
        public void Close()
        {
            for (int i = 0; i < 10; i++)
            {
                if (m_bOpen == 1)
                {
                    UInt32 res = VCI_ResetCAN(m_devtype, m_devIndex, m_canIndex);
                    if (res == 1)
                    {
                        m_bOpen = 0;
                        VCI_CloseDevice(m_devtype, m_devIndex);
                        break;
                    }
                }
            }
       }
        /// <summary>
        /// Returns -1 when nothing is pending or on error. Otherwise it asks for one frame,
        /// replaces the caller's buffer with a new 24-byte array and returns 24.
        /// </summary>
        public int Recv(ref byte[] buffer, int offset, int count)
        {
            UInt32 res = VCI_GetReceiveNum(m_devtype, m_devIndex, m_canIndex);
            if (res == 0)
            {
                return -1;
            }
            try
            {
                res = VCI_Receive(m_devtype, m_devIndex, m_canIndex, ref m_recobj, 1, 1);
                // A uint result of 0xFFFFFFFF takes the error path: the code from VCI_ReadErrInfo
                // is logged at Info level and -1 is returned.
                if (res == 0x0FFFFFFFF)
                {
                    VCI_ERR_INFO errInfo = new VCI_ERR_INFO();
                    VCI_ReadErrInfo(m_devtype, m_devIndex, m_canIndex, ref errInfo);
                    c_ilgLog.Info(errInfo.ErrCode);
                    return -1;
                }
                // The ref parameter is reassigned, so the caller's original array is left
                // untouched; in the new one, byte 12 is DataLen and bytes 13–20 are the payload.
                buffer = StructToBytes(m_recobj);
                res = (UInt32)(Marshal.SizeOf(m_recobj));
            }
            catch (Exception exp)
            {
                c_ilgLog.Info(exp.ToString());
                return -1;
            }
            return (int)res;
        }

        /// <summary>
        /// Receive target shared by every Recv call; it keeps the last frame's contents between
        /// calls.
        /// </summary>
        VCI_CAN_OBJ m_recobj = new VCI_CAN_OBJ();
        /// <summary>
        /// Sends one standard data frame of count bytes with ID sendCode + canId; returns 0 on
        /// success and -1 when closed, buffer is null or shorter than count, count exceeds 8 or the
        /// transmit fails.
        /// </summary>
        public int Send(byte[] buffer, int count, uint sendCode, uint canId)
        {
            // In the default unchecked context the uint sum wraps past uint.MaxValue; for example,
            // sendCode 0x200 with canId 5 sends ID 0x205.
            return Send(buffer, count, sendCode + canId);
        }
        /// <summary>
        /// Builds a frame with SendType 0, RemoteFlag 0 and ExternFlag 0 and uses sendCode as its
        /// ID. There is no try, so exceptions from VCI_Transmit reach the caller.
        /// </summary>
        public unsafe int Send(byte[] buffer, int count, uint sendCode)
        {
            if (0 == m_bOpen)
            {
                c_ilgLog.Info("inter open fail");
                return -1;
            }
            // Capping count at 8 keeps the copy loop inside the 8-byte Data buffer; a count of 0
            // passes and sends an empty frame.
            if (buffer == null || count > 8 || buffer.Length < count)
            {
                c_ilgLog.Info("buffer is null");
                return -1;
            }
            VCI_CAN_OBJ obj = new VCI_CAN_OBJ();
            obj.SendType = 0;
            obj.RemoteFlag = 0;
            obj.ExternFlag = 0;
            obj.ID = sendCode;
            for (uint n = 0; n < count; n++)
            {
                obj.Data[n] = buffer[n];
            }
            obj.DataLen = (byte)count;
            UInt32 res = VCI_Transmit(m_devtype, m_devIndex, m_canIndex, ref obj, 1);
            // VCI_Transmit is asked for one frame; a zero result maps to -1 and any nonzero result
            // to 0.
            if (0 == res)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Builds one log line: the ID in lowercase hex, data or remote frame, standard or extended
        /// frame, then the payload bytes for data frames only.
        /// </summary>
        private unsafe void printRecv(VCI_CAN_OBJ obj)
        {
            string str = "接收到数据: ";
            str += "  帧ID:0x" + System.Convert.ToString((int)obj.ID, 16);
            str += "  帧格式:";

            if (obj.RemoteFlag == 0)
                str += "数据帧 ";
            else
                str += "远程帧 ";
            if (obj.ExternFlag == 0)
                str += "标准帧 ";
            else
                str += "扩展帧 ";
            if (obj.RemoteFlag == 0)
            {
                str += "数据: ";
                // DataLen % 9 keeps len in 0..8, so nothing past Data[7] is read; for example,
                // DataLen 12 prints 3 bytes and DataLen 9 prints none.
                byte len = (byte)(obj.DataLen % 9);
                byte j = 0;

                // Each unrolled check prints one more byte while j is below len; bytes are
                // unpadded hex, so 0x05 appears as 5.
                if (j++ < len)
                    str = str + " " + System.Convert.ToString(obj.Data[0], 16);
                if (j++ < len)
                    str = str + " " + System.Convert.ToString(obj.Data[1], 16);
                if (j++ < len)
                    str = str + " " + System.Convert.ToString(obj.Data[2], 16);
                if (j++ < len)
                    str = str + " " + System.Convert.ToString(obj.Data[3], 16);
                if (j++ < len)
                    str = str + " " + System.Convert.ToString(obj.Data[4], 16);
                if (j++ < len)
                    str = str + " " + System.Convert.ToString(obj.Data[5], 16);
                if (j++ < len)
                    str = str + " " + System.Convert.ToString(obj.Data[6], 16);
                if (j++ < len)
                    str = str + " " + System.Convert.ToString(obj.Data[7], 16);
            }
            c_ilgLog.Info(str);
        }
    }
}
