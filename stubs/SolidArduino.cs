// Stand-in for the SolidSoils4Arduino package (namespace Solid.Arduino), which no registry here
// serves: the members ArduinoHandler calls, speaking Firmata over System.IO.Ports.SerialPort.
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Solid.Arduino
{
    public interface ISerialConnection
    {
        string PortName { get; }
        void Open();
        void Close();
        void Write(byte[] buffer, int offset, int count);
    }

    public class EnhancedSerialConnection : SerialPort, ISerialConnection
    {
        public EnhancedSerialConnection(string portName) : base(portName, 57600)
        {
            ReadTimeout = 1000;
        }

        // Sends the firmware query to each port and returns the first that answers with a firmware
        // report, still open; null when none does.
        public static ISerialConnection Find()
        {
            foreach (string portName in GetPortNames())
            {
                var connection = new EnhancedSerialConnection(portName);
                try
                {
                    connection.Open();
                    connection.Write(new byte[] { 0xF0, 0x79, 0xF7 }, 0, 3);
                    while (connection.ReadByte() != 0xF0) { }
                    if (connection.ReadByte() == 0x79)
                    {
                        while (connection.ReadByte() != 0xF7) { }
                        return connection;
                    }
                }
                catch (Exception) { }
                connection.Close();
            }
            return null;
        }
    }

    public class ArduinoSession : IDisposable
    {
        private readonly ISerialConnection connection;

        public ArduinoSession(ISerialConnection connection)
        {
            this.connection = connection;
        }

        public void SetDigitalPinMode(int pinNumber, Firmata.PinMode mode)
        {
            Send(0xF4, (byte)pinNumber, (byte)mode);
        }

        // Writes a PWM value: an analog message for pins 0-15, an extended analog one above.
        public void SetDigitalPin(int pinNumber, long level)
        {
            if (pinNumber < 16)
            {
                Send((byte)(0xE0 | pinNumber), (byte)(level & 0x7F), (byte)((level >> 7) & 0x7F));
                return;
            }
            var message = new List<byte> { 0xF0, 0x6F, (byte)pinNumber };
            do
            {
                message.Add((byte)(level & 0x7F));
                level >>= 7;
            } while (level > 0);
            message.Add(0xF7);
            Send(message.ToArray());
        }

        private void Send(params byte[] message)
        {
            connection.Write(message, 0, message.Length);
        }

        public void Dispose() { }
    }
}

namespace Solid.Arduino.Firmata
{
    public enum PinMode
    {
        PwmOutput = 3,
    }
}
