/*
 * Talks to a radar over UDP. Open binds the local port and fixes the radar's endpoint,
 * CreateReceiveCommunite starts a background thread that reads answer frames, and SendData sends
 * whatever the caller has put into sendBuf and sendLength. Answers pass on through shared state.
 * If the last update frame sent was the RVS_SENDDATE step, the answer sets Global.isSendWin;
 * otherwise it goes into G_AllParamter's update flag and that object's AutoResetEvent is set. The
 * radar search uses a second socket: it broadcasts a frame every second and adds each newly seen
 * radar to a WPF ComboBox.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Controls;
using log4net;
using PriviNix.RadarUpdateTools.Common;
using PriviNix.RadarUpdateTools.Radar;
using RadarUpdateTools;

namespace PriviNix.RadarUpdateTools.Protocols
{
    /// <summary>
    /// UDP link to a radar: the update dialogue on one socket, and the radar search on another.
    /// </summary>
    public class UdpComm
    {
        private const int SEARCHPORT = 8100;

        private ILog c_ilgLog = LogManager.GetLogger(typeof(UdpComm));

        /// <summary>
        /// The caller fills this buffer, for example with rvs_FormRVSUpdatePacket, and sets
        /// sendLength. The tests show it holds a 4096-byte data chunk, whose frame is 4105 bytes.
        /// </summary>
        public byte[] sendBuf = new byte[RadarProtocol.FRAMEMAXLEN];
        public int sendLength = 0;

        private UdpClient udpClient = null;
        private IPEndPoint remotePoint = null;
        private Thread myThreadReceive = null;
        // 最后发送的升级帧的步骤（1 开始，2 数据，3 校验码）
        private byte updateStep = 0;

        // 搜索雷达
        private UdpClient searchClient = null;
        /// <summary>
        /// The search threads check these once per loop pass, so changing them takes effect at a
        /// thread's next pass.
        /// </summary>
        private bool isSearchSend = false;
        private bool isSearchRecv = false;

        /// <summary>
        /// int.Parse throws on a non-numeric port, and UdpClient throws if the local port is
        /// already bound. remotePoint is only where sends go; ReceiveData accepts frames from any
        /// sender.
        /// </summary>
        public void Open(string ip, string localPort, string remotePort)
        {
            remotePoint = new IPEndPoint(IPAddress.Parse(ip), int.Parse(remotePort));
            udpClient = new UdpClient(int.Parse(localPort));
        }

        //创建接收通信方式数据线程
        public void CreateReceiveCommunite()
        {
            // Captures the current socket so the thread keeps reading the socket it started with,
            // even after Dispose and a new Open replace udpClient.
            UdpClient client = udpClient;
            myThreadReceive = new Thread(() => ReceiveData(client));
            myThreadReceive.IsBackground = true;
            myThreadReceive.Start();
        }

        public void SendData()
        {
            // Byte 4 is the command and byte 7 the update step. The step is recorded before
            // sending so the receive thread already knows it when the answer arrives. Non-update
            // frames leave the previous step in place.
            if (sendBuf[4] == (byte)RVS_COMMAND.RVS_UPDATECOMMAND)
            {
                updateStep = sendBuf[7];
            }
            udpClient.Send(sendBuf, sendLength, remotePoint);
        }

        public void Dispose()
        {
            if (udpClient != null)
            {
                udpClient.Close();
            }
            if (myThreadReceive != null)
            {
                // Closing the socket makes the blocked Receive throw, ReceiveFrame returns null,
                // and the thread ends; Join waits up to one second for that.
                myThreadReceive.Join(1000);
            }
        }

        // 接收一帧给定命令字、至少 minLength 字节的帧，返回从帧头开始的数据；套接字关闭时返回 null
        private static byte[] ReceiveFrame(UdpClient client, RVS_COMMAND command, int minLength, ref IPEndPoint point)
        {
            // Loops until a datagram holds a complete frame with the wanted command and at least
            // minLength bytes from its header; other datagrams are dropped without notice. Any
            // exception from Receive ends the loop with null.
            RadarProtocol radarPro = new RadarProtocol();
            while (true)
            {
                byte[] buf;
                try
                {
                    buf = client.Receive(ref point);
                }
                catch (Exception)
                {
                    return null; // 套接字已关闭
                }
                int index = 0;
                if (radarPro.rvs_checkIsCompleteFrame(ref index, buf, buf.Length) == RVS_ERROR.RVS_OK
                    && buf.Length >= index + minLength && buf[index + 4] == (byte)command)
                {
                    // Copies from the header onward, so callers index the frame from 0 whatever
                    // came before it.
                    byte[] frame = new byte[buf.Length - index];
                    Array.Copy(buf, index, frame, 0, frame.Length);
                    return frame;
                }
            }
        }

        // 接收雷达应答
        private void ReceiveData(UdpClient client)
        {
            IPEndPoint point = new IPEndPoint(IPAddress.Any, 0);
            byte[] frame;
            while ((frame = ReceiveFrame(client, RVS_COMMAND.RVS_ANSWERCOMMAND, 8, ref point)) != null)
            {
                byte answer = frame[7];
                // Data-chunk answers only set isSendWin and leave the event unset. Every other
                // answer is stored before Set, so a thread woken by the event reads the new value.
                if (updateStep == (byte)E_RVS_UPDATE.RVS_SENDDATE)
                {
                    Global.isSendWin = (answer == (byte)E_RVS_UPDATE_RET.RVS_UPDATE_OK);
                }
                else
                {
                    G_AllParamter.GetInstace().GetRadarUpdateFlag().answer = answer;
                    G_AllParamter.GetInstace().GetAutoResetEventUpdate().Set();
                }
            }
        }

        public void SearchRadarInit(bool isSend, bool isRecv, ComboBox comboBox)
        {
            isSearchSend = isSend;
            isSearchRecv = isRecv;
            // Port 0 lets the system pick the local port that replies come back to. Both search
            // threads share this socket.
            searchClient = new UdpClient(0);
            searchClient.EnableBroadcast = true;
            UdpClient client = searchClient;

            byte[] searchFrame = new byte[RadarProtocol.FRAMEMAXLEN];
            rvs_FRAME_Context data = new rvs_FRAME_Context();
            data.srcAddr = (byte)RVS_ADDR.RVS_HOST;
            data.dstAddr = (byte)RVS_ADDR.RVS_BROADCSAT_ADDR;
            data.command = (byte)RVS_COMMAND.RVS_BOARDCASTCOMMAND;
            // The frame is built once and reused for every broadcast.
            int len = new RadarProtocol().rvs_FormRVSPacket(ref searchFrame, data, 0);

            Thread sendThread = new Thread(() =>
            {
                while (isSearchSend)
                {
                    try
                    {
                        client.Send(searchFrame, len, new IPEndPoint(IPAddress.Broadcast, SEARCHPORT));
                    }
                    catch (ObjectDisposedException)
                    {
                        // StopSerchRadar closing the socket lands here. Other send errors are
                        // logged and retried after the one-second pause.
                        return; // 搜索已停止
                    }
                    catch (Exception ex)
                    {
                        c_ilgLog.Error("搜索雷达发送失败" + ex.Message);
                    }
                    Thread.Sleep(1000);
                }
            });
            sendThread.IsBackground = true;
            sendThread.Start();

            Thread recvThread = new Thread(() =>
            {
                List<RadarNetInfo> radarList = new List<RadarNetInfo>();
                RadarNetInfoCmp cmp = new RadarNetInfoCmp();
                IPEndPoint point = new IPEndPoint(IPAddress.Any, 0);
                byte[] frame;
                // The flag is only checked between frames, so a blocked Receive ends when the
                // socket closes, not when the flag changes.
                while (isSearchRecv && (frame = ReceiveFrame(client, RVS_COMMAND.RVS_BOARDCASTCOMMAND, 11, ref point)) != null)
                {
                    RadarNetInfo info = new RadarNetInfo(frame, point.Address);
                    // The tests show the comparer matches the same address and answer and ignores
                    // Id, so each radar is listed once per search.
                    if (radarList.Exists(r => cmp.Equals(r, info)))
                    {
                        continue;
                    }
                    radarList.Add(info);
                    // Invoke runs the add on the ComboBox's UI thread and blocks this thread until
                    // it finishes.
                    comboBox.Dispatcher.Invoke(new Action(() =>
                    {
                        comboBox.Items.Add(info.Ip + " | " + info.Version + " | " + info.DeviceType);
                    }));
                }
            });
            recvThread.IsBackground = true;
            recvThread.Start();
        }

        /// <summary>
        /// Sets the flags from the arguments instead of clearing them, then closes the socket;
        /// closing ends both threads even if a flag stays true.
        /// </summary>
        public void StopSerchRadar(bool isSend, bool isRecv)
        {
            isSearchSend = isSend;
            isSearchRecv = isRecv;
            if (searchClient != null)
            {
                searchClient.Close();
            }
        }
    }
}
