/*
 * Builds and reads frames for the radar link: two head bytes, source, destination and command
 * bytes, a little-endian 16-bit payload length, the payload, then a one-byte checksum over
 * everything after the head. rvs_FormRVSPacket serializes a rvs_FRAME_Context, marshalling its
 * param struct or target list as payload, and the rvs_Form* helpers fill that context for
 * host-to-broadcast commands; update frames go through rvs_FormRVSUpdatePacket instead. Both
 * builders zero the caller's buffer, copy the frame in and return its length on success, or return
 * a negative code. The other helpers locate a frame head and convert the sign/tenths number and
 * packed version formats.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PriviNix.RadarUpdateTools.Common
{
    class RadarProtocol
    {
        private const int FRAMEHEADLEN = 2;
        private const int SRCADDRLNE = 1;
        private const int DESTADDRLEN = 1;
        private const int COMMANDLEN = 1;
        private const int PARAMLEN = 2;
        private const int CHECKLEN = 1;
        /// <summary>
        /// Bytes in a frame other than the payload, the sum of the field widths above
        /// (2+1+1+1+2+1); a target frame needs paramLen plus this many bytes of buffer.
        /// </summary>
        private const int FRAMELNETOPARAMCONTENT = 8;
        public const int FRAMEMAXLEN = 4112;

        /// <summary>
        /// Marshals a boxed struct through a temporary unmanaged block of Marshal.SizeOf bytes and
        /// returns a managed copy; the finally block frees the block even when marshalling throws.
        /// </summary>
        private byte[] StructToBytes(object structObj)
        {
            //位长度
            int size = Marshal.SizeOf(structObj);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                //结构体拷入内存
                Marshal.StructureToPtr(structObj, buffer, false);

                byte[] bytes = new byte[size];
                Marshal.Copy(buffer, bytes, 0, size);

                return bytes;
            }
            finally
            {
                //释放缓冲
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Reverses StructToBytes: bytes must hold at least the marshalled size of structType, or
        /// the copy throws before any struct is made.
        /// </summary>
        private object BytesToStruct(byte[] bytes, Type structType)
        {
            //位长度
            int size = Marshal.SizeOf(structType);
            IntPtr buffer = Marshal.AllocHGlobal(size);

            try
            {
                //内存拷入结构体
                Marshal.Copy(bytes, 0, buffer, size);

                return Marshal.PtrToStructure(buffer, structType);
            }
            finally
            {
                //释放内存
                Marshal.FreeHGlobal(buffer);
            }
        }

        /*从缓冲buff中分离出Struct信息  把信息拷贝为结构体*/
        private object BytesToStruct(byte[] buf, int len, Type structType)
        {
            // Only len bytes are allocated and copied, while PtrToStructure reads the marshalled
            // size of structType, so len must be at least that size.
            IntPtr buffer = Marshal.AllocHGlobal(len);

            try
            {
                Marshal.Copy(buf, 0, buffer, len);
                return Marshal.PtrToStructure(buffer, structType);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Serializes Data into pBuf and returns the frame length, -6 for a command not listed in
        /// the switch, or -8 for an empty buffer, a null param where one is needed, a marshalling
        /// error or a frame longer than pBuf or FRAMEMAXLEN; pBuf is written only on success.
        /// </summary>
        public int rvs_FormRVSPacket(ref byte[] pBuf, rvs_FRAME_Context Data, int flag)
        {
            List<byte> list = new List<byte>();
            int buflen = pBuf.Length;
            int len = 0;

            if (pBuf.Length == 0)
            {
                Console.WriteLine("input pBuf length is 0");
                return -8;
            }
            list.Add((byte)RVS_Protocol_Head.RVS_HEARD_0);
            list.Add((byte)RVS_Protocol_Head.RVS_HEARD_1);
            list.Add(Data.srcAddr);
            list.Add(Data.dstAddr);
            list.Add(Data.command);
            list.Add((byte)(Data.paramLen & 0xFF));
            list.Add((byte)((Data.paramLen >> 8) & 0xFF));
            switch ((RVS_COMMAND)Data.command)
            {
                case RVS_COMMAND.RVS_RESETCOMMAND:
                case RVS_COMMAND.RVS_BUZZERCOMMAND:
                case RVS_COMMAND.RVS_COORDINATECOMMAND:
                case RVS_COMMAND.RVS_NETCOMMAND:
                case RVS_COMMAND.RVS_HEARTSETCOMMAND:
                case RVS_COMMAND.RVS_STATUSREADCOMMAND:
                case RVS_COMMAND.RVS_INSTALLPARAMCOMMAND:
                case RVS_COMMAND.RVS_SAMPLEPARAMCOMMAND:
                case RVS_COMMAND.RVS_ALGORITHMCOMMAND:
                case RVS_COMMAND.RVS_SAVERAWDATACOMMAND:
                case RVS_COMMAND.RVS_SYSTEMTIMECOMMAND:
                case RVS_COMMAND.RVS_RADARSOFTFUNCCOMMAND:
                case RVS_COMMAND.RVS_FCTADCTESTCOMMAND:
                case RVS_COMMAND.RVS_TranTESTCOMMAND:
                case RVS_COMMAND.RVS_SAVEPARACOMMAND:
                case RVS_COMMAND.RVS_HEARTCOMMAND:
                case RVS_COMMAND.RVS_BOARDCASTCOMMAND:
                    // A null param is accepted only with paramLen 0, which gives an eight-byte
                    // frame with no payload.
                    if (Data.param == null)
                    {
                        if (0 != Data.paramLen)
                        {
                            Console.WriteLine("NULL pointer rvs_FormRVSPacket  pData->param");
                            return -8;
                        }
                        else
                        {
                            // len trails the bytes written by one here; the len++ after the switch
                            // counts the last header byte and the next one the checksum, so 6
                            // becomes 8.
                            len = 6;
                        }
                    }
                    else
                    {
                        try
                        {
                            list.AddRange(StructToBytes(Data.param));
                            // The length counted comes from paramLen, not from the bytes just
                            // added, so paramLen must equal the marshalled size of param, as the
                            // rvs_Form* helpers set it.
                            len = 6 + Data.paramLen;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.ToString());
                            return -8;
                        }
                    }
                    break;
                case RVS_COMMAND.RVS_TARGETSENDCOMMAND:
                    if (null == Data.param)
                    {
                        Console.WriteLine("NULL pointer RVS_TARGETSENDCOMMAND Data.param");
                        return -8;
                    }
                    if (buflen < (Data.paramLen + FRAMELNETOPARAMCONTENT))
                    {
                        Console.WriteLine("send buffer not enough!!!");
                        return -8;
                    }
                    rvs_PARAM_TARGET targetParam = (rvs_PARAM_TARGET)Data.param;
                    list.Add(targetParam.targetNum);

                    if (null == targetParam.targetInfo)
                    {
                        Console.WriteLine("NULL pointer rvs_FormRVSPacket  targetParam->targetInfo");
                        return -8;
                    }

                    try
                    {
                        // A count byte was added before the targets and is included in the 7
                        // below; targetInfo must hold at least targetNum entries or indexing
                        // throws and -8 is returned. With targetNum 3 and, say, a 10-byte struct,
                        // len is 7 + 30 = 37, then 39 after the two increments.
                        int targetBytes = Marshal.SizeOf(typeof(rvs_TARGET_INFO)) * targetParam.targetNum;

                        for (int i = 0; i < targetParam.targetNum; i++)
                        {
                            list.AddRange(StructToBytes(targetParam.targetInfo[i]));
                        }

                        len = 7 + targetBytes;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                        return -8;
                    }
                    break;
                default:
                    Console.WriteLine("this command not support");
                    return -6;
            }
            len++;
            byte checkrt = rvs_getChecksum(list);
            list.Add(checkrt);
            len++;
            // Both limits are checked against the counted length; on success the whole buffer is
            // zeroed first, so bytes past the frame read as 0.
            if ((len <= buflen) && (len <= FRAMEMAXLEN))
            {
                Array.Clear(pBuf, 0, pBuf.Length);
                list.CopyTo(pBuf);
                return len;
            }
            else
            {
                return -8;
            }
        }

        /// <summary>
        /// Adds every byte after the two head bytes, length and payload included, wrapping modulo
        /// 256: bytes 0x01, 0xFF, 0x10, 0x00, 0x00 sum to 0x110 and give 0x10. It runs before the
        /// checksum itself is appended.
        /// </summary>
        public byte rvs_getChecksum(List<byte> list)
        {
            byte sum = 0;

            for (int i = 2; i < list.Count; i++)
            {
                sum += list[i];
            }
            return sum;
        }

        /// <summary>
        /// Builds an RVS_HEARTSETCOMMAND frame from host to the broadcast address with time set to
        /// 5; paramLen is the marshalled size of that struct.
        /// </summary>
        public int rvs_FormHeartSetPacket(ref byte[] pBuf)
        {
            rvs_PARAM_HEART param = new rvs_PARAM_HEART();
            param.time = 5;

            rvs_FRAME_Context data = new rvs_FRAME_Context();
            data.srcAddr = (byte)RVS_ADDR.RVS_HOST;
            data.dstAddr = (byte)RVS_ADDR.RVS_BROADCSAT_ADDR;
            data.command = (byte)RVS_COMMAND.RVS_HEARTSETCOMMAND;
            data.param = param;
            data.paramLen = (ushort)Marshal.SizeOf(param);

            return rvs_FormRVSPacket(ref pBuf, data, 0);

        }

        /// <summary>
        /// Header-only RVS_STATUSREADCOMMAND frame, eight bytes long.
        /// </summary>
        public int rvs_FormGetStatusPacket(ref byte[] pBuf)
        {
            rvs_FRAME_Context data = new rvs_FRAME_Context();
            data.srcAddr = (byte)RVS_ADDR.RVS_HOST;
            data.dstAddr = (byte)RVS_ADDR.RVS_BROADCSAT_ADDR;
            data.command = (byte)RVS_COMMAND.RVS_STATUSREADCOMMAND;
            data.param = null;
            data.paramLen = 0;
            return rvs_FormRVSPacket(ref pBuf, data, 0);
        }

        /// <summary>
        /// Wraps the given value in rvs_PARAM_SOFTFUNCSET as the only payload of an
        /// RVS_RADARSOFTFUNCCOMMAND frame.
        /// </summary>
        public int rvs_FormRadarSoftFuncPackets(ref byte[] pBuf, ushort param)
        {
            rvs_PARAM_SOFTFUNCSET _param = new rvs_PARAM_SOFTFUNCSET();
            rvs_FRAME_Context data = new rvs_FRAME_Context();
            data.srcAddr = (byte)RVS_ADDR.RVS_HOST;
            data.dstAddr = (byte)RVS_ADDR.RVS_BROADCSAT_ADDR;
            data.command = (byte)RVS_COMMAND.RVS_RADARSOFTFUNCCOMMAND;
            _param.softFunc = param;
            data.param = _param;
            data.paramLen = (ushort)Marshal.SizeOf(typeof(rvs_PARAM_SOFTFUNCSET));
            return rvs_FormRVSPacket(ref pBuf, data, 0);
        }

        /// <summary>
        /// Builds RVS_UPDATECOMMAND frames on their own because the payload is an updateFlage byte
        /// plus data, so the length field is dataLen + 1 (1025 for a 1024-byte chunk); returns the
        /// frame length or -8 like rvs_FormRVSPacket.
        /// </summary>
        public int rvs_FormRVSUpdatePacket(ref byte[] pBuf, rvs_PARAM_UPDATE param)
        {
            int len = 0;
            List<byte> list = new List<byte>();
            int buflen = pBuf.Length;
            int checklen = 0;

            if (pBuf.Length == 0)
            {
                Console.WriteLine("input pBuf length is 0");
                return -8;
            }

            list.Add((byte)RVS_Protocol_Head.RVS_HEARD_0);
            list.Add((byte)RVS_Protocol_Head.RVS_HEARD_1);
            list.Add((byte)RVS_ADDR.RVS_HOST);
            list.Add((byte)RVS_ADDR.RVS_BROADCSAT_ADDR);
            list.Add((byte)RVS_COMMAND.RVS_UPDATECOMMAND);

            checklen = param.dataLen + 1;
            list.Add((byte)(checklen & 0xFF));
            list.Add((byte)((checklen >> 8) & 0xFF));

            switch ((E_RVS_UPDATE)param.updateFlage)
            {
                case E_RVS_UPDATE.RVS_START:
                    list.Add((byte)E_RVS_UPDATE.RVS_START);
                    // The length field is still dataLen + 1, which matches the single flag byte
                    // sent only when dataLen is 0; that frame is nine bytes long.
                    len = 7;
                    break;
                case E_RVS_UPDATE.RVS_SENDDATE:
                case E_RVS_UPDATE.RVS_SENDCHECKCODE:
                    list.Add(param.updateFlage);
                    if ((param.data.Length <= 0) || (param.dataLen < 0))
                    {
                        Console.Write("param.data no element !!!! \r\n");
                        return -8;
                    }
                    // Oversize chunks only print a warning; the frame is still built and limited
                    // only by buflen and FRAMEMAXLEN.
                    if (param.dataLen > 1024)
                    {
                        Console.Write("param.dataLen > 1024!!!! \r\n");
                    }
                    list.AddRange(param.data);
                    // The count trusts dataLen, so it must equal data.Length; 1024 bytes give
                    // 1031, then 1033 after the two increments.
                    len = 7 + param.dataLen;
                    break;
            }

            len++;
            byte checkrt = rvs_getChecksum(list);
            list.Add(checkrt);
            len++;

            if ((len <= buflen) && (len <= FRAMEMAXLEN))
            {
                Array.Clear(pBuf, 0, pBuf.Length);
                list.CopyTo(pBuf);
                return len;
            }
            else
            {
                return -8;
            }
        }

        public int rvs_FormAreaRulePacket(ref byte[] pBuf)
        {
            return 0;
        }

        public int rvs_FormOpenPacket(ref byte[] pBuf)
        {
            return 1;
        }

        public int rvs_FormsaveAllRadarParam(ref byte[] pBuf)
        {
            rvs_FRAME_Context data = new rvs_FRAME_Context();
            data.srcAddr = (byte)RVS_ADDR.RVS_HOST;
            data.dstAddr = (byte)RVS_ADDR.RVS_BROADCSAT_ADDR;
            data.command = (byte)RVS_COMMAND.RVS_SAVEPARACOMMAND;
            data.param = null;
            data.paramLen = 0;
            return rvs_FormRVSPacket(ref pBuf, data, 0);
        }

        /// <summary>
        /// Turns each bool option into a 1 or 0 byte: SavePreData into saveFPGAData, SaveTargetData
        /// into svaeTargetData and SaveRawData into saveRawData.
        /// </summary>
        public int rvs_FormSaveDataPacket(ref byte[] pBuf, ST_savaData st_SaveData)
        {
            rvs_PARAM_SAVEDATA param = new rvs_PARAM_SAVEDATA();
            rvs_FRAME_Context data = new rvs_FRAME_Context();

            data.srcAddr = (byte)RVS_ADDR.RVS_HOST;
            data.dstAddr = (byte)RVS_ADDR.RVS_BROADCSAT_ADDR;
            data.command = (byte)RVS_COMMAND.RVS_SAVERAWDATACOMMAND;

            if (st_SaveData.SavePreData)
            {
                param.saveFPGAData = 1;
            }
            else
            {
                param.saveFPGAData = 0;
            }

            if (st_SaveData.SaveTargetData)
            {
                param.svaeTargetData = 1;
            }
            else
            {
                param.svaeTargetData = 0;
            }

            if (st_SaveData.SaveRawData)
            {
                param.saveRawData = 1;
            }
            else
            {
                param.saveRawData = 0;
            }

            data.param = param;
            data.paramLen = (ushort)Marshal.SizeOf(typeof(rvs_PARAM_SAVEDATA));
            return rvs_FormRVSPacket(ref pBuf, data, 0);
        }

        /// <summary>
        /// Searches the first len bytes for the two head bytes in sequence and sets index to the
        /// first match; length and checksum are not checked. With no match, or len below 2, it
        /// returns RVS_ERR_OTHER and leaves index as passed in.
        /// </summary>
        public RVS_ERROR rvs_checkIsCompleteFrame(ref int index, byte[] pBuf, int len)
        {
            RVS_ERROR retflag = RVS_ERROR.RVS_OK;
            int count = 0;

            for (count = 0; count < (len - 1); count++)
            {
                if (pBuf[count] == (byte)RVS_Protocol_Head.RVS_HEARD_0 && pBuf[count + 1] == (byte)RVS_Protocol_Head.RVS_HEARD_1)
                {
                    index = count;
                    break;
                }
            }
            if (count >= (len - 1))
            {
                Console.WriteLine("the frame is not a complete frame!!!");
                retflag = RVS_ERROR.RVS_ERR_OTHER;
            }
            return retflag;
        }

        /// <summary>
        /// Decodes the three-byte number form: bit 7 of sign is the minus flag, its low four bits
        /// the tenths digit, and height_8/low_8 the high and low bytes of the whole part. For
        /// example height_8 0x01, low_8 0x2C and sign 0x85 give 300 + 0.5, negated to -300.5.
        /// </summary>
        public float rvs_ParambasicToFloat(rvs_PARAM_BASIC data)
        {
            int target = 0;
            byte decimalvalue = 0;
            byte symbolbit = 0;
            float targetrt = 0.0f;

            symbolbit = (byte)(data.sign & 0x80);
            decimalvalue = (byte)(data.sign & 0x0F);
            target = (data.height_8 << 8);
            target |= data.low_8;
            targetrt = target + (float)(decimalvalue * 0.1);
            if (symbolbit > 0)
            {
                targetrt = -1f * targetrt;
            }
            return targetrt;
        }

        /// <summary>
        /// Inverse of rvs_ParambasicToFloat: the whole part of the absolute value is truncated to
        /// int and only its low 16 bits are kept, so 70000 wraps to 4464; the sign byte comes from
        /// rvs_getFloatDecimalandSign.
        /// </summary>
        public rvs_PARAM_BASIC rvs_floatToRvs_BACIC(float number)
        {
            rvs_PARAM_BASIC data;
            data.sign = (byte)rvs_getFloatDecimalandSign(number);
            int tmp = (int)Math.Abs(number);
            data.height_8 = (byte)((tmp >> 8) & 0xFF);
            data.low_8 = (byte)((tmp) & 0xFF);
            return data;
        }

        /// <summary>
        /// Takes the first decimal digit by truncation, not rounding, and sets bit 7 for negatives:
        /// -12.34 gives 123.4, digit 3, result 0x83, so a round trip yields about -12.3.
        /// </summary>
        public int rvs_getFloatDecimalandSign(float number)
        {
            float d;
            byte value = 0;
            byte data = 0;
            d = Math.Abs(number);
            d = d * 10;
            value = (byte)((int)d % 10);
            if (number < 0)
            {
                data |= 0x80;
            }
            data |= value;
            return data;
        }

        /// <summary>
        /// Fills the V?.?.? template: bits 12–15, bits 8–11 and the low byte become the three
        /// digits by adding the code of '0', so 0x1203 gives V1.2.3; any part above 9 prints as a
        /// non-digit character.
        /// </summary>
        public string rvs_ShortToStringVersion(short data)
        {
            byte value = 0;
            char[] strver = { 'V', '1', '.', '0', '.', '0' };
            value = (byte)((data & 0xF000) >> 12);
            strver[1] = (char)(value + 48);
            value = (byte)((data & 0xF00) >> 8);
            strver[3] = (char)(value + 48);
            value = (byte)((data & 0xFF));
            strver[5] = (char)(value + 48);
            string str = new string(strver);
            return str;

        }

    }
}
