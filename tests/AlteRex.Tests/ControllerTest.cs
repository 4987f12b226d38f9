/*
 * Base for controller tests: the constructor opens the robot on the controller's port, Dispose
 * closes the robot before the controller, and the helpers build byte bodies.
 */
using System;
using System.Linq;
using System.Text;
using AlteRex.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlteRex.Tests
{
    /// <summary>
    /// Each test gets its own stand-in controller on a free port and an AlteRex opened on it.
    /// </summary>
    public abstract class ControllerTest : IDisposable
    {
        protected readonly Controller controller = new(0);
        protected readonly AlteRex robot = new();

        protected ControllerTest()
        {
            robot.Open("127.0.0.1", controller.Port);
        }

        public void Dispose()
        {
            robot.Close();
            controller.Dispose();
        }

        protected static byte[] Text(string text, int size)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            // Pads with zeros or cuts to exactly size bytes, so "AB" with size 4 gives 41 42 00
            // 00.
            Array.Resize(ref bytes, size);
            return bytes;
        }

        /// <summary>
        /// Non-array parts must be boxed ints or the cast throws; each gives four host-order bytes,
        /// 5 becoming 05 00 00 00 on little-endian.
        /// </summary>
        protected static byte[] Join(params object[] parts) => parts.SelectMany(p => p is byte[] b ? b : BitConverter.GetBytes((int)p)).ToArray();
    }
}
