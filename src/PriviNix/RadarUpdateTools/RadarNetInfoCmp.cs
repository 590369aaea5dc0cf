/*
 * Implements IEqualityComparer so that hashing collections treat two RadarNetInfo values as equal
 * when DeviceType, Ip, Version and OtherInfo all match.
 */
using System;
using System.Collections.Generic;
using PriviNix.RadarUpdateTools.Radar;

namespace PriviNix.RadarUpdateTools
{
    class RadarNetInfoCmp : IEqualityComparer<RadarNetInfo>
    {
        //用指定的相等比较器比较对象是否相等
        public bool Equals(RadarNetInfo a, RadarNetInfo b)
        {
            if (a.DeviceType == b.DeviceType && a.Ip.Equals(b.Ip) && a.Version.Equals(b.Version) && a.OtherInfo.Equals(b.OtherInfo))
            {
                return true;
            }
            return false;
        } 
        //获取指定对象的哈希代码
        public int GetHashCode(RadarNetInfo obj)
        {
            // XORs the hashes of the same four fields that Equals compares, so equal items always
            // get equal hashes.
            int hashcode = obj.DeviceType.GetHashCode() ^
                        obj.Ip.GetHashCode()^
                        obj.Version.GetHashCode() ^
                        obj.OtherInfo.GetHashCode();
            return hashcode;
        }
    }
}
