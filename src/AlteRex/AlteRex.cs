/*
 * Talks to a robot controller over UDP: each command is a byte array that starts with a
 * RequestHeader, with its payload at offset 32, and each answer is read in place as an
 * AnswerHeader through pointers. The read and write methods go through Exec, which builds the
 * request with RequestHeader.Create, runs Send_Receive with retries and decodes the payload only
 * from a successful answer of the right size. SetResult records every exchange under the request
 * id and the command code, for GetLastResult and GetResult. File methods exchange numbered blocks.
 * Open must set IPAddr before the first send.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Extensions.Logging;
using static System._BitConvertExtensions;
using static System._MathExtensions;
using static System._StringExtensions;
#nullable enable
namespace AlteRex
{
    /// <summary>
    /// SEND RECEIVE用
    /// </summary>
    public sealed partial class AlteRex
    {
        /// <summary>
        /// Guards the creation and replacement of client in Send and Close. The parameterless
        /// constructor uses its own private logger instance as this lock object.
        /// </summary>
        private readonly object _lock;
        /// <summary>
        /// Receives every send, receive and timeout message. It falls back to the console _Logger
        /// when no logger is supplied.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Created and connected on the first Send and set back to null by Close. Receive reads
        /// this field without taking _lock.
        /// </summary>
        private  UdpClient client;
        /// <summary>
        /// Passed by reference to RequestHeader.Create in every Exec overload. Its value at the
        /// start of an exchange is the key that SetResult and GetLastResult use in results_by_id.
        /// The file commands pass it by value.
        /// </summary>
        private byte req_id = 0;
        /// <summary>
        /// Base wait in milliseconds. Send_Receive adds a tenth of it per retry (100, 110, 120 ms
        /// ...). Send_Receive2 multiplies it by the attempt number (100, 200, ... 1000 ms).
        /// </summary>
        public const int CommandTimeout = 100;//unit: ms
        /// <summary>
        /// Number of attempts in Send_Receive. Send_Receive2 uses its own fixed count of 10
        /// instead.
        /// </summary>
        public int CommandRetry = 10;

        /// <summary>
        /// Service byte values passed to RequestHeader.Create. Some commands below pass the
        /// literals 1 or 2 in the same argument instead.
        /// </summary>
        private const byte SERV_GATAT = 0x0e;	// Get attribute single
        private const byte SERV_SACAT = 0x10;	// Set attribute single
        private const byte SERV_MGATA = 0x33;	// Get attribute multiple
        private const byte SERV_MSATA = 0x34;	// Set attribute multiple

        /// <summary>
        /// Read-only view of the current request id, which is the key GetLastResult looks up.
        /// </summary>
        public byte Req_Id { get { return req_id; } }

        /// <summary>
        /// Set by Open. Send connects to it only when it creates a new socket, so a change takes
        /// effect after Close has dropped the current socket.
        /// </summary>
        public IPEndPoint IPAddr { get; set; }

        /// <summary>
        /// //機器人編號
        /// </summary>
        public int InstanceId { get; set; }

        /// <summary>
        /// 送出封包次數
        /// </summary>
        public long SendPacket => _sendPacket.Value;
        /// <summary>
        /// Send increments the packet counter and adds the bytes actually sent. Receive does the
        /// same for every datagram it receives, including datagrams that are later skipped because
        /// their req_id does not match.
        /// </summary>
        private readonly Interlocked_Int64 _sendPacket = new Interlocked_Int64();

        /// <summary>
        /// 接收封包次數
        /// </summary>
        public long RecvPacket => _recvPacket.Value;
        /// <summary>
        /// Counts every datagram that Receive gets from the socket, matched or not.
        /// </summary>
        private readonly Interlocked_Int64 _recvPacket = new Interlocked_Int64();

        /// <summary>
        /// 送出byte數
        /// </summary>
        public long SendByte => _sendByte.Value;
        /// <summary>
        /// Adds the byte count that UdpClient.Send returns.
        /// </summary>
        private readonly Interlocked_Int64 _sendByte = new Interlocked_Int64();

        /// <summary>
        /// 接收byte數
        /// </summary> 
        public long RecvByte => _recvByte.Value;
        /// <summary>
        /// Adds the full datagram length, header included.
        /// </summary>
        private readonly Interlocked_Int64 _recvByte = new Interlocked_Int64();

        /// <summary>
        /// 通訊記錄
        /// </summary>
        private Dictionary<int, (byte[] Request, byte[] Answer, TimeSpan Time)> results_by_id = new();//以電文ID儲存通訊記錄(ACK電文和replay電文組合)
        /// <summary>
        /// Holds the latest answer per command code. SetResult stores a null answer before each
        /// attempt, so while a request is in flight GetResult reads it as the timeout header.
        /// </summary>
        private Dictionary<CommandCode, byte[]> results_by_cmd = new();//以CMD ID儲存通訊記錄(ACK電文和replay電文組合)
        /// <summary>
        /// Built once by the _null_answer property and shared by every instance.
        /// </summary>
        private static byte[] _null_answer_;//錯誤代碼:Timeover
        /// <summary>
        /// Serialises the lazy build of _null_answer_ across threads and instances.
        /// </summary>
        private static object _null_lock = new();
        /// <summary>
        /// 32 zero bytes returned as request_data when no exchange has been recorded under the
        /// current id.
        /// </summary>
        private static byte[] _null_request = new byte[32];

        /// <summary>
        /// Empty payload passed by the read commands, which send only a header.
        /// </summary>
        private byte[] _no_data = Array.Empty<byte>();

        /// <summary>
        /// A null logger falls back to the console _Logger. Locking uses a fresh private object.
        /// </summary>
        public AlteRex(ILogger<AlteRex> logger)

        {
            _logger = logger ?? new _Logger();
            _lock = new();
        }

        /// <summary>
        /// The logger created here is private to this instance, so it can also serve as the lock
        /// object without being shared with other code.
        /// </summary>
        public AlteRex()
        {
            _logger = new _Logger();
            _lock = _logger;
        }

        /// <summary>
        /// Returns a zeroed, AnswerHeader-sized buffer whose only set field is Status = Timeout.
        /// The same array instance is handed out everywhere: as the default answer, as the fallback
        /// for null or short answers, and through GetLastResult's answer_data, so writing into it
        /// would change it for all of them.
        /// </summary>
        private static unsafe byte[] _null_answer
        {
            get
            {
                lock (_null_lock)
                {
                    if (_null_answer_ == null)
                    {
                        // sizeof on the struct is allowed here because the property is unsafe, and
                        // the buffer is exactly one header long.
                        _null_answer_ = new byte[sizeof(AnswerHeader)];
                        fixed (byte* p = _null_answer_)
                        {
                            var pAnsw = (AnswerHeader*)p;
                            pAnsw->Status = StatusCode.Timeout;
                        }
                    }
                    return _null_answer_;
                }
            }
        }

        /// <summary>
        /// This function reads the last results.
        /// </summary>
        /// <param name="request">送出的電文</param>
        /// <param name="answer">接收的電文</param>
        /// <param name="request_data">送出電文原始byte[]</param>
        /// <param name="answer_data">接收電文原始byte[]</param>
        /// <param name="time">指令執行時間</param>
        public void GetLastResult(out RequestHeader request, out AnswerHeader answer, out byte[] request_data, out byte[] answer_data, out TimeSpan time)
        {
            request = default;
            answer = default;
            request_data = _null_request;
            answer_data = _null_answer;
            time = default;

            // Send_Receive passes req_id by value, so a later Exec call changes which record this
            // finds.
            if (results_by_id.TryGetValue(req_id, out var v))
            {
                // A null Request or Answer, as left by SetResult during an attempt, is replaced by
                // the zero request or the timeout answer before the bytes are read as headers.
                request_data = v.Request ?? _null_request;
                answer_data = v.Answer ?? _null_answer;
                time = v.Time;
                unsafe
                {
                    // The stored request passed the length check or is the 32-byte default. An
                    // answer shorter than a header reads as the timeout header.
                    fixed (byte* p1 = request_data, p2 = answer_data)
                    {
                        var pReq = (RequestHeader*)p1;
                        var pAnsw = (AnswerHeader*)p2;
                        request = *pReq;
                        answer = answer_data.Length >= sizeof(AnswerHeader) ? *pAnsw : AnswerHeader.Deserialize(_null_answer);
                    }
                }
            }
        }

        /// <summary>
        /// This function reads last results by command.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns>收到訊息</returns>
        public AnswerHeader GetResult(CommandCode cmd)
        {
            results_by_cmd.TryGetValue(cmd, out var answer);
            answer = answer ?? _null_answer;
            unsafe
            {
                fixed (byte* p = answer)
                {
                    return answer.Length >= sizeof(AnswerHeader) ? *(AnswerHeader*)p : AnswerHeader.Deserialize(_null_answer);
                }
            }
        }

        /// <summary>
        /// Records an exchange under its request id, and also under its command code when the
        /// request holds at least a full header. A null or short request is recorded only by id. A
        /// later call with the same id or command overwrites the earlier entry.
        /// </summary>
        private unsafe void SetResult(byte req_id, byte[] request, byte[] answer, TimeSpan t)
        {
            // For a null request the lifted comparison of a null int? is false, so the header is
            // never read.
            if (request?.Length >= sizeof(RequestHeader))
            {
                fixed (byte* p = request)
                {
                    var pReq = (RequestHeader*)p;
                    results_by_cmd[pReq->CommandNo] = answer;
                }
            }
            results_by_id[req_id] = (request, answer, t);
        }

        /// <summary>
        /// This function sends an instruction
        /// </summary>
        /// <param name="request">送出資料</param>
        private int Send(byte[] request, bool log = true)
        {
            UdpClient _client;
            // Only the lookup and creation run under the lock, so concurrent callers share one
            // socket while the send itself runs outside the lock.
            lock (_lock)
            {
                _client = client;
                if (_client == null)
                {
                    _client = new();
                    try
                    {

                        // Sets the IP don't-fragment flag, so a datagram too large for the path is
                        // not split into fragments.
                        _client.DontFragment = true;
                        _client.EnableBroadcast = true; //UDP explicitly requires setting EnableBroadcast since by default it is disabled.
                        // Connecting a UDP socket fixes the default peer, so Send needs no
                        // endpoint, and the socket then accepts datagrams only from that peer.
                        _client.Connect(IPAddr);
                        _logger.LogInformation($"[{InstanceId}] ROBOT {IPAddr} Connected.");
                        // The field is assigned only after a successful Connect. After a failure
                        // it stays null and the next Send tries to create the socket again.
                        client = _client;
                    }
                    catch (Exception exc)
                    {
                        _logger.LogError(exc, $"[{InstanceId}] {exc.Message}");
                        // The using block disposes the half-built client after Close, and then the
                        // original exception is rethrown.
                        using (_client)
                        {
                            try { _client?.Close(); } catch { }
                        }
                        _client = null;
                        throw exc;
                    }
                }
            }
            // Callers that log the exchange themselves after it finishes, like Send_Receive2, pass
            // log = false to avoid writing the request twice.
            if (log) { this.log<RequestHeader>(request, false); }
            var cnt = _client.Send(request, request.Length);
            _sendPacket.Increment();
            _sendByte.Add(cnt);
            return cnt;
        }

        /// <summary>
        /// This function receives an instruction
        /// </summary>
        private byte[] Receive(byte[] request, bool log = false, int timeout = CommandTimeout)
        {


            // Accepts a datagram from any source endpoint without the req_id check. The file
            // transfer loops use it with a null request.
            IPEndPoint remote = new(IPAddress.Any, 0);
            return Receive(request, ref remote, false, log, timeout);
        }

        /// <summary>
        /// This waits up to timeout ms for a datagram and returns null when none came. With check,
        /// datagrams whose req_id differs from the request's are skipped.
        /// </summary>
        private unsafe byte[] Receive(byte[] request, ref IPEndPoint remote, bool check, bool log, int timeout)
        {
            // The local copy keeps using the socket that was current at entry even if Close
            // replaces the field during the wait.
            var _client = client;
            // The deadline is absolute and the remaining wait is recomputed on each pass. With
            // timeout 100, a skipped datagram at 30 ms leaves about 70 ms for the next receive.
            // When nothing is left, the method returns null.
            var end = DateTime.Now.AddMilliseconds(timeout);
            for (int wait; (wait = (int)(end - DateTime.Now).TotalMilliseconds) > 0;)
            {
                byte[] answer;
                try
                {
                    // ReceiveTimeout is in milliseconds, and 0 would mean an unbounded wait. The
                    // loop condition keeps wait above zero, so every receive is bounded.
                    _client.Client.ReceiveTimeout = wait;
                    answer = _client.Receive(ref remote);
                }
                catch (SocketException exc) when (exc.SocketErrorCode != SocketError.TimedOut)
                {
                    // An ICMP error left by an earlier send is no answer; the wait goes on.
                    continue;
                }
                catch (SocketException)
                {
                    // A timed-out receive ends the wait and the method returns null.
                    break;
                }
                // Counting happens before the id check, so skipped datagrams also appear in
                // RecvPacket and RecvByte.
                _recvPacket.Increment();
                _recvByte.Add(answer.Length);
                if (log) { this.log<AnswerHeader>(answer, false); }
                // The check runs only when asked for and when the request holds a full header.
                // Otherwise the first datagram received is returned as is.
                if (check && request?.Length >= sizeof(RequestHeader))
                {
                    fixed (byte* p = request)
                    {
                        // A reply to an earlier, abandoned attempt carries a different req_id, so
                        // it is dropped here and the wait continues for the current one.
                        if (AnswerHeader.Deserialize(answer).req_id != ((RequestHeader*)p)->req_id) { continue; }
                    }
                }
                return answer;
            }
            return null;
        }

        /// <summary>
        /// Writes a debug line with the buffer read as struct T. With hex set, the bytes after the
        /// struct follow as comma-separated hex. Null buffers and buffers shorter than T are
        /// skipped.
        /// </summary>
        private unsafe void log<T>(byte[] data, bool hex) where T : unmanaged
        {
            if (data == null || data.Length < sizeof(T)) { return; }
            fixed (byte* p = data)
            {
                _logger.LogDebug($"[{InstanceId}] {*(T*)p}" + (hex ? " " + data.ToHexString(sizeof(T), data.Length - sizeof(T), ",", "X2") : ""));
            }
        }

        /// <summary>
        /// Used by the file commands. It makes up to 10 attempts, each waiting CommandTimeout times
        /// the attempt number, up to 100+200+...+1000 = 5500 ms in all. It returns the bytes sent
        /// on success, or 0 with AnswerHeader.Timeout(request) as the answer after the last
        /// attempt.
        /// </summary>
        private int Send_Receive2(byte[] request, out byte[] answer, int timeout = CommandTimeout)
        {

            // The id is taken once, so every attempt and the final timeout record go under the
            // same key.
            var id = req_id;
            for (var retry = 0; retry < 10; retry++)
            {
                // A null answer marks the exchange as pending in both result dictionaries until a
                // reply or the timeout replaces it.
                SetResult(id, request, null, TimeSpan.Zero);
                var tt = DateTime.Now;
                var cnt = Send(request, false);
                IPEndPoint remote = new(IPAddress.Any, 0);
                // The timeout argument is not used here; the wait grows from CommandTimeout
                // instead. The req_id check is on.
                answer = Receive(request, ref remote, true, false, CommandTimeout * (retry + 1));
                if (answer != null)
                {
                    var t = DateTime.Now - tt;
                    SetResult(id, request, answer, t);
                    this.log<RequestHeader>(request, false);
                    this.log<AnswerHeader>(answer, false);
                    _logger.LogInformation($"[{InstanceId}] {t.TotalMilliseconds}ms");

                    return cnt;
                }
            }
            // The timeout answer is recorded with zero elapsed time, so GetLastResult reports it
            // like a normal exchange.
            SetResult(id, request, answer = AnswerHeader.Timeout(request), TimeSpan.Zero);
            _logger.LogInformation($"[{InstanceId}] timeout...");
            return 0;
        }

        /// <summary>
        /// Sends a request and waits for the matching answer, retrying up to CommandRetry times.
        /// With timeout 100 and 10 retries, the waits are 100, 110, ... 190 ms plus a 10 ms pause
        /// after each miss, about 1550 ms at most. It returns true only when an answer at least one
        /// header long arrived.
        /// </summary>
        private unsafe bool Send_Receive(byte[] request, out byte[] answer, out AnswerHeader answerHeader, int timeout = CommandTimeout)
        {
            // The outputs start as the timeout answer, so every early return and any exception
            // leaves Status = Timeout in answerHeader.
            var id = req_id; answerHeader = AnswerHeader.Deserialize(answer = _null_answer);

            try
            {
                // A request shorter than the header is refused before anything is sent, and
                // nothing is recorded.
                if (request == null || request.Length < sizeof(RequestHeader))
                {
                    _logger.LogCritical($"[{InstanceId}] 請求內容錯誤");
                    return false;
                }

                // The step is timeout / 10 in integer division. For timeouts below 10 ms the wait
                // does not grow.
                for (int retry = 0, t = timeout; retry < CommandRetry; retry++, t += timeout / 10)//每重試一次，等待時間增加timeout的1/10
                {
                    // The pending mark is written again on every attempt, so a reader between
                    // attempts sees the timeout state.
                    SetResult(id, request, null, TimeSpan.Zero);
                    var st = DateTime.Now;
                    Send(request, false);
                    IPEndPoint remote = null;
                    answer = Receive(request, ref remote, true, false, t);
                    
                    
                    if (answer != null)
                    {
                        var spend_time = DateTime.Now - st;
                        SetResult(id, request, answer, spend_time);

                        // The short answer stays in the record and in the answer output, but
                        // answerHeader keeps the timeout header and the method returns false.
                        if (answer.Length < sizeof(AnswerHeader))//回傳無資料?
                        {
                            _logger.LogCritical($"[{InstanceId}] 返回內容錯誤");
                            return false;
                        }

                        fixed (byte* p1 = request, p2 = answer)
                        {
                            var pReq = (RequestHeader*)p1;
                            var pAnsw = (AnswerHeader*)p2;
                            // The hex dump starts at offset 32, so only the payload bytes of each
                            // buffer are printed.
                            _logger.LogDebug($"[{InstanceId}] Request: {*pReq} {request.ToHexString(32, request.Length - 32, ",", "X2")},\r\nAnswer: {*pAnsw} {answer.ToHexString(32, answer.Length - 32, ",", "X2")}\r\n" +
                                $"{spend_time.TotalMilliseconds}ms");
                            // The header is copied out while the array is pinned. The caller gets
                            // a value, not a pointer into the buffer.
                            answerHeader = *pAnsw;
                            return true;
                        }
                    }
                    // The short pause keeps the next attempt from going out immediately after a
                    // miss.
                    Thread.Sleep(10);
                }
                // The timeout answer is built from the request and then read as a header while
                // pinned.
                answer = AnswerHeader.Timeout(request);
                fixed (byte* p = answer)
                {
                    answerHeader = *(AnswerHeader*)p;
                }
                // An elapsed time of -1 ms marks an exchange that got no answer, unlike the zero
                // time Send_Receive2 records for the same case.
                SetResult(id, request, answer, TimeSpan.FromMilliseconds(-1));

            }
            catch (Exception exc)
            {
                _logger.LogInformation(exc, $"[{InstanceId}] {exc.Message}");
            }
            return false;
        }

        /// <summary>
        /// 初始化UDP
        /// </summary>
        public int Open(string toIP, int toPort)
        {
            IPAddr = new IPEndPoint(IPAddress.Parse(toIP), toPort);
            return 0;
        }

        /// <summary>
        /// The field is swapped to null under the lock, so a concurrent Send builds a new socket
        /// instead of using the closed one. Closing and disposing happen outside the lock, and
        /// errors are logged, not thrown.
        /// </summary>
        public void Close(bool show_log = true)
        {
            UdpClient _client;
            lock (_lock)
            {
                _client = client;
                client = null;
            }
            using (_client)
            {
                try
                {
                    if (_client != null)
                    {
                        _client.Close();
                        if (show_log)
                        {
                            _logger.LogInformation($"[{InstanceId}] Socket closed.");
                        }
                    }
                }
                catch (Exception exc)
                {
                    _logger.LogError(exc, $"[{InstanceId}] {exc.Message}");
                }
            }
        }



        /// <summary>
        /// Decoder for write commands. Its result is thrown away through _no_read.
        /// </summary>
        private int _no_decode(byte[] answer) => 0;
        /// <summary>
        /// Shared sink for the unused read output of write commands. Concurrent writes may
        /// overwrite it, which does not matter because nothing reads it.
        /// </summary>
        private int _no_read;
        /// <summary>
        /// Builds a request with the payload copied after the 32-byte header, runs Send_Receive and
        /// returns the answer header. read_data is decoded only when the exchange succeeded, Status
        /// is Success, and decode_len is not positive or equals the whole answer length. For
        /// example, IOSnglR passes 33: a 32-byte header plus one data byte. Otherwise read_data
        /// stays default.
        /// </summary>
        private AnswerHeader Exec<T>(byte[] request_data, CommandCode command_no, int instance, byte attribute, byte service, out T read_data, Func<byte[], T> decode, int decode_len = -1)
        {
            request_data = request_data ?? Array.Empty<byte>();
            read_data = default;
            // req_id goes by reference, so RequestHeader.Create can set the id that this request
            // and its result record use.
            var request = RequestHeader.Create(request_data.Length, command_no, instance, attribute, service, ref req_id, true);
            if (request_data.Length > 0)
            {
                // The payload starts at offset 32, the header size this code assumes when building
                // and parsing every command.
                request_data.CopyTo(request, 32);
            }
            if (Send_Receive(request, out var answer, out var answerHeader, CommandTimeout))
            {
                // The exact-length check keeps fixed-offset decoders such as
                // BitConverter.ToInt16(answer, 32) from reading past the end of a short answer.
                if (decode_len <= 0 || decode_len == answer.Length)
                {
                    if (answerHeader.Status == StatusCode.Success)
                    {
                        read_data = decode(answer);
                    }
                }
            }
            return answerHeader;
        }

        /// <summary>
        /// Write-multiple layout: after the header comes a 4-byte element count and then the raw
        /// elements. For a short[3] that is 4 + 6 = 10 payload bytes. The answer is returned and
        /// its payload is ignored.
        /// </summary>
        private unsafe AnswerHeader Exec<T>(CommandCode command_no, int instance, byte attribute, byte service, T[] write_data) where T:unmanaged
        {
            var request  = RequestHeader.Create(write_data.Length * sizeof(T) + 4, command_no, instance, attribute, service, ref req_id, true);
            // The payload is filled in only when Create returned exactly the expected size.
            // Otherwise the request goes out with its payload as Create left it.
            if (request.Length == sizeof(RequestHeader) + 4 + write_data.Length * sizeof(T))
            {
                fixed (byte* p = request)
                {
                    var pReq = (RequestHeader*)p;
                    // pReq + 1 steps one whole RequestHeader forward, so the count lands right
                    // after the header and the elements right after the count.
                    var pSize = (int*)(pReq + 1);
                    *pSize = write_data.Length;
                    var pDat = (T*)(pSize + 1);
                    for (int i = 0; i < write_data.Length; i++)
                    {
                        *pDat = write_data[i];
                        pDat++;
                    }
                }
            }
            Send_Receive(request, out var answer, out var answerHeader, CommandTimeout);
            return answerHeader;
        }

        /// <summary>
        /// Writes strings as a 4-byte count followed by fixed slots of strlen bytes. Each string's
        /// UTF-8 bytes are cut or zero-padded to the slot size: "AB" with strlen 16 gives 2 bytes
        /// and 14 zeros. A cut can split a multibyte character.
        /// </summary>
        private AnswerHeader Exec(CommandCode command_no, int instance, byte attribute, byte service, string[] write_data, int strlen)
        {
            var request = RequestHeader.Create(write_data.Length * strlen + 4, command_no, instance, attribute, service, ref req_id, true);
            int j = 32;
            BitConverter.GetBytes(write_data.Length).CopyTo(request, j);
            j += 4;
            for (var i = 0; i < write_data.Length; i++)
            {
                var v = Encoding.UTF8.GetBytes(write_data[i]);
                Array.Resize(ref v, strlen);
                v.CopyTo(request, j);
                j += strlen;
            }
            Send_Receive(request, out var answer, out var answerHeader, CommandTimeout);
            return answerHeader;
        }

        /// <summary>
        /// Reads a multiple-read answer: a header, a 4-byte count, then elements of T. The count
        /// must equal the number of whole elements that fit: for a 46-byte answer of shorts, (46 -
        /// 36) / 2 = 5. A shorter answer, a non-success status or a count mismatch gives an empty
        /// array.
        /// </summary>
        private unsafe T[] Decode<T>(byte[] answer) where T : unmanaged
        {
            T[] read_data = Array.Empty<T>();
            if (answer.Length >= sizeof(AnswerHeader) + sizeof(int))
            {
                fixed(byte* p = answer)
                {
                    var pAnsw = (AnswerHeader*)p;
                    if (pAnsw->Status == StatusCode.Success)
                    {
                        var pSize = (int*)(pAnsw + 1);
                        // 36 is the 32-byte header plus the 4-byte count. Integer division ignores
                        // trailing bytes that do not fill a whole element.
                        var len = (answer.Length - 36) / sizeof(T);
                        if(*pSize == len)
                        {
                            var pDat = (T*)(pSize + 1);
                            read_data = new T[len];
                            for (int i = 0; i < read_data.Length; i++)
                            {
                                read_data[i] = *pDat;
                                pDat++;
                            }
                        }
                    }
                }
            }
            return read_data;
        }

        /// <summary>
        /// Reads a string-multiple answer: the count at offset 32, then strlen-byte slots. The
        /// count is clamped to the slots that fit: a 100-byte answer with strlen 16 has (100 - 36)
        /// / 16 = 4 slots, so a count of 10 yields 4 strings, and a negative count yields none.
        /// Unlike Decode&lt;T&gt;, the status is not checked here; Exec checks it before calling.
        /// </summary>
        private string[] Decode(byte[] answer, int strlen)
        {
            int j = 32;
            if (answer.Length < j + 4)
            {
                return Array.Empty<string>();
            }
            var len = BitConverter.ToInt32(answer, j);
            j += 4;
            // A strlen of zero or less leaves no slots, which also avoids dividing by zero.
            var available = strlen > 0 ? (answer.Length - j) / strlen : 0;
            len = Math.Max(0, Math.Min(len, available));
            var read_data = new string[len];
            for (int i = 0; i < len; i++)
            {
                if (j + strlen <= answer.Length)
                {
                    read_data[i] = Encoding.UTF8.GetString(answer, j, strlen).TrimZero();
                }
                else
                {
                    read_data[i] = string.Empty;
                }
                j += strlen;
            }
            return read_data;
        }



        /// <summary>
        /// Concatenates the arrays in argument order into a new array. The file commands use it to
        /// put the header before the name or block data.
        /// </summary>
        private static byte[] CombineByteArray(params byte[][] arrays)
        {
            MemoryStream ms = new MemoryStream();
            for (int i = 0; i < arrays.Length; i++)
            {
                ms.Write(arrays[i], 0, arrays[i].Length);
            }
            byte[] ret = ms.ToArray();
            ms.Close();
            return ret;
        }

        /// <summary>
        /// Tries the ToDateTime extension first. If that fails, it splits on space, colon and slash
        /// and reads five numbers as year, month, day, hour and minute, with seconds set to zero.
        /// Too few fields, non-numeric text or an invalid date are caught and give
        /// default(DateTime).
        /// </summary>
        internal static DateTime StartTime2DateTime(string TimeStr)
        {
            if (TimeStr.ToDateTime(out var time)) { return time; }
            try
            {
                string[] words = TimeStr.Split(new char[] { ' ', ':', '/' });
                if (words.Length != 0)
                {
                    int Year = int.Parse(words[0]);
                    int Month = int.Parse(words[1]);
                    int Day = int.Parse(words[2]);
                    int Hour = int.Parse(words[3]);
                    int Minute = int.Parse(words[4]);
                    return new DateTime(Year, Month, Day, Hour, Minute, 0);
                }
            }
            catch
            {
            }
            return default(DateTime);
        }

        /// <summary>
        /// Splits on colon and apostrophe and reads hours, minutes and seconds, so "1:02'03" gives
        /// 1 h 2 min 3 s. Fields past the third are ignored. Missing or non-numeric fields give a
        /// zero TimeSpan.
        /// </summary>
        internal static TimeSpan SpanTime2TimeSpan(string TimeStr)
        {
            string[] words = TimeStr.Split(new char[] { ':', '\'' });
            try
            {
                var Hour = int.Parse(words[0]);
                var Minute = int.Parse(words[1]);
                var Second = int.Parse(words[2]);
                return new TimeSpan(Hour, Minute, Second);
            }
            catch
            {
            }
            return default;
        }

        /// <summary>
        /// "big5" comes through EncodingExtensions, which registers CodePagesEncodingProvider
        /// where the platform lacks it.
        /// </summary>
        internal static string Byte2String(byte[] ans_recv, int startIndex, int size) => Encoding.UTF8.GetEncoding("big5").GetString(ans_recv, startIndex, size).TrimZero();

        //以下為可用於lamda的簡易指令區

        /// <summary>
        /// 讀取警報資料
        /// </summary>
        /// <param name="index">警報索引</param>
        /// <param name="read_data">返回警報資料</param>
        public AnswerHeader AlmSnglR(int index, out AlmData read_data) => Exec(_no_data, CommandCode.Alarm, index, 0, 1, out read_data, AlmData.Decode); 

        /// <summary>
        /// 讀取警報履歷資料
        /// </summary>
        /// <param name="index">警報索引</param>
        /// <param name="read_data">返回警報資料</param>
        public AnswerHeader AlmIRSnglR(int index, out AlmData read_data) => Exec(_no_data, CommandCode.AlarmHistory, index, 0, 1, out read_data, AlmData.Decode);

        /// <summary>
        /// 讀取機器人狀態
        /// </summary>
        /// <param name="read_data">返回狀態資料</param>
        public AnswerHeader StsSnglR(out StatusData read_data) => Exec(_no_data, CommandCode.Status, 1, 0, 1, out read_data, StatusData.Decode, 40);

        /// <summary>
        /// 讀取JOB執行狀況
        /// </summary>
        /// <param name="read_data">返回執行狀態</param>
        public AnswerHeader JobSnglR(int index, out JobData read_data) => Exec(_no_data, CommandCode.JobInfo, index, 0, 1, out read_data, JobData.Decode);

        /// <summary>
        /// 讀取軸數據
        /// </summary>
        /// <param name="index">選定軸別</param>
        /// <param name="read_data">返回軸數據</param>
        public AnswerHeader AxisSnglR(int index, out AxisData read_data) => Exec(_no_data, CommandCode.AxisConfig, index, 0, 1, out read_data, AxisData.Decode, 64);

        /// <summary>
        /// 讀取機器人位置數據
        /// </summary>
        /// <param name="index">選定軸別</param>
        /// <param name="read_data">返回位置數據</param>
        public AnswerHeader RobPosSnglR(int index, out PosData read_data) => Exec(_no_data, CommandCode.RobotPosition, index, 0, 1, out read_data, PosData.Decode);

        /// <summary>
        /// 讀取位置偏差數據
        /// </summary>
        /// <param name="index">選定軸別</param>
        /// <param name="read_data">返回偏差數據</param>
        public AnswerHeader DevSnglR(int index, out CoordData read_data) => Exec(_no_data, CommandCode.PositionError, index, 0, 1, out read_data, CoordData.Decode);

        /// <summary>
        /// 讀取扭矩數據
        /// </summary>
        /// <param name="index">選定軸別</param>
        /// <param name="read_data">返回數據扭矩數據</param>
        public AnswerHeader TorqSnglR(int index, out CoordData read_data) => Exec(_no_data, CommandCode.Torque, index, 0, 1, out read_data, CoordData.Decode);

        /// <summary>
        /// 讀取IO資訊
        /// </summary>
        /// <param name="location">IO端口</param>
        /// <param name="read_data">返回訊號</param>
        public AnswerHeader IOSnglR(int location, out byte read_data) => Exec(_no_data, CommandCode.IO, location, 1, SERV_GATAT, out read_data, answer => answer[32], 33);

        /// <summary>
        /// 寫入IO資訊
        /// </summary>
        /// <param name="location">IO端口</param>
        /// <param name="write_data">輸出訊號值</param>
        public AnswerHeader IOSnglW(int location, byte write_data) => Exec(new byte[] { write_data }, CommandCode.IO, location, 1, SERV_SACAT, out _no_read, _no_decode);

        /// <summary>
        /// 讀取暫存器
        /// </summary>
        /// <param name="location">暫存器編號</param>
        /// <param name="read_data">返回數據</param>
        public AnswerHeader RegSnglR(int location, out short read_data) => Exec(_no_data, CommandCode.Register, location, 1, SERV_GATAT, out read_data, answer => BitConverter.ToInt16(answer, 32),34);//read

        /// <summary>
        /// 寫入暫存器
        /// </summary>
        /// <param name="location">暫存器編號</param>
        /// <param name="write_data">寫入數據</param>
        public AnswerHeader RegSnglW(int location, short write_data) => Exec(BitConverter.GetBytes(write_data), CommandCode.Register, location, 1, SERV_SACAT, out _no_read, _no_decode);//write

        /// <summary>
        /// Reads one byte from offset 32. decode_len 33 means the answer must be exactly a header
        /// plus that byte.
        /// </summary>
        public AnswerHeader ByteSnglR(int location, out byte read_data) => Exec(_no_data, CommandCode.ByteVar, location, 1, SERV_GATAT, out read_data, answer => answer[32], 33);

        /// <summary>
        /// Sends a single-byte payload. Only the returned header tells whether the write succeeded.
        /// </summary>
        public AnswerHeader ByteSnglW(int location, byte write_data) => Exec(new byte[] { write_data }, CommandCode.ByteVar, location, 1, SERV_SACAT, out _no_read, _no_decode);//write  

        /// <summary>
        /// decode_len 34 is the header plus one Int16 read from offset 32.
        /// </summary>
        public AnswerHeader NumSnglR(int location, out short read_data) => Exec(_no_data, CommandCode.IntegerVar, location, 1, SERV_GATAT, out read_data, answer => BitConverter.ToInt16(answer, 32), 34);//read   

        /// <summary>
        /// The two bytes come from BitConverter in the machine's byte order.
        /// </summary>
        public AnswerHeader NumSnglW(int location, short write_data) => Exec(BitConverter.GetBytes(write_data), CommandCode.IntegerVar, location, 1, SERV_SACAT, out _no_read, _no_decode);//write 

        /// <summary>
        /// This int overload passes the literal service 1 and expects a 36-byte answer: the header
        /// plus one Int32.
        /// </summary>
        public AnswerHeader NumSnglR(int location, out int read_data) => Exec(_no_data, CommandCode.DoubleVar, location, 1, 1, out read_data, answer => BitConverter.ToInt32(answer, 32), 36);//read 

        /// <summary>
        /// The int write passes the literal service 2, with four BitConverter bytes as the payload.
        /// </summary>
        public AnswerHeader NumSnglW(int location, int write_data) => Exec(BitConverter.GetBytes(write_data), CommandCode.DoubleVar, location, 1, 2, out _no_read, _no_decode);//write 

        /// <summary>
        /// Same layout as the int read, with the four bytes read as a float.
        /// </summary>
        public AnswerHeader NumSnglR(int location, out float read_data) => Exec(_no_data, CommandCode.RealVar, location, 1, 1, out read_data, answer => BitConverter.ToSingle(answer, 32), 36);//read 

        /// <summary>
        /// The float's four BitConverter bytes are the payload, sent with service 2.
        /// </summary>
        public AnswerHeader NumSnglW(int location, float write_data) => Exec(BitConverter.GetBytes(write_data), CommandCode.RealVar, location, 1, 2, out _no_read, _no_decode);//write 

        /// <summary>
        /// 讀取變數的文字字串(16字元)
        /// </summary>
        /// <param name="location">讀取的變數編號</param>
        /// <param name="read_data">返回讀出的文字字串</param>
        public AnswerHeader Str16SnglR(int location, out string read_data) => Exec(_no_data, CommandCode.String16Var, location, 1, 1, out read_data, answer => Encoding.ASCII.GetString(answer, 32, 16).TrimZero(),48);//read 

        /// <summary>
        /// 寫入變數的文字字串(16字元)
        /// </summary>
        /// <param name="location">寫入的變數編號</param>
        /// <param name="write_data">寫入的文字字串</param>
        public AnswerHeader Str16SnglW(int location, string write_data) { var v = Encoding.ASCII.GetBytes(write_data); Array.Resize(ref v, 16); return Exec(v, CommandCode.String16Var, location, 1, 2, out _no_read, _no_decode); }//write 

        /// <summary>
        /// 讀取位置變數
        /// </summary>
        /// <param name="index">變數編號</param>
        /// <param name="read_data">返回位置數據</param>
        public AnswerHeader PosSnglR(int index, out PosData read_data) => Exec(_no_data, CommandCode.PositionVar, index, 0, 1, out read_data, PosData.Decode); //read

        /// <summary>
        /// The payload is the byte form StructToByte gives for PosData, sent with attribute 0 and
        /// service 2. The answer payload is ignored.
        /// </summary>
        public AnswerHeader PosSnglW(int location, PosData write_data) => Exec(StructToByte(write_data), CommandCode.PositionVar, location, 0, 2, out _no_read, _no_decode);//write  

        /// <summary>
        /// 讀取基座標位置變數
        /// </summary>
        /// <param name="index">基座標編號</param>
        /// <param name="read_data">返回數據</param>
        public AnswerHeader BasePosSnglR(int index, out CoordTypeData read_data) => Exec(_no_data, CommandCode.BasePositionVar, index, 0, 1, out read_data, CoordTypeData.Decode);//read

        /// <summary>
        /// Same write pattern as PosSnglW, for base position data.
        /// </summary>
        public AnswerHeader BasePosSnglW(int index, CoordTypeData write_data) => Exec(StructToByte(write_data), CommandCode.BasePositionVar, index, 0, 2, out _no_read, _no_decode);//write  

        /// <summary>
        /// 讀取外部軸座標位置變數
        /// </summary>
        /// <param name="index">外部軸編號</param>
        /// <param name="read_data">返回數據</param>
        public AnswerHeader ExternalSnglR(int index, out CoordTypeData read_data) => Exec(_no_data, CommandCode.ExternalAxisVar, index, 0, 1, out read_data, CoordTypeData.Decode); //read

        /// <summary>
        /// Same write pattern as PosSnglW, for external axis data.
        /// </summary>
        public AnswerHeader ExternalSnglW(int index, CoordTypeData write_data) => Exec(StructToByte(write_data), CommandCode.ExternalAxisVar, index, 0, 2, out _no_read, _no_decode);//write  

        /// <summary>
        /// 警報清除
        /// </summary>
        public AnswerHeader AlmReset() => Exec(BitConverter.GetBytes(1), CommandCode.AlarmReset, 1, 1, SERV_SACAT, out _no_read, _no_decode);

        /// <summary>
        /// 錯誤取消
        /// </summary>
        public AnswerHeader ErrorCancel() => Exec(BitConverter.GetBytes(1), CommandCode.AlarmReset, 2, 1, SERV_SACAT, out _no_read, _no_decode);

        /// <summary>
        /// Hold ON/OFF 請求
        /// </summary>
        public AnswerHeader HoldSwitch(bool on_off) => Exec(BitConverter.GetBytes(on_off ? 1 : 2), CommandCode.HoldServo, 1, 1, SERV_SACAT, out _no_read, _no_decode);

        /// <summary>
        /// 伺服電源ON/OFF 請求
        /// </summary>
        public AnswerHeader ServoSwitch(bool on_off) => Exec(BitConverter.GetBytes(on_off ? 1 : 2), CommandCode.HoldServo, 2, 1, SERV_SACAT, out _no_read, _no_decode);

        /// <summary>
        /// H-lock On/Off
        /// </summary>
        public AnswerHeader HLockSwitch(bool on_off) => Exec(BitConverter.GetBytes(on_off ? 1 : 2), CommandCode.HoldServo, 3, 1, SERV_SACAT, out _no_read, _no_decode);

        /// <summary>
        /// 單步模式請求
        /// </summary>
        public AnswerHeader Cycle2Step() => Exec(BitConverter.GetBytes(1), CommandCode.CycleMode, 2, 1, SERV_SACAT, out _no_read, _no_decode);

        /// <summary>
        /// 單循環模式請求
        /// </summary>
        public AnswerHeader Cycle2Cycle() => Exec(BitConverter.GetBytes(2), CommandCode.CycleMode, 2, 1, SERV_SACAT, out _no_read, _no_decode);

        /// <summary>
        /// 連續模式請求
        /// </summary>
        public AnswerHeader Cycle2Cont() => Exec(BitConverter.GetBytes(3), CommandCode.CycleMode, 2, 1, SERV_SACAT, out _no_read, _no_decode);//寫入

        /// <summary>
        /// 顯示訊息
        /// </summary>
        public AnswerHeader Display(string message) { var v = Encoding.ASCII.GetBytes(message ?? string.Empty); Array.Resize(ref v, 32); v[30] = 0; v[31] = 0; return Exec(v, CommandCode.Display, 1, 1, SERV_SACAT, out _no_read, _no_decode); }

        /// <summary>
        /// 程式執行指令，不需等待完成執行就會完成此指令
        /// </summary>
        public AnswerHeader JobStart() => Exec(BitConverter.GetBytes(1), CommandCode.JobStart, 1, 1, SERV_SACAT, out _no_read, _no_decode);//寫入

        /// <summary>
        /// 選擇JOB
        /// </summary>
        /// <param name="type">類型</param>
        /// <param name="job_name">檔名</param>
        /// <param name="line_number">行號(0~9999)</param>
        public AnswerHeader JobSelect(int type, string job_name, int line_number)
        {
            var v = Encoding.ASCII.GetBytes(job_name);
            Array.Resize(ref v, 36);
            line_number = Min(Max(line_number, 0), 9999);
            BitConverter.GetBytes(line_number).CopyTo(v, 32);
            return Exec(v, CommandCode.JobSelect, type, 0, 2, out _no_read, _no_decode);
        }

        /// <summary>
        /// 讀取管理時間
        /// </summary>
        /// <param name="type">時間類型</param>
        /// <param name="read_data">返回數據時間</param>
        public AnswerHeader TimeSnglR(int type, out TimeData read_data) => Exec(_no_data, CommandCode.ManagementTime, type, 0, 1, out read_data, TimeData.Decode, 60); //read   

        /// <summary>
        /// 讀取關於系統的資訊
        /// </summary>
        /// <param name="type">資訊類型</param>
        /// <param name="read_data">返回系統資訊</param>
        public AnswerHeader SysInfoSnglR(int type, out SysInfo read_data) => Exec(_no_data, CommandCode.SystemInfo, type, 0, 1, out read_data, SysInfo.Decode, 80);//read          

        /// <summary>
        /// 讀取I/O資料(複數)
        /// </summary>
        /// <param name="index">起始端口</param>
        /// <param name="length">讀取個數</param>
        /// <param name="read_data">返回數據IO資料(複數)</param>
        public AnswerHeader IOMultR(int index, int length, out byte[] read_data) => Exec(BitConverter.GetBytes(length), CommandCode.IOMulti, index, 0, SERV_MGATA, out read_data, Decode<byte>, -1); // read

        /// <summary>
        /// 寫入I/O資料(複數)
        /// </summary>
        /// <param name="index">起始端口</param>
        /// <param name="write_data">寫入數據</param>
        public AnswerHeader IOMultW(int index, byte[] write_data) => Exec(CommandCode.IOMulti, index, 0, SERV_MSATA, write_data);
      
        /// <summary>
        /// 讀取暫存器資料(複數)
        /// </summary>
        /// <param name="index">起始暫存器編號</param>
        /// <param name="length">讀取數據個數</param>
        /// <param name="read_data">返回暫存器資料(複數)</param>
        public AnswerHeader RegMultR(int index, int length, out short[] read_data) => Exec(BitConverter.GetBytes(length),CommandCode.RegisterMulti, index, 0, SERV_MGATA, out read_data,Decode<short>, -1); // read


        /// <summary>
        /// 寫入暫存器資料(複數)
        /// </summary>
        /// <param name="index">起始暫存器編號</param>
        /// <param name="write_data">寫入數據</param>
        public AnswerHeader RegMultW(int index, short[] write_data) => Exec(CommandCode.RegisterMulti,index,0, SERV_MSATA, write_data);

        /// <summary>
        /// 讀取Byte變數(複數)
        /// </summary>
        /// <param name="index">起始變數編號</param>
        /// <param name="length">數據格數</param>
        /// <param name="read_data">返回變數資料(複數)</param>
        public AnswerHeader ByteMultR(int index, int length, out byte[] read_data) => Exec(BitConverter.GetBytes(length), CommandCode.ByteMulti, index, 0, SERV_MGATA, out read_data, Decode<byte>, -1); // read

        /// <summary>
        /// 寫入Byte變數(複數)
        /// </summary>
        /// <param name="index">起始變數編號</param>
        /// <param name="write_data">寫入數據</param>
        public AnswerHeader ByteMultW(int index, byte[] write_data) => Exec(CommandCode.ByteMulti, index, 0, SERV_MSATA, write_data);

        /// <summary>
        /// 讀取整數變數(複數)
        /// </summary>
        /// <param name="index">起始變數編號</param>
        /// <param name="length">讀取數據個數</param>
        /// <param name="read_data">返回變數資料(複數)</param>
        public AnswerHeader NumMultR(int index, int length, out short[] read_data) => Exec(BitConverter.GetBytes(length), CommandCode.IntegerMulti, index, 0, SERV_MGATA, out read_data, Decode<short>, -1); // read


        /// <summary>
        /// 寫入整數變數(複數)
        /// </summary>
        /// <param name="index">起始變數編號</param>
        /// <param name="write_data">寫入數據</param>
        public AnswerHeader NumMultW(int index, short[] write_data) => Exec(CommandCode.IntegerMulti, index, 0, SERV_MSATA, write_data);

        /// <summary>
        /// 讀取倍精度整數變數(複數)
        /// </summary>
        /// <param name="index">起始變數編號</param>
        /// <param name="length">數據格數</param>
        /// <param name="read_data">返回變數資料(複數)</param>
        public AnswerHeader NumMultR(int index, int length, out int[] read_data) => Exec(BitConverter.GetBytes(length), CommandCode.DoubleMulti, index, 0, SERV_MGATA, out read_data, Decode<int>, -1); // read

        /// <summary>
        /// 寫入倍精度整數變數(複數)
        /// </summary>
        /// <param name="index">起始變數編號</param>
        /// <param name="write_data">寫入數據</param>
        public AnswerHeader NumMultW(int index, int[] write_data) => Exec(CommandCode.DoubleMulti, index, 0, SERV_MSATA, write_data);

        /// <summary>
        /// 讀取實數變數(複數)
        /// </summary>
        /// <param name="index">起始變數編號</param>
        /// <param name="length">讀取個數</param>
        /// <param name="read_data">返回變數資料(複數)</param>
        public AnswerHeader NumMultR(int index, int length, out float[] read_data) => Exec(BitConverter.GetBytes(length), CommandCode.RealMulti, index, 0, SERV_MGATA, out read_data, Decode<float>, -1);

        /// <summary>
        /// 寫入實數變數(複數)
        /// </summary>
        /// <param name="index">起始變數編號</param>
        /// <param name="write_data">寫入數據</param>
        public AnswerHeader NumMultW(int index, float[] write_data) => Exec(CommandCode.RealMulti, index, 0, SERV_MSATA, write_data);

        /// <summary>
        /// 讀取變數(文字字串16個字元)(複數)
        /// </summary>
        /// <param name="index">起始變數</param>
        /// <param name="length">讀取個數</param>
        /// <param name="read_data">返回數據</param>
        public AnswerHeader Str16MultR(int index, int length, out string[] read_data) => Exec(BitConverter.GetBytes(length), CommandCode.String16Multi, index, 0, SERV_MGATA, out read_data, answer => Decode(answer,16)); // read

        /// <summary>
        /// 寫入變數(文字字串16個字元)(複數)
        /// </summary>
        /// <param name="index">起始變數編號</param>
        /// <param name="write_data">寫入數據</param>
        public AnswerHeader Str16MultW(int index, string[] write_data) => Exec(CommandCode.String16Multi, index, 0, SERV_MSATA, write_data,16);

        /// <summary>
        /// 讀取報警訊息
        /// </summary>
        /// <param name="index">報警索引</param>
        /// <param name="read_data">返回報警詳細訊息</param>
        public AnswerHeader AlmSubSnglR(int index, out AlmSubData read_data) => Exec(_no_data, CommandCode.AlarmSub, index, 0, 1, out read_data, AlmSubData.Decode,300);

        /// <summary>
        /// 讀取報警履歷訊息
        /// </summary>
        /// <param name="index">報警索引</param>
        /// <param name="read_data">返回報警詳細訊息</param>
        public AnswerHeader AlmIRSubSnglR(int index, out AlmSubData read_data) => Exec(_no_data, CommandCode.AlarmHistorySub, index, 0, 1, out read_data, AlmSubData.Decode,300);

        /// <summary>
        /// 直角座標移動
        /// </summary>
        /// <param name="op">操作類型</param>
        /// <param name="move_data">移動數據</param>
        public AnswerHeader MoveCoord(int op, CoordMove move_data) => Exec(StructToByte(move_data), CommandCode.MoveCartesian, op, 1, 2, out _no_read, _no_decode);//write

        /// <summary>
        /// Sends the StructToByte form of the PulseMove with op as the instance and attribute 1.
        /// Only the header is returned.
        /// </summary>
        public AnswerHeader MovePulse(int op, PulseMove move_data) => Exec(StructToByte(move_data), CommandCode.MovePulse, op, 1, 2, out _no_read, _no_decode);//write 

        /// <summary>
        /// 讀取變數的字串(32字元)
        /// </summary>
        /// <param name="location">讀取的變數編號</param>
        /// <param name="read_data">讀出的數據</param>
        public AnswerHeader Str32SnglR(int location, out string read_data) => Exec(_no_data, CommandCode.String32Var, location, 1, 1, out read_data, answer => Encoding.ASCII.GetString(answer, 32, 32).TrimZero(), 64);

        /// <summary>
        /// 寫入變數的字串(32字元)
        /// </summary>
        /// <param name="location">寫入的變數編號</param>
        /// <param name="write_data">寫入的數據</param>
        public AnswerHeader Str32SnglW(int location, string write_data) { var v = Encoding.ASCII.GetBytes(write_data); Array.Resize(ref v, 32); return Exec(v, CommandCode.String32Var, location, 1, 2, out _no_read, _no_decode); }

        /// <summary>
        /// No decode_len is given, so any answer length is accepted. Decode(answer, 32) clamps the
        /// count to the 32-byte slots that fit.
        /// </summary>
        public AnswerHeader Str32MultR(int index, int length, out string[] read_data) => Exec(BitConverter.GetBytes(length), CommandCode.String32Multi, index, 0, SERV_MGATA, out read_data, answer => Decode(answer,32)); // read

        /// <summary>
        /// Each string is cut or zero-padded to a 32-byte slot, after a 4-byte count.
        /// </summary>
        public AnswerHeader Str32MultW(int index, string[] write_data) => Exec(CommandCode.String32Multi, index, 0, SERV_MSATA, write_data,32);


        //FileCMD

        public static readonly Dictionary<ErrorCode, string> ErrorCodes = new()
        {
            { (ErrorCode)0x1010, "Command error" },
            { (ErrorCode)0x1011, "Error in number of command operands" },
            { (ErrorCode)0x1012, "Command operand value range over" },
            { (ErrorCode)0x1013, "Command operand length error" },
            { (ErrorCode)0x1020, "Disk full of files" },
            { (ErrorCode)0x2010, "Manipulator operating" },
            { (ErrorCode)0x2020, "Hold by programming pendant" },
            { (ErrorCode)0x2030, "Hold by playback panel" },
            { (ErrorCode)0x2040, "External hold" },
            { (ErrorCode)0x2050, "Command hold" },
            { (ErrorCode)0x2060, "Error/alarm occurring" },
            { (ErrorCode)0x2070, "Servo OFF" },
            { (ErrorCode)0x2080, "Incorrect mode" },
            { (ErrorCode)0x2090, "File accessing by other function" },
            { (ErrorCode)0x2100, "Command remote not set" },
            { (ErrorCode)0x2110, "This data cannot be accessed" },
            { (ErrorCode)0x2120, "This data cannot be loaded" },
            { (ErrorCode)0x2130, "Editing" },
            { (ErrorCode)0x2150, "Running the coordinate conversion function *Refer to the NOTE in the last page of this list." },
            { (ErrorCode)0x3010, "Turn ON the servo power" },
            { (ErrorCode)0x3040, "Perform home positioning" },
            { (ErrorCode)0x3050, "Confirm positions" },
            { (ErrorCode)0x3070, "Current value not made" },
            { (ErrorCode)0x3220, "Panel lock; mode/cycle prohibit signal is ON" },
            { (ErrorCode)0x3230, "Panel lock; start prohibit signal is ON" },
            { (ErrorCode)0x3350, "User coordinate is not taught" },
            { (ErrorCode)0x3360, "User coordinate is destroyed" },
            { (ErrorCode)0x3370, "Incorrect control group" },
            { (ErrorCode)0x3380, "Incorrect base axis data" },
            { (ErrorCode)0x3390, "Relative job conversion prohibited (at CVTRJ)" },
            { (ErrorCode)0x3400, "Master job call prohibited (parameter)" },
            { (ErrorCode)0x3410, "Master job call prohibited (lamp ON during operation)" },
            { (ErrorCode)0x3420, "Master job call prohibited (teach lock)" },
            { (ErrorCode)0x3430, "Robot calibration data not defined" },
            { (ErrorCode)0x3450, "Servo power cannot be turned ON" },
            { (ErrorCode)0x3460, "Coordinate system cannot be set" },
            { (ErrorCode)0x4010, "Insufficient memory capacity (job registered memory)" },
            { (ErrorCode)0x4012, "Insufficient memory capacity (position data registered memory)" },
            { (ErrorCode)0x4020, "Job editing prohibited" },
            { (ErrorCode)0x4030, "Same job name exists" },
            { (ErrorCode)0x4040, "No specified job" },
            { (ErrorCode)0x4060, "Set an execution job" },
            { (ErrorCode)0x4120, "Position data is destroyed" },
            { (ErrorCode)0x4130, "Position data not exist" },
            { (ErrorCode)0x4140, "Incorrect position variable type" },
            { (ErrorCode)0x4150, "END instruction for job which is not master job" },
            { (ErrorCode)0x4170, "Instruction data is destroyed" },
            { (ErrorCode)0x4190, "Invalid character in job name" },
            { (ErrorCode)0x4200, "Invalid character in the label name" },
            { (ErrorCode)0x4230, "Invalid instruction in this system" },
            { (ErrorCode)0x4420, "No step in job to be converted" },
            { (ErrorCode)0x4430, "Already converted" },
            { (ErrorCode)0x4480, "Teach user coordinate" },
            { (ErrorCode)0x4490, "Relative job/ independent control function not permitted" },
            { (ErrorCode)0x5110, "Syntax error (syntax of instruction)" },
            { (ErrorCode)0x5120, "Position data error" },
            { (ErrorCode)0x5130, "No NOP or END" },
            { (ErrorCode)0x5170, "Format error (incorrect format)" },
            { (ErrorCode)0x5180, "Incorrect number of data" },
            { (ErrorCode)0x5200, "Data range over" },
            { (ErrorCode)0x5310, "Syntax error (except instruction)" },
            { (ErrorCode)0x5340, "Error in pseudo instruction specification" },
            { (ErrorCode)0x5370, "Error in condition file data record" },
            { (ErrorCode)0x5390, "Error in JOB data record" },
            { (ErrorCode)0x5430, "System data not same" },
            { (ErrorCode)0x5480, "Incorrect welding function type" },
            { (ErrorCode)0x6010, "The robot/station is under the operation" },
            { (ErrorCode)0x6020, "Not enough memory of the specified device" },
            { (ErrorCode)0x6030, "Cannot be accessed to the specified device" },
            { (ErrorCode)0x6040, "Unexpected auto backup request" },
            { (ErrorCode)0x6050, "CMOS size is over the RAM area" },
            { (ErrorCode)0x6060, "No memory allocation at the power supply on" },
            { (ErrorCode)0x6070, "Accessing error to backup file information" },
            { (ErrorCode)0x6080, "Failed in sorting backup file (Remove)" },
            { (ErrorCode)0x6090, "Failed in sorting backup file (Rename)" },
            { (ErrorCode)0x6100, "Drive name exceeds the specified values" },
            { (ErrorCode)0x6110, "Incorrect device" },
            { (ErrorCode)0x6120, "System error" },
            { (ErrorCode)0x6130, "Auto backup is not available" },
            { (ErrorCode)0x6140, "Cannot be backed up under the auto backup" },
            { (ErrorCode)0xa000, "Undefined command" },
            { (ErrorCode)0xa001, "Instance error" },
            { (ErrorCode)0xa002, "Attribute error" },
            { (ErrorCode)0xa100, "Replying data part size error (hardware limit)" },
            { (ErrorCode)0xa101, "Replying data part size error (software limit)" },
            { (ErrorCode)0xb001, "Undefined position variable" },
            { (ErrorCode)0xb002, "Data use prohibited" },
            { (ErrorCode)0xb003, "Requiring data size error" },
            { (ErrorCode)0xb004, "Out of range the data" },
            { (ErrorCode)0xb005, "Data undefined" },
            { (ErrorCode)0xb006, "Specified application unregistered" },
            { (ErrorCode)0xb007, "Specified type unregistered" },
            { (ErrorCode)0xb008, "Control group setting error" },
            { (ErrorCode)0xb009, "Speed setting error" },
            { (ErrorCode)0xb00a, "Operating speed is not setting" },
            { (ErrorCode)0xb00b, "Operation coordinate system setting error" },
            { (ErrorCode)0xb00c, "Type setting error" },
            { (ErrorCode)0xb00d, "Tool No. setting error" },
            { (ErrorCode)0xb00e, "User No. setting error" },
            { (ErrorCode)0xc001, "System error (data area setting processing error)" },
            { (ErrorCode)0xc002, "System error (over the replying data area)" },
            { (ErrorCode)0xc003, "System error (size of the data element not same)" },
            { (ErrorCode)0xc800, "System error (customize API processing error) (Example) When a writing command during play in S2C541 = 1 is performed, etc." },
            { (ErrorCode)0xcfff, "Other error" },
            { (ErrorCode)0xd8fa, "Transmission exclusive error (BUSY or Semaphore error)" },
            { (ErrorCode)0xd8f1, "Processing the another command (BUSY condition)" },
            { (ErrorCode)0xe24f, "Wrong parameter setting for the system backup" },
            { (ErrorCode)0xe250, "System backup file creating error (confirm if the mode is the remote mode)" },
            { (ErrorCode)0xe289, "System error" },
            { (ErrorCode)0xe28a, "System error" },
            { (ErrorCode)0xe28b, "Disconnect the communication due to receive timeout" },
            { (ErrorCode)0xe28c, "Cannot over write the target file" },
            { (ErrorCode)0xe29c, "The requested file does not exist or the file size is “0”." },
            { (ErrorCode)0xe29d, "System error" },
            { (ErrorCode)0xe29e, "System error" },
            { (ErrorCode)0xe29f, "System error" },
            { (ErrorCode)0xe2a0, "The wrong required pass" },
            { (ErrorCode)0xe2a7, "The relevant file is not in the requested file list." },
            { (ErrorCode)0xe2aa, "System error" },
            { (ErrorCode)0xe2af, "Receive the deletion request of the file that cannot to delete" },
            { (ErrorCode)0xe2b0, "System error" },
            { (ErrorCode)0xe2b1, "The directory cannot to be deleted" },
            { (ErrorCode)0xe2b2, "Receive the request of the sending/receiving file at the remote OFF state." },
            { (ErrorCode)0xe2b3, "File not found" },
            { (ErrorCode)0xe2b4, "The requested pass is too long" },
            { (ErrorCode)0xe444, "Processing the another command (BUSY condition)" },
            { (ErrorCode)0xe49d, "Format error (data size 0)" },
            { (ErrorCode)0xe49e, "Format error (frame size over)" },
            { (ErrorCode)0xe49f, "Format error (frame size 0)" },
            { (ErrorCode)0xe4a1, "Format error (block number error)" },
            { (ErrorCode)0xe4a2, "Format error (ACK error)" },
            { (ErrorCode)0xe4a3, "Format error (processing category error)" },
            { (ErrorCode)0xe4a4, "Format error (access level error)" },
            { (ErrorCode)0xe4a5, "Format error (header size error)" },
            { (ErrorCode)0xe4a6, "Format error (identifier error)" },
            { (ErrorCode)0xe4a7, "Format error (the size of the requested command and received frame are different)" },
            { (ErrorCode)0xe4a8, "System error" },
            { (ErrorCode)0xe4a9, "System error" },
            { (ErrorCode)0xfff0, "System error" },
            { (ErrorCode)0xfff2, "System error" },
            { (ErrorCode)0xfff3, "System error" },
            { (ErrorCode)0xfff4, "System error" },
            { (ErrorCode)0xfff5, "System error" },
            { (ErrorCode)0xfff6, "Too many request and unable to process (BUSY condition)" },
            { (ErrorCode)0xfff7, "System error" },
            { (ErrorCode)0xfff8, "System error" },
            { (ErrorCode)0xfffe, "The remote mode is detected, and disconnect the communication" },
        };

        /// <summary>
        /// Runs a block transfer through Send_Receive2. The first request carries the name and
        /// later ones an empty payload, until the answer's BlockNo equals 2^31 plus the next block
        /// number. For process 0x16 each block's data goes to a local file, and for 0x32 it is
        /// appended to file_list as text. On a non-success status it fills err_code and returns
        /// that status; otherwise it returns the literal 0 as a StatusCode.
        /// </summary>
        private StatusCode FileCmd(string job_name, byte process, ErrorCode[] err_code, ref string file_list)
        {
            // err_code receives two values, the error code and reserved4, so it needs at least two
            // slots.
            if (err_code.Length < 2)
            {
                throw new ArgumentException("附加狀態碼(err_code)長度錯誤");
            }

            uint block_no = 0;
            AnswerHeader answer_header = new AnswerHeader();
            FileStream fs = null;
            if (process == 0x16)
            {
                // The name "/SPDRV/CMOSBK.BIN" maps to CMOSBK.BIN in the working directory.
                // OpenOrCreate does not truncate, so writing starts at offset 0 over any existing
                // content.
                fs = string.Compare(job_name, "/SPDRV/CMOSBK.BIN") == 0 ? new FileStream("CMOSBK.BIN", FileMode.OpenOrCreate) : new FileStream(job_name, FileMode.OpenOrCreate);
            }

            file_list = string.Empty;
            // block_no has already been incremented when this is tested. After the first exchange
            // it is 1, so an answer carrying 2^31 + 1 ends the loop.
            while (answer_header.BlockNo != 2147483648u + block_no)
            {

                byte[] data;
                byte[] senddata;
                if (block_no == 0)
                {
                    data = Encoding.Default.GetBytes(job_name);
                    // Convert.ToInt16 throws OverflowException for a name longer than 32767 bytes.
                    senddata = RequestHeader.Create(Convert.ToInt16(data.Length), 0x00, block_no, process, req_id);
                }
                else
                {
                                        data = new byte[0];
                    // Requests after the first pass 0x01 in the same argument that held 0x00, with
                    // no payload.
                    senddata = RequestHeader.Create(Convert.ToInt16(data.Length), 0x01, block_no, process, req_id);
                }
                byte[] s = CombineByteArray(senddata, data);
                // Each catch closes the local file before rethrowing, so the handle is released on
                // socket errors too.
                byte[] recv; try { Send_Receive2(s, out recv, CommandTimeout); }
                catch (ObjectDisposedException exc) { if (fs != null) { fs.Close(); } throw exc; }
                catch (SocketException exc) { if (fs != null) { fs.Close(); } throw exc; }
                catch (SystemException exc) { if (fs != null) { fs.Close(); }  throw exc; }
                answer_header = AnswerHeader.Deserialize(recv);
                if (answer_header.Status != StatusCode.Success)
                {
                    // The two error values are copied from the answer that failed, and the file is
                    // closed before the early return.
                    err_code[0] = answer_header.ErrorCode;
                    err_code[1] = answer_header.reserved4;
                    if (fs != null) { fs.Close(); }
                    return answer_header.Status;
                }
                // Data is used only when DataSize matches the bytes after the header. A mismatched
                // block is skipped, but the block number still advances.
                if (answer_header.DataSize == (recv.Length - Marshal.SizeOf(answer_header)))
                {
                    byte[] recv_buf = new byte[answer_header.DataSize];
                    Array.Copy(recv, Marshal.SizeOf(answer_header), recv_buf, 0, recv_buf.Length);
                    switch (process)
                    {
                        case 0x16:
                            if (fs != null && fs.CanWrite)
                            {
                                try { fs.Write(recv_buf, 0x0, recv_buf.Length); }
                                catch (IOException exc) { if (fs != null) { fs.Close(); } throw exc; }
                                catch (SystemException exc) { if (fs != null) { fs.Close(); } throw exc; }
                            }
                            break;
                        case 0x32:
                            file_list += Encoding.Default.GetString(recv_buf);
                            break;
                        default: break;
                    }
                }

                block_no++;
            }
            if (fs != null) { fs.Close(); }
            // The loop ends only through the BlockNo test, so reaching here means the final block
            // arrived with success status.
            return 0;
        }

        /// <summary>
        /// Shortcut that passes the name SaveFile maps to a local CMOS.BIN.
        /// </summary>
        public StatusCode SaveFileBk(ErrorCode[] err_code)
        {
            return SaveFile("/SPDRV/CMOSBK.BIN", err_code);
        }

        /// <summary>
        /// Sends the name request with a plain Send, then receives blocks without a req_id check.
        /// Each block's data goes to a new local file, and each block is acknowledged with the
        /// answer's BlockNo until BlockNo equals 2^31 plus the next block number. err_code and the
        /// returned status come from the last answer.
        /// </summary>
        public StatusCode SaveFile(string job_name, ErrorCode[] err_code)
        {
            if (err_code.Length < 2)
            {
                throw new ArgumentException("附加狀態碼(err_code)長度錯誤");
            }

            byte[] data = Encoding.Default.GetBytes(job_name);
            byte[] senddata = RequestHeader.Create(Convert.ToInt16(data.Length), 0x00, 0, 0x16, req_id);
            byte[] s = CombineByteArray(senddata, data);
            Send(s);
            uint block_no = 0;
            AnswerHeader answer_header = new AnswerHeader();
            // An existing file at job_name is deleted before File.Create, even when the data goes
            // to the mapped CMOS.BIN name instead.
            if (File.Exists(job_name)) { File.Delete(job_name); }
            FileStream fs = string.Compare(job_name, "/SPDRV/CMOSBK.BIN") == 0 ? File.Create("CMOS.BIN") : File.Create(job_name);
            while (answer_header.BlockNo != 2147483648u + block_no)
            {
                byte[] recv;

                // A null request turns off the req_id check, so the first datagram within the
                // timeout is taken as the next block.
                try { recv = Receive(null, false, CommandTimeout); }
                catch (ObjectDisposedException exc) { if (fs != null) { fs.Close(); } throw exc; }
                catch (SocketException exc) { if (fs != null) { fs.Close(); } throw exc; }
                catch (SystemException exc) { if (fs != null) { fs.Close(); } throw exc; }
                answer_header = AnswerHeader.Deserialize(recv);
                if (answer_header.Status != StatusCode.Success)
                {
                    err_code[0] = answer_header.ErrorCode;
                    err_code[1] = answer_header.reserved4;
                    if (fs != null) { fs.Close(); }
                    return answer_header.Status;
                }
                // A block whose DataSize disagrees with the datagram length is not written, and
                // the next acknowledgement is still sent.
                if (answer_header.DataSize == (recv.Length - Marshal.SizeOf(answer_header)))
                {
                    // Block data is written byte for byte.
                    if (fs != null) { fs.Write(recv, Marshal.SizeOf(answer_header), answer_header.DataSize); }
                }

                block_no++;
                // The acknowledgement echoes the BlockNo the controller sent. The local block_no
                // is used only for the loop's end test.
                senddata = RequestHeader.Create(0, 0x01, answer_header.BlockNo, 0x16, req_id);
                try { Send(senddata); }
                catch (ObjectDisposedException exc) { if (fs != null) { fs.Close(); } throw exc; }
                catch (SocketException exc) { if (fs != null) { fs.Close(); } throw exc; }
                catch (SystemException exc) { if (fs != null) { fs.Close(); } throw exc; }
            }
            // Reached after the last block. err_code is filled even on success, from the final
            // answer.
            err_code[0] = answer_header.ErrorCode;
            err_code[1] = answer_header.reserved4;
            if (fs != null) { fs.Close(); }
            return answer_header.Status;
        }

        /// <summary>
        /// Uploads a local file in 479-byte blocks through Send_Receive2. Block 0 carries the name,
        /// and block k carries bytes 479(k-1) up to 479k. The last block is numbered with the top
        /// bit set. A 1000-byte file sends blocks 1 and 2 full and block 3 with 42 bytes as 2^31 +
        /// 3. The loop ends when the answer echoes that number.
        /// </summary>
        public StatusCode LoadFile(string job_name, ErrorCode[] err_code)
        {
            if (err_code.Length < 2)
            {
                throw new ArgumentException("附加狀態碼(err_code)長度錯誤");
            }

            int block_index = 0;
            AnswerHeader answer_header = new AnswerHeader();
            // The whole local file is read before any packet is sent, one char a byte through
            // Latin-1, so the blocks carry its bytes as they stand.
            var latin1 = Encoding.GetEncoding("iso-8859-1");
            // StreamReader throws if the file cannot be opened, before anything is sent.
            StreamReader fs = new StreamReader(job_name, latin1, false);
            string str = String.Empty;
            if (fs != null)
            {
                str = fs.ReadToEnd();
                fs.Close();
            }
            do
            {
                byte[] data;
                byte[] senddata;
                if (block_index == 0)
                {
                    data = Encoding.Default.GetBytes(job_name);
                    // Convert.ToUInt16(0) gives block number 0 for the name request.
                    senddata = RequestHeader.Create(Convert.ToInt16(data.Length), 0x00, Convert.ToUInt16(block_index), 0x15, req_id);
                }
                else if (str.Length - 479 * (block_index - 1) <= 479)
                {
                    data = new byte[str.Length - 479 * (block_index - 1)];
                    // Latin-1 maps each char back to its original byte, so the slice reproduces
                    // the file bytes exactly.
                    latin1.GetBytes(str, 479 * (block_index - 1), data.Length, data, data.GetLowerBound(0));
                    // Adding int.MinValue and casting to uint sets bit 31 on the block index:
                    // block 3 becomes 2^31 + 3.
                    senddata = RequestHeader.Create(Convert.ToInt16(data.Length), 0x01, unchecked((uint)(block_index + int.MinValue)), 0x15, req_id);
                }
                else
                {
                    data = new byte[479];
                    latin1.GetBytes(str, 479 * (block_index - 1), data.Length, data, data.GetLowerBound(0));
                    // Middle block numbers go through Convert.ToUInt16, so a file needing more
                    // than 65535 blocks throws OverflowException.
                    senddata = RequestHeader.Create(Convert.ToInt16(data.Length), 0x01, Convert.ToUInt16(block_index), 0x15, req_id);
                }
                byte[] s = CombineByteArray(senddata, data);
                // No catch here: socket errors reach the caller, and a timeout comes back as the
                // timeout answer and ends the upload through the status check.
                byte[] recv; Send_Receive2(s, out recv, CommandTimeout);
                answer_header = AnswerHeader.Deserialize(recv);
                // A failed block stops the upload at once. Blocks already sent are not repeated.
                if (answer_header.Status != StatusCode.Success)
                {
                    err_code[0] = answer_header.ErrorCode;
                    err_code[1] = answer_header.reserved4;
                    return answer_header.Status;
                }
                block_index++;

            }
            while (answer_header.BlockNo != 2147483648u + block_index - 1L);
            {
                // After the final block is acknowledged, err_code and the return value come from
                // the last answer, even on success.
                err_code[0] = answer_header.ErrorCode;
                err_code[1] = answer_header.reserved4;
                return answer_header.Status;
            }
        }

        /// <summary>
        /// Asks for a list with the ASCII-encoded file_type and process 0x32. It receives blocks
        /// without an id check, appends each block's text to file_list, and acknowledges with the
        /// echoed BlockNo until BlockNo equals 2^31 plus the next block number. err_code and the
        /// status come from the last answer.
        /// </summary>
        public StatusCode ListFile(string file_type, ErrorCode[] err_code, ref string file_list)
        {
            if (err_code.Length < 2)
            {
                throw new ArgumentException("附加狀態碼(err_code)長度錯誤");
            }

            uint block_no = 0;
            AnswerHeader answer_header = new AnswerHeader();
            file_list = string.Empty;
            byte[] data = Encoding.ASCII.GetBytes(file_type);
            // The (short) cast wraps for lengths above 32767 instead of throwing as
            // Convert.ToInt16 does in the other file commands.
            byte[] senddata = RequestHeader.Create((short)data.Length, 0x00, block_no, 0x32, req_id);
            byte[] s = CombineByteArray(senddata, data);
            Send(s);

            while (answer_header.BlockNo != 2147483648u + block_no)
            {
                byte[] recv;
                // Receive with a null request accepts the first datagram within CommandTimeout as
                // the next list block.
                try { recv = Receive(null, false, CommandTimeout); }
                catch (ObjectDisposedException exc) { throw exc; }
                catch (SocketException exc) { throw exc; }
                catch (SystemException exc) { throw exc; }
                answer_header = AnswerHeader.Deserialize(recv);
                if (answer_header.Status != StatusCode.Success)
                {
                    err_code[0] = answer_header.ErrorCode;
                    err_code[1] = answer_header.reserved4;
                    return answer_header.Status;
                }
                // Text from a block whose DataSize disagrees with the datagram length is left out
                // of file_list.
                if (answer_header.DataSize == (recv.Length - Marshal.SizeOf(answer_header)))
                {
                    byte[] recv_buf = new byte[answer_header.DataSize];
                    Array.Copy(recv, Marshal.SizeOf(answer_header), recv_buf, 0, recv_buf.Length);
                    file_list += Encoding.Default.GetString(recv_buf);
                }

                block_no++;
                // The acknowledgement carries the controller's BlockNo and an empty payload.
                senddata = RequestHeader.Create(0, 0x01, answer_header.BlockNo, 0x32, req_id);
                try { Send(senddata); }
                catch (ObjectDisposedException exc) { throw exc; }
                catch (SocketException exc) { throw exc; }
                catch (SystemException exc) { throw exc; }
            }
            err_code[0] = answer_header.ErrorCode;
            err_code[1] = answer_header.reserved4;
            return answer_header.Status;
        }

        /// <summary>
        /// A single exchange through Send_Receive2 with process 0x09 and the name as payload.
        /// err_code is filled whether or not the status is success, and the answer's status is
        /// returned.
        /// </summary>
        public StatusCode DelFile(string job_name, ErrorCode[] err_code)
        {
            if (err_code.Length < 2)
            {
                throw new ArgumentException("附加狀態碼(err_code)陣列長度錯誤");
            }

            byte[] data = Encoding.Default.GetBytes(job_name);
            byte[] senddata = RequestHeader.Create(Convert.ToInt16(data.Length), 0x00, 0, 0x09, req_id);
            byte[] s = CombineByteArray(senddata, data);
            // Send_Receive2 sets recv on every path that returns, so the header below is read from
            // either the reply or the timeout answer.
            byte[] recv; try { Send_Receive2(s, out recv, CommandTimeout); } catch (ObjectDisposedException exc) { throw exc; } catch (SocketException exc) { throw exc; } catch (SystemException exc) { throw exc; }
            AnswerHeader answer_header = AnswerHeader.Deserialize(recv);
            err_code[0] = answer_header.ErrorCode;
            err_code[1] = answer_header.reserved4;
            return answer_header.Status;
        }

        /// <summary>
        /// Console fallback logger: every level is enabled, scopes are no-ops that return the
        /// logger itself, and each entry prints as "Level : message". The exception appears only if
        /// the formatter includes it.
        /// </summary>
        private class _Logger : ILogger<AlteRex>, IDisposable
        {
            IDisposable ILogger.BeginScope<TState>(TState state) => this;

            bool ILogger.IsEnabled(LogLevel logLevel) => true;

            void ILogger.Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
            {
                // A null formatter prints an empty message after the level.
                var message = formatter != null ? formatter(state, exception) : null;
                Console.WriteLine($"{logLevel} : {message}");
            }

            void IDisposable.Dispose()
            {
            }
        }

    }
}
