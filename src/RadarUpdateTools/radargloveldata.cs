/*
 * Defines small holders that are shared through the Global singleton: the radar target list with
 * two auto-reset events, a flag the CAN receiver sets on a configuration reply, and the current
 * CAN device ID.
 */
using PriviNix.RadarUpdateTools.Radar;
using System.Collections.Generic;
using System.Threading;
using RadarUpdateTools;

namespace RadarUpdateTools
{
    // 雷达接收目标数据对象
    public class RadarTargetComm
    {
        public List<TargetInfo> radarTargetList = new List<TargetInfo>();
        public AutoResetEvent recvEvent = new AutoResetEvent(false);
        public AutoResetEvent showEvent = new AutoResetEvent(false);
    }

    //雷达参数帧同步
    public class CANConfigSynchro
    {
        public bool isCANConfigSynchro = false;
    }

    //can32 and can100 DeviceID
    public class CanDeviceID
    {
        public uint canDeviceID = 0;
    }
}
