/*
 * Runs the command-line converter's entry point by reflection, with console output captured, and
 * checks the exit codes and printed text for bad arguments. It also checks that the memory flush
 * helper lets an unreferenced object be collected. RunProgram swaps Console.Out and puts it back
 * in a finally block, so later tests write to the real console even if Main throws.
 */
using NSXpsConvert;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

namespace XpsConvertTests
{
    public class XpsConvertTests
    {
        // Calls the program's entry point as the runtime does and returns its exit code and output.
        static int RunProgram(string[] args, out string output)
        {
            MethodInfo main = Assembly.Load("XpsConvertCmd").EntryPoint;
            TextWriter saved = Console.Out;
            StringWriter captured = new StringWriter();
            Console.SetOut(captured);
            try
            {
                // Main's string[] parameter must be wrapped in an object array, and the cast
                // assumes Main returns int.
                int code = (int)main.Invoke(null, new object[] { args });
                output = captured.ToString();
                return code;
            }
            finally
            {
                Console.SetOut(saved);
            }
        }

        [Fact]
        public void TooFewArgumentsPrintsUsageAndReturnsMinusOne()
        {
            string output;
            // Four arguments, one fewer than the five named in the usage line.
            Assert.Equal(-1, RunProgram(new[] { "a.xps", "a.tif", "150", "1" }, out output));
            Assert.Equal("args: xpspath imgpath dpi pageFrom pageTo" + Environment.NewLine, output);
        }

        [Fact]
        public void NonNumericDpiReturnsTwoAndPrintsNothing()
        {
            string output;
            // "high" cannot be read as a dpi, so the program must exit with 2 before writing
            // anything.
            Assert.Equal(2, RunProgram(new[] { "a.xps", "a.tif", "high", "1", "2" }, out output));
            Assert.Equal("", output);
        }

        /// <summary>
        /// NoInlining keeps the object's only strong reference inside this frame, so nothing in the
        /// test keeps it alive during the flush.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static WeakReference MakeUnreferencedObject()
        {
            return new WeakReference(new object());
        }

        [Fact]
        public void FlushMemoryReclaimsUnreferencedObjects()
        {
            WeakReference weak = MakeUnreferencedObject();
            XpsConvert.FlushMemory();
            Assert.False(weak.IsAlive);
        }
    }
}
