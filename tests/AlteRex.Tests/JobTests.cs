/*
 * Drives the client against the in-process test controller. Each test either writes through the
 * client and reads back, or preloads controller.Data or controller.Files with raw bytes and checks
 * the decoding. The controller keys Data by command code and instance and stores whatever body
 * arrives, so checks on Data show exactly which command, instance and bytes were sent. Files
 * travel in 479-byte blocks, so the file tests use texts long enough to need three blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace AlteRex.Tests
{
    /// <summary>
    /// robot and controller come from ControllerTest and are shared by every test here.
    /// </summary>
    public class JobTests : ControllerTest
    {
        private static readonly StatusCode Ok = StatusCode.Success;

        [Fact]
        public void OpenCloseAndOpenAgainReachesTheController()
        {
            // Writes 5 to integer variable 1, then closes, so the next read goes through a
            // separate client built with a null logger.
            Assert.Equal(Ok, robot.NumSnglW(1, 5).Status);
            robot.Close();
            var other = new AlteRex(NullLogger<AlteRex>.Instance);
            other.Open("127.0.0.1", controller.Port);
            // The second client reads the 5 the first wrote, because the controller keeps values
            // in Data whoever sends them.
            Assert.Equal(Ok, other.NumSnglR(1, out int value).Status);
            other.Close();
            // Reopening after Close must work, which the successful write of 6 shows.
            robot.Open("127.0.0.1", controller.Port);
            Assert.Equal(Ok, robot.NumSnglW(1, 6).Status);
            Assert.Equal(5, value);
            // An int from NumSnglW is stored under DoubleVar as its BitConverter bytes.
            Assert.Equal(BitConverter.GetBytes(6), controller.Data[(CommandCode.DoubleVar, 1)]);
        }

        [Fact]
        public void SingleVariablesReadBackWhatWasWritten()
        {
            // Each type uses its own instance, 1 to 6, so no write can overwrite another even
            // where types might share a command code.
            robot.ByteSnglW(1, 200);
            robot.NumSnglW(2, (short)-1234);
            robot.NumSnglW(3, 123456789);
            robot.NumSnglW(4, 1.5f);
            // The strings fill their fields exactly, 16 and 32 characters, so nothing is cut on
            // the way out.
            robot.Str16SnglW(5, "SIXTEEN CHARS 16");
            robot.Str32SnglW(6, "A STRING OF THIRTY-TWO BYTES 32!");
            Assert.Equal(Ok, robot.ByteSnglR(1, out byte b).Status);
            Assert.Equal(Ok, robot.NumSnglR(2, out short s).Status);
            Assert.Equal(Ok, robot.NumSnglR(3, out int i).Status);
            Assert.Equal(Ok, robot.NumSnglR(4, out float f).Status);
            Assert.Equal(Ok, robot.Str16SnglR(5, out string s16).Status);
            Assert.Equal(Ok, robot.Str32SnglR(6, out string s32).Status);
            Assert.Equal((200, -1234, 123456789, 1.5f), (b, s, i, f));
            Assert.Equal(("SIXTEEN CHARS 16", "A STRING OF THIRTY-TWO BYTES 32!"), (s16, s32));
        }

        [Fact]
        public void IOAndRegistersReadBackWhatWasWritten()
        {
            // The IO and register reads ignore status; only the values 0x5A and 4321 are checked.
            Assert.Equal(Ok, robot.IOSnglW(2701, 0x5A).Status);
            Assert.Equal(Ok, robot.RegSnglW(10, 4321).Status);
            robot.IOSnglR(2701, out byte io);
            robot.RegSnglR(10, out short reg);
            Assert.Equal((0x5A, 4321), (io, reg));
        }

        [Fact]
        public void PluralVariablesReadBackWhatWasWritten()
        {
            // Every plural write starts at instance 10 with two entries on a different command, so
            // entries land on 10 and 11 without clashing.
            robot.IOMultW(10, new byte[] { 1, 2 });
            robot.RegMultW(10, new short[] { 3, 4 });
            robot.ByteMultW(10, new byte[] { 5, 6 });
            robot.NumMultW(10, new short[] { 7, 8 });
            robot.NumMultW(10, new[] { 9, 10 });
            robot.NumMultW(10, new[] { 1.25f, 2.5f });
            robot.Str16MultW(10, new[] { "ONE", "TWO" });
            // Only this last write's status is asserted; an earlier failure would show up as wrong
            // values read back.
            Assert.Equal(Ok, robot.Str32MultW(10, new[] { "THREE", "FOUR" }).Status);
            robot.IOMultR(10, 2, out byte[] io);
            robot.RegMultR(10, 2, out short[] reg);
            robot.ByteMultR(10, 2, out byte[] b);
            robot.NumMultR(10, 2, out short[] s);
            robot.NumMultR(10, 2, out int[] i);
            robot.NumMultR(10, 2, out float[] f);
            robot.Str16MultR(10, 2, out string[] s16);
            Assert.Equal(Ok, robot.Str32MultR(10, 2, out string[] s32).Status);
            // io and b are both byte arrays, so one comparison checks both; reg and s are compared
            // the same way as shorts.
            Assert.Equal(new byte[] { 1, 2, 5, 6 }, io.Concat(b));
            Assert.Equal(new short[] { 3, 4, 7, 8 }, reg.Concat(s));
            Assert.Equal(new[] { 9, 10 }, i);
            Assert.Equal(new[] { 1.25f, 2.5f }, f);
            Assert.Equal(new[] { "ONE", "TWO", "THREE", "FOUR" }, s16.Concat(s32));
            // Reading instance 11 singly gives 10, the second entry of the int array written at
            // 10. So plural entry i goes to instance start + i and shares storage with the single
            // command.
            robot.NumSnglR(11, out int single);
            Assert.Equal(10, single);
        }

        [Fact]
        public void PositionVariablesReadBackEveryField()
        {
            var pos = new PosData { Type = 1, Form = 2, Tool = 3, User = 4, ExForm = 5, Axis1 = 6, Axis2 = 7, Axis3 = 8, Axis4 = 9, Axis5 = 10, Axis6 = 11, Axis7 = 12, Axis8 = 13 };
            var coord = new CoordTypeData { Type = 1, Axis1 = 2, Axis2 = 3, Axis3 = 4, Axis4 = 5, Axis5 = 6, Axis6 = 7, Axis7 = 8, Axis8 = 9 };
            // CoordTypeData is a struct, so external is a copy. Setting its Axis8 to -9 leaves
            // coord untouched, tells the two variables apart and also checks a negative value.
            var external = coord;
            external.Axis8 = -9;
            Assert.Equal(Ok, robot.PosSnglW(1, pos).Status);
            Assert.Equal(Ok, robot.BasePosSnglW(2, coord).Status);
            Assert.Equal(Ok, robot.ExternalSnglW(3, external).Status);
            robot.PosSnglR(1, out var pos2);
            robot.BasePosSnglR(2, out var coord2);
            robot.ExternalSnglR(3, out var external2);
            // Tuple equality compares every field of each struct, so any dropped or shifted field
            // fails.
            Assert.Equal((pos, coord, external), (pos2, coord2, external2));
        }

        [Fact]
        public void RobotStateReadsDecodeTheFields()
        {
            // The ints 1 to 8 become 32 bytes in memory order, reused as the axis part of several
            // answers.
            var axes = Enumerable.Range(1, 8).ToArray();
            var data = MemoryMarshal.AsBytes(axes.AsSpan()).ToArray();
            controller.Data[(CommandCode.Status, 1)] = Join(0x0A, 0x40);
            controller.Data[(CommandCode.JobInfo, 1)] = Join(Text("MASTER", 32), 12, 3, 80);
            // Six 4-byte names plus eight zero bytes make the 32-byte data part; the last two
            // names are expected back as empty strings.
            controller.Data[(CommandCode.AxisConfig, 1)] = Join(Text("S", 4), Text("L", 4), Text("U", 4), Text("R", 4), Text("B", 4), Text("T", 4), new byte[8]);
            // Five leading words with Form 4, then the eight axes, give the 52-byte position;
            // Axis1 and Axis8 read 1 and 8.
            controller.Data[(CommandCode.RobotPosition, 1)] = Join(0, 4, 0, 0, 0, data);
            controller.Data[(CommandCode.PositionError, 1)] = data;
            // Reversing the whole array makes the first four bytes 00 00 00 08 (the int 8
            // reversed), which decode little-endian as 0x08000000 for Axis1.
            controller.Data[(CommandCode.Torque, 1)] = data.Reverse().ToArray();
            Assert.Equal(Ok, robot.StsSnglR(out var status).Status);
            Assert.Equal(Ok, robot.JobSnglR(1, out var job).Status);
            Assert.Equal(Ok, robot.AxisSnglR(1, out var axis).Status);
            Assert.Equal(Ok, robot.RobPosSnglR(1, out var pos).Status);
            Assert.Equal(Ok, robot.DevSnglR(1, out var dev).Status);
            Assert.Equal(Ok, robot.TorqSnglR(1, out var torque).Status);
            Assert.Equal((0x0A, 0x40), (status.Data1, status.Data2));
            Assert.Equal(("MASTER", 12, 3, 80), (job.Name, job.Line, job.Step, job.SpeedOverride));
            Assert.Equal(new[] { "S", "L", "U", "R", "B", "T", "", "" }, axis.Names);
            Assert.Equal((4, 1, 8), (pos.Form, pos.Axis1, pos.Axis8));
            Assert.Equal((1, 8), (dev.Axis1, dev.Axis8));
            Assert.Equal(0x08000000, torque.Axis1);
        }

        [Fact]
        public void AlarmsDecodeCodeTimeAndName()
        {
            // Three 4-byte integers plus 16 + 32 text bytes make the full 60-byte alarm.
            var alarm = Join(4100, 2, 1, Text("2026/12/14 10:30", 16), Text("OVERRUN", 32));
            controller.Data[(CommandCode.Alarm, 1)] = alarm;
            // The sub-code answer extends the same 60 bytes by 16 + 96 + 96 to reach 268.
            controller.Data[(CommandCode.AlarmSub, 1)] = Join(alarm, Text("[1]", 16), Text("SUB DATA", 96), Text("REVERSE", 96));
            // The history entry keeps code, data, type and time (28 bytes) but changes the name;
            // storing it at instance 1001 checks the read sends that instance.
            controller.Data[(CommandCode.AlarmHistory, 1001)] = Join(alarm.Take(28).ToArray(), Text("HISTORY", 32));
            // 60 + 208 zero bytes make 268; only code and time are checked for the history
            // sub-code read.
            controller.Data[(CommandCode.AlarmHistorySub, 1001)] = Join(alarm, new byte[208]);
            Assert.Equal(Ok, robot.AlmSnglR(1, out var a).Status);
            Assert.Equal(Ok, robot.AlmSubSnglR(1, out var sub).Status);
            Assert.Equal(Ok, robot.AlmIRSnglR(1001, out var history).Status);
            Assert.Equal(Ok, robot.AlmIRSubSnglR(1001, out var historySub).Status);
            // The 16-byte time text has no seconds, so the expected DateTime has zero seconds.
            var time = new DateTime(2026, 12, 14, 10, 30, 0);
            Assert.Equal((4100, 2, 1, time, "OVERRUN"), (a.Code, a.Data, a.Type, a.Time, a.Name));
            Assert.Equal((4100, time, "OVERRUN"), (sub.Code, sub.Time, sub.Name));
            Assert.Equal(("[1]", "SUB DATA", "REVERSE"), (sub.SubCodeInfo, sub.SubCodeData, sub.SubCodeReverse));
            Assert.Equal(("HISTORY", 4100, time), (history.Name, historySub.Code, historySub.Time));
        }

        [Fact]
        public void TimeAndSystemInformationDecode()
        {
            // Six hour digits allow spans over a day: 123 hours become 5 days 3:45:06.
            controller.Data[(CommandCode.ManagementTime, 1)] = Join(Text("2026/12/01 08:00", 16), Text("000123:45'06", 12));
            // Each text is shorter than its 24-, 16- or 8-byte field, so the padding must be
            // dropped when decoding; the read uses instance 11.
            controller.Data[(CommandCode.SystemInfo, 11)] = Join(Text("DN2.80.00A(JP/US)-00", 24), Text("GP7-A000", 16), Text("7.20", 8));
            Assert.Equal(Ok, robot.TimeSnglR(1, out var time).Status);
            Assert.Equal(Ok, robot.SysInfoSnglR(11, out var info).Status);
            Assert.Equal(new DateTime(2026, 12, 1, 8, 0, 0), time.StartTime);
            Assert.Equal(new TimeSpan(123, 45, 6), time.ElapseTime);
            Assert.Equal(("DN2.80.00A(JP/US)-00", "GP7-A000", "7.20"), (info.SoftwareVersion, info.Model, info.ParameterVersion));
        }

        [Fact]
        public void OperatingCommandsReachTheControllerWithInstanceAndValue()
        {
            // Reads the stored body as one int, the single value the client sent for that command
            // and instance.
            int Stored(CommandCode command, int instance) => BitConverter.ToInt32(controller.Data[(command, instance)]);
            // Alarm reset and error cancel share AlarmReset, told apart by instances 1 and 2.
            Assert.Equal(Ok, robot.AlmReset().Status);
            Assert.Equal(1, Stored(CommandCode.AlarmReset, 1));
            robot.ErrorCancel();
            Assert.Equal(1, Stored(CommandCode.AlarmReset, 2));
            robot.HoldSwitch(true);
            robot.ServoSwitch(false);
            robot.HLockSwitch(true);
            // Hold, servo and HLock switches use HoldServo instances 1, 2 and 3; on is sent as 1
            // and off as 2, as ServoSwitch(false) and the later HoldSwitch(false) show.
            Assert.Equal((1, 2, 1), (Stored(CommandCode.HoldServo, 1), Stored(CommandCode.HoldServo, 2), Stored(CommandCode.HoldServo, 3)));
            robot.HoldSwitch(false);
            Assert.Equal(2, Stored(CommandCode.HoldServo, 1));
            robot.Cycle2Step();
            // All three cycle modes go to CycleMode instance 2, as 1, 2 and 3 in step, cycle,
            // continuous order.
            Assert.Equal(1, Stored(CommandCode.CycleMode, 2));
            robot.Cycle2Cycle();
            Assert.Equal(2, Stored(CommandCode.CycleMode, 2));
            robot.Cycle2Cont();
            Assert.Equal(3, Stored(CommandCode.CycleMode, 2));
            Assert.Equal(Ok, robot.Display("WELDING").Status);
            // The display text goes out as a 32-byte field.
            Assert.Equal(Text("WELDING", 32), controller.Data[(CommandCode.Display, 1)]);
        }

        [Fact]
        public void JobSelectStoresNameAndLineAndJobStartItsOne()
        {
            Assert.Equal(Ok, robot.JobSelect(1, "MASTER", 25).Status);
            Assert.Equal(Ok, robot.JobStart().Status);
            // JobSelect sends the 32-byte name followed by the line as an int (36 bytes), and
            // JobStart sends the int 1.
            Assert.Equal(Join(Text("MASTER", 32), 25), controller.Data[(CommandCode.JobSelect, 1)]);
            Assert.Equal(BitConverter.GetBytes(1), controller.Data[(CommandCode.JobStart, 1)]);
        }

        [Fact]
        public void MotionSendsEveryFieldOfItsStruct()
        {
            // Numbers the public fields 1, 2, 3 and on; the value is boxed first because SetValue
            // on an unboxed struct would change only a temporary copy.
            T Numbered<T>() where T : struct
            {
                object boxed = default(T);
                var n = 1;
                foreach (var field in typeof(T).GetFields()) field.SetValue(boxed, n++);
                return (T)boxed;
            }
            Assert.Equal(Ok, robot.MoveCoord(2, Numbered<CoordMove>()).Status);
            Assert.Equal(Ok, robot.MovePulse(1, Numbered<PulseMove>()).Status);
            // The stored bytes cast back to ints must be 1 to 26 and 1 to 22, so every field is
            // sent, in layout order, with nothing added; MoveCoord here writes MoveCartesian
            // instance 2.
            Assert.Equal(Enumerable.Range(1, 26), MemoryMarshal.Cast<byte, int>(controller.Data[(CommandCode.MoveCartesian, 2)]).ToArray());
            Assert.Equal(Enumerable.Range(1, 22), MemoryMarshal.Cast<byte, int>(controller.Data[(CommandCode.MovePulse, 1)]).ToArray());
        }

        [Fact]
        public void LoadFileOfSeveralBlocksLeavesTheSameText()
        {
            // 60 lines of 22 characters plus two characters above 0x7F make 1322, more than two
            // 479-byte blocks, so the upload needs three blocks and the high characters check the
            // bytes pass unchanged.
            var text = string.Concat(Enumerable.Range(0, 60).Select(i => $"MOVJ C{i:D5} VJ=50.00\r\n")) + "\u00e9\u00ff";
            File.WriteAllBytes("LOAD.JBI", Encoding.Latin1.GetBytes(text));
            Assert.True(text.Length > 2 * 479);
            Assert.Equal(Ok, robot.LoadFile("LOAD.JBI", new ErrorCode[2]));
            // The controller joins the blocks and reads them as Latin-1, so equality means every
            // byte arrived in order.
            Assert.Equal(text, controller.Files["LOAD.JBI"]);
        }

        [Fact]
        public void SaveFileOfSeveralBlocksWritesTheSameText()
        {
            // 60 lines of 21 characters, 1260 in all, come back in blocks of 479, 479 and 302.
            var text = string.Concat(Enumerable.Range(0, 60).Select(i => $"MOVL C{i:D5} V=100.0\r\n"));
            controller.Files["SAVE.JBI"] = text;
            // SaveFileBk fetches this controller path and writes it locally as CMOS.BIN; bytes
            // 0x80 and 0xFF check that binary content survives.
            controller.Files["/SPDRV/CMOSBK.BIN"] = "CMOS\u0080\u00ffBACKUP";
            Assert.Equal(Ok, robot.SaveFile("SAVE.JBI", new ErrorCode[2]));
            Assert.Equal(Ok, robot.SaveFileBk(new ErrorCode[2]));
            Assert.Equal(text, File.ReadAllText("SAVE.JBI"));
            Assert.Equal(Encoding.Latin1.GetBytes("CMOS\u0080\u00ffBACKUP"), File.ReadAllBytes("CMOS.BIN"));
        }

        [Fact]
        public void ListFileListsMatchingNamesAndDelFileRemoves()
        {
            // C.DAT does not match *.JBI, and B is stored before A so that sorting is visible in
            // the answer.
            foreach (var name in new[] { "B.JBI", "A.JBI", "C.DAT" }) controller.Files[name] = "NOP";
            // list starts non-empty to show ListFile replaces it rather than appending.
            var list = "old";
            Assert.Equal(Ok, robot.ListFile("*.JBI", new ErrorCode[2], ref list));
            Assert.Equal("A.JBI\r\nB.JBI\r\n", list);
            Assert.Equal(Ok, robot.DelFile("A.JBI", new ErrorCode[2]));
            Assert.Equal(new[] { "B.JBI", "C.DAT" }, controller.Files.Keys.Order());
        }

        [Fact]
        public void ResultsAndCountersDescribeTheLastCommand()
        {
            // One write of 7 to instance 3, so every result and counter below describes just this
            // exchange.
            var answer = robot.NumSnglW(3, 7);
            robot.GetLastResult(out var request, out var last, out var request_data, out var answer_data, out var time);
            // The first request of this client carries id 1.
            Assert.Equal((CommandCode.DoubleVar, 3, (byte)1), (request.CommandNo, request.Instance, robot.Req_Id));
            // The request is the 32-byte header plus a 4-byte int (36 bytes); the answer has no
            // data part (32 bytes).
            Assert.Equal((36, 32, answer.req_id), (request_data.Length, answer_data.Length, last.req_id));
            Assert.True(time >= TimeSpan.Zero);
            Assert.Equal(Ok, robot.GetResult(CommandCode.DoubleVar).Status);
            // Torque was never sent, so its result reports Timeout rather than the last status.
            Assert.Equal(StatusCode.Timeout, robot.GetResult(CommandCode.Torque).Status);
            Assert.Equal((1L, 1L, 36L, 32L), (robot.SendPacket, robot.RecvPacket, robot.SendByte, robot.RecvByte));
            Assert.Contains("\"Status\": \"0x00, Success\"", answer.ToString());
        }
    }
}
