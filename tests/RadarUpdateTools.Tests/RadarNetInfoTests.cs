/*
 * Tests that RadarNetInfo parses a search answer and that RadarNetInfoCmp treats answers from one
 * address as the same radar.
 */
using System.Linq;
using System.Net;
using PriviNix.RadarUpdateTools;
using PriviNix.RadarUpdateTools.Radar;
using Xunit;

namespace RadarUpdateTools.Tests
{
    public class RadarNetInfoTests
    {
        private static readonly byte[] SearchAnswer =
            { 0xA5, 0x5A, 0x40, 0x10, 0xFF, 0x0A, 0x00, 0x12, 0x03, 0x05, 0x07, 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E, 0x00 };

        [Fact]
        public void SearchAnswerGivesVersionTypeInfoAndMac()
        {
            var info = new RadarNetInfo(SearchAnswer, IPAddress.Loopback);

            Assert.Equal("1.2.3", info.Version);
            Assert.Equal(5, info.DeviceType);
            Assert.Equal("7", info.OtherInfo);
            Assert.Equal("00-1a-2b-3c-4d-5e", info.Mac);
            // Cut to 11 bytes, the answer has no MAC, and Mac reads as zeros in a different
            // format.
            Assert.Equal("0-0-0-0-0-0", new RadarNetInfo(SearchAnswer.Take(11).ToArray(), IPAddress.Loopback).Mac);
        }

        [Fact]
        public void TwoAnswersFromOneRadarAreTheSameRadar()
        {
            var cmp = new RadarNetInfoCmp();
            var first = new RadarNetInfo(SearchAnswer, IPAddress.Loopback);
            // Same bytes and address but a different Id still match, so Id plays no part in
            // equality or the hash.
            var again = new RadarNetInfo((byte[])SearchAnswer.Clone(), IPAddress.Parse("127.0.0.1")) { Id = 3 };
            var other = new RadarNetInfo(SearchAnswer, IPAddress.Parse("127.0.0.2"));

            Assert.True(cmp.Equals(first, again));
            Assert.Equal(cmp.GetHashCode(first), cmp.GetHashCode(again));
            Assert.False(cmp.Equals(first, other));
            // Distinct with the comparer keeps first and other and drops again.
            Assert.Equal(2, new[] { first, again, other }.Distinct(cmp).Count());
        }
    }
}
