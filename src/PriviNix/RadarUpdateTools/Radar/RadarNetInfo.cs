using System;
using System.Net;

namespace PriviNix.RadarUpdateTools.Radar
{
    /// <summary>
    /// Device details parsed from a network reply buffer.
    /// </summary>
    public class RadarNetInfo
    {
        private int _id;
        private int _deviceType;
        private string _version;
        private IPAddress _ip;
        private string _mac;
        private string _otherInfo;

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        public int Id
        {
            get { return _id; }
            set { _id = value; }

        }

        /// <summary>
        /// Gets or sets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        public int DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Gets or sets the IP.
        /// </summary>
        /// <value>The IP.</value>
        public IPAddress Ip
        {
            get { return _ip; }
            set { _ip = value; }
        }

        /// <summary>
        /// Gets or sets the mac.
        /// </summary>
        /// <value>The mac.</value>
        public string Mac
        {
            get { return _mac; }
            set { _mac = value; }
        }

        /// <summary>
        /// Gets or sets the other info.
        /// </summary>
        /// <value>The other info.</value>
        public string OtherInfo
        {
            get { return _otherInfo; }
            set { _otherInfo = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadarNetInfo"/> class.
        /// </summary>
        public RadarNetInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadarNetInfo"/> class.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        public RadarNetInfo(byte[] buffer, IPAddress ip)
        {
            int p1 = (buffer[7] & 0xF0) >> 4;
            int p2 = buffer[7] & 0x0F;
            int p3 = buffer[8];
            Version = string.Format("{0}.{1}.{2}", p1.ToString(), p2.ToString(), p3.ToString());
            // The MAC needs bytes 11..16, so it is read only when the buffer is longer than 16;
            // otherwise a placeholder is used.
            if (buffer.Length > 16)
            {
                int m1 = buffer[11];
                int m2 = buffer[12];
                int m3 = buffer[13];
                int m4 = buffer[14];
                int m5 = buffer[15];
                int m6 = buffer[16];
                Mac = string.Format("{0}-{1}-{2}-{3}-{4}-{5}",
                   System.Convert.ToString(m1, 16).PadLeft(2, '0'),
                   System.Convert.ToString(m2, 16).PadLeft(2, '0'),
                   System.Convert.ToString(m3, 16).PadLeft(2, '0'),
                   System.Convert.ToString(m4, 16).PadLeft(2, '0'),
                   System.Convert.ToString(m5, 16).PadLeft(2, '0'),
                   System.Convert.ToString(m6, 16).PadLeft(2, '0'));
            }
            else
            {
                Mac = "0-0-0-0-0-0";
            }
            DeviceType = buffer[9];
            // A zero byte 10 leaves OtherInfo empty rather than "0".
            OtherInfo = (buffer[10] != 0) ? buffer[10].ToString() : "";
            Ip = ip;
        }
    }
}
