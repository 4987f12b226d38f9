/*
 * Points a client at a port found free by binding and releasing a UDP socket, so nothing answers;
 * the read must report Timeout and leave its out value 0.
 */
using System.Net.Sockets;
using Xunit;

namespace AlteRex.Tests
{
    public class NoAnswerTests
    {
        [Fact]
        public void CommandWithNoControllerListeningGivesTimeout()
        {
            int port;
            using (var free = new UdpClient(0)) { port = ((System.Net.IPEndPoint)free.Client.LocalEndPoint!).Port; }
            var robot = new AlteRex();
            robot.Open("127.0.0.1", port);

            var answer = robot.NumSnglR(1, out int value);

            Assert.Equal(StatusCode.Timeout, answer.Status);
            Assert.Equal(0, value);
            robot.Close();
        }
    }
}
