/*
 * Exercises the communication layer directly, without the main window. It covers SscpManager's
 * command and query against the PCAN memory file, and CanManager's receive buffer when replies
 * outgrow it. Each test points PCAN_STANDIN_MEMORY at its own temporary file before initializing
 * PCAN, and deletes that file at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
            var memory = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("PCAN_STANDIN_MEMORY", memory);
            var sscp = SscpManager.Instance;
            Assert.Equal(TPCANStatus.PCAN_ERROR_OK, sscp.InitializePcan());

            // The command stores four bytes under the key 5, 3, 4, 7, and the query to the same
            // key reads them back.
            Assert.True(sscp.SendSscpCommand(0x05, 0x03, 0x04, 0x07, new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, 4));
            Assert.True(sscp.SendSscpQuery(0x05, 0x03, 0x04, 0x07));

            var buffer = new byte[ControllerSscpSww.RXDBLEN];
            sscp.GetQueryReplyPacket(out byte pknum, out byte chnum, out byte elnum, out byte addr, buffer, out byte len);
            Assert.Equal(new byte[] { 0x05, 0x03, 0x04, 0x07, 4 }, new[] { pknum, chnum, elnum, addr, len });
            // The fifth byte stays 0, because the reply fills only len bytes of the buffer.
            Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF, 0 }, new ArraySegment<byte>(buffer, 0, 5));
            File.Delete(memory);
        }

        [Fact]
        public void RepliesBeyondTheReceiveBufferWaitInTheDriverUntilThereIsRoom()
        {
            var memory = Path.GetTempFileName();
            File.WriteAllText(memory, "01 02 03 04: " + string.Join(" ", Enumerable.Repeat("AB", 255)));
            Environment.SetEnvironmentVariable("PCAN_STANDIN_MEMORY", memory);
            var can = new CanManager();
            Assert.Equal(TPCANStatus.PCAN_ERROR_OK, can.InitializePcan());

            // Eight queries, whose 265-byte replies together outgrow the 2048-byte buffer.
            var query = new byte[] { 0x00, 0x16, 0x01, 0x04, 0x41, 0x02, 0x03, 0x00, 0x00, 0x00 };
            // Each reply carries the 255 stored bytes plus 10 more, so eight replies come to 2120
            // bytes.
            for (var i = 0; i < 8; i++)
            {
                Assert.Equal(TPCANStatus.PCAN_ERROR_OK, can.SendData(0xF00000, query, 10));
            }

            var received = new List<byte>();
            // Reading bytes out makes room, so the held-back replies move into the buffer until
            // GetCount reaches 0.
            while (can.GetCount() > 0)
            {
                received.Add(can.GetByte());
            }

            // All eight replies arrive whole, and none is dropped while the buffer is full.
            Assert.Equal(8 * 265, received.Count);
            var reply = received.Take(265).ToArray();
            Assert.Equal(new byte[] { 0x16, 0x01, 0x00, 0x04, 0x41, 0x02, 0x03, 0xFF, 0xAB }, reply.Take(9));
            for (var i = 1; i < 8; i++)
            {
                // Each later reply matches the first, byte for byte.
                Assert.Equal(reply, received.Skip(265 * i).Take(265));
            }

            File.Delete(memory);
        }
    }
}
