// Stand-in for the robot controller: no real controller. It answers AlteRex's UDP commands on
// 127.0.0.1 from what it was sent and what a caller preloads in Data and Files.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace AlteRex.Stubs
{
    public sealed class Controller : IDisposable
    {
        private const int BlockSize = 479;
        private const uint LastBlock = 0x80000000;

        // The data part of each single command, by its size in bytes.
        private static readonly Dictionary<CommandCode, int> Sizes = new()
        {
            { CommandCode.Alarm, 60 }, { CommandCode.AlarmHistory, 60 }, { CommandCode.AlarmSub, 268 }, { CommandCode.AlarmHistorySub, 268 },
            { CommandCode.Status, 8 }, { CommandCode.JobInfo, 44 }, { CommandCode.AxisConfig, 32 }, { CommandCode.RobotPosition, 52 },
            { CommandCode.PositionError, 32 }, { CommandCode.Torque, 32 }, { CommandCode.ManagementTime, 28 }, { CommandCode.SystemInfo, 48 },
            { CommandCode.IO, 1 }, { CommandCode.ByteVar, 1 }, { CommandCode.Register, 2 }, { CommandCode.IntegerVar, 2 },
            { CommandCode.DoubleVar, 4 }, { CommandCode.RealVar, 4 }, { CommandCode.String16Var, 16 }, { CommandCode.String32Var, 32 },
            { CommandCode.PositionVar, 52 }, { CommandCode.BasePositionVar, 36 }, { CommandCode.ExternalAxisVar, 36 },
        };

        // Each plural command works on the entries of its single command.
        private static readonly Dictionary<CommandCode, CommandCode> Plurals = new()
        {
            { CommandCode.IOMulti, CommandCode.IO }, { CommandCode.RegisterMulti, CommandCode.Register },
            { CommandCode.ByteMulti, CommandCode.ByteVar }, { CommandCode.IntegerMulti, CommandCode.IntegerVar },
            { CommandCode.DoubleMulti, CommandCode.DoubleVar }, { CommandCode.RealMulti, CommandCode.RealVar },
            { CommandCode.String16Multi, CommandCode.String16Var }, { CommandCode.String32Multi, CommandCode.String32Var },
        };

        private readonly Socket _socket = new(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        private readonly List<byte[]> _loading = new();
        private string _loadName = string.Empty;
        private byte[] _sending = Array.Empty<byte>();

        /// <summary>The data part of each command and instance.</summary>
        public ConcurrentDictionary<(CommandCode, int), byte[]> Data { get; } = new();

        /// <summary>The controller's files, name to content, one char a byte.</summary>
        public ConcurrentDictionary<string, string> Files { get; } = new();

        public int Port { get; }

        public Controller(int port)
        {
            // It binds to the loopback address only, so unlike a real controller on the network it
            // answers senders on this machine alone.
            _socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
            Port = ((IPEndPoint)_socket.LocalEndPoint!).Port;
            new Thread(Run) { IsBackground = true }.Start();
        }

        public void Dispose() => _socket.Close();

        private void Run()
        {
            var buffer = new byte[ushort.MaxValue];
            while (true)
            {
                EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    var request = buffer.AsSpan(0, _socket.ReceiveFrom(buffer, ref remote)).ToArray();
                    if (request.Length < 32) continue;
                    var answer = MemoryMarshal.Read<RequestHeader>(request).kubun == 2 ? File(request) : Robot(request);
                    if (answer != null) _socket.SendTo(answer, remote);
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { return; }
            }
        }

        private byte[] Robot(byte[] request)
        {
            var header = MemoryMarshal.Read<RequestHeader>(request);
            var body = request.AsSpan(32);
            bool plural = Plurals.TryGetValue(header.CommandNo, out var single);
            if (!plural) single = header.CommandNo;
            // Every reply is built only from what was written to or preloaded in Data; there is no
            // robot behind it, so status, position, alarm and time commands return whatever bytes
            // were stored rather than the live state a real controller reports.
            int size = Sizes.GetValueOrDefault(single);
            int count = plural && body.Length >= 4 ? BitConverter.ToInt32(body) : 1;
            if (header.Service is 0x01 or 0x0E or 0x33)
            {
                if (!plural) return Answer(request, Get(single, header.Instance, size));
                var data = new List<byte>(BitConverter.GetBytes(count));
                for (int i = 0; i < count; i++) data.AddRange(Get(single, header.Instance + i, size));
                return Answer(request, data.ToArray());
            }
            if (!plural) Data[(single, header.Instance)] = body.ToArray();
            for (int i = 0; plural && i < count; i++) Data[(single, header.Instance + i)] = body.Slice(4 + i * size, size).ToArray();
            return Answer(request, Array.Empty<byte>());
        }

        /// <summary>
        /// An instance that was never written or preloaded reads as zero bytes of the command's
        /// size here, where a real controller would return the value it actually holds.
        /// </summary>
        private byte[] Get(CommandCode command, int instance, int size) => Data.TryGetValue((command, instance), out var stored) ? stored : new byte[size];

        private byte[]? File(byte[] request)
        {
            var header = MemoryMarshal.Read<RequestHeader>(request);
            var block = header.BlockNo & ~LastBlock;
            var text = Encoding.ASCII.GetString(request, 32, request.Length - 32);
            switch (header.Service)
            {
                case 0x15:
                    if (block == 0) { _loadName = text; _loading.Clear(); }
                    else
                    {
                        while (_loading.Count < block) _loading.Add(Array.Empty<byte>());
                        _loading[(int)block - 1] = request.AsSpan(32).ToArray();
                        if ((header.BlockNo & LastBlock) != 0) Files[_loadName] = Encoding.Latin1.GetString(_loading.SelectMany(b => b).ToArray());
                    }
                    return Answer(request, Array.Empty<byte>());
                case 0x16 or 0x32 when header.ACK == 0:
                    if (header.Service == 0x16 && !Files.ContainsKey(text)) return NotFound(request);
                    var pattern = new Regex("^" + Regex.Escape(text).Replace("\\*", ".*").Replace("\\?", ".") + "$");
                    _sending = Encoding.Latin1.GetBytes(header.Service == 0x16 ? Files[text] : string.Concat(Files.Keys.Where(n => pattern.IsMatch(n)).Order().Select(n => n + "\r\n")));
                    return Block(request, 1);
                case 0x16 or 0x32:
                    return (header.BlockNo & LastBlock) != 0 ? null : Block(request, block + 1);
                case 0x09:
                    return Files.TryRemove(text, out _) ? Answer(request, Array.Empty<byte>()) : NotFound(request);
                default:
                    return Answer(request, Array.Empty<byte>());
            }
        }

        // Block k of the text being sent, the last one with 0x80000000 set.
        private byte[] Block(byte[] request, uint k)
        {
            int start = (int)(k - 1) * BlockSize, length = Math.Max(0, Math.Min(BlockSize, _sending.Length - start));
            var answer = Answer(request, _sending.AsSpan(start, length).ToArray());
            BitConverter.GetBytes(start + BlockSize >= _sending.Length ? k | LastBlock : k).CopyTo(answer, 12);
            return answer;
        }

        private static byte[] NotFound(byte[] request) => Answer(request, Array.Empty<byte>(), 0x1F, 0xE2B3);

        private static byte[] Answer(byte[] request, byte[] body, byte status = 0, ushort error = 0)
        {
            var answer = new byte[32 + body.Length];
            var header = new AnswerHeader
            {
                ident1 = (byte)'E', ident2 = (byte)'S', ident3 = (byte)'M',
                HeaderSize = (short)answer.Length, DataSize = (short)body.Length,
                Service = request[29], Status = (StatusCode)status, ErrorCode = (ErrorCode)error,
            };
            MemoryMarshal.Write(answer, in header);
            Array.Copy(request, 8, answer, 8, 16);
            body.CopyTo(answer, 32);
            return answer;
        }
    }
}
