/*
 * Tests the CAN receive thread's decoding and CanInterface's Send and Recv framing over the
 * adapter loopback. Each decoding case sets the shared Global state, starts a
 * RadarRecvDataThreadCAN on one CanInterface, and sends the frames a radar would send. It then
 * polls Global until the expected value shows up or five seconds pass.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PriviNix.RadarUpdateTools.Can;
using PriviNix.RadarUpdateTools.Protocols;
using Xunit;

namespace RadarUpdateTools.Tests
{
    /// <summary>
    /// Runs the receive side as GetRadarID and GetRadarVersion join it, over the adapter stand-in
    /// (stubs/controlcan.c), which hands back every frame that is sent: the test sends the radar's frames.
    /// </summary>
    public class CanTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own interface, which
        /// Dispose closes.
        /// </summary>
        private readonly CanInterface canInter = new CanInterface();

        public void Dispose()
        {
            canInter.Close();
        }

        /// <summary>
        /// The Global fields the receiver writes are static and would carry over from an earlier
        /// test, so they are cleared here. Setting m_bOpen marks the channel open without calling
        /// Open.
        /// </summary>
        private void StartReceiver(string radarType, Global.UPDATA_TYPE state)
        {
            Global.UpdateWorking = state;
            Global.RadarID = "";
            Global.RadarVersion = "";
            Global.isSendWin = false;
            canInter.m_bOpen = 1;
            RadarRecvDataThreadCAN receiver = new RadarRecvDataThreadCAN();
            receiver.InitRadarRecvData(canInter, radarType);
            receiver.CreateReceiveCommunite();
        }

        /// <summary>
        /// Pads the data with zeros to a full 8-byte frame; more than 8 bytes makes CopyTo throw.
        /// </summary>
        private void RadarSends(uint id, params byte[] data)
        {
            byte[] frame = new byte[8];
            data.CopyTo(frame, 0);
            Assert.Equal(0, canInter.Send(frame, 8, id));
        }

        /// <summary>
        /// Polls every 10 ms for up to 5 s, then asserts once more so a timeout fails the test.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        [Fact]
        public void StatusFramesGiveEachRadarIdOnce()
        {
            StartReceiver("CAR70", Global.UPDATA_TYPE.GET_DEVICEID);
            RadarSends(0x61A);
            RadarSends(0x61A);
            RadarSends(0x62A);

            // The repeated 0x61A must add nothing. Waiting for "32" means the last frame was
            // handled before the whole list is checked.
            WaitFor(() => Global.RadarID.Contains("32"));
            Assert.Equal("16|32", Global.RadarID);
        }

        [Fact]
        public void Car150StatusFrameCountsOnlyWhenItsNibbleMatches()
        {
            StartReceiver("CAR150", Global.UPDATA_TYPE.GET_DEVICEID);
            // 0x62A with first byte 0x01 is expected not to count. 0x61A with 0x01 and 0x63A with
            // 0x03 give "16|48".
            RadarSends(0x61A, 0x01);
            RadarSends(0x62A, 0x01);
            RadarSends(0x63A, 0x03);

            WaitFor(() => Global.RadarID.Contains("48"));
            Assert.Equal("16|48", Global.RadarID);
        }

        /// <summary>
        /// The same 0x410 reply decodes differently by radar type. CAR70 gives "1.2.3"; NRA24,
        /// whose sixth byte is 1, gives a prefixed name; CAR150 reads the two bytes 0x01 0x23 as
        /// 1.2.3.
        /// </summary>
        [Theory]
        [InlineData("CAR70", new byte[] { 0x82, 1, 2, 3, 0, 0 }, "1.2.3")]
        [InlineData("NRA24", new byte[] { 0x82, 1, 2, 3, 0, 1 }, "NRA24_SigProcess_CAN_1.2.3")]
        [InlineData("CAR150", new byte[] { 0x82, 0x01, 0x23 }, "1.2.3")]
        public void VersionReplyIsDecodedForTheRadarType(string radarType, byte[] reply, string version)
        {
            StartReceiver(radarType, Global.UPDATA_TYPE.GET_DEVICEID);
            RadarSends(0x410, reply);

            WaitFor(() => Global.RadarVersion != "");
            Assert.Equal(version, Global.RadarVersion);
        }

        [Fact]
        public void AcknowledgementsCountOnlyInTheirOwnState()
        {
            StartReceiver("CAR70", Global.UPDATA_TYPE.STOP_SAMPLE);
            // In STOP_SAMPLE, a 0x410 frame starting with 0x83 is the acknowledgement.
            RadarSends(0x410, 0x83);
            WaitFor(() => Global.isSendWin);

            Global.isSendWin = false;
            Global.UpdateWorking = Global.UPDATA_TYPE.SEND_CSM;
            // In SEND_CSM, the acknowledgement is 0x111 with 0x0F.
            RadarSends(0x111, 0x0F);
            WaitFor(() => Global.isSendWin);

            Global.isSendWin = false;
            Global.UpdateWorking = Global.UPDATA_TYPE.ERASE_FLASH;
            RadarSends(0x111, 0x0F);
            // The same 0x111 0x0F must not count in ERASE_FLASH. The test waits for the version
            // reply sent after it, so the false check runs after the receiver has taken the
            // earlier frame.
            RadarSends(0x410, 0x82, 1, 2, 3);
            WaitFor(() => Global.RadarVersion != "");
            Assert.False(Global.isSendWin);
        }

        [Fact]
        public void SendRefusesAClosedChannelAndMoreThanEightBytes()
        {
            // The channel has not been marked open yet, so even a valid 8-byte send is refused.
            // Once it is open, a length over 8 or past the buffer's end is refused as well.
            Assert.Equal(-1, canInter.Send(new byte[8], 8, 0x200));
            canInter.m_bOpen = 1;
            Assert.Equal(-1, canInter.Send(new byte[9], 9, 0x200));
            Assert.Equal(-1, canInter.Send(new byte[2], 3, 0x200));
        }

        [Fact]
        public void ShortFrameGoesOutWithItsOwnLength()
        {
            canInter.m_bOpen = 1;
            byte[] frame = new byte[24];
            Assert.Equal(0, canInter.Send(new byte[] { 0x11, 0x22, 0x33 }, 3, 0x200));
            Assert.Equal(0, canInter.Send(new byte[] { 0x44 }, 1, 0x100, 0x10));

            // Each Recv returns one 24-byte record: the id's bytes low first at offsets 0 and 1,
            // the length at 12, the data from 13, and zero after the data.
            Assert.Equal(24, canInter.Recv(ref frame, 0, frame.Length));
            Assert.Equal(new byte[] { 0x00, 0x02, 3, 0x11, 0x22, 0x33, 0 }, new[] { frame[0], frame[1], frame[12], frame[13], frame[14], frame[15], frame[16] });
            Assert.Equal(24, canInter.Recv(ref frame, 0, frame.Length));
            // With the extra argument 0x10 and id 0x100, the record starts 0x10 0x01, followed by
            // length 1 and data 0x44.
            Assert.Equal(new byte[] { 0x10, 0x01, 1, 0x44, 0 }, new[] { frame[0], frame[1], frame[12], frame[13], frame[14] });
        }
    }
}
