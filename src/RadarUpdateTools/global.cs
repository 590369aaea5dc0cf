/*
 * Holds process-wide state for the update tool: a lazily created singleton that owns the shared
 * target, sync and device-ID objects and configures log4net, plus static fields that carry the
 * current update step and its acknowledgement. Waiting code can loop in SeleepWait or SeleepWait40
 * until the CAN receive thread sets isSendWin for the step named by UpdateWorking. It also holds
 * the command payloads and baud-rate and send-code mappings, and it applies an RC4 stream cipher
 * in place to a buffer.
 */
using System;
using System.Threading;
using System.IO;
using log4net;
using System.Diagnostics;

namespace RadarUpdateTools
{
    public class Global
    {
        // 自定义枚举变量
        public enum WORK_MODE
        {
            Work_Model_Udp = 0,
            Work_Model_Com,
            Work_Model_Can,
        };

        /// <summary>
        /// The CAN receive thread accepts a reply only when its step equals UpdateWorking.
        /// </summary>
        public enum UPDATA_TYPE
        {
            GET_DEVICEID = 0,
            STOP_SAMPLE,
            ENTER_UPDATE,
            SEND_CSM,
            ERASE_FLASH,
            SEND_APP,
            START_UPDATE,
            WEITE_ADDRESS,
            CAN150_UPDATE,
            CAN150_SENDDATA,
            CAN150_OVERUPDATE
        };

        // 定义一个静态变量来保存类的实例
        private static Global m_instance = null;

        // 配置参数
        public static bool DefaultSetting = false;
        public static WORK_MODE working = WORK_MODE.Work_Model_Udp;
        public static string XmlPath = AppDomain.CurrentDomain.BaseDirectory + "Config\\ConfigSeting.xml";
        public static bool saveFlag = true;

        // HEX 文件 和 重复升级 标志位
        public static string HEX_FILE_PATH = AppDomain.CurrentDomain.BaseDirectory + "BSD-Coder.hex";
        public static int UpdateLoopNumber = 3;
        /// <summary>
        /// A '|'-separated list of device IDs, appended by the receive thread without duplicates.
        /// </summary>
        public static string RadarID = "";
        public static string RadarVersion = "";

        // CAN 协议，记录当前升级状态
        public static UPDATA_TYPE UpdateWorking = UPDATA_TYPE.STOP_SAMPLE;      
        /// <summary>
        /// The receive thread sets this to true when the current step is acknowledged. The wait
        /// methods return as soon as they see it and never reset it, so unless it is cleared before
        /// the next command, the next wait returns at once.
        /// </summary>
        public static bool isSendWin = false;

        // CAN 升级命令
        public static byte[] GetDevieID = new byte[]{ 0x17, 0, 0, 0, 0, 0, 0, 0 };
        /// <summary>
        /// Most command payloads fill exactly one 8-byte CAN data field; this 14-byte framed
        /// request and the 16-byte SendCSMCode are longer.
        /// </summary>
        public static byte[] GetVersion = new byte[] { 0xAA, 0xAA, 0x00, 0x02, 0x02, 0, 0, 0, 0, 0, 0, 0, 0x55, 0x55 };
        public static byte[] GetVersionCAN = new byte[] { 0x02, 0, 0, 0, 0, 0, 0, 0 };
        /// <summary>
        /// Its first byte is also what the receive thread expects back in Data[0] during
        /// STOP_SAMPLE.
        /// </summary>
        public static byte[] StopSampleCode = new byte[] { 0x83, 0, 0, 0, 0, 0, 0, 0 };
        public static byte[] RestoreSampleCode = new byte[] { 0x83, 0x01, 0, 0, 0, 0, 0, 0 };
        public static byte[] EnterUpdateCode = new byte[] { 0xFE, 0x08, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06 };
        public static byte[] SendCSMCode = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x93, 0x88, 0x09, 0x99 };
        public static byte[] EraseFlashCode = new byte[] { 0X0F, 0, 0, 0, 0, 0, 0, 0 };
        public static byte[] SetAddressCode = new byte[] { 0, 0x80, 0x31, 0, 0, 0, 0, 0 };
        public static byte[] WriteDataCode = new byte[] { 0x83, 0, 0, 0, 0, 0, 0, 0 };
        public static byte[] StartUpdateCode = new byte[] { 0, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
        public static byte[] StartUpdateCodeDefault = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
        public static byte[] OverUPdateCode = new byte[] { 0x0F, 0, 0, 0, 0, 0, 0, 0 };
        
        // CAN 150 命令
        public static byte[] Can150EnterUpdateCode = new byte[] { 0x01, 0, 0, 0, 0, 0, 0, 0 };
        public static byte[] Can150EnterUpdateCode1 = new byte[] { 0x02, 0, 0, 0, 0, 0, 0, 0 };

        
        // radar txt passwd
        public static string PasswdTxtKey = "PASSWD_TXT_KEY_PLACEHOLDER";

        // 全局对象
        private RadarTargetComm radarTargetComm = null;
        private ILog c_ilgLog = null;
        private CANConfigSynchro isCANConfigSynchro = null;
        private CanDeviceID canDeviceID = null;

        /// <summary>
        /// Failures here are only traced, so a getter can return null for any object not created
        /// before the exception.
        /// </summary>
        public Global()
        {
            try
            {
                radarTargetComm = new RadarTargetComm();
                isCANConfigSynchro = new CANConfigSynchro();
                canDeviceID = new CanDeviceID();
                log4net.Config.XmlConfigurator.Configure(new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "/lancher-log4net.xml"));
                c_ilgLog = LogManager.GetLogger(typeof(Global));
            }
            catch (Exception e)
            {
                Trace.WriteLine("全局参数初始化" + e.ToString());
            }
        }

        // 创建一个实例，允许代码的修改/扩展
        public static Global GetInstace()
        {
            // The instance is created on the first call, and later calls return the same instance.
            if (null == m_instance)
            {
                m_instance = new Global();
            }
            return m_instance;
        }

        public CANConfigSynchro GetCANConfigSynchro()
        {
            return isCANConfigSynchro;
        }

        public CanDeviceID GetCanDeviceID()
        {
            return canDeviceID;
        }

        public RadarTargetComm GetRadarTargetComm()
        {
            return radarTargetComm;
        }

        public ILog GetLog()
        {
            return c_ilgLog;
        }

        #region CAN Code

        

        //sleep
        public static  void SeleepWait()
        {
            // Polls isSendWin after each 1 ms sleep and gives up after 10000 sleeps, which takes
            // at least ten seconds and longer with coarse timer resolution. It returns the same
            // way on success and on timeout, so only reading isSendWin afterwards tells the two
            // apart.
            for (int i = 0; i < 10000; i++)
            {
                System.Threading.Thread.Sleep(1);

                if (Global.isSendWin)
                {
                    return;
                }
            }
        }

        public static void SeleepWait40()
        {
            // The same wait, using 4 ms sleeps and 8000 tries, for at least 32 seconds.
            for (int i = 0; i < 8000; i++)
            {
                System.Threading.Thread.Sleep(4);

                if (Global.isSendWin)
                {
                    return;
                }
            }
        }

        // CAN 通信参数
        public static int GetRate(int num)
        {
            // Maps each listed baud rate to its index from 0 to 10 in ascending order; an unlisted
            // rate gets 10, the same as 115200.
            switch (num)
            {
                case 300: return 0;
                case 600: return 1;
                case 1200: return 2;
                case 2400: return 3;
                case 4800: return 4;
                case 9600: return 5;
                case 14400: return 6;
                case 19200: return 7;
                case 38400: return 8;
                case 57600: return 9;
                case 115200: return 10;
                default: return 10;
            }
        }
        public static byte GetSendCode(int num)
        {
            // Numbers 0 to 8 map to (num << 4) | 0x03, so 5 gives 0x53; any other number keeps the
            // default 0x03, the same as 0.
            byte code = 0x03;

            switch (num)
            {
                case 0: code = 0x03; break;
                case 1: code = 0x13; break;
                case 2: code = 0x23; break;
                case 3: code = 0x33; break;
                case 4: code = 0x43; break;
                case 5: code = 0x53; break;
                case 6: code = 0x63; break;
                case 7: code = 0x73; break;
                case 8: code = 0x83; break;
            }

            return code;
        }

        /// <summary>
        /// Encrypts or decrypts len bytes of pData in place with RC4, using the built-in key. A
        /// fresh state is built on each call, so every call starts the keystream from the
        /// beginning, and applying it twice restores the data.
        /// </summary>
        public static void main_rc4_crypt(byte[] pData, long len)
        {
            byte[] s = new byte[256];
            byte[] s_key = new byte[256];
            string Key = "RC4_KEY_PLACEHOLDER";
            char[] tmp = Key.ToCharArray();

            for (int i = 0; i < tmp.Length; i++)
            {
                // Each key character is narrowed to its low byte.
                s_key[i] = (byte) tmp[i];
            }
            
            rc4_init(s, s_key, Key.Length);
            rc4_crypt(s, pData, len);
        }

        /// <summary>
        /// RC4 key scheduling: s starts as the identity permutation and is shuffled using the key
        /// repeated out to 256 bytes, where Len is the key length used for that repeat.
        /// </summary>
        private static void rc4_init(byte[] s, byte[] key, long Len)
        {

            int i = 0, j = 0;
            byte[] k = new byte[256];

            for (i = 0; i < 256; i++)
            {
                s[i] = (byte)i;
                k[i] = key[i % Len];
            }
            for (i = 0; i < 256; i++)
            {
                j = (j + s[i] + k[i]) % 256;
           
                byte tmp = s[i];
                s[i] = s[j];
                s[j] = tmp;
            }
        }
 
        /// <summary>
        /// RC4 keystream: each step advances i, adds s[i] to j, swaps the two entries and XORs
        /// s[(s[i] + s[j]) % 256] into the data byte. s is changed in place, so a scheduled state
        /// yields a single keystream.
        /// </summary>
        private static void rc4_crypt(byte[] s, byte[] Data, long Len)
        {

            int i = 0, j = 0, t = 0;
            long k = 0;
            for(k=0;k < Len;k++)
            {
                i = (i + 1) % 256;                
                j = (j + s[i]) % 256;
                
                byte temp = s[i];
                s[i] = s[j];
                s[j] = temp;

                t = (s[i] + s[j]) % 256;           
                Data[k] ^= s[t];
            }
        }
        #endregion
    }
}
