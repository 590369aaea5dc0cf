/*
 * Holds public, mutable bookkeeping for radar targets: two frame counters, new and deleted target
 * counters, the target list and an index list, all starting at zero or empty.
 */
using PriviNix.RadarUpdateTools.Radar;
using System;
using System.Collections.Generic;

namespace PriviNix.RadarUpdateTools.Can
{
    class TargetFlag
    {
        public uint synchronousFlagNew = 0;

        //旧的帧号
        public uint synchronousFlagOld = 0;

        //新目标
        public uint NewtargetFlag = 0;

        public uint DelTargetFlag = 0;

        //存储目标
        public List<TargetInfo> radarTargetList = new List<TargetInfo>();

        //存储目标索引
        public List<uint> TargetListIndex = new List<UInt32>();
    }
}
