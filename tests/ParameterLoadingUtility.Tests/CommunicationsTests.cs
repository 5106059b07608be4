using System;
using System.IO;
using ParameterLoadingUtility.Communications;
using Peak.Can.Basic;
using Xunit;

namespace ParameterLoadingUtility.Tests
{
    public class CommunicationsTests
    {
        [Fact]
        public void QueryReadsBackWhatACommandStoredWithTheReplyFields()
        {
            // Each run points the PCAN memory file at a fresh temp file, so values stored by
            // earlier runs can't answer this query.
            var memory = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("PCAN_STANDIN_MEMORY", memory);
            var sscp = SscpManager.Instance;
            Assert.Equal(TPCANStatus.PCAN_ERROR_OK, sscp.InitializePcan());

            Assert.True(sscp.SendSscpCommand(0x05, 0x03, 0x04, 0x07, new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, 4));
            Assert.True(sscp.SendSscpQuery(0x05, 0x03, 0x04, 0x07));

            var buffer = new byte[ControllerSscpSww.RXDBLEN];
            sscp.GetQueryReplyPacket(out byte pknum, out byte chnum, out byte elnum, out byte addr, buffer, out byte len);
            // The reply carries the packet, channel, element and address of the query, and the
            // length the command stored.
            Assert.Equal(new byte[] { 0x05, 0x03, 0x04, 0x07, 4 }, new[] { pknum, chnum, elnum, addr, len });
            // The fifth byte stays 0, so only len bytes of the reply reach the buffer.
            Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF, 0 }, new ArraySegment<byte>(buffer, 0, 5));
            File.Delete(memory);
        }
    }
}
