// Stand-in for the robot controller: listens on 127.0.0.1 at the port given (10040 when none is)
// and answers until the process is ended. It is no real controller.
using System;
using System.Threading;

var controller = new AlteRex.Stubs.Controller(args.Length > 0 ? int.Parse(args[0]) : 10040);
Console.WriteLine($"Stand-in controller listening on 127.0.0.1:{controller.Port}");
Thread.Sleep(Timeout.Infinite);
