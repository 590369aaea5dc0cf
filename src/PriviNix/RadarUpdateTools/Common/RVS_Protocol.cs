/*
 * Declares the byte layouts of parameter blocks for radar protocol frames, with rvs_FRAME_Context
 * as the common frame format. The blocks cover signed three-byte values, coordinates, speeds,
 * per-target records, status, version, network, save, reset, update and buzzer settings. Most
 * structs use sequential layout with Pack=1, so marshaled fields sit back to back with no padding,
 * and a struct's size is the plain sum of its field sizes. Small building blocks such as
 * rvs_PARAM_BASIC and rvs_PARAM_SPEED nest inside the larger records.
 */
using System.Runtime.InteropServices;

namespace PriviNix.RadarUpdateTools.Common
{
    /// <summary>
    /// A three-byte signed value whose magnitude is height_8 × 256 + low_8. For example, sign 1,
    /// height_8 0x01 and low_8 0x2C give −300. Splitting the value into single bytes fixes its byte
    /// order whatever the host's order is.
    /// </summary>
    [StructLayout(LayoutKind.Sequential,Pack=1)]
    public struct rvs_PARAM_BASIC
    {
        public byte sign;           // 符号（1代表负， 0代表正）
        public byte height_8;       // 高八位
        public byte low_8;          // 低八位
    };

    /// <summary>
    /// Marshals to seven bytes: one number byte followed by two three-byte values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct rvs_PARAM_COORDINATE
    {
        public byte coordinateNo;           // 2米内同向坐标编号
        public rvs_PARAM_BASIC coordinate_X;    // X坐标
        public rvs_PARAM_BASIC coordinate_Y;    // Y坐标
    };

    /// <summary>
    /// Two bytes: a sign byte and a one-byte magnitude, so the speed's magnitude is limited to
    /// 0–255.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct rvs_PARAM_SPEED
    {
        public byte sign;               // 符号
        public byte speed;              // 速度
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct rvs_TARGET_INFO
    {
        /// <summary>
        /// 1 + 1 + 2×2 + 6×3 = 24 bytes per target.
        /// </summary>
        public byte targetId;           // 目标Id
        public byte targetLen;          // 目标长度
        public rvs_PARAM_SPEED speed_X; // 目标X向速度
        public rvs_PARAM_SPEED speed_Y; // 目标Y向速度
        public rvs_PARAM_BASIC cod_X;   // 目标X向坐标
        public rvs_PARAM_BASIC cod_Y;   // 目标Y向坐标
        public rvs_PARAM_BASIC distance;    // 目标距离
        public rvs_PARAM_BASIC azimuth;     // 目标方位
        public rvs_PARAM_BASIC SNR;         // 目标信噪比
        public rvs_PARAM_BASIC EN;          // 目标强度
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct rvs_PARAM_TARGET
    {
        public byte targetNum;                  // 目标数量
        public rvs_TARGET_INFO[] targetInfo;    //目标信息
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct rvs_PARAM_STATUS
    {
        public byte addr;                           // 网络地址
        public rvs_PARAM_HEART heart;               // 心跳时间
        public rvs_PARAM_BUZZERSET bee;             // 蜂鸣器状态
        public rvs_RadarVersion radarVerInfo;       // 雷达版本
        public rvs_RadarType radarTypeInfo;         // 雷达类型
        /// <summary>
        /// SizeConst fixes exactly four coordinates when the struct is marshaled (4 × 7 = 28
        /// bytes), so set the array to four elements before marshaling. The whole struct is
        /// 1+1+1+6+2+28 = 39 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public rvs_PARAM_COORDINATE[] position;     // 坐标信息
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct rvs_RadarVersion
    {
        public short armSoftVersion;        // Arm软件版本
        public short fpgaSoftVersion;       // Fpga软件版本
        public short radarAlgorithm;        // Arm算法版本
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct rvs_PARAM_BOARDCAST
    {
        public ushort firmwareVer;          //固件版本
        public ushort deviceType;           //设备类型
    }

    /// <summary>
    /// Has no StructLayout attribute, but a C# struct defaults to sequential layout, so its single
    /// short marshals to two bytes.
    /// </summary>
    public struct rvs_RadarType                 // 雷达类型信息
    {
        public short radarType;         
    };

    /// <summary>
    /// A fixed header of srcAddr, dstAddr, command and a 16-bit paramLen. The payload is typed
    /// object, so any struct stored in param is boxed and must be cast back to its concrete type
    /// when read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct rvs_FRAME_Context             // 协议公共格式
    {
        public byte srcAddr;                    // 源地址
        public byte dstAddr;                    // 目的地址
        public byte command;                    // 命令字
        public ushort paramLen;                 // 参数长度
        public object param;                    // 参数指针
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct rvs_PARAM_SAVEDATA            // 保存数据参数
    {
        public byte saveRawData;                // 保存原始数据
        public byte saveFPGAData;               // 保存FPGA数据
        public byte svaeTargetData;             // 保存目标数据
    };

    /// <summary>
    /// Plain bool flags with no marshaling layout, unlike the byte fields of rvs_PARAM_SAVEDATA.
    /// </summary>
    public struct ST_savaData
    {
        public bool SaveRawData;
        public bool SavePreData;
        public bool SaveTargetData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct rvs_PARAM_RESET               // 复位参数
    {
        public ushort reset;     
    };

    /// <summary>
    /// Has no StructLayout attribute; data is a managed array of any length, with dataLen as a
    /// separate 16-bit signed field.
    /// </summary>
    public struct rvs_PARAM_UPDATE
    {
        public byte updateFlage;
        public short dataLen;
        public byte[] data;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct rvs_PORT                      // 端口参数
    {
        public ushort port;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct rvs_LOCATION                  // 坐标参数
    {
        public float x;
        public float y;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct rvs_PARAM_ANSWER              // 响应参数
    {
        public byte answer;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct rvs_PARAM_HEART               // 心跳包时间
    {
        public byte time;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct rvs_PARAM_NET                 // 雷达网络参数
    {
        public uint IP;
        public uint NetMask;
        public uint GateWay;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct rvs_PARAM_SOFTFUNCSET         // 雷达设备的功能设置
    {
        public ushort softFunc;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct rvs_PARAM_BUZZERSET           // 蜂鸣器报警
    {
        public byte buzzerSet;        
    };
}
