/*
 * Checks client rules against the test controller. A reply of the wrong length decodes to
 * defaults, and file errors return their status and error code. A short error array is refused
 * before any packet goes out, and over-long text and job lines are limited.
 */
using System;
using System.Text;
using Xunit;

namespace AlteRex.Tests
{
    public class RuleTests : ControllerTest
    {
        [Fact]
        public void ReplyOfTheWrongLengthLeavesReadDataDefault()
        {
            // Six bytes fall short of the 8-byte status part and ten exceed it; both must decode
            // to default while the status stays Success.
            controller.Data[(CommandCode.Status, 1)] = new byte[] { 1, 0, 0, 0, 2, 0 };
            Assert.Equal(StatusCode.Success, robot.StsSnglR(out var shorter).Status);
            controller.Data[(CommandCode.Status, 1)] = new byte[] { 1, 0, 0, 0, 2, 0, 0, 0, 3, 0 };
            Assert.Equal(StatusCode.Success, robot.StsSnglR(out var longer).Status);
            // Two bytes for an int read leave the value 0, again with Success status.
            controller.Data[(CommandCode.DoubleVar, 1)] = new byte[] { 1, 0 };
            Assert.Equal(StatusCode.Success, robot.NumSnglR(1, out int number).Status);
            Assert.Equal((default(StatusData), default(StatusData), 0), (shorter, longer, number));
        }

        [Fact]
        public void MissingControllerFileGivesItsErrorStatusAndCode()
        {
            var save = new ErrorCode[2];
            var delete = new ErrorCode[2];
            // The controller answers a missing file with status 0x1F and error code 0xE2B3; the
            // client returns the status and puts the code in element 0.
            Assert.Equal((StatusCode)0x1F, robot.SaveFile("NONE.JBI", save));
            Assert.Equal((StatusCode)0x1F, robot.DelFile("NONE.JBI", delete));
            Assert.Equal(((ErrorCode)0xE2B3, (ErrorCode)0xE2B3), (save[0], delete[0]));
            robot.GetLastResult(out _, out var answer, out _, out _, out _);
            // The answer's text form shows the error code together with its description.
            Assert.Contains("\"ErrorCode\": \"0xE2B3, File not found\"", answer.ToString());
        }

        [Fact]
        public void ShortErrorCodeArrayThrowsBeforeAnythingIsSent()
        {
            var list = string.Empty;
            var one = new ErrorCode[1];
            // Each file call needs at least two error slots; a one-slot array throws
            // ArgumentException, and SendPacket 0 shows the check happens before sending.
            Assert.Throws<ArgumentException>(() => robot.SaveFile("A.JBI", one));
            Assert.Throws<ArgumentException>(() => robot.LoadFile("A.JBI", one));
            Assert.Throws<ArgumentException>(() => robot.ListFile("*.JBI", one, ref list));
            Assert.Throws<ArgumentException>(() => robot.DelFile("A.JBI", one));
            Assert.Equal(0, robot.SendPacket);
        }

        [Fact]
        public void LongTextIsCutAndJobLineIsClamped()
        {
            // The 32-character text is cut to its first 16 bytes.
            robot.Str16SnglW(1, "THIS TEXT IS LONGER THAN SIXTEEN");
            Assert.Equal(Encoding.ASCII.GetBytes("THIS TEXT IS LON"), controller.Data[(CommandCode.String16Var, 1)]);
            robot.JobSelect(1, "HIGH", 12345);
            // The line sits after the 32-byte name, at offset 32; 12345 is clamped to 9999 and -5
            // to 0.
            Assert.Equal(9999, BitConverter.ToInt32(controller.Data[(CommandCode.JobSelect, 1)], 32));
            robot.JobSelect(1, "LOW", -5);
            Assert.Equal(0, BitConverter.ToInt32(controller.Data[(CommandCode.JobSelect, 1)], 32));
        }
    }
}
