/*
 * Captures Trace output in a string while ArduinoHandler.LoadHex runs, to check that both the call
 * and its returned result are written as trace lines.
 */
using Manager.ArduinoHandlers;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Manager.Tests
{
    public class LogTests
    {
        [Fact]
        public void MarkedCallWritesItsLines()
        {
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            ArduinoHandler.ArduinoPort = "";

            ArduinoHandler.LoadHex();

            Trace.Listeners.Remove(listener);
            // Flushing pushes buffered text into the writer before it is read; the result line
            // shows ArduinoResult's full type name.
            listener.Flush();
            Assert.Contains("ArduinoHandler.LoadHex()", writer.ToString());
            Assert.Contains("LoadHex => Manager.ArduinoHandlers.ArduinoResult", writer.ToString());
        }
    }
}
