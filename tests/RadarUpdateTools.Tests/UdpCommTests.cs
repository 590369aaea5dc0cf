/*
 * Runs UdpComm over loopback against a UdpClient in the radar's place. Each test builds a frame in
 * sendBuf, sends it, has the radar read and answer it, and checks where the answer lands. Start
 * and check-code answers go to the update event, and data-chunk answers go to Global.isSendWin.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using PriviNix.RadarUpdateTools.Common;
using PriviNix.RadarUpdateTools.Protocols;
using Xunit;

namespace RadarUpdateTools.Tests
{
    /// <summary>The test plays the radar on 127.0.0.1 and answers each frame that the tool sends.</summary>
    public class UdpCommTests : IDisposable
    {
        /// <summary>
        /// The ports are fixed. xUnit runs this class's tests one after another, and each opens
        /// them after the previous Dispose closed them.
        /// </summary>
        private const int LocalPort = 48100, RadarPort = 48101;
        private readonly UdpClient radar = new UdpClient(new IPEndPoint(IPAddress.Loopback, RadarPort));
        private readonly UdpComm comm = new UdpComm();
        private readonly RadarProtocol protocol = new RadarProtocol();

        public UdpCommTests()
        {
            // A missing frame then fails the test after 5 s instead of hanging it.
            radar.Client.ReceiveTimeout = 5000;
            // The event is shared through G_AllParamter, so a Set left over from another test is
            // cleared first.
            G_AllParamter.GetInstace().GetAutoResetEventUpdate().Reset();
            OpenLink();
        }

        public void Dispose()
        {
            comm.Dispose();
            radar.Close();
        }

        private void OpenLink()
        {
            comm.Open("127.0.0.1", LocalPort.ToString(), RadarPort.ToString());
            comm.CreateReceiveCommunite();
        }

        // Receives the tool's frame and answers it with an RVS answer frame holding one byte.
        private byte[] ReceiveAndAnswer(byte answer)
        {
            IPEndPoint tool = new IPEndPoint(IPAddress.Any, 0);
            byte[] frame = radar.Receive(ref tool);
            byte[] reply = { 0xA5, 0x5A, 0x40, 0x10, (byte)RVS_COMMAND.RVS_ANSWERCOMMAND, 0x01, 0x00, answer, 0 };
            // The checksum is the low byte of the sum of bytes 2 to 7, as in the tool's own
            // frames.
            reply[8] = (byte)reply.Skip(2).Take(6).Sum(b => b);
            radar.Send(reply, reply.Length, tool);
            return frame;
        }

        private byte AnswerAfterEvent()
        {
            // Waits for the receive thread's Set, then clears the stored answer so a later test
            // does not read it.
            Assert.True(G_AllParamter.GetInstace().GetAutoResetEventUpdate().WaitOne(5000));
            byte answer = G_AllParamter.GetInstace().GetRadarUpdateFlag().answer;
            G_AllParamter.GetInstace().GetRadarUpdateFlag().answer = 0;
            return answer;
        }

        [Fact]
        public void StartFrameReachesTheRadarAndItsAnswerSetsTheUpdateEvent()
        {
            comm.sendLength = protocol.rvs_FormRVSUpdatePacket(ref comm.sendBuf, new rvs_PARAM_UPDATE { updateFlage = 1 });
            comm.SendData();

            Assert.Equal(comm.sendBuf.Take(9).ToArray(), ReceiveAndAnswer(0x0F));
            Assert.Equal(0x0F, AnswerAfterEvent());
        }

        [Fact]
        public void DataChunkAnswerSetsSendWinAndNotTheEvent()
        {
            var chunk = new rvs_PARAM_UPDATE { updateFlage = 2, dataLen = 4096, data = new byte[4096] };
            comm.sendLength = protocol.rvs_FormRVSUpdatePacket(ref comm.sendBuf, chunk);
            Global.isSendWin = false;
            comm.SendData();

            Assert.Equal(4105, ReceiveAndAnswer(0x0F).Length);
            Global.SeleepWait();
            Assert.True(Global.isSendWin);
            // The event is expected to stay unset for 200 ms, because data-chunk answers never set
            // it.
            Assert.False(G_AllParamter.GetInstace().GetAutoResetEventUpdate().WaitOne(200));
        }

        [Fact]
        public void AfterDisposeTheLinkReopensAndCheckCodeFailureArrives()
        {
            // Reopening on the same ports checks that Dispose released the socket; the new receive
            // thread reads the new socket.
            comm.Dispose();
            OpenLink();
            // A check-code frame, step 3, written by hand. Like any step other than data, its
            // answer 0xF0 goes to the event.
            byte[] checkCode = { 0xA5, 0x5A, 0x10, 0xFF, 0xCC, 0x01, 0x00, 0x03, 0xDF };
            checkCode.CopyTo(comm.sendBuf, 0);
            comm.sendLength = checkCode.Length;
            comm.SendData();

            Assert.Equal(checkCode, ReceiveAndAnswer(0xF0));
            Assert.Equal(0xF0, AnswerAfterEvent());
        }
    }
}
