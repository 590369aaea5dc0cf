/*
 * Runs a background thread that reads raw frames from a CanInterface, marshals each one into a
 * VCI_CAN_OBJ and decodes it against the update handshake held in the static Global fields.
 * InitRadarRecvData must be called before CreateReceiveCommunite, because the receive loop and the
 * decoder both use the stored interface and radar type. The decoder derives a device ID from the
 * frame ID, then matches msgFlag against that ID plus fixed offsets. When the step named by
 * Global.UpdateWorking gets its expected reply byte, the decoder sets Global.isSendWin, which the
 * Global wait methods poll. It also records the radar ID list and the version string in Global.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using PriviNix.RadarUpdateTools.Radar;
using System.Timers;
using PriviNix.RadarUpdateTools.Protocols;
using log4net;
using RadarUpdateTools;

namespace PriviNix.RadarUpdateTools.Can
{
    /// <summary>
    /// Holds one receive thread per instance and writes its decoding results into Global and into
    /// the CanDeviceID property of the interface it was given, not into its own fields.
    /// </summary>
    class RadarRecvDataThreadCAN
    {
        
        /// <summary>
        /// Set by InitRadarRecvData and null until then, so ReceiveData and destroy need that call
        /// first.
        /// </summary>
        private CanInterface interfacePhy = null;
        private byte[] buf = new byte[1024]; //CAN 一次接收最多1024
        /// <summary>
        /// Created by CreateReceiveCommunite; destroy skips the abort while it is still null.
        /// </summary>
        private Thread myThreadReceive = null;
        private TargetFlag targetFlag = new TargetFlag();
        /// <summary>
        /// This reference to the shared target list is taken when the object is constructed, which
        /// also creates the Global singleton if it does not exist yet.
        /// </summary>
        private List<TargetInfo> list = Global.GetInstace().GetRadarTargetComm().radarTargetList;
        private Dictionary<int, int> dictTargetInfo = new Dictionary<int, int>();
        /// <summary>
        /// Replaced with a fresh empty dictionary on every tick of checkOvettime.
        /// </summary>
        private Dictionary<int, int> dictTargetInfoNew = new Dictionary<int, int>();
        private ILog c_ilgLog = LogManager.GetLogger(typeof(RadarRecvDataThreadCAN));
        /// <summary>
        /// Compared in unpackData by exact, case-sensitive string equality to choose the device ID
        /// rule and the version byte layout.
        /// </summary>
        private String radarType;

        /// <summary>
        /// Copies the first len bytes of buf into unmanaged memory and marshals a structType
        /// instance from them; the memory is freed in finally even if marshaling throws. len must
        /// not exceed buf.Length, or Marshal.Copy throws.
        /// </summary>
        object BytesToStruct(byte[] buf, int len, Type structType)
        {
            IntPtr ptr = Marshal.AllocHGlobal(len);
            try
            {
                Marshal.Copy(buf, 0, ptr, len);
                return Marshal.PtrToStructure(ptr, structType);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
               
        // 初始化CAN接口和雷达类型
        public void InitRadarRecvData(CanInterface canInter, string radarType)
        {
            // Stores the interface and the radar type used by the receive thread; call this before
            // CreateReceiveCommunite.
            interfacePhy = canInter;
            this.radarType = radarType;
        }

        // 启动定时器
        void startTimer(System.Timers.Timer timer)
        {
            // Raises checkOvettime about once a second on a thread-pool thread. Each call adds the
            // handler again, so calling this twice on one timer runs checkOvettime twice per tick.
            timer.Interval = 1000; // 1s
            timer.Enabled = true;
            timer.Elapsed += new ElapsedEventHandler(checkOvettime);
            // 是否重复计时器
            timer.AutoReset = true;
            c_ilgLog.Info("start timer");
        }      
       
        /// <summary>
        /// 检查超时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void checkOvettime(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Replacing the dictionary rather than editing it means each tick starts from an
                // empty map.
                dictTargetInfoNew = new Dictionary<int, int>();
            }
            catch (Exception ee)
            {
                c_ilgLog.Error(ee.ToString());
            }

        }      

        // 解析报文数据
        private unsafe void unpackData(CanInterface.VCI_CAN_OBJ obj, ref TargetInfo info)
        {
            try
            {                
                // Keeps the low 12 bits of the frame ID, which is wide enough for any standard
                // 11-bit CAN identifier; for example, ID 0x623 gives msgFlag 0x623.
                uint msgFlag = obj.ID & 0xFFF;

                // The default device ID is bits 4–7 of the frame ID, so ID 0x623 gives 0x20. It is
                // stored on the interface for every frame, so the last frame received decides it
                // unless the device-ID step below overrides it.
                interfacePhy.CanDeviceID = obj.ID & 0xF0;

                // Only while the state is GET_DEVICEID does a frame set the global device ID, mark
                // the step as done and add to RadarID.
                if (Global.UpdateWorking == Global.UPDATA_TYPE.GET_DEVICEID)
                {
                    if (radarType == "CAR150")
                    {
                        // For this radar type, the ID comes from the status message's offset:
                        // msgFlag must lie between E_RadarStatus and 0x6FA, with one block of 16
                        // IDs per device.
                        if (msgFlag >= (uint)CanBasicID.E_RadarStatus && msgFlag <= 0x6FA)
                        {
                            // For example, msgFlag = E_RadarStatus + 0x23 gives 0x23 / 16 = 2 by
                            // integer division, so the interface holds index 2, not the scaled
                            // value.
                            interfacePhy.CanDeviceID = (msgFlag - (uint)CanBasicID.E_RadarStatus) / 16;

                            // The ID is accepted only when the low nibble of Data[0] repeats the
                            // same index. The global ID is then stored scaled back up by 16, so
                            // index 2 becomes 32.
                            if (interfacePhy.CanDeviceID == (uint)(obj.Data[0] & 0x0F))
                            {
                                Global.GetInstace().GetCanDeviceID().canDeviceID = interfacePhy.CanDeviceID * 16;
                                Global.isSendWin = true;
                            }
                        }
                    }else
                    {
                        // Other radar types take the masked ID from the frame as it is and accept
                        // any frame seen in this state.
                        Global.GetInstace().GetCanDeviceID().canDeviceID = interfacePhy.CanDeviceID;
                        Global.isSendWin = true;
                    }

                    // 记录雷达ID
                    if (Global.RadarID == "")
                    {
                        // RadarID is a '|'-separated list of decimal IDs. This block runs for
                        // every frame in GET_DEVICEID, whether or not an ID was accepted above,
                        // and records whatever canDeviceID holds. After 32 and then 48 it reads
                        // "32|48", and a repeated 32 is not added again.
                        Global.RadarID = Global.GetInstace().GetCanDeviceID().canDeviceID.ToString();
                    }
                    else
                    {
                        // ID 重复处理
                        if (Array.IndexOf(Global.RadarID.Split('|'), Global.GetInstace().GetCanDeviceID().canDeviceID.ToString()) < 0)
                        {
                            Global.RadarID = Global.RadarID + "|" + Global.GetInstace().GetCanDeviceID().canDeviceID.ToString();
                        }
                    }                   
                }

                // Every reply ID below is this device ID plus a fixed offset, and the cluster
                // range check comes first. Any msgFlag inside that range is dropped there and
                // never reaches the reply checks.
                uint deviceId = interfacePhy.CanDeviceID;

                if(deviceId != 0)
                {
                    // Writes every nonzero device ID to the console, once per frame.
                    Console.WriteLine("ID 号"+ deviceId);
                }

                // 接收雷达发送的CAN 数据 引导程序 或 APP
                if (msgFlag >= (uint)CanBasicID.E_CAN1_Cluster_1 && msgFlag <= 0x7FC)                
                {
                    // Do nothing
                }

                // releaseid + 0x400
                else if (msgFlag == deviceId + (uint)CanBasicID.E_Resposed)
                {
                    // 收到配置完成信号
                    Global.GetInstace().GetCANConfigSynchro().isCANConfigSynchro = true;

                    // Any frame at the E_Resposed reply ID marks the configuration as
                    // synchronized, whatever its payload; the step checks that follow then decide
                    // on the window flag from Data[0].
                    if (Global.UpdateWorking == Global.UPDATA_TYPE.STOP_SAMPLE)
                    {
                        // The stop-sample reply must echo the first byte of the command that was
                        // sent.
                        if (obj.Data[0] == Global.StopSampleCode[0])
                        {
                            Global.isSendWin = true;
                        }
                    }else if (Global.UpdateWorking == Global.UPDATA_TYPE.ENTER_UPDATE)
                    {
                        // The decoder treats 0x0F in Data[0] as the positive reply for every
                        // update step matched by an offset ID.
                        if (obj.Data[0] == 0x0F)
                        {
                            Global.isSendWin = true;
                        }
                    }
                    else
                    {
                        // In any other state, a reply whose Data[0] is 0x82 or 0x02 carries the
                        // version; other payloads leave RadarVersion unchanged.
                        if (obj.Data[0] == 0x82 || obj.Data[0] == 0x02)
                        {
                            int app_version_h, app_version_m, app_version_l, devflag, algflag;
                            // These three types send the version as one byte each in Data[1..3],
                            // so bytes 1, 2 and 3 give "1.2.3".
                            if(radarType == "CAR70" || radarType == "CAR25T" || radarType == "NRA24")
                            {
                                app_version_h = obj.Data[1] & 0xFF;
                                app_version_m = obj.Data[2] & 0xFF;
                                app_version_l = obj.Data[3] & 0xFF;
                                devflag = obj.Data[4] & 0xFF;
                                algflag = obj.Data[5] & 0xFF;

                                // For one type, the version gets a prefix chosen by devflag
                                // (Data[4]: 0, 1, 2 or 4) and algflag (Data[5]: 0 or 1). For
                                // example, devflag 0 and algflag 1 with bytes 1, 2, 3 give the CAN
                                // prefix followed by "1.2.3". If devflag matches but algflag is
                                // neither 0 nor 1, RadarVersion keeps its previous value.
                                if (radarType == "NRA24" && devflag.Equals(0))
                                {
                                    switch (algflag)
                                    {
                                        case 0x00:
                                            Global.RadarVersion = string.Format("{0}.{1}.{2}", "NRA24_SigProcess_COM_" + app_version_h.ToString(), app_version_m.ToString(), app_version_l.ToString());
                                            break;
                                        case 0x01:
                                            Global.RadarVersion = string.Format("{0}.{1}.{2}", "NRA24_SigProcess_CAN_" + app_version_h.ToString(), app_version_m.ToString(), app_version_l.ToString());
                                            break;
                                    }
                                }else if(radarType == "NRA24" && devflag.Equals(1))
                                {
                                    switch (algflag)
                                    {
                                        case 0x00:
                                            Global.RadarVersion = string.Format("{0}.{1}.{2}", "NRA24_SigProcess2FenroLor_COM_" + app_version_h.ToString(), app_version_m.ToString(), app_version_l.ToString());
                                            break;
                                        case 0x01:
                                            Global.RadarVersion = string.Format("{0}.{1}.{2}", "NRA24_SigProcess2FenroLor_CAN_" + app_version_h.ToString(), app_version_m.ToString(), app_version_l.ToString());
                                            break;
                                    }
                                }else if (radarType == "NRA24" && devflag.Equals(2))
                                {
                                    switch (algflag)
                                    {
                                        case 0x00:
                                            Global.RadarVersion = string.Format("{0}.{1}.{2}", "NRA24_SigProcess2GarvaNor_COM_" + app_version_h.ToString(), app_version_m.ToString(), app_version_l.ToString());
                                            break;
                                        case 0x01:
                                            Global.RadarVersion = string.Format("{0}.{1}.{2}", "NRA24_SigProcess2GarvaNor_CAN_" + app_version_h.ToString(), app_version_m.ToString(), app_version_l.ToString());
                                            break;
                                    }
                                }else if (radarType == "NRA24" && devflag.Equals(4))
                                {
                                    switch (algflag)
                                    {
                                        case 0x00:
                                            Global.RadarVersion = string.Format("{0}.{1}.{2}", "NRA24_SigProcess2TELRIFEN_COM_" + app_version_h.ToString(), app_version_m.ToString(), app_version_l.ToString());
                                            break;
                                        case 0x01:
                                            Global.RadarVersion = string.Format("{0}.{1}.{2}", "NRA24_SigProcess2TELRIFEN_CAN_" + app_version_h.ToString(), app_version_m.ToString(), app_version_l.ToString());
                                            break;
                                    }
                                }else
                                {
                                    // Any other devflag, or any other type in this group, gives
                                    // the bare three-part version.
                                    Global.RadarVersion = string.Format("{0}.{1}.{2}", app_version_h.ToString(), app_version_m.ToString(), app_version_l.ToString());
                                }
                            }else
                            {
                                // Other radar types pack the version into two bytes. Data[1] is
                                // the first part, and Data[2] holds the second and third parts in
                                // its high and low nibbles, so Data[1] = 2 and Data[2] = 0x35 give
                                // "2.3.5"; Data[3] is not read here.
                                app_version_h = obj.Data[1] & 0xFF;
                                app_version_m = (obj.Data[2] & 0xF0) >> 4;
                                app_version_l = obj.Data[2] & 0x0F;
                                devflag = obj.Data[4] & 0xFF;
                                algflag = obj.Data[5] & 0xFF;

                                // Applies the same prefix selection as the branch above, this time
                                // to the nibble-decoded version.
                                if (radarType == "NRA24" && devflag.Equals(0))
                                {
                                    switch (algflag)
                                    {
                                        case 0x00:
                                            Global.RadarVersion = string.Format("{0}.{1}.{2}", "NRA24_SigProcess_COM_" + app_version_h.ToString(), app_version_m.ToString(), app_version_l.ToString());
                                            break;
                                        case 0x01:
                                            Global.RadarVersion = string.Format("{0}.{1}.{2}", "NRA24_SigProcess_CAN_" + app_version_h.ToString(), app_version_m.ToString(), app_version_l.ToString());
                                            break;
                                    }
                                }
                                else if (radarType == "NRA24" && devflag.Equals(1))
                                {
                                    switch (algflag)
                                    {
                                        case 0x00:
                                            Global.RadarVersion = string.Format("{0}.{1}.{2}", "NRA24_SigProcess2FenroLor_COM_" + app_version_h.ToString(), app_version_m.ToString(), app_version_l.ToString());
                                            break;
                                        case 0x01:
                                            Global.RadarVersion = string.Format("{0}.{1}.{2}", "NRA24_SigProcess2FenroLor_CAN_" + app_version_h.ToString(), app_version_m.ToString(), app_version_l.ToString());
                                            break;
                                    }
                                }
                                else if (radarType == "NRA24" && devflag.Equals(2))
                                {
                                    switch (algflag)
                                    {
                                        case 0x00:
                                            Global.RadarVersion = string.Format("{0}.{1}.{2}", "NRA24_SigProcess2GarvaNor_COM_" + app_version_h.ToString(), app_version_m.ToString(), app_version_l.ToString());
                                            break;
                                        case 0x01:
                                            Global.RadarVersion = string.Format("{0}.{1}.{2}", "NRA24_SigProcess2GarvaNor_CAN_" + app_version_h.ToString(), app_version_m.ToString(), app_version_l.ToString());
                                            break;
                                    }
                                }
                                else if (radarType == "NRA24" && devflag.Equals(4))
                                {
                                    switch (algflag)
                                    {
                                        case 0x00:
                                            Global.RadarVersion = string.Format("{0}.{1}.{2}", "NRA24_SigProcess2TELRIFEN_COM_" + app_version_h.ToString(), app_version_m.ToString(), app_version_l.ToString());
                                            break;
                                        case 0x01:
                                            Global.RadarVersion = string.Format("{0}.{1}.{2}", "NRA24_SigProcess2TELRIFEN_CAN_" + app_version_h.ToString(), app_version_m.ToString(), app_version_l.ToString());
                                            break;
                                    }
                                }
                                else
                                {
                                    Global.RadarVersion = string.Format("{0}.{1}.{2}", app_version_h.ToString(), app_version_m.ToString(), app_version_l.ToString());
                                }
                            }
                        }
                    }

                }
                // releaseid + 0x200
                else if (msgFlag == deviceId + (uint)CanUpdateID.E_EnterUpdate)
                {
                    // Each offset reply counts only when UpdateWorking names its step; a correct
                    // reply that arrives in another state is ignored.
                    if (Global.UpdateWorking == Global.UPDATA_TYPE.ENTER_UPDATE)
                    {
                        if (obj.Data[0] == 0x0F)
                        {
                            Global.isSendWin = true;
                        }
                    }
                }
                // releaseid + 101
                else if (msgFlag == deviceId + (uint)CanUpdateID.E_SendCSM)
                {
                    if (Global.UpdateWorking == Global.UPDATA_TYPE.SEND_CSM)
                    {
                        if (obj.Data[0] == 0x0F)
                        {
                            Global.isSendWin = true;
                        }
                    }
                }
                // releaseid + 102
                else if (msgFlag == deviceId + (uint)CanUpdateID.E_EraseFlash)
                {
                    if (Global.UpdateWorking == Global.UPDATA_TYPE.ERASE_FLASH)
                    {
                        if (obj.Data[0] == 0x0F)
                        {
                            Global.isSendWin = true;
                        }

                    }
                }
                // releaseid + 103
                else if (msgFlag == deviceId + (uint)CanUpdateID.E_SetAddress)
                {
                    // This reply is matched to the WEITE_ADDRESS state.
                    if (Global.UpdateWorking == Global.UPDATA_TYPE.WEITE_ADDRESS)
                    {
                        if (obj.Data[0] == 0x0F)
                        {
                            Global.isSendWin = true;
                        }

                    }
                }
                // releaseid + 104
                else if (msgFlag == deviceId + (uint)CanUpdateID.E_WriteData)
                {
                    if (Global.UpdateWorking == Global.UPDATA_TYPE.SEND_APP)
                    {
                        if (obj.Data[0] == 0x0F)
                        {
                            Global.isSendWin = true;
                        }
                    }
                }
                // releaseid + 109
                else if (msgFlag == deviceId + (uint)CanUpdateID.E_StartUpdate)
                {
                   if(Global.UpdateWorking == Global.UPDATA_TYPE.START_UPDATE)
                    {
                        if (obj.Data[0] == 0x0F)
                        {
                            Global.isSendWin = true;
                        }
                    }
                }
                // releaseid + 10A
                else if (msgFlag == deviceId + (uint)CanUpdateID.E_OverUPdate)
                {
                    // The end-of-update reply is checked in any state. Unlike the other steps, it
                    // clears isSendWin when Data[0] is not 0x0F, so a negative reply undoes an
                    // earlier success flag.
                    if (obj.Data[0] == 0x0F)
                    {
                        Global.isSendWin = true;
                    }else
                    {
                        Global.isSendWin = false;
                    }
                }
                // releaseid + 1
                else if (msgFlag == deviceId + 0x1)
                {
                    // Replies at device ID + 1 use Data[1] as the status byte and are read only in
                    // the three CAN150 states; any other state ignores them.
                    if (Global.UpdateWorking == Global.UPDATA_TYPE.CAN150_UPDATE)
                    {
                        if(obj.Data[1] == 0x01)
                        {
                            Global.isSendWin = true;
                        }
                    }else if(Global.UpdateWorking == Global.UPDATA_TYPE.CAN150_SENDDATA)
                    {
                        // During data transfer, 0x06 sets the flag, 0x04 or 0x05 clears it, and
                        // any other code leaves it as it was.
                        if (obj.Data[1] == 0x06)
                        {
                            Global.isSendWin = true;
                        }else if(obj.Data[1] == 0x04 || obj.Data[1] == 0x05)
                        {
                            Global.isSendWin = false;
                        }
                    }else if (Global.UpdateWorking == Global.UPDATA_TYPE.CAN150_OVERUPDATE)
                    {
                        // At the end of the update, 0x02 sets the flag and 0x03 clears it.
                        if (obj.Data[1] == 0x02)
                        {
                            Global.isSendWin = true;
                        }else if (obj.Data[1] == 0x03)
                        {
                            Global.isSendWin = false;
                        }
                    }
                }
                else
                {
                }
            }
            catch(Exception ee)
            {
                // An exception while decoding a frame is logged by its message only, and the
                // receive loop continues with the next frame.
                c_ilgLog.Error(ee.Message);
            }
        }
        // 接收Radar 数据
        private void ReceiveData()
        {
            // One TargetInfo is reused for every frame and passed by reference to the decoder.
            TargetInfo targetinfo = new TargetInfo();
            CanInterface.VCI_CAN_OBJ recvData = new CanInterface.VCI_CAN_OBJ();
            
            // Loops for as long as the interface reports itself open; there is no other exit
            // condition.
            while (interfacePhy.IsOpen())
            {
                // Recv fills buf from offset 0. A return of zero or less skips decoding, and the
                // loop polls again at once.
                if (interfacePhy.Recv(ref buf, 0, buf.Length) > 0)
                {
                    // Marshals from the start of buf. BytesToStruct copies all 1024 bytes, and
                    // PtrToStructure reads only the struct's marshaled size from them.
                    recvData = (CanInterface.VCI_CAN_OBJ)this.BytesToStruct(buf, buf.Length, typeof(CanInterface.VCI_CAN_OBJ));
                    unpackData(recvData, ref targetinfo);
                }
            }
        }

        //创建接收通信方式数据线程
        public void CreateReceiveCommunite()
        {
            // As a background thread, it does not keep the process alive after the foreground
            // threads end.
            myThreadReceive = new Thread(ReceiveData);
            myThreadReceive.IsBackground = true;
            myThreadReceive.Start();
        }      

        public void destroy()
        {
            // The interface is closed before the thread is aborted; an exception from Abort is
            // written to Trace rather than rethrown.
            interfacePhy.Close();
            try
            {
                if (null != myThreadReceive)
                {
                    myThreadReceive.Abort();
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
            }
        }
    }
}
