/*
 * Defines the byte codes of a custom radar frame protocol: the two header bytes, device addresses,
 * command words, firmware-update sub-steps and update results, plus an int-valued frame check
 * result. Because these enums are backed by byte, their values can be cast straight to and from
 * frame bytes. RVS_ADDR reuses RVS_DeviceAddress values, so the host and broadcast addresses stay
 * in step.
 */
namespace PriviNix.RadarUpdateTools.Common
{
    public enum RVS_Protocol_Head : byte    // 自定义雷达协议
    {
        RVS_HEARD_0 = 0xA5,
        RVS_HEARD_1 = 0x5A,
    };

    public enum RVS_DeviceAddress : byte    // 雷达设备地址
    {
        RADAR_ADDR = 0X40,
        WVF_RADAR_ADDR = 0X50,
        PC_ADDR = 0X10,
        CONTROL_ADDR = 0X30,
        BROADCAST_ADDR = 0XFF,
    }

    public enum RVS_ADDR : byte             // 帧的主机与广播地址
    {
        /// <summary>
        /// Cast from RVS_DeviceAddress, so changing PC_ADDR or BROADCAST_ADDR also changes these
        /// values.
        /// </summary>
        RVS_HOST = (byte)RVS_DeviceAddress.PC_ADDR,
        RVS_BROADCSAT_ADDR = (byte)RVS_DeviceAddress.BROADCAST_ADDR,
    }

    public enum RVS_ERROR                   // 帧检查结果
    {
        RVS_OK = 0,
        /// <summary>
        /// Backed by int rather than byte, so the failure value can be negative.
        /// </summary>
        RVS_ERR_OTHER = -1,
    }

    public enum RVS_COMMAND : byte          // 命令字类型
    {
        RVS_RESETCOMMAND = 0X01,
        RVS_BUZZERCOMMAND = 0X02,
        RVS_COORDINATECOMMAND = 0X03,
        RVS_NETCOMMAND = 0X04,
        RVS_HEARTSETCOMMAND = 0X09,
        RVS_STATUSREADCOMMAND = 0X0A,
        RVS_ADDRESSCOMMAND = 0X0B,
        RVS_INSTALLPARAMCOMMAND = 0X20,
        RVS_SAMPLEPARAMCOMMAND = 0X21,
        RVS_ALGORITHMCOMMAND = 0X22,
        RVS_SAVERAWDATACOMMAND = 0X23,
        RVS_SYSTEMTIMECOMMAND = 0X24,
        RVS_RADARSOFTFUNCCOMMAND = 0X25,
        RVS_FCTADCTESTCOMMAND = 0X30,
        RVS_TranTESTCOMMAND = 0X31,
        RVS_SAVEPARACOMMAND = 0X88,
        RVS_ANSWERCOMMAND = 0XA2,
        RVS_HEARTCOMMAND = 0XA4,
        RVS_TARGETSENDCOMMAND = 0XA8,
        RVS_UPDATECOMMAND = 0XCC,
        RVS_BOARDCASTCOMMAND = 0XFF,

    }

    public enum E_RVS_UPDATE : byte
    {
        RVS_START = 0X01,
        RVS_SENDDATE = 0X02,
        RVS_SENDCHECKCODE = 0X10,
    }

    public enum E_RVS_UPDATE_RET : byte
    {
        RVS_UPDATE_OVERTIME = 0X01,
        RVS_UPDATE_CHECKERROR = 0X02,
        RVS_UPDATE_OK = 0X0F,
        RVS_UPDATE_FAIL = 0XF0,
    }
}
