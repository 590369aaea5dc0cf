/*
 * Keeps one process-wide set of radar state in a lazily created G_AllParamter: four st_Pointer
 * positions, version info, status, save and update flags, and an AutoResetEvent. Its getters hand
 * out the same shared objects, so a caller that changes a public field of one of them changes it
 * for every other holder.
 */
using System;
using System.Threading;

namespace PriviNix.RadarUpdateTools.Common
{
    public class RadarVerInfo
    {

        public string armSoftVersion;
        public string fpgaSoftVersion;
        public string radarAlgorithm;
    }

    public class RadarStatus
    {
        public bool flag;
        public byte radarAddr;
        public byte buzzerStatus;
        public byte heartTime;
        public string radarModel;
    }

    public class SaveRadarAllParamFlag
    {
        public bool saveFlag; 
    }

    public class RadarUpdateFlag
    {
        public byte answer;
    }

    public struct st_Pointer
    {
        private char name;
        private float x;
        private float y;

        public char Name
        {
            get { return name; }
            set { name = value; }
        }
        public float X
        {
            get { return x; }
            set { x = value; }
        }
        public float Y
        {
            get { return y; }
            set { y = value; }
        }
    }

    class G_AllParamter
    {

        /// <summary>
        /// Private so that instances come only from GetInstace; if any allocation throws, the error
        /// is printed and the fields not yet set stay null.
        /// </summary>
        private G_AllParamter()
        {
            try
            {
                position = new st_Pointer[4];
                radarVerInfo = new RadarVerInfo();
                radarStatus = new RadarStatus();
                saveFlag = new SaveRadarAllParamFlag();
                upDateFlag = new RadarUpdateFlag();
                // Starts unsignaled; each Set releases a single waiting thread and then resets by
                // itself.
                autoEventUpdate = new AutoResetEvent(false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("全局参数初始化" + ex.ToString());
            }
        }
        private static G_AllParamter m_instance = null;

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static G_AllParamter GetInstace()
        {
            if (null == m_instance)
            {
                m_instance = new G_AllParamter();
            }
            return m_instance;
        }
        /// <summary>
        /// Field initializers run before the constructor body, so these null values are replaced by
        /// the objects built there.
        /// </summary>
        private st_Pointer[] position = null;
        /// <summary>
        /// Must match the length of the position array built in the constructor.
        /// </summary>
        private int numOfPositon = 4;
        private RadarVerInfo radarVerInfo = null;
        private RadarStatus radarStatus = null;
        private SaveRadarAllParamFlag saveFlag = null;
        private RadarUpdateFlag upDateFlag = null;
        private AutoResetEvent autoEventUpdate = null;

        public st_Pointer[] GetPosition()
        {
            return position;
        }

        public int GetPositionNum()
        {
            return numOfPositon;
        }

        public RadarVerInfo GetRadarVerInfo()
        {
            return radarVerInfo;
        }

        public RadarStatus GetRadarStatus()
        {
            return radarStatus;
        }

        public SaveRadarAllParamFlag GetSaveRadarAllParamFlag()
        {
            return saveFlag;
        }

        public RadarUpdateFlag GetRadarUpdateFlag()
        {
            return upDateFlag;
        }

        public AutoResetEvent GetAutoResetEventUpdate()
        {
            return autoEventUpdate;
        }
    }
}
