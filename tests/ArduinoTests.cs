/*
 * Tests the static ArduinoHandler against a simulated board and compares the text the board
 * appends to a log file while each call runs. The tests share the handler's static port and
 * connection. Each logged check therefore calls Search again first, and the no-board test clears
 * that state itself.
 */
using Manager.ArduinoHandlers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Manager.Tests
{
    // Runs against the stand-in Uno that stubs/with-devices starts at UNO_PORT, logging to UNO_LOG.
    public class ArduinoTests
    {
        private static readonly string Log = Environment.GetEnvironmentVariable("UNO_LOG");

        /// <summary>
        /// Records the log length before the call, so only newly appended text is returned. It then
        /// polls up to 50 times, 100 ms apart (about five seconds), until the marker appears. If
        /// the marker never arrives, it returns whatever was logged, and the caller's Equal fails.
        /// </summary>
        private static string LoggedDuring(Func<ArduinoResult> call, string last)
        {
            ArduinoHandler.Search();
            int start = File.ReadAllText(Log).Length;
            ArduinoResult result = call();
            Assert.True(result.Success, result.Message);
            string logged = "";
            for (int i = 0; i < 50 && !logged.Contains(last); i++, Thread.Sleep(100))
                logged = File.ReadAllText(Log).Substring(start);
            return logged;
        }

        [Fact]
        public void SearchFindsTheBoardThatAnswersFirmata()
        {
            ArduinoResult result = ArduinoHandler.Search();

            Assert.Equal(Environment.GetEnvironmentVariable("UNO_PORT"), result.Port);
            Assert.Equal(result.Port, ArduinoHandler.ArduinoPort);
        }

        [Fact]
        public void LoadHexFlashesTheBoard()
        {
            // 128 bytes is one page of the uploader's PageSize, written at word address 0.
            Assert.Equal("flashed 128 bytes at 0x0000\n", LoggedDuring(ArduinoHandler.LoadHex, "flashed"));
        }

        [Fact]
        public void SendSetsEveryPinToPwmThenItsValue()
        {
            var pins = new List<Tuple<int, int>> { Tuple.Create(9, 128), Tuple.Create(10, 255) };

            // The expected order shows that both pins are switched to PWM mode (3) before either
            // value is written.
            Assert.Equal("pin 9 mode 3\npin 10 mode 3\npin 9 value 128\npin 10 value 255\n", LoggedDuring(() => ArduinoHandler.Send(pins), "pin 10 value"));
        }

        [Fact]
        public void LoadHexAndSendWithoutABoardFail()
        {
            ArduinoHandler.ArduinoPort = "";
            // Clears the private static connection through reflection, so the handler sees no
            // board; Search in the other tests restores it.
            typeof(ArduinoHandler).GetField("_connection", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            Assert.Equal("Arduino bulunamadı", ArduinoHandler.LoadHex().Message);
            Assert.False(ArduinoHandler.Send(new List<Tuple<int, int>>()).Success);
        }
    }
}
