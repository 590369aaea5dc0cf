/*
 * Tests RadarProtocol's frame builders byte by byte, along with their error codes. It covers the
 * update start frame, a data chunk, the heartbeat, a two-target frame, rejects for bad input, and
 * finding a header in received bytes.
 */
using System.Linq;
using PriviNix.RadarUpdateTools.Common;
using Xunit;

namespace RadarUpdateTools.Tests
{
    public class RadarProtocolTests
    {
        private readonly RadarProtocol protocol = new RadarProtocol();

        [Fact]
        public void UpdateStartFrameIsBuiltByteForByte()
        {
            byte[] buf = new byte[RadarProtocol.FRAMEMAXLEN];
            int len = protocol.rvs_FormRVSUpdatePacket(ref buf, new rvs_PARAM_UPDATE { updateFlage = 1 });

            // A start frame is 9 bytes. The tenth byte staying 0 shows nothing is written past the
            // returned length.
            Assert.Equal(9, len);
            Assert.Equal(new byte[] { 0xA5, 0x5A, 0x10, 0xFF, 0xCC, 0x01, 0x00, 0x01, 0xDD, 0x00 }, buf.Take(10).ToArray());
        }

        [Fact]
        public void UpdateDataChunkFitsTheFrameBufferAndBadInputGivesMinus8()
        {
            byte[] buf = new byte[RadarProtocol.FRAMEMAXLEN];
            var chunk = new rvs_PARAM_UPDATE { updateFlage = 2, dataLen = 4096, data = new byte[4096] };
            // A 4096-byte chunk gives 4105 bytes. Bytes 5 and 6 hold the length low byte first,
            // 0x1001 = 4097, which is the data plus the step byte, and byte 7 is step 2.
            Assert.Equal(4105, protocol.rvs_FormRVSUpdatePacket(ref buf, chunk));
            Assert.Equal(new byte[] { 0x01, 0x10, 0x02 }, new[] { buf[5], buf[6], buf[7] });

            var empty = new rvs_PARAM_UPDATE { updateFlage = 2, dataLen = 0, data = new byte[0] };
            // An empty chunk gives -8, and so does a buffer too small for even a start frame.
            Assert.Equal(-8, protocol.rvs_FormRVSUpdatePacket(ref buf, empty));
            byte[] small = new byte[8];
            Assert.Equal(-8, protocol.rvs_FormRVSUpdatePacket(ref small, new rvs_PARAM_UPDATE { updateFlage = 1 }));
        }

        [Fact]
        public void CommandFrameCarriesItsParameterAndRejectsBadRequests()
        {
            byte[] buf = new byte[RadarProtocol.FRAMEMAXLEN];
            Assert.Equal(9, protocol.rvs_FormHeartSetPacket(ref buf));
            // The last byte is the low byte of the sum of bytes 2 to 7:
            // 0x10+0xFF+0x09+0x01+0x00+0x05 = 0x11E, giving 0x1E.
            Assert.Equal(new byte[] { 0xA5, 0x5A, 0x10, 0xFF, 0x09, 0x01, 0x00, 0x05, 0x1E }, buf.Take(9).ToArray());

            var noParam = new rvs_FRAME_Context { command = (byte)RVS_COMMAND.RVS_HEARTSETCOMMAND, paramLen = 1 };
            // A command that needs a parameter but has none gives -8; a command the builder does
            // not form gives -6.
            Assert.Equal(-8, protocol.rvs_FormRVSPacket(ref buf, noParam, 0));
            var unsupported = new rvs_FRAME_Context { command = (byte)RVS_COMMAND.RVS_ANSWERCOMMAND };
            Assert.Equal(-6, protocol.rvs_FormRVSPacket(ref buf, unsupported, 0));
        }

        [Fact]
        public void TargetFrameCarriesEveryTargetAndAShortListGivesMinus8()
        {
            byte[] buf = new byte[RadarProtocol.FRAMEMAXLEN];
            var target = new rvs_TARGET_INFO { targetId = 7, targetLen = 3, EN = new rvs_PARAM_BASIC { low_8 = 9 } };
            var frame = new rvs_FRAME_Context
            {
                command = (byte)RVS_COMMAND.RVS_TARGETSENDCOMMAND,
                paramLen = 49,
                param = new rvs_PARAM_TARGET { targetNum = 2, targetInfo = new[] { target, target } }
            };
            // paramLen 49 is the count byte plus 24 bytes per target. The first target spans bytes
            // 8 to 31 and ends with EN's 9, the second spans 32 to 55, and byte 56 is the
            // checksum, making 57.
            Assert.Equal(57, protocol.rvs_FormRVSPacket(ref buf, frame, 0));
            Assert.Equal(new byte[] { 0xA8, 49, 0, 2, 7, 3 }, buf.Skip(4).Take(6).ToArray());
            Assert.Equal(new byte[] { 9, 7, 3 }, buf.Skip(31).Take(3).ToArray());
            Assert.Equal(9, buf[55]);
            Assert.Equal(protocol.rvs_getChecksum(buf.Take(56).ToList()), buf[56]);

            frame.param = new rvs_PARAM_TARGET { targetNum = 2, targetInfo = new[] { target } };
            // A targetNum larger than the array gives -8.
            Assert.Equal(-8, protocol.rvs_FormRVSPacket(ref buf, frame, 0));
        }

        [Fact]
        public void CompleteFrameCheckFindsTheHeader()
        {
            int index = -1;
            byte[] frame = { 0x00, 0x11, 0xA5, 0x5A, 0x40, 0x10 };
            Assert.Equal(RVS_ERROR.RVS_OK, protocol.rvs_checkIsCompleteFrame(ref index, frame, frame.Length));
            // The header A5 5A is found at offset 2, after leading bytes. When its two bytes are
            // split apart, it is not found.
            Assert.Equal(2, index);
            Assert.Equal(RVS_ERROR.RVS_ERR_OTHER, protocol.rvs_checkIsCompleteFrame(ref index, new byte[] { 0xA5, 0x00, 0x5A }, 3));
        }
    }
}
