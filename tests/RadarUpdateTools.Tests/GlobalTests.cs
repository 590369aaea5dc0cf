/*
 * Tests Global helpers. main_rc4_crypt works in place, and running it twice restores the input;
 * GetRate and GetSendCode are checked on sample inputs.
 */
using Xunit;

namespace RadarUpdateTools.Tests
{
    public class GlobalTests
    {
        [Fact]
        public void Rc4CryptIsItsOwnInverse()
        {
            byte[] plain = System.Text.Encoding.ASCII.GetBytes(":10010000214601360121470136007EFE09D2190140\r\n");
            byte[] data = (byte[])plain.Clone();

            Global.main_rc4_crypt(data, data.Length);
            Assert.NotEqual(plain, data);
            Global.main_rc4_crypt(data, data.Length);
            Assert.Equal(plain, data);
        }

        [Fact]
        public void RateAndSendCodeMapTheirInputs()
        {
            Assert.Equal(5, Global.GetRate(9600));
            // A rate of 12345 is expected to give 10.
            Assert.Equal(10, Global.GetRate(12345));
            Assert.Equal(0x53, Global.GetSendCode(5));
            Assert.Equal(0x03, Global.GetSendCode(9));
        }
    }
}
