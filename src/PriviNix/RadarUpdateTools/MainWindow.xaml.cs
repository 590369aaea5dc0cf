/*
 * Runs a WPF window that writes new firmware to a radar over CAN, a serial port or UDP, and reads
 * the radar's ID and version. Each update button checks its inputs, disables the controls, starts
 * a high-priority background worker thread and starts updateTimer. Workers move through command
 * stages by setting Global.UpdateWorking, clearing Global.isSendWin, sending and then waiting. A
 * stage goes on only if isSendWin is true again after the wait. Results meet in the shared
 * upgraded field, where 1 means nothing to report. The one-second timer drives the progress bar,
 * reports a result once the stage reaches START_UPDATE, and gives up after 480 ticks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using log4net;
using PriviNix.RadarUpdateTools.Can;
using PriviNix.RadarUpdateTools.Common;
using PriviNix.RadarUpdateTools.Multilanguage;
using PriviNix.RadarUpdateTools.Protocols;
using PriviNix.RadarUpdateTools.Radar;
using RadarUpdateTools;
using Microsoft.Win32;
using PriviNix.RadarUpdateTools.Common.Config;

namespace PriviNix.RadarUpdateTools
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 私有变量

        /// <summary>
        /// One logger for the whole class. The constructor configures log4net before the first
        /// message is written, so every entry goes to the appenders named in the XML file.
        /// </summary>
        private static readonly ILog c_ilgLog = LogManager.GetLogger(typeof(MainWindow));
        /// <summary>
        /// Shared watchdog for every update path. initTime sets a 1000 ms interval and attaches the
        /// handler once. Without a synchronizing object its Elapsed handler runs on a pool thread,
        /// so it reads and writes detectionTime, upgraded and progressBarValue alongside the worker
        /// threads.
        /// </summary>
        private System.Timers.Timer updateTimer = new System.Timers.Timer();

        /// <summary>
        /// Serial update file path as a char array, copied from filePath by btnComUpdate_Click and
        /// handed unchanged to the SDK call on the worker thread.
        /// </summary>
        private char[] hexPath;
        /// <summary>
        /// Holds the value returned by Global.GetRate for the chosen baud text, not the baud number
        /// itself. The serial SDK calls and GetRadarVersion receive this value.
        /// </summary>
        private int rate;
        private bool isPassword;
        //存储数据
        private List<RadarNetInfo> _allRadarList = null; //现有雷达列表

        //CAN连接射频板卡
        private RadarRecvDataThreadCAN TheardRadarRecvdata_CAN = null;
        /// <summary>
        /// One CAN interface shared by the ID query, the version read and both CAN update workers.
        /// GetRadarID and GetRadarVersion close and reopen it. The CAN update workers close it when
        /// they finish, so a new ID query is needed before the next CAN update.
        /// </summary>
        private CanInterface canInter = new CanInterface();
        /// <summary>
        /// Rebuilt by CanWriteDate on every run. It holds one decoded byte array per text line of
        /// the decrypted HEX file, in file order.
        /// </summary>
        private List<byte[]> listByteData = new List<byte[]>();
        /// <summary>
        /// Set to true once a CAN receive thread has been started on a successful open.
        /// </summary>
        private bool isCanOpen = false;

        /// <summary>
        /// Set by a type 04 HEX record. While it is true, the next data record sends a full address
        /// frame that also carries the upper 16 address bits.
        /// </summary>
        private bool isStart = false;
        /// <summary>
        /// The eight-byte CAN address frame. A full frame fills all eight bytes. Later records in
        /// the same segment overwrite only bytes 0 and 1, so bytes 2 and 3 and the 0xFF tail stay
        /// as the segment's first frame set them.
        /// </summary>
        private byte[] sendAddressBuf = new byte[8];
        private byte[] sendBuf = new byte[8];
        /// <summary>
        /// Payload size of one CAN frame. sendPacket and sendPacket150 cut data into chunks of this
        /// many bytes.
        /// </summary>
        private int structSize = 8;
        /// <summary>
        /// File chosen in the CAN tab. readHex_Click sets it before starting a worker, and both CAN
        /// write routines read the file from it.
        /// </summary>
        private string canHexPath = "";
        /// <summary>
        /// Rebuilt from the CAN password box as 32 hex digits, with the dashes dropped, when the
        /// custom password box is checked.
        /// </summary>
        private string c_passwdTxt = "FFFF-FFFF-FFFF-FFFF-FFFF-FFFF-FFFF-FFFF";
        /// <summary>
        /// Sixteen-byte unlock code. recvCANDataThrad sends it as two eight-byte frames, first half
        /// then second half. readHex_Click sets it from Global.SendCSMCode or from the custom
        /// password.
        /// </summary>
        private byte[] sendCSMCode = new byte[16];

        #endregion

        #region 串口升级变量

        //串口方式连接雷达
        private string comName = "COM1";

        /// <summary>
        /// Dashed password for the serial update. recvComDataThrad removes the dashes from this
        /// field in place before passing it to the SDK.
        /// </summary>
        private string passwdTxt = "FFFF-FFFF-FFFF-FFFF-FFFF-FFFF-8893-9909";

        private string filePath = "";
        /// <summary>
        /// Result shared by workers, timer and UI. A value of 1 means nothing to report. Workers
        /// store 0 on the success path and negative codes on failure. Every path that reports
        /// through RadarSDK.UpdateError sets it back to 1.
        /// </summary>
        private int upgraded = 1;

        #endregion

        #region 网口升级变量

        /// <summary>
        /// Guard so initTime attaches the Elapsed handler only once, even if it is called again.
        /// </summary>
        private bool isFirstStart = true;
        /// <summary>
        /// Counts timer ticks during an update. refreshUIThrad also uses it as the progress value
        /// until 50. At more than 480 ticks the update is abandoned.
        /// </summary>
        private int detectionTime = 0; //升级时间计数
        /// <summary>
        /// Created on demand by the search or update click. recvWanDataThrad disposes it at the end
        /// of a network update.
        /// </summary>
        private UdpComm myUdpComm = null; //用于保存已成功连接的Udp

        private string strWANHexPath = "";
        //发送数据的长度
        private int sendLen = 4096;
        /// <summary>
        /// Value pushed to progressBar1 by refreshUIThrad. timesTimerElapsed sets it to 60 when a
        /// result is reported.
        /// </summary>
        private int progressBarValue = 0; //进度条的值

        #endregion

        /// <summary>
        /// Link type token taken from the configuration for the selected radar. It picks the CAN2
        /// or the CAN1 routine in readHex_Click, and the COMB or the other serial routine in
        /// recvComDataThrad.
        /// </summary>
        private string radarConnectType = "CAN1";

        public MainWindow()
        {
            // Logging is configured before anything else so that the startup message and any
            // errors raised in InitializeComponent are written out. initTime then prepares the
            // timer, which stays stopped until an update starts.
            log4net.Config.XmlConfigurator.Configure(new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "/lancher-log4net.xml"));
            c_ilgLog.Info("启动程序");
            InitializeComponent();
            initTime();
        }

        /// <summary>
        /// Can方式接收数据线程
        /// </summary>
        private void recvCAN1DataThrad()
        {
            try
            {
                // Short CAN sequence: enter update mode, stream the decrypted file without
                // per-frame replies, send the finishing frame, then wait longer for the result.
                // isSendWin is set to true first, so the enter-update stage always runs.
                bool failed = false;
                Global.isSendWin = true;
                if (Global.isSendWin)
                {
                    Global.UpdateWorking = Global.UPDATA_TYPE.CAN150_UPDATE;
                    Global.isSendWin = false;
                    // After Global.SeleepWait returns, isSendWin decides whether the data stage
                    // runs. If it is still false, code -20 is reported.
                    canInter.Send(Global.Can150EnterUpdateCode, 8, (uint)CanUpdateID.E_Can150EnterUpdate, Global.GetInstace().GetCanDeviceID().canDeviceID); //进入升级
                    Global.SeleepWait();
                }

                if (Global.isSendWin)
                {
                    Global.UpdateWorking = Global.UPDATA_TYPE.CAN150_SENDDATA;
                    Global.isSendWin = false;
                    // Can150WriteDate returns true unless reading the file or sending throws. On
                    // true, the finishing frame goes out with CAN ID 1 after a 500 ms pause,
                    // followed by the longer SeleepWait40.
                    if (Can150WriteDate())
                    {
                        Global.UpdateWorking = Global.UPDATA_TYPE.CAN150_OVERUPDATE;
                        Global.isSendWin = false;
                        System.Threading.Thread.Sleep(500);
                        canInter.Send(Global.Can150EnterUpdateCode1, 8, 1, Global.GetInstace().GetCanDeviceID().canDeviceID); //进入升级
                        Global.SeleepWait40();
                    }
                    else
                    {
                        upgraded = -10;
                        failed = true;
                    }
                }
                else
                {
                    upgraded = -20;
                    failed = true;
                }

                // Success needs no earlier failure and isSendWin true after the last wait. Then
                // upgraded = 0 and the START_UPDATE stage let the timer report it. Otherwise a
                // failure is reported at once: -16 when every stage ran but the last wait got no
                // reply, or the code stored earlier.
                if (!failed && Global.isSendWin)
                {
                    upgraded = 0;
                    Global.UpdateWorking = Global.UPDATA_TYPE.START_UPDATE;
                }
                else
                {
                    if (!failed)
                    {
                        upgraded = -16;
                    }
                    RadarSDK.UpdateError(upgraded);
                    updateTimer.Stop();
                    detectionTime = 0;
                    upgraded = 1;
                    resetUI();
                }

                // The interface is closed on both the success and the failure path, so the next
                // CAN update needs GetRadarID to reopen it.
                canInter.Close();
            }
            catch (Exception ex1)
            {
                // Any exception from the stages maps to code -8. It is reported at once and the UI
                // is reset, without waiting for the timer.
                upgraded = -8;
                RadarSDK.UpdateError(upgraded);
                updateTimer.Stop();
                detectionTime = 0;
                upgraded = 1;
                resetUI();
                c_ilgLog.Error(ex1.Message);
            }
        }

        private bool Can150WriteDate()
        {
            try
            {
                // The whole file is read into one buffer. Its length is cast to int, so the file
                // must be under 2 GB.
                FileStream fileStream = new FileStream(canHexPath, System.IO.FileMode.Open);
                int fileLength = (int)fileStream.Length;
                byte[] readBuf = new byte[fileLength];
                int readLen = fileStream.Read(readBuf, 0, fileLength);
                fileStream.Close();

                //数据解密 升级hex解密，rtcp.tgz也是用的这种方式进行加密
                Global.main_rc4_crypt(readBuf, readLen);
                // The decrypted buffer is sent in one pass, using the full array length.
                sendPacket150(readBuf, readBuf.Length);
                // isSendWin is set to true here whatever the radar sends back, so the caller's
                // check depends only on whether an exception was thrown.
                Global.isSendWin = true;
                return Global.isSendWin;
            }
            catch (Exception ex)
            {
                c_ilgLog.Error("数据发送错误" + ex.Message);
                return false;
            }

        }

        //CAN150数据发送
        private void sendPacket150(byte[] buf, int len)
        {
            try
            {
                // Cuts the buffer into eight-byte frames sent with only a 2 ms pause and no wait
                // for replies. Full frames use the send-data ID. The loop stops once m reaches
                // len.
                int m = 0;
                int pos = 0;
                byte[] tmpBuf = new byte[structSize];
                for (m = 0; m < len;)
                {
                    // Bytes still to send. pos moves only for full frames; after the tail frame m
                    // jumps past len and the loop ends.
                    int littlePackLen = len - pos;
                    Global.UpdateWorking = Global.UPDATA_TYPE.CAN150_SENDDATA;
                    System.Threading.Thread.Sleep(2);

                    if (littlePackLen >= 8)
                    {
                        System.Array.Copy(buf, pos, tmpBuf, 0, tmpBuf.Length);
                        m = pos + structSize;
                        pos = m;
                        canInter.Send(tmpBuf, 8, (uint)CanUpdateID.E_Can150SendData, Global.GetInstace().GetCanDeviceID().canDeviceID); //发送数据

                    }
                    else
                    {
                        // Tail frame layout: byte 0 holds Global.GetSendCode of the remaining
                        // count, the data starts at byte 1 and the rest is 0xFF. Example: 21 bytes
                        // give two full frames, then 5 remain, so bytes 1 to 5 hold data, bytes 6
                        // and 7 hold 0xFF, and m becomes 24, which ends the loop. This frame is
                        // sent with CAN ID 1.
                        System.Array.Copy(buf, pos, tmpBuf, 1, littlePackLen);
                        int m1 = littlePackLen + 1;
                        for (; m1 < 8; m1++)
                        {
                            tmpBuf[m1] = 255;
                        }
                        m = pos + structSize;
                        tmpBuf[0] = Global.GetSendCode(littlePackLen);
                        canInter.Send(tmpBuf, 8, 1, Global.GetInstace().GetCanDeviceID().canDeviceID);//发送后续命令

                    }
                }

            }
            catch (Exception ex)
            {
                c_ilgLog.Error(ex.Message);
                // Rethrown so that Can150WriteDate catches it and returns false, which the caller
                // turns into code -10.
                throw;
            }
        }

        /// <summary>
        /// 选择原来的升级文件
        /// </summary>
        private void readHex_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string txt = comBoxRadarType.Text.Trim();
                // The default unlock code is used unless the custom password box is checked.
                sendCSMCode = Global.SendCSMCode;
                string[] sArray = txtPassworld1.Text.Split('-');
                if (checkBoxPassword1.IsChecked.Value)
                {
                    c_passwdTxt = "";
                    // Each dash-separated group must be exactly four characters; otherwise a
                    // message is shown and nothing starts. Eight groups give 32 hex digits, which
                    // StringToHex turns into 16 bytes. PadLeft(16) changes only strings shorter
                    // than 16 characters.
                    foreach (string ss in sArray)
                    {
                        if (ss.Length == 4)
                        {
                            c_passwdTxt += ss;
                        }
                        else
                        {
                            MessageBox.Show(StringResource.ErrorPassword);
                            return;
                        }
                    }
                    sendCSMCode = StringToHex(c_passwdTxt.PadLeft(16, '0'));
                }
                // The password text must split into eight groups even when the custom box is
                // unchecked, because the group count is checked for every start.
                if (txtFilePath.Text != "" && sArray.Length == 8)
                {
                    startUpdateUI();

                    canHexPath = txtFilePath.Text;
                    // The interface must already be open, and only GetRadarID or GetRadarVersion
                    // open it. If it is closed, code -7 is reported at once and no thread starts.
                    if (canInter.IsOpen())
                    {
                        // CAN2 runs the full stop, enter, unlock, erase, write and start sequence.
                        // Any other link type runs the short sequence with its decrypted byte
                        // stream.
                        if (radarConnectType == "CAN2")
                        {
                            Thread thread = new Thread(new ThreadStart(recvCANDataThrad))
                            {
                                IsBackground = true,
                                Priority = ThreadPriority.Highest
                            };
                            thread.Start();
                        }
                        else
                        {
                            Thread thread = new Thread(new ThreadStart(recvCAN1DataThrad))
                            {
                                IsBackground = true,
                                Priority = ThreadPriority.Highest
                            };
                            thread.Start();
                        }
                        // The timer starts after the worker thread, so its tick counts and result
                        // reporting begin as soon as the worker is running.
                        updateTimer.Start();
                    }
                    else
                    {
                        upgraded = -7;
                        RadarSDK.UpdateError(upgraded);
                        updateTimer.Stop();
                        detectionTime = 0;
                        upgraded = 1;
                        resetUI();
                    }
                }
                else
                {
                    MessageBox.Show(StringResource.ErrorFile);
                    return;
                }
            }
            catch (Exception ex)
            {
                // An exception here is only logged and the UI is reset. upgraded goes back to 1
                // without a report.
                updateTimer.Stop();
                detectionTime = 0;
                upgraded = 1;
                resetUI();
                c_ilgLog.Error(ex.Message);
            }
        }

        /// <summary>
        /// Can方式接收数据线程
        /// </summary>
        private void recvCANDataThrad()
        {
            try
            {
                // Full CAN sequence. Each block runs only if no earlier block failed, and each
                // first checks whether the previous stage got its reply. The failure codes are: -2
                // after enter update, -3 after unlock, -4 after erase, -5 when the data write
                // fails, -7 after start update and -16 after the final wait.
                bool failed = false;
                Global.isSendWin = true;
                byte[] buf = new byte[8];
                // The frames sent here use the selected device ID times 16. Example: ID 3 gives
                // 48. GetRadarID divides raw IDs by 16 for display, so this multiplication
                // reverses it.
                uint deviceId = Global.GetInstace().GetCanDeviceID().canDeviceID * 16;
                // isSendWin was just set to true, so stop-sample always runs. It is sent three
                // times, 100 ms apart, and its reply is not checked.
                if (Global.isSendWin)
                {
                    Global.UpdateWorking = Global.UPDATA_TYPE.STOP_SAMPLE;
                    Global.isSendWin = false;
                    canInter.Send(Global.StopSampleCode, 8, (uint)CanUpdateID.E_StopSample, deviceId); //停止采样
                    Thread.Sleep(100);
                    canInter.Send(Global.StopSampleCode, 8, (uint)CanUpdateID.E_StopSample, deviceId); //停止采样
                    Thread.Sleep(100);
                    canInter.Send(Global.StopSampleCode, 8, (uint)CanUpdateID.E_StopSample, deviceId); //停止采样
                    Thread.Sleep(100);
                }
                else
                {
                    upgraded = -20;
                    failed = true;
                }

                if (!failed)
                {
                    Global.isSendWin = false;
                    Global.UpdateWorking = Global.UPDATA_TYPE.ENTER_UPDATE;
                    // Enter-update is sent twice, 100 ms apart, before the wait. The unlock stage
                    // runs only if isSendWin is true afterwards.
                    canInter.Send(Global.EnterUpdateCode, 8, (uint)CanUpdateID.E_EnterUpdate, deviceId); //进入升级模式
                    Thread.Sleep(100);
                    canInter.Send(Global.EnterUpdateCode, 8, (uint)CanUpdateID.E_EnterUpdate, deviceId); //进入升级模式
                    Console.WriteLine("进入升级模式");
                    Global.SeleepWait();

                    if (Global.isSendWin)
                    {
                        Global.isSendWin = false;
                        Global.UpdateWorking = Global.UPDATA_TYPE.SEND_CSM;
                        // The first eight bytes of the unlock code go out, then the last eight
                        // after 10 ms. The frames from here on use the Send overload without a
                        // device ID.
                        Array.Copy(sendCSMCode, 0, buf, 0, 8);
                        canInter.Send(buf, 8, (uint)CanUpdateID.E_SendCSM); //解锁
                        Thread.Sleep(10);
                        Array.Copy(sendCSMCode, 8, buf, 0, 8);
                        canInter.Send(buf, 8, (uint)CanUpdateID.E_SendCSM); //解锁
                        Console.WriteLine("解锁命令");
                        Global.SeleepWait();
                    }
                    else
                    {
                        upgraded = -2;
                        Console.WriteLine("进入升级模式失败");
                        failed = true;
                    }
                }

                if (!failed)
                {
                    if (Global.isSendWin)
                    {
                        Global.isSendWin = false;
                        Global.UpdateWorking = Global.UPDATA_TYPE.ERASE_FLASH;
                        canInter.Send(Global.EraseFlashCode, 8, (uint)CanUpdateID.E_EraseFlash); //擦除程序
                        Console.WriteLine("擦除备份区命令");
                        Global.SeleepWait();
                    }
                    else
                    {
                        Console.WriteLine("解锁命令失败");
                        upgraded = -3;
                        failed = true;
                    }
                }

                if (!failed)
                {
                    if (Global.isSendWin)
                    {
                        if (CanWriteDate())
                        {
                            //写数据
                            Global.isSendWin = false;
                            Global.UpdateWorking = Global.UPDATA_TYPE.START_UPDATE;
                            // DefaultSetting picks which start code is sent. It is set by the
                            // radar type selection and flipped by checkBoxiIsDefault_Click.
                            if (Global.DefaultSetting)
                            {
                                canInter.Send(Global.StartUpdateCode, 8, (uint)CanUpdateID.E_StartUpdate); //开始升级
                            }
                            else
                            {
                                canInter.Send(Global.StartUpdateCodeDefault, 8, (uint)CanUpdateID.E_StartUpdate); //开始升级
                            }

                            Global.SeleepWait();
                        }
                        else
                        {
                            upgraded = -5;
                            failed = true;
                        }
                    }
                    else
                    {
                        upgraded = -4;
                        Console.WriteLine("擦除备份区命令失败");
                        failed = true;
                    }
                }

                if (!failed)
                {
                    // isSendWin must be true after the start-update wait before the long
                    // SeleepWait40 wait for the final result begins.
                    if (Global.isSendWin)
                    {
                        Console.WriteLine("等待结果返回！");
                        Global.isSendWin = false;
                        Global.SeleepWait40();
                    }
                    else
                    {
                        upgraded = -7;
                        failed = true;
                    }
                }

                if (!failed)
                {
                    // Here the outcome is only stored. The failure block below skips both 0 and
                    // -16, so the timer reports them.
                    if (Global.isSendWin)
                    {
                        upgraded = 0;
                    }
                    else
                    {
                        Global.UpdateWorking = Global.UPDATA_TYPE.START_UPDATE;
                        upgraded = -16;
                    }
                }

                // After the last wait the timer is not stopped here. timesTimerElapsed sees
                // upgraded = 0 or -16 with START_UPDATE and reports it once.
                if (failed)
                {
                    RadarSDK.UpdateError(upgraded);
                    updateTimer.Stop();
                    detectionTime = 0;
                    upgraded = 1;
                    resetUI();
                }
                // Closed on both success and failure. The exception path skips this call.
                canInter.Close();
            }
            catch (Exception ex1)
            {
                // Exceptions, including those rethrown from CanWriteDate and sendPacket, map to -8
                // and are reported at once.
                upgraded = -8;
                RadarSDK.UpdateError(upgraded);
                updateTimer.Stop();
                detectionTime = 0;
                upgraded = 1;
                resetUI();
                c_ilgLog.Error(ex1.Message);
            }
        }

        /// <summary>
        /// CAN方式发送数据
        /// </summary>
        /// <returns></returns>
        private bool CanWriteDate()
        {
            try
            {
                // Decrypts the file, treats it as Intel HEX text and decodes each line. It then
                // walks the records, sending address frames and data frames and waiting for a
                // reply after each. It returns true at the end-of-file record.
                Console.WriteLine("进入Hex解析！");
                FileStream fileStream = new FileStream(canHexPath, System.IO.FileMode.Open);
                int fileLength = (int)fileStream.Length;
                byte[] readBuf = new byte[fileLength];
                int readLen = fileStream.Read(readBuf, 0, fileLength);

                //数据解密 升级hex解密，rtcp.tgz也是用的这种方式进行加密
                Global.main_rc4_crypt(readBuf, readLen);

                //字符串转换
                string text = Encoding.Default.GetString(readBuf).Replace("\r\n", "|");
                // Lines are split on CRLF only, by way of a '|' placeholder. A line that itself
                // contains '|' would be split into extra pieces.
                string[] lines = text.Split('|');
                fileStream.Close();

                //分包处理  格式转换 HEX 10 1000 00 A500BFFC241C0
                listByteData = new List<byte[]>();
                // The text after the last CRLF is never a record. Stopping at Length - 1 skips it.
                for (int i = 0; i < lines.Length - 1; i++)
                {
                    // The colon is removed before decoding. The record bytes are then [0] data
                    // count, [1] and [2] address high and low, [3] type, then the data. The
                    // trailing checksum byte is decoded but never read.
                    listByteData.Add(StringToHex(lines[i].Replace(":", "")));
                }
                byte[] address = new byte[4];
                for (int i = 0; i < listByteData.Count; i++)
                {
                    byte[] record = listByteData[i];
                    int dataLen = record[0];

                    // The type byte is turned into a two-digit lowercase hex string so that the
                    // switch can match "00" to "05". Other types match no case and are skipped.
                    string type = Convert.ToString(record[3], 16).PadLeft(2, '0');
                    //数据
                    byte[] data = new byte[dataLen];
                    for (int j = 0; j < dataLen; j++)
                    {
                        data[j] = record[j + 4];
                    }
                    // Full address frame: bytes 0 and 1 are the record address low then high,
                    // bytes 2 and 3 are the upper address low then high, and the tail is 0xFF.
                    // Example: upper 0x0001 and record address 0x2000 give 00 20 01 00 FF FF FF
                    // FF.
                    if (isStart)
                    {
                        sendAddressBuf[0] = record[2];
                        sendAddressBuf[1] = record[1];
                        sendAddressBuf[2] = address[1];
                        sendAddressBuf[3] = address[0];
                        sendAddressBuf[4] = 255;
                        sendAddressBuf[5] = 255;
                        sendAddressBuf[6] = 255;
                        sendAddressBuf[7] = 255;
                        // An address frame is sent only if the previous wait ended with isSendWin
                        // true. The false return becomes code -5 in recvCANDataThrad. This is also
                        // where a missed reply to the last data frame of sendPacket is caught.
                        if (Global.isSendWin)
                        {
                            Global.isSendWin = false;
                            Global.UpdateWorking = Global.UPDATA_TYPE.WEITE_ADDRESS;

                            canInter.Send(sendAddressBuf, 8, (uint)CanUpdateID.E_SetAddress);
                            Global.SeleepWait();
                        }
                        else return false;
                    }
                    switch (type)
                    {
                        case "00":

                            if (isStart)
                            {
                                // The data follows the address frame. sendPacket waits after every
                                // eight-byte frame.
                                sendPacket(data, data.Length);

                                isStart = false;
                                address[2] = record[1];
                                address[3] = record[2];
                                // Address bookkeeping after the first data record of a segment.
                                // address[0..1] hold the upper 16 bits from the last type 04 record,
                                // and address[2..3] take this record's 16-bit address. The data byte
                                // count is halved before it is added, so the address moves on by
                                // half the bytes sent. Example: address = 00 01, record address 0x2000,
                                // count 0x10 gives 0x00012000 + 8 = 0x00012008, which is stored
                                // back into address as four bytes.
                                int nextAddress = (address[0] << 24) + (address[1] << 16) + (address[2] << 8) + address[3] + record[0] / 2;
                                address = StringToHex(Convert.ToString(nextAddress, 16).PadLeft(8, '0'));
                            }
                            else
                            {
                                // Combines the stored upper 16 bits (address[0], address[1]) with this
                                // record's own 16-bit address. This value is used only to advance
                                // address after the record is sent.
                                int recordAddress = (address[0] << 24) + (address[1] << 16) + (record[1] << 8) + record[2];
                                // Only the low address bytes change for later records. The upper
                                // bytes set by the segment's first frame stay in place.
                                sendAddressBuf[0] = record[2];
                                sendAddressBuf[1] = record[1];
                                // The address frame and its data are sent only after a good reply
                                // to the previous frame. Otherwise the write stops with false.
                                if (Global.isSendWin)
                                {
                                    Global.isSendWin = false;
                                    Global.UpdateWorking = Global.UPDATA_TYPE.WEITE_ADDRESS;

                                    canInter.Send(sendAddressBuf, 8, (uint)CanUpdateID.E_SetAddress);
                                    Global.SeleepWait();
                                    sendPacket(data, data.Length);
                                }
                                else return false;
                                // Same rule as the first record, but built from recordAddress.
                                // Example: address upper = 00 01, record address 0x2010, count 0x10
                                // gives 0x00012010 + 8 = 0x00012018. PadLeft(8) keeps address at
                                // exactly four bytes, so address[0] and address[1] stay valid for the next
                                // record.
                                address = StringToHex(Convert.ToString(recordAddress + record[0] / 2, 16).PadLeft(8, '0'));
                            }
                            break;
                        case "01":
                            // End-of-file record. isSendWin is set to true and the method returns
                            // at once, so any lines after it are not sent.
                            Console.WriteLine("数据类型(01):用来标识文件结束，放在文件的最后，标识HEX文件的结尾");
                            Global.isSendWin = true;
                            return Global.isSendWin;
                        case "02":
                            Console.WriteLine("数据类型(02):用来标识扩展段地址的记录");
                            break;
                        case "03":
                            Console.WriteLine("数据类型(03):开始段地址记录");
                            break;
                        case "04":
                            // A type 04 record starts a new 64K segment. isStart makes the next
                            // record send a full address frame, and address[0..1] take the two data
                            // bytes of this record as the upper address.
                            isStart = true;
                            address[0] = record[4];
                            address[1] = record[5];
                            Console.WriteLine("数据类型(04):用来标识扩展线性地址的记录");//扩展地址的记录格式与扩展段地址的记录格式相似 0x04H行定义了Flash空间中用于程序存储区的 一个64K页的基地址,这个64K页包含了下两个记录中的数据字段。0x05H行定义了用于32位微处理地址 的执行起始地址,下面四个字节的数值应装入EIP寄存器中
                            break;
                        case "05":
                            Console.WriteLine("数据类型(05):开始线性地址记录");
                            break;
                    }
                }
                // Reached only when the file has no type 01 record. The result is then whatever
                // the last wait left in isSendWin.
                return Global.isSendWin;

            }
            catch (Exception ex)
            {
                // Failures are rethrown as a new Exception with the same message.
                // recvCANDataThrad's catch turns them into code -8.
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// 读原来的hex升级文件
        /// </summary>
        private void GetPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                // The first filter is the default one, so the file type offered first depends on
                // the selected radar type.
                if (comBoxRadarType.Text == "CAR150")
                {
                    dialog.Filter = "Tgz Files(*.tgz)|*.tgz|Hex Files(*.hex)|*.hex|All Files(*.*)|*.*";
                }
                else
                {
                    dialog.Filter = "Hex Files(*.hex)|*.hex|Tgz Files(*.tgz)|*.tgz|All Files(*.*)|*.*";
                }

                // The dialog result is not checked. After a cancel FileName is empty, and
                // readHex_Click then rejects the empty path.
                dialog.ShowDialog();
                txtFilePath.Text = dialog.FileName;
            }
            catch (Exception ex)
            {
                c_ilgLog.Error(ex.Message);
            }
        }

        /// <summary>
        /// 16进制字符串转字节数组
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        private byte[] StringToHex(string hexString)
        {
            try
            {
                // Spaces are removed and each pair of characters becomes one byte. With an odd
                // length the last character is dropped, because Length / 2 rounds down. Example:
                // "1A2" gives { 0x1A }. A non-hex pair throws, and the exception is rethrown as a
                // new Exception with the same message.
                hexString = hexString.Replace(" ", "");
                byte[] returnBytes = new byte[hexString.Length / 2];

                for (int i = 0; i < returnBytes.Length; i++)
                    returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
                return returnBytes;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// 针对字符数组发送交换字节
        /// </summary>
        /// <param name="buf"></param>
        private void ReverseTargetBuf(ref byte[] sendbuf, byte[] buf)
        {
            try
            {
                // Swaps each adjacent byte pair. Example: 01 02 03 04 05 06 07 08 becomes 02 01 04
                // 03 06 05 08 07. Both arrays need at least eight bytes. An error is logged and
                // not passed on.
                sendbuf[0] = buf[1];
                sendbuf[1] = buf[0];
                sendbuf[2] = buf[3];
                sendbuf[3] = buf[2];
                sendbuf[4] = buf[5];
                sendbuf[5] = buf[4];
                sendbuf[6] = buf[7];
                sendbuf[7] = buf[6];

            }
            catch (Exception ex)
            {
                c_ilgLog.Error(ex.Message);
            }
        }

        //数据发送
        private void sendPacket(byte[] buf, int len)
        {
            try
            {
                // Unlike sendPacket150, every eight-byte frame is byte-swapped, sent with the
                // write-data ID and followed by a wait. A short tail is padded with 0xFF from its
                // own end. Example: 5 bytes d0 to d4 become d0 d1 d2 d3 d4 FF FF FF, which is sent
                // as d1 d0 d3 d2 FF d4 FF FF.
                int m = 0;
                int pos = 0;
                byte[] tmpBuf = new byte[structSize];
                byte[] sendBuf1 = new byte[structSize];

                for (m = 0; m < len;)
                {
                    int littlePackLen = len - pos;

                    if (littlePackLen >= 8)
                    {
                        System.Array.Copy(buf, pos, tmpBuf, 0, tmpBuf.Length);
                        m = pos + structSize;
                        pos = m;

                    }
                    else
                    {
                        System.Array.Copy(buf, pos, tmpBuf, 0, littlePackLen);
                        for (int m1 = littlePackLen; m1 < 8; m1++)
                        {
                            tmpBuf[m1] = 255;
                        }
                        m = pos + structSize;
                    }

                    // isSendWin is cleared before each frame, but this loop does not check it.
                    // CanWriteDate checks it before the next address frame.
                    Global.isSendWin = false;
                    Global.UpdateWorking = Global.UPDATA_TYPE.SEND_APP;
                    ReverseTargetBuf(ref sendBuf1, tmpBuf);
                    canInter.Send(sendBuf1, 8, (uint)CanUpdateID.E_WriteData); //发送数据
                    Global.SeleepWait();
                }

            }
            catch (Exception ex)
            {
                c_ilgLog.Error(ex.Message);
                // Rethrown so that the CAN worker's catch reports code -8.
                throw;
            }

        }


        /// <summary>
        /// 选择串口在下拉列表
        /// </summary>
        private void GetCom()
        {
            try
            {
                // The port list is refilled on every radar type change and the first port is
                // preselected.
                combopBoxPort.Items.Clear();
                string[] ss = SerialPort.GetPortNames();

                for (int i = 0; i < ss.Length; i++)
                {
                    combopBoxPort.Items.Add(ss[i]);
                    if (i == 0)

                        combopBoxPort.Text = ss[i];

                }
                // All three tabs are disabled here. comBoxRadarType_SelectionChanged then enables
                // only the ones named in the radar's configuration.
                tabItemCom.IsEnabled = false;
                tabItemCAN.IsEnabled = false;
                tabItemWAN.IsEnabled = false;
            }
            catch (Exception ex)
            {
                c_ilgLog.Error(ex.Message);
            }
        }

        /// <summary>
        /// 设置串口升级的波特率
        /// </summary>
        private void SetRate()
        {
            try
            {
                // Items are appended, not replaced. Window_Loaded calls this once, and 115200 is
                // preselected.
                string[] comrate = { "300", "600", "1200", "2400", "4800", "9600", "14400", "19200", "38400", "57600", "115200" };
                for (int i = 0; i < comrate.Length; i++)
                {
                    comboBoxRate.Items.Add(comrate[i]);
                }
                comboBoxRate.Text = "115200";
            }
            catch (Exception ex)
            {
                c_ilgLog.Error(ex.Message);
            }
        }

        /// <summary>
        /// 串口升级选择原来的升级文件
        /// </summary>
        private void btnGetPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "Hex Files(*.hex)|*.hex|All Files(*.*)|*.*";
                dialog.ShowDialog();

                // Global.HEX_FILE_PATH is deleted each time the dialog closes, even after a
                // cancel.
                if (File.Exists(Global.HEX_FILE_PATH))
                {
                    File.Delete(Global.HEX_FILE_PATH);
                }
                txtComHexPath.Text = dialog.FileName;
            }
            catch (Exception ex)
            {
                c_ilgLog.Error(ex.Message);
            }

        }
        /// <summary>
        /// 执行升级动作
        /// </summary>
        private void btnComUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty path only shows a message. startUpdateUI runs before the fields below
                // are read, so the controls are disabled during parsing.
                if (txtComHexPath.Text != "")
                {
                    startUpdateUI();
                    filePath = txtComHexPath.Text;
                    comName = combopBoxPort.Text;
                    // The custom password text is used only when its box is checked; otherwise
                    // Global.PasswdTxtKey is used.
                    if (checkBoxPassword.IsChecked.Value)
                    {
                        passwdTxt = txtPassworld.Text;
                    }
                    else
                    {
                        passwdTxt = Global.PasswdTxtKey;
                    }

                    // The thread start takes no arguments, so port, password, rate and path are
                    // copied into fields here, on the UI thread, for the worker to read.
                    rate = Global.GetRate(int.Parse(comboBoxRate.Text));
                    hexPath = filePath.ToCharArray();
                    isPassword = checkBoxPassword.IsChecked.Value;
                    Thread thread = new Thread(recvComDataThrad)
                    {
                        IsBackground = true,
                        Priority = ThreadPriority.Highest
                    };
                    thread.Start();
                    updateTimer.Start();
                }
                else
                {
                    MessageBox.Show(StringResource.ErrorPath);
                }
            }
            catch (Exception ex)
            {
                c_ilgLog.Error("COM升级固件失败:" + ex.Message);
            }

        }

        public void recvComDataThrad()
        {
            try
            {
                // The SDK calls take char arrays, so the port name and the password are converted.
                char[] comName1 = comName.ToCharArray();//串口名称转换
                // Dashes are removed from passwdTxt itself. The group count from before the
                // removal must be eight. Example: eight groups of four give 32 characters.
                string[] sArray1 = passwdTxt.Split('-');
                passwdTxt = "";
                foreach (string ss in sArray1)
                {
                    passwdTxt += ss;
                }

                char[] passwdByte = passwdTxt.ToCharArray();
                if (sArray1.Length == 8)
                {
                    // COMB uses the RadarCAR25SDK routine. Any other serial link type uses
                    // RadarSDK.
                    if (radarConnectType == "COMB")
                    {
                        UpdateProcedureCAR25(comName1, passwdByte, rate, hexPath);
                    }
                    else UpdateProcedure(comName1, passwdByte, rate, hexPath);
                }
                else
                {
                    // A wrong group count stops the timer and resets the UI without calling
                    // UpdateError.
                    MessageBox.Show(StringResource.ErrorPassword);
                    updateTimer.Stop();
                    detectionTime = 0;
                    resetUI();
                }
            }
            catch (Exception ex)
            {
                // Code -8 is stored, but the timer reports it only once Global.UpdateWorking is
                // START_UPDATE. Until then it can end only by the 480-tick timeout.
                upgraded = -8;
                c_ilgLog.Error(ex.Message);
            }

        }

        private void UpdateProcedureCAR25(char[] _comName, char[] passwdByte, int rate, char[] hexPath)
        {
            try
            {
                // The whole serial update is one blocking SDK call. Its return value becomes
                // upgraded, and the START_UPDATE stage that follows tells the timer to report it
                // on its next tick.
                Global.UpdateWorking = Global.UPDATA_TYPE.SEND_APP;  // 升级下位机的
                upgraded = RadarCAR25SDK.stm32f3xx_upgrade_file(_comName, rate, passwdByte, hexPath);
                Global.UpdateWorking = Global.UPDATA_TYPE.START_UPDATE;
            }
            catch (Exception ex)
            {
                // START_UPDATE is set on the exception path as well, so that the timer reports -8
                // and resets the UI.
                upgraded = -8;
                Global.UpdateWorking = Global.UPDATA_TYPE.START_UPDATE;
                c_ilgLog.Error(ex.Message);
            }
        }

        private void UpdateProcedure(char[] _comName, char[] passwdByte, int rate, char[] hexPath)
        {
            try
            {
                //设置进入升级模式
                Global.UpdateWorking = Global.UPDATA_TYPE.SEND_APP;
                // Same flow as the other serial routine, but through RadarSDK's online update
                // call.
                upgraded = RadarSDK.upgraded_online_file(_comName, rate, passwdByte, hexPath);

                Global.UpdateWorking = Global.UPDATA_TYPE.START_UPDATE;
            }
            catch (Exception ex)
            {
                upgraded = -8;
                Global.UpdateWorking = Global.UPDATA_TYPE.START_UPDATE;
                c_ilgLog.Error(ex.Message);
            }
        }

        private bool Update(Global.UPDATA_TYPE updateModel, char[] _comName, char[] passwdByte, int rate, char[] hexPath)
        {
            try
            {
                // Runs one SDK stage up to Global.UpdateLoopNumber times, stopping at the first
                // return of 0. The last return code is stored in upgraded. ret starts at 10, so if
                // the loop count is zero, upgraded becomes 10 and the result is false.
                bool flag = false;
                int ret = 10;
                for (int i = 0; i < Global.UpdateLoopNumber; i++) //5次发送最多
                {
                    Console.WriteLine(Global.UpdateWorking + "循环次数" + i);
                    switch (updateModel)
                    {
                        case Global.UPDATA_TYPE.STOP_SAMPLE://停止采样
                            ret = RadarSDK.stop_sample_api(_comName, rate);
                            break;
                        case Global.UPDATA_TYPE.ENTER_UPDATE:
                            ret = RadarSDK.enter_update_api(_comName, rate);//进入升级
                            break;
                        case Global.UPDATA_TYPE.SEND_CSM://解密 和 uart_unlock 使用的相同的方式进行加密处理
                            ret = RadarSDK.send_csm_api(_comName, rate, passwdByte);
                            break;
                        case Global.UPDATA_TYPE.ERASE_FLASH:
                            ret = RadarSDK.erase_flash_api(_comName, rate, 8);
                            break;
                        case Global.UPDATA_TYPE.SEND_APP://跟发送数据
                            ret = RadarSDK.send_app_api(_comName, rate, hexPath);
                            break;
                        case Global.UPDATA_TYPE.START_UPDATE:
                            ret = RadarSDK.start_update_api(_comName, rate);
                            break;
                    }

                    if (ret == 0)
                    {
                        flag = true;
                    }

                    if (flag)
                    {
                        break;
                    }
                }
                upgraded = ret;

                // This checks Global.UpdateWorking, not updateModel. Whenever the shared stage is
                // ENTER_UPDATE, the method returns true even if every try failed.
                if (Global.UpdateWorking == Global.UPDATA_TYPE.ENTER_UPDATE)
                {
                    return true;
                }
                return flag;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        //时间
        private void initTime()
        {
            try
            {
                // The handler is attached only on the first call, so a tick never runs it twice.
                // The timer stays disabled until an update calls Start. With the 1000 ms interval
                // the 480-tick timeout is about eight minutes.
                if (isFirstStart == true)
                {
                    isFirstStart = false;
                    updateTimer.Enabled = false;
                    updateTimer.Interval = 1000;

                    updateTimer.Elapsed += new ElapsedEventHandler(timesTimerElapsed);
                }
            }
            catch (Exception ee)
            {
                c_ilgLog.Error(ee.Message);
            }

        }

        /// <summary>
        /// CAN或串口升级超时时间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timesTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Each tick counts one second and starts a new thread to refresh the progress bar,
                // so the bar update never blocks this handler.
                detectionTime++;
                //开始Ui显示线程
                Thread thread = new Thread(refreshUIThrad)
                {
                    IsBackground = true
                };
                thread.Start();
                // Reports a stored result once. It stops the timer, sets the bar to 60, passes
                // upgraded to RadarSDK.UpdateError, then resets upgraded to 1 so that a later tick
                // cannot report it again.
                if ((upgraded != 1) && Global.UpdateWorking == Global.UPDATA_TYPE.START_UPDATE)
                {
                    updateTimer.Stop();
                    progressBarValue = 60;
                    detectionTime = 0;
                    RadarSDK.UpdateError(upgraded);
                    upgraded = 1;
                    resetUI();

                }

                // Timeout after 480 ticks. The UI is reset and a message is shown, without calling
                // UpdateError. refreshUIThrad can move detectionTime to 57 partway through.
                if (detectionTime > 480)
                {
                    upgraded = 1;
                    updateTimer.Stop();
                    detectionTime = 0;
                    resetUI();
                    MessageBox.Show(StringResource.ErrorFailed);
                }
            }
            catch (Exception ee)
            {
                c_ilgLog.Error(ee.Message);
            }

        }


        /// <summary>
        /// WAN查询雷达
        /// </summary>
        private void searchWANRadarBt_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Created on first use and kept for later searches and updates.
                if (myUdpComm == null)
                {
                    myUdpComm = new UdpComm();
                }
                // The button caption doubles as the search state. Its current localized text
                // decides whether this click starts or stops the search.
                if (searchWANRadarBt.Content.ToString() == StringResource.SearchRadar)
                {
                    wanRadarcomboBox.Items.Clear();
                    searchWANRadarBt.Content = StringResource.StopSearchRadar;
                    myUdpComm.SearchRadarInit(true, true, wanRadarcomboBox);
                }
                else
                {
                    searchWANRadarBt.Content = StringResource.SearchRadar;
                    myUdpComm.StopSerchRadar(false, false);
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }


        /// <summary>
        /// WAN读取文件
        /// </summary>
        private void btnWanGetPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "Tgz Files(*.tgz)|*.tgz|Hex Files(*.hex)|*.hex|All Files(*.*)|*.*";
                dialog.ShowDialog();
                txtWANHexPath.Text = dialog.FileName;
            }
            catch (Exception ex)
            {
                c_ilgLog.Error(ex.Message);
            }
        }

        /// <summary>
        /// WAN升级雷达
        /// </summary>
        private void btnWanUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A radar and a file must both be chosen before anything is opened.
                if (wanRadarcomboBox.Text.Trim().Length == 0)
                {
                    MessageBox.Show(StringResource.ErrorModel);
                    return;
                }
                if (txtWANHexPath.Text.Trim().Length == 0)
                {
                    MessageBox.Show(StringResource.ErrorSelect);
                    return;
                }
                if (myUdpComm == null)
                {
                    myUdpComm = new UdpComm();
                }

                strWANHexPath = txtWANHexPath.Text;
                // The address is the text before the first '|' of the chosen entry, with "8100"
                // passed for both ports. The receive side is created next, before any send, so the
                // replies to the first command can be caught.
                myUdpComm.Open(wanRadarcomboBox.Text.Split('|')[0].Trim(), "8100", "8100");
                myUdpComm.CreateReceiveCommunite();
                startUpdateUI();

                // The update button is disabled here because startUpdateUI leaves it alone.
                // resetUI enables it again.
                btnWanUpdate.IsEnabled = false;
                Thread thread = new Thread(recvWanDataThrad)
                {
                    IsBackground = true,
                    Priority = ThreadPriority.Highest
                };
                thread.Start();
                updateTimer.Start();
            }
            catch (Exception ex)
            {
                // Open or setup failures are reported at once as code -7.
                upgraded = -7;
                RadarSDK.UpdateError(upgraded);
                updateTimer.Stop();
                detectionTime = 0;
                upgraded = 1;
                resetUI();
                c_ilgLog.Error(ex.Message);
            }
        }

        /// <summary>
        /// WAN接收数据线程
        /// </summary>
        private void recvWanDataThrad()
        {
            try
            {
                // Network sequence: a start command that must be answered OK within 10 s, the file
                // data, then the check code and a final wait.
                bool failed = false;
                if (sendStartUpdate())
                {
                    // The check code is sent only after sendUpdateFile returns true, because the
                    // || skips it otherwise. isSendWin is cleared first, so only an OK answer to
                    // the check code sets it.
                    bool fileSent = sendUpdateFile();
                    Global.isSendWin = false;
                    if (!fileSent || !sendCheckCode())
                    {
                        upgraded = -16;
                        failed = true;
                    }
                }
                else
                {
                    MessageBox.Show(StringResource.ErrorTime);
                    Console.WriteLine(" Upgrade timeout. ");
                    upgraded = -16;
                    failed = true;
                }

                if (!failed)
                {
                    // sendCheckCode has already set isSendWin on an OK answer. It must still be
                    // true after this wait for upgraded = 0 and START_UPDATE to be stored.
                    Global.SeleepWait();

                    if (Global.isSendWin)
                    {
                        upgraded = 0;
                        Global.UpdateWorking = Global.UPDATA_TYPE.START_UPDATE;
                    }
                    else
                    {
                        upgraded = -16;
                        failed = true;
                    }
                }

                if (failed)
                {
                    // Failures are reported at once. Success is left for the timer to report.
                    RadarSDK.UpdateError(upgraded);
                    updateTimer.Stop();
                    detectionTime = 0;
                    upgraded = 1;
                    resetUI();
                }
                // Disposed on both outcomes. The exception path only prints the message.
                myUdpComm.Dispose();
            }
            catch (Exception ex1)
            {
                Console.WriteLine(ex1.Message);
            }
        }

        //Wan发送升级命令
        private bool sendStartUpdate()
        {
            // The start packet is formed into myUdpComm.sendBuf, and its length goes into
            // sendLength for SendData.
            rvs_PARAM_UPDATE upPara = new rvs_PARAM_UPDATE(); //1 命令升级数据
            RadarProtocol radarPro = new RadarProtocol();
            upPara.updateFlage = (byte)E_RVS_UPDATE.RVS_START;
            myUdpComm.sendLength = radarPro.rvs_FormRVSUpdatePacket(ref myUdpComm.sendBuf, upPara);

            //发送并监测发送结果 
            try
            {
                myUdpComm.SendData();
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringResource.ErrorException + ex.ToString());
                return false;
            }
            //等待返回升级过程中
            //等待应答,如果超时,则认为升级失败,否则检测返回应答
            //等待10s
            if (G_AllParamter.GetInstace().GetAutoResetEventUpdate().WaitOne(10000))
            {
                // The shared reset event was signalled within 10 s. The answer byte decides the
                // result and is cleared to 0 on both branches, so a later wait does not see the
                // same answer.
                RadarUpdateFlag radarUpdateFlag = G_AllParamter.GetInstace().GetRadarUpdateFlag();
                if (radarUpdateFlag.answer == (byte)E_RVS_UPDATE_RET.RVS_UPDATE_OK)
                {
                    radarUpdateFlag.answer = 0;
                    return true;
                }
                else
                {
                    //错误解决
                    radarUpdateFlag.answer = 0;
                    return false;
                }
            }
            // No signal within 10 s counts as failure.
            return false;

        }

        //发送升级文件
        private bool sendUpdateFile()
        {
            try
            {
                // The whole file is read, decrypted in memory and sent in packets of up to sendLen
                // bytes, each built into myUdpComm.sendBuf.
                rvs_PARAM_UPDATE upPara = new rvs_PARAM_UPDATE(); //2 升级数据
                RadarProtocol radarPro = new RadarProtocol();
                FileStream fileStream = new FileStream(strWANHexPath, System.IO.FileMode.Open);
                int fileLength = (int)fileStream.Length;
                byte[] readBuf = new byte[fileLength];
                int readLen = fileStream.Read(readBuf, 0, fileLength);
                fileStream.Close();

                //数据解密
                Global.main_rc4_crypt(readBuf, readLen);

                int m = 0;
                int pos = 0;
                int littlePackLen = 0;
                byte[] sendBuf1 = new byte[sendLen];
                byte[] sendTmp1 = new byte[sendLen];//临时变量
                //防止粘包

                for (m = 0; m < readLen;)
                {
                    // Example with sendLen 4096: a 10000-byte file goes as 4096, 4096, then a
                    // 1808-byte tail, after which m reaches 12288 and the loop ends.
                    littlePackLen = readLen - pos;
                    // The stage is set on every chunk, and a 2 ms pause separates the chunks.
                    Global.UpdateWorking = Global.UPDATA_TYPE.CAN150_SENDDATA;
                    System.Threading.Thread.Sleep(2);

                    //粘包分包
                    if (littlePackLen >= sendLen)
                    {
                        System.Array.Copy(readBuf, pos, sendBuf1, 0, sendBuf1.Length);
                        m = pos + sendLen;
                        pos = m;
                        upPara.dataLen = (short)sendLen;
                        upPara.data = sendBuf1;
                        upPara.updateFlage = (byte)E_RVS_UPDATE.RVS_SENDDATE;
                        myUdpComm.sendLength = radarPro.rvs_FormRVSUpdatePacket(ref myUdpComm.sendBuf, upPara);

                        //发送并监测发送结果 
                        try
                        {
                            Global.isSendWin = false;
                            // A full chunk is sent up to three times, with a wait after each send,
                            // and sending stops at the first reply that sets isSendWin.
                            for (int j = 0; j < 3; j++)
                            {
                                myUdpComm.SendData(); //发送数据包
                                Global.SeleepWait();
                                if (Global.isSendWin)
                                {
                                    break; //发送成功
                                }
                                if (j == 2 && (Global.isSendWin == false))
                                {
                                    // After three unanswered sends, -16 is stored and the loop
                                    // moves on to the next chunk.
                                    upgraded = -16; //条数后未接收到响应
                                    break;
                                }
                                //发送超过3次,认为升级失败 
                            }

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(StringResource.ErrorException + ex.ToString());
                            return false;
                        }
                    }
                    else
                    {
                        // The tail gets a buffer of its exact size, so the packet's data array
                        // matches dataLen. It is sent once, and its reply is not checked here.
                        sendTmp1 = new byte[littlePackLen];
                        System.Array.Copy(readBuf, pos, sendTmp1, 0, littlePackLen);
                        m = pos + sendLen;


                        upPara.dataLen = (short)littlePackLen;
                        upPara.data = sendTmp1;
                        upPara.updateFlage = (byte)E_RVS_UPDATE.RVS_SENDDATE;
                        myUdpComm.sendLength = radarPro.rvs_FormRVSUpdatePacket(ref myUdpComm.sendBuf, upPara);

                        //发送并监测发送结果 
                        try
                        {
                            Global.isSendWin = false;
                            myUdpComm.SendData(); //发送数据包
                            Global.SeleepWait();

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(StringResource.ErrorException + ex.ToString());
                            return false;
                        }

                    }

                }
                // Returns true whenever no exception occurred. recvWanDataThrad sends the check
                // code only after a true result.
                return true;
            }
            catch (Exception ex1)
            {
                Console.WriteLine(ex1.Message);
                return false;
            }
        }

        //发送校验码
        private bool sendCheckCode()
        {
            byte[] val = new byte[16];
            rvs_PARAM_UPDATE upPara = new rvs_PARAM_UPDATE(); //3 数据校验命令
            RadarProtocol radarPro = new RadarProtocol();
            // GetCheckCode fills val and upPara takes it, but the frame sent is the nine bytes
            // written into sendBuf below. sendLength 9 limits the send to those bytes.
            GetCheckCode(ref val, strWANHexPath);
            upPara.updateFlage = (byte)E_RVS_UPDATE.RVS_SENDCHECKCODE; //数据校验命令
            upPara.dataLen = (short)val.Length;
            upPara.data = val;
            myUdpComm.sendBuf[0] = (byte)RVS_Protocol_Head.RVS_HEARD_0;
            myUdpComm.sendBuf[1] = (byte)RVS_Protocol_Head.RVS_HEARD_1;
            myUdpComm.sendBuf[2] = (byte)RVS_ADDR.RVS_HOST;
            myUdpComm.sendBuf[3] = (byte)RVS_ADDR.RVS_BROADCSAT_ADDR;
            myUdpComm.sendBuf[4] = (byte)RVS_COMMAND.RVS_UPDATECOMMAND;
            myUdpComm.sendBuf[5] = 0x01;
            myUdpComm.sendBuf[6] = 0x00;
            myUdpComm.sendBuf[7] = 0x03;
            myUdpComm.sendBuf[8] = 0xDF;
            myUdpComm.sendLength = 9;
            //发送并监测发送结果 
            try
            {
                myUdpComm.SendData();
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringResource.ErrorException + ex.ToString());
                Console.WriteLine("网络连接异常");
                return false;
            }

            //等待返回升级过程中
            //等待应答,如果超时,则认为升级失败,否则检测返回应答
            //等待10s
            if (G_AllParamter.GetInstace().GetAutoResetEventUpdate().WaitOne(10000))
            {
                // OK sets isSendWin to true. Fail, check error and overtime each show their own
                // message and clear isSendWin. Any other answer returns false and leaves isSendWin
                // as it was.
                bool ret = false;
                RadarUpdateFlag radarUpdateFlag = G_AllParamter.GetInstace().GetRadarUpdateFlag();
                if (radarUpdateFlag.answer == (byte)E_RVS_UPDATE_RET.RVS_UPDATE_OK)
                {
                    Global.isSendWin = true;
                    ret = true;
                }
                else if (radarUpdateFlag.answer == (byte)E_RVS_UPDATE_RET.RVS_UPDATE_FAIL)
                {
                    MessageBox.Show(StringResource.ErrorFailed);
                    Global.isSendWin = false;
                    ret = false;
                }
                else if (radarUpdateFlag.answer == (byte)E_RVS_UPDATE_RET.RVS_UPDATE_CHECKERROR)
                {
                    MessageBox.Show(StringResource.ErrorCode);
                    Global.isSendWin = false;
                    ret = false;
                }
                else if (radarUpdateFlag.answer == (byte)E_RVS_UPDATE_RET.RVS_UPDATE_OVERTIME)
                {
                    MessageBox.Show(StringResource.ErrorTime);
                    Global.isSendWin = false;
                    ret = false;
                }
                radarUpdateFlag.answer = 0;
                return ret;
            }
            // No answer within 10 s returns false, and recvWanDataThrad reports -16.
            return false;


        }

        //校验码
        private static bool GetCheckCode(ref byte[] val, string fileName)
        {
            try
            {
                // The caller's array is replaced by a new nine-byte array with fixed header,
                // address and command bytes. The same bytes that sendCheckCode writes into
                // sendBuf.
                val = new byte[9];
                val[0] = (byte)RVS_Protocol_Head.RVS_HEARD_0;
                val[1] = (byte)RVS_Protocol_Head.RVS_HEARD_1;
                val[2] = (byte)RVS_ADDR.RVS_HOST;
                val[3] = (byte)RVS_ADDR.RVS_BROADCSAT_ADDR;
                val[4] = (byte)RVS_COMMAND.RVS_UPDATECOMMAND;
                val[5] = 0x01;
                val[6] = 0x00;
                val[7] = 0x03;
                val[8] = 0xDF;
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The configuration must load first, because intiUI and Multi both read properties
            // from it.
            ConfigImpl.loadConfig();
            intiUI();
            SetRate();
            Multi();
        }

        public static void Multi()
        {
            // Only the exact strings "true" and "TRUE" select English, and "false" and "FALSE"
            // select Chinese. Any other value, such as "True", leaves the language as it is.
            string Multilanguage = ConfigImpl.getConfigProperties("Multilanguage");
            switch (Multilanguage)
            {
                case "true":
                    GlobalClass.ChangeLanguage("en-us");
                    break;
                case "TRUE":
                    GlobalClass.ChangeLanguage("en-us");
                    break;
                case "false":
                    GlobalClass.ChangeLanguage("zh-cn");
                    break;
                case "FALSE":
                    GlobalClass.ChangeLanguage("zh-cn");
                    break;
            }
        }

        private void intiUI()
        {
            try
            {
                // The radar type list comes from the '|'-separated "RadarType" property.
                labVersion.Content = GetVersion();
                comBoxRadarType.Items.Clear();
                string radarType = ConfigImpl.getConfigProperties("RadarType");
                string[] sArray = radarType.Split('|');
                for (int i = 0; i < sArray.Length; i++)
                {
                    comBoxRadarType.Items.Add(sArray[i]);
                }
                // Centres the window in the primary screen's work area. Example: a width of 1920
                // and a window width of 800 give Left = 560.
                Left = (SystemParameters.MaximizedPrimaryScreenWidth - Width) / 2;//调用此方法获取主屏幕的可用区域
                Top = (SystemParameters.MaximizedPrimaryScreenHeight - Height) / 2;
            }
            catch (Exception ex)
            {
                c_ilgLog.Error(ex.Message);
            }
        }

        private string GetVersion()
        {
            try
            {
                string temVersion = "";
                // The version label is "V" plus the assembly file version. It is empty when the
                // attribute is missing, and "V1.0.0" only when reading it throws.
                object[] attrs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                if (attrs.Length > 0)
                {
                    AssemblyFileVersionAttribute fileAttribute = (AssemblyFileVersionAttribute)attrs[0];
                    temVersion = "V" + fileAttribute.Version;
                }
                return temVersion;
            }
            catch (Exception ex)
            {
                c_ilgLog.Error(ex.ToString());
                return "V1.0.0";

            }
        }

        /// <summary>
        /// UI显示线程
        /// </summary>
        public void refreshUIThrad()
        {
            try
            {
                // Before the START_UPDATE stage, the bar follows detectionTime up to 50, then
                // holds at 50. Once the stage is START_UPDATE, a bar at 50 or below jumps to 57
                // and detectionTime is also set to 57. From there it rises by one per tick and
                // stops at 59. Example: tick 10 shows 10, and the first START_UPDATE tick shows
                // 57.
                if (((detectionTime >= 50) && (Global.UpdateWorking != Global.UPDATA_TYPE.START_UPDATE)))
                {
                    progressBarValue = 50;
                }
                else if ((progressBarValue <= 50) && (Global.UpdateWorking == Global.UPDATA_TYPE.START_UPDATE))
                {
                    progressBarValue = 57;
                    detectionTime = 57;
                }
                else if ((progressBarValue >= 50) && (progressBarValue < 59) && Global.UpdateWorking == Global.UPDATA_TYPE.START_UPDATE)
                {
                    progressBarValue++;
                }
                else if (detectionTime <= 50)
                {
                    progressBarValue = detectionTime;
                }
                // Runs on a thread started by the timer, so the bar is set through the dispatcher.
                // The lambda reads progressBarValue when it runs.
                if (!this.Dispatcher.Thread.Equals(Thread.CurrentThread))
                {
                    progressBar1.Dispatcher.Invoke(new Action(() => { progressBar1.Value = progressBarValue; }));
                }
                else
                {
                    progressBar1.Value = progressBarValue;
                }
            }
            catch (Exception ex)
            {
                c_ilgLog.Error(ex.Message);
            }
        }

        private void resetUI()
        {

            // Called from worker and timer threads as well as the UI thread. Off the UI thread,
            // each control is updated by its own synchronous Invoke.
            if (!this.Dispatcher.Thread.Equals(Thread.CurrentThread))
            {
                progressBar1.Dispatcher.Invoke(new Action(() => { progressBar1.Value = 0; }));
                btnGetPath.Dispatcher.Invoke(new Action(() => { btnGetPath.IsEnabled = true; }));
                combopBoxPort.Dispatcher.Invoke(new Action(() => { combopBoxPort.IsEnabled = true; }));
                comboBoxRate.Dispatcher.Invoke(new Action(() => { comboBoxRate.IsEnabled = true; }));
                btnComUpdate.Dispatcher.Invoke(new Action(() => { btnComUpdate.IsEnabled = true; }));
                txtPassworld.Dispatcher.Invoke(new Action(() => { txtPassworld.IsEnabled = true; }));
                GetPath.Dispatcher.Invoke(new Action(() => { GetPath.IsEnabled = true; }));
                txtFilePath.Dispatcher.Invoke(new Action(() => { txtFilePath.IsEnabled = true; }));
                btnCansUpdate.Dispatcher.Invoke(new Action(() => { btnCansUpdate.IsEnabled = true; }));
                btnWanUpdate.Dispatcher.Invoke(new Action(() => { btnWanUpdate.IsEnabled = true; }));
            }
            else
            {
                // Mirrors startUpdateUI and also enables the network update button, which
                // btnWanUpdate_Click disables on its own.
                progressBar1.Value = 0;
                btnGetPath.IsEnabled = true;
                combopBoxPort.IsEnabled = true;
                comboBoxRate.IsEnabled = true;
                btnComUpdate.IsEnabled = true;
                txtPassworld.IsEnabled = true;
                GetPath.IsEnabled = true;
                txtFilePath.IsEnabled = true;
                btnCansUpdate.IsEnabled = true;
                btnWanUpdate.IsEnabled = true;
            }
        }

        private void startUpdateUI()
        {
            // Called only from click handlers on the UI thread, so the controls are set directly.
            progressBar1.Value = 0;
            btnGetPath.IsEnabled = false;
            combopBoxPort.IsEnabled = false;
            comboBoxRate.IsEnabled = false;
            btnComUpdate.IsEnabled = false;
            txtPassworld.IsEnabled = false;
            GetPath.IsEnabled = false;
            txtFilePath.IsEnabled = false;
            btnCansUpdate.IsEnabled = false;
        }

        private void checkBoxPassword_Click(object sender, RoutedEventArgs e)
        {
            if (checkBoxPassword.IsChecked.Value)
            {
                // Hidden keeps the box's layout space, so the window does not shift when it is
                // toggled.
                txtPassworld.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                txtPassworld.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void checkBoxPassword_Click1(object sender, RoutedEventArgs e)
        {
            if (checkBoxPassword1.IsChecked.Value)
            {
                txtPassworld1.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                txtPassworld1.Visibility = System.Windows.Visibility.Hidden;
            }
        }


        private void comBoxRadarType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string addItem = e.AddedItems[0].ToString();
            // One radar type shows the default-setting box and sets DefaultSetting to true. Every
            // other type hides the box and sets it to false.
            if (addItem == "CAR70")
            {
                Global.DefaultSetting = true;
                checkBoxiIsDefault.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                checkBoxiIsDefault.Visibility = System.Windows.Visibility.Hidden;
                Global.DefaultSetting = false;
            }
            // The configuration entry for the type lists its link types separated by '|', for
            // example "CAN2|COMA".
            string temData = ConfigImpl.getConfigProperties(addItem);
            string[] sArray = temData.Split('|');

            tabControl1.IsEnabled = true;
            //遍历 如果是Com下的一种表明Com方式连接
            GetCom();
            bntTestVersion.Visibility = System.Windows.Visibility.Visible;
            // Each listed link enables and selects its tab, so with several links the last one
            // stays selected. CAN and COM tokens also set radarConnectType. Example: "CAN2|COMA"
            // enables both tabs, selects the serial tab and leaves radarConnectType as "COMA".
            for (int i = 0; i < sArray.Length; i++)
            {
                switch (sArray[i])
                {
                    case "CAN1":
                        Global.working = Global.WORK_MODE.Work_Model_Can;
                        radarConnectType = sArray[i];
                        tabItemCAN.IsEnabled = true;
                        tabItemCAN.IsSelected = true;
                        break;
                    case "CAN2":
                        Global.working = Global.WORK_MODE.Work_Model_Can;
                        radarConnectType = sArray[i];
                        tabItemCAN.IsEnabled = true;
                        tabItemCAN.IsSelected = true;
                        break;
                    case "COMA":
                        Global.working = Global.WORK_MODE.Work_Model_Com;
                        radarConnectType = sArray[i];
                        tabItemCom.IsEnabled = true;
                        tabItemCom.IsSelected = true;
                        break;
                    case "COMB":
                        Global.working = Global.WORK_MODE.Work_Model_Com;
                        radarConnectType = sArray[i];
                        tabItemCom.IsEnabled = true;
                        tabItemCom.IsSelected = true;
                        break;
                    case "WAN":
                        bntTestVersion.Visibility = System.Windows.Visibility.Hidden;
                        Global.working = Global.WORK_MODE.Work_Model_Udp;
                        tabItemWAN.IsEnabled = true;
                        tabItemWAN.IsSelected = true;
                        break;
                }

            }
        }

        //关闭
        private void labExit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Lets the window be dragged by any left-button press on its surface.
                DragMove();
            }
        }

        //软件退出
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The application shuts down only after the user answers Yes.
                if (MessageBox.Show(StringResource.ErrorExit, StringResource.Exit, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                c_ilgLog.Error(ex.Message);
            }

        }

        private void GetRadar_Click(object sender, RoutedEventArgs e)
        {
            // The radar type is read on the UI thread and passed as the thread argument, because
            // the worker must not read controls directly.
            comBoxGetRadarType.Items.Clear();
            var radarType = comBoxRadarType.Text.Trim();

            Thread thread = new Thread(GetRadarID)
            {
                IsBackground = true,
                Priority = ThreadPriority.Highest
            };
            thread.Start(radarType);
        }

        /// <summary>
        /// 获取雷达ID
        /// </summary>
        /// <param name="radarType"></param>
        private void GetRadarID(object radarType)
        {
            try
            {
                // The interface is closed and reopened on every query. A receive thread starts
                // only when the open status is 1, and that thread fills Global.RadarID.
                Global.UpdateWorking = Global.UPDATA_TYPE.GET_DEVICEID;
                Global.RadarID = "";
                if (canInter.IsOpen())
                {
                    canInter.Close();
                }
                canInter.Open();
                if (1 == canInter.m_bOpen) //连接CAN1打开成功
                {
                    TheardRadarRecvdata_CAN = new RadarRecvDataThreadCAN();
                    TheardRadarRecvdata_CAN.InitRadarRecvData(canInter, radarType.ToString());
                    TheardRadarRecvdata_CAN.CreateReceiveCommunite();
                    isCanOpen = true;
                }
                // The code first waits 2 s for IDs that arrive on their own. If none came in, it
                // sends the ID request and waits 2 s more.
                System.Threading.Thread.Sleep(2000);
                if (Global.RadarID == "")
                {
                    canInter.Send(Global.GetDevieID, 8, (uint)CanUpdateID.E_GetDevieID);//获取雷达ID   
                    System.Threading.Thread.Sleep(2000);
                }

                // Global.RadarID holds raw IDs separated by '|'. Each is divided by 16 for
                // display. Example: "48|64" lists 3 and 4, and the last one becomes the shown
                // text.
                var listRadarID = Global.RadarID.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var item in listRadarID)
                {
                    var radarid1 = (int.Parse(item) / 16).ToString();

                    if (!this.Dispatcher.Thread.Equals(Thread.CurrentThread))
                    {
                        comBoxGetRadarType.Dispatcher.Invoke(new Action(() =>
                        {
                            comBoxGetRadarType.Items.Add(radarid1);
                            comBoxGetRadarType.Text = radarid1;
                        }));
                    }
                    else
                    {
                        comBoxGetRadarType.Items.Add(radarid1);
                        comBoxGetRadarType.Text = radarid1;
                    }
                }
                if (!this.Dispatcher.Thread.Equals(Thread.CurrentThread))
                {
                    // The CAN update button is enabled only when at least one ID was found;
                    // otherwise a message is shown.
                    btnCansUpdate.Dispatcher.Invoke(new Action(() =>
                    {
                        if (listRadarID.Length > 0)
                        {
                            btnCansUpdate.IsEnabled = true;//恢复升级
                        }
                        else MessageBox.Show(StringResource.ErrorGet);
                    }));
                }
                else
                {
                    if (listRadarID.Length > 0)
                    {
                        btnCansUpdate.IsEnabled = true;//恢复升级
                    }
                    else MessageBox.Show(StringResource.ErrorGet);
                }

                Global.UpdateWorking = Global.UPDATA_TYPE.STOP_SAMPLE;

            }
            catch (Exception ex)
            {
                c_ilgLog.Error(ex.Message);
            }
        }

        //获取雷达版本号
        private void GetRadarVersion(object radarType)
        {
            // kh and con are filled only on the serial path. The NRA24 serial label uses them.
            int kh = 0;
            int con = 0;
            try
            {
                if (Global.working == Global.WORK_MODE.Work_Model_Can)
                {
                    Global.UpdateWorking = Global.UPDATA_TYPE.GET_DEVICEID;
                    Global.RadarVersion = "";
                    if (canInter.IsOpen())
                    {
                        canInter.Close();
                    }
                    canInter.Open();
                    if (1 == canInter.m_bOpen) //连接CAN1打开成功
                    {
                        TheardRadarRecvdata_CAN = new RadarRecvDataThreadCAN();
                        TheardRadarRecvdata_CAN.InitRadarRecvData(canInter, radarType.ToString());
                        TheardRadarRecvdata_CAN.CreateReceiveCommunite();
                        isCanOpen = true;
                    }
                    // On CAN, the version request goes out after a wait. The reply must reach
                    // Global.RadarVersion within the 2 s sleep below.
                    Global.SeleepWait();
                    canInter.Send(Global.GetVersionCAN, 8, (uint)CanBasicID.E_RadarConfiguration, Global.GetInstace().GetCanDeviceID().canDeviceID);
                }
                else if (Global.working == Global.WORK_MODE.Work_Model_Com)
                {
                    char[] comName1 = comName.ToCharArray();
                    int dWord = RadarSDK.read_user_api(comName1, rate);

                    // The user word is split into its high and low bytes. Example: 513 (0x0201)
                    // gives kh = 2 and con = 1.
                    kh = dWord / 256;//款号
                    con = dWord % 256;//通信方式
                    //描述软件类型
                    int ver = RadarSDK.read_version_api(comName1, rate);
                    // A return of -11 shows a read error, and the version stays empty.
                    if (ver == -11)
                    {
                        MessageBox.Show(StringResource.ErrorRead);
                    }
                    else
                    {
                        // The digits of the returned number are joined with dots. Example: 123
                        // gives "1.2.3".
                        char[] version = ver.ToString().ToCharArray();
                        string Verision = "";
                        for (int i = 0; i < version.Length; i++)
                        {
                            if (i < version.Length - 1)
                            {
                                Verision = Verision + version[i] + ".";
                            }
                            else
                            {
                                Verision = Verision + version[i];
                            }
                        }
                        Global.RadarVersion = Verision;
                    }
                }


                // This 2 s wait follows both paths.
                System.Threading.Thread.Sleep(2000);
                var radarVersion = Global.RadarVersion;

                var temStr = "V_" + radarType.ToString();

                // The minimum version for the type comes from the "V_" property. One value applies
                // to every link. Two values are CAN, then serial and network. Three values are
                // CAN, serial and network. Example: "120|110" on serial gives 110.
                var tempConfite = ConfigImpl.getConfigProperties(temStr);
                //当前的雷达的最小的一个版本
                int intMinRadarVersion = 100;
                var TempRadarVersions = tempConfite.Split('|');
                if (TempRadarVersions.Length > 0)
                {
                    if (TempRadarVersions.Length == 1)
                    {
                        intMinRadarVersion = int.Parse(ConfigImpl.getConfigProperties(temStr).Trim());
                    }
                    else if (TempRadarVersions.Length == 2)
                    {
                        switch (Global.working)
                        {
                            case Global.WORK_MODE.Work_Model_Can:
                                intMinRadarVersion = int.Parse(TempRadarVersions[0]);
                                break;
                            case Global.WORK_MODE.Work_Model_Com:
                                intMinRadarVersion = int.Parse(TempRadarVersions[1]);
                                break;
                            case Global.WORK_MODE.Work_Model_Udp:
                                intMinRadarVersion = int.Parse(TempRadarVersions[1]);
                                break;
                        }
                    }
                    else if (TempRadarVersions.Length == 3)
                    {
                        switch (Global.working)
                        {
                            case Global.WORK_MODE.Work_Model_Can:
                                intMinRadarVersion = int.Parse(TempRadarVersions[0]);
                                break;
                            case Global.WORK_MODE.Work_Model_Com:
                                intMinRadarVersion = int.Parse(TempRadarVersions[1]);
                                break;
                            case Global.WORK_MODE.Work_Model_Udp:
                                intMinRadarVersion = int.Parse(TempRadarVersions[2]);
                                break;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(StringResource.ErrorMin);
                }

                //雷达读出的版本
                int intReadRadarVersion = 100;
                string RadarVersion = Global.RadarVersion;
                string[] RadarVersions = null;
                //获取的版本大于 配置文件的 版本小于1.9 版本无法识别
                if (radarType.Equals("NRA24") && Global.working == Global.WORK_MODE.Work_Model_Can)
                    RadarVersions = RadarVersion.Split('_')[3].Split('.');
                else
                    RadarVersions = RadarVersion.Split('.');
                // Only a three-part version is scored, as the parts times 100, 10 and 1. Example:
                // "1.2.3" scores 123, and "1.10.0" scores 200. Any other form keeps 100.
                if (RadarVersions.Length == 3)
                {
                    intReadRadarVersion = int.Parse(RadarVersions[0]) * 100 + int.Parse(RadarVersions[1]) * 10 + int.Parse(RadarVersions[2]);
                }

                //比较版本与界面显示的雷达的ID号
                //雷达 的类型跟版本

                if (!this.Dispatcher.Thread.Equals(Thread.CurrentThread))
                {
                    // The label is set through the dispatcher. Green means the read version is at
                    // or above the minimum; red adds a warning message. The direct branch below
                    // sets only the label text.
                    lbVersion.Dispatcher.Invoke(new Action(() =>
                    {
                        if (radarType.Equals("NRA24") && Global.working == Global.WORK_MODE.Work_Model_Com)
                        {
                            switch (kh)
                            {
                                case 0:
                                    if (con == 0)
                                    {
                                        lbVersion.Content = "NRA24_SigProcess_UART_" + radarVersion;
                                    }
                                    else if (con == 1)
                                    {
                                        lbVersion.Content = "NRA24_SigProcess_CAN_" + radarVersion;
                                    }
                                    break;
                                case 1:
                                    if (con == 0)
                                    {
                                        lbVersion.Content = "NRA24_SigProcess2FenroLor_UART_" + radarVersion;
                                    }
                                    else if (con == 1)
                                    {
                                        lbVersion.Content = "NRA24_SigProcess2FenroLor_CAN_" + radarVersion;
                                    }
                                    break;
                                case 2:
                                    if (con == 0)
                                    {
                                        lbVersion.Content = "NRA24_SigProcess2GarvaNor_UART_" + radarVersion;
                                    }
                                    else if (con == 1)
                                    {
                                        lbVersion.Content = "NRA24_SigProcess2GarvaNor_CAN_" + radarVersion;
                                    }
                                    break;
                                case 3:
                                    if (con == 0)
                                    {
                                        lbVersion.Content = "NRA24_SigProcess2TorvoVia_UART_" + radarVersion;
                                    }
                                    else if (con == 1)
                                    {
                                        lbVersion.Content = "NRA24_SigProcess2TorvoVia_CAN_" + radarVersion;
                                    }
                                    break;
                                case 4:
                                    if (con == 0)
                                    {
                                        lbVersion.Content = "NRA24_SigProcess2TELRIFEN_UART_" + radarVersion;
                                    }
                                    else if (con == 1)
                                    {
                                        lbVersion.Content = "NRA24_SigProcess2TELRIFEN_CAN_" + radarVersion;
                                    }
                                    break;

                            }

                        }
                        else
                        {
                            lbVersion.Content = radarVersion;
                        }

                        if (intReadRadarVersion >= intMinRadarVersion)
                        {
                            lbVersion.Foreground = new SolidColorBrush(Colors.Green);
                        }
                        else
                        {
                            lbVersion.Foreground = new SolidColorBrush(Colors.Red);
                            MessageBox.Show(StringResource.ErrorTool);
                        }

                    }));
                }
                else
                {
                    if (radarType.Equals("NRA24") && Global.working == Global.WORK_MODE.Work_Model_Com)
                    {
                        switch (kh)
                        {
                            case 0:
                                if (con == 0)
                                {
                                    lbVersion.Content = "NRA24_SigProcess_COM_" + radarVersion;
                                }
                                else if (con == 1)
                                {
                                    lbVersion.Content = "NRA24_SigProcess_CAN_" + radarVersion;
                                }
                                break;
                            case 1:
                                if (con == 0)
                                {
                                    lbVersion.Content = "NRA24_SigProcess2FenroLor_COM_" + radarVersion;
                                }
                                else if (con == 1)
                                {
                                    lbVersion.Content = "NRA24_SigProcess2FenroLor_CAN_" + radarVersion;
                                }
                                break;
                            case 2:
                                if (con == 0)
                                {
                                    lbVersion.Content = "NRA24_SigProcess2GarvaNor_COM_" + radarVersion;
                                }
                                else if (con == 1)
                                {
                                    lbVersion.Content = "NRA24_SigProcess2GarvaNor_CAN_" + radarVersion;
                                }
                                break;
                            case 3:
                                if (con == 0)
                                {
                                    lbVersion.Content = "NRA24_SigProcess2TorvoVia_UART_" + radarVersion;
                                }
                                else if (con == 1)
                                {
                                    lbVersion.Content = "NRA24_SigProcess2TorvoVia_CAN_" + radarVersion;
                                }
                                break;
                            case 4:
                                if (con == 0)
                                {
                                    lbVersion.Content = "NRA24_SigProcess2TELRIFEN_UART_" + radarVersion;
                                }
                                else if (con == 1)
                                {
                                    lbVersion.Content = "NRA24_SigProcess2TELRIFEN_CAN_" + radarVersion;
                                }
                                break;
                        }
                    }
                    else
                    {
                        lbVersion.Content = radarVersion;
                    }
                }

            }
            catch (Exception ex)
            {
                c_ilgLog.Error(ex.Message);
            }
        }

        private void comBoxGetRadarType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                string s = e.AddedItems[0].ToString();
                // The displayed ID becomes the shared CAN device ID. recvCANDataThrad multiplies
                // it by 16 again for its first frames.
                Global.GetInstace().GetCanDeviceID().canDeviceID = uint.Parse(s);
                Console.WriteLine(Global.GetInstace().GetCanDeviceID().canDeviceID);
            }
        }

        private void checkBoxiIsDefault_Click(object sender, RoutedEventArgs e)
        {
            // The logic is inverted: a checked box makes DefaultSetting false, so recvCANDataThrad
            // sends StartUpdateCodeDefault.
            if (checkBoxiIsDefault.IsChecked.Value)
            {
                Global.DefaultSetting = false;
            }
            else
            {
                Global.DefaultSetting = true;
            }
        }

        private void bntTestVersion_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(comBoxRadarType.Text))
            {
                // The rate and port are captured on the UI thread into fields, because
                // GetRadarVersion reads them from its own thread. The rate text must parse as an
                // int.
                rate = Global.GetRate(int.Parse(comboBoxRate.Text));
                comName = combopBoxPort.Text;
                Global.UpdateWorking = Global.UPDATA_TYPE.GET_DEVICEID;
                comBoxGetRadarType.Items.Clear();
                lbVersion.Content = "";
                var radarType = comBoxRadarType.Text.Trim();

                Thread thread = new Thread(GetRadarVersion)
                {
                    IsBackground = true,
                    Priority = ThreadPriority.Highest
                };
                thread.Start(radarType);

            }
            else
            {
                MessageBox.Show(StringResource.ErrorType);
            }
        }

        //点击选中之后调用函数
        private void tabItemCom_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Global.working = Global.WORK_MODE.Work_Model_Com;
        }

        private void tabItemCom_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Global.working = Global.WORK_MODE.Work_Model_Com;
        }

        private void tabControl1_Selected(object sender, SelectionChangedEventArgs e)
        {
            // 当选权有变换的时候触发的事件，根据当前的情况判断是哪种连接方式

            TabItem ti = (TabItem)tabControl1.SelectedItem;
            // The mode comes from the selected tab's literal Chinese caption. A caption that
            // matches none of them leaves Global.working unchanged.
            if (ti.Header.ToString() == "COM方式连接")
            {
                bntTestVersion.Visibility = System.Windows.Visibility.Visible;
                Global.working = Global.WORK_MODE.Work_Model_Com;
            }
            else if (ti.Header.ToString() == "CAN方式连接")
            {
                bntTestVersion.Visibility = System.Windows.Visibility.Visible;
                Global.working = Global.WORK_MODE.Work_Model_Can;
            }
            else if (ti.Header.ToString() == "WAN方式连接")
            {
                bntTestVersion.Visibility = System.Windows.Visibility.Hidden;
                Global.working = Global.WORK_MODE.Work_Model_Udp;
            }
            //读取当前的雷达连接方式   通过XML判断的
            var temRadarType = comBoxRadarType.Text;
            if (temRadarType != "")
            {
                var temData = ConfigImpl.getConfigProperties(temRadarType);
                var sArray = temData.Split('|');
                if (sArray.Length > 0)
                {

                    //XML的雷达双元素同时存在
                    for (int i = 0; i < sArray.Length; i++)
                    {
                        // Every config token containing the mode's text becomes radarConnectType,
                        // so the last match wins. Example: "CAN1|COMB" with the serial tab
                        // selected gives "COMB".
                        switch (Global.working)
                        {
                            case Global.WORK_MODE.Work_Model_Com:
                                if (sArray[i].Contains("COM"))
                                {
                                    radarConnectType = sArray[i];
                                }
                                break;
                            case Global.WORK_MODE.Work_Model_Can:
                                if (sArray[i].Contains("CAN"))
                                {
                                    radarConnectType = sArray[i];
                                }
                                break;
                            case Global.WORK_MODE.Work_Model_Udp:
                                if (sArray[i].Contains("WAN"))
                                {
                                    radarConnectType = sArray[i];
                                }
                                break;
                        }
                    }
                }
            }
        }
    }
}
