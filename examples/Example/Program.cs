using System;
using System.IO;
using AlteRex;

var robot = new AlteRex.AlteRex();
robot.Open(args.Length > 0 ? args[0] : "127.0.0.1", args.Length > 1 ? int.Parse(args[1]) : 10040);

var answer = robot.NumSnglW(1, 12345);
Console.WriteLine($"NumSnglW 12345: {answer.Status}");
answer = robot.NumSnglR(1, out int number);
Console.WriteLine($"NumSnglR: {number} {answer.Status}");

answer = robot.Str16SnglW(1, "HELLO ROBOT");
Console.WriteLine($"Str16SnglW \"HELLO ROBOT\": {answer.Status}");
answer = robot.Str16SnglR(1, out string text);
Console.WriteLine($"Str16SnglR: \"{text}\" {answer.Status}");

answer = robot.StsSnglR(out StatusData status);
Console.WriteLine($"StsSnglR: {status.Data1} {status.Data2} {answer.Status}");

// LoadFile and ListFile need at least two error-code slots; RuleTests expects a one-element array
// to throw before anything is sent.
var errors = new ErrorCode[2];
File.WriteAllText("EXAMPLE.JBI", "/JOB\r\n//NAME EXAMPLE\r\nNOP\r\nEND\r\n");
Console.WriteLine($"LoadFile EXAMPLE.JBI: {robot.LoadFile("EXAMPLE.JBI", errors)}");
var list = string.Empty;
Console.WriteLine($"ListFile *.JBI: {robot.ListFile("*.JBI", errors, ref list)}");
Console.Write(list);

robot.Close();
