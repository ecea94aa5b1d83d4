/*
 * Finds an Arduino's serial port, flashes it with the StandardFirmata sketch, and drives its pins
 * over Firmata. Search must run first. It stores the port name in ArduinoPort, which LoadHex
 * uploads to, and the Firmata connection in _connection, which Send reopens on each call. Each
 * method catches its own exceptions and reports the outcome as an ArduinoResult with a Success
 * flag and a message.
 */
using ArduinoUploader;
using ArduinoUploader.Hardware;
using Manager.LogHandlers;
using Solid.Arduino;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Reflection;

namespace Manager.ArduinoHandlers
{
    public static class ArduinoHandler
    {
        /// <summary>
        /// Empty until Search finds a port; LoadHex refuses to upload while it is empty.
        /// </summary>
        public static string ArduinoPort { get; set; } = string.Empty;
        /// <summary>
        /// Assigned by the Firmata probe in Search and left closed there; Send opens and closes it
        /// around each batch of pin writes.
        /// </summary>
        private static ISerialConnection _connection = null;

        [LogAspect]
        public static ArduinoResult Search()
        {
            // Up to three Firmata probes. Exceptions are swallowed, so a failing probe just moves
            // on to the next try. If all three fail, control falls through to the WMI lookup.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    _connection = EnhancedSerialConnection.Find();
                    if (_connection != null)
                    {
                        string portName = _connection.PortName;
                        ArduinoPort = portName;
                        // Closed right away so the port is free for the uploader in LoadHex; Send
                        // reopens it.
                        _connection.Close();
                        return new ArduinoResult { Success = true, Message = "", Port = portName };
                    }
                }
                catch (Exception) { }
            }

            // This fallback finds CH340 USB-serial adapters by device name. In that case
            // _connection stays null, so Send fails until Firmata answers.
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"))
                {
                    foreach (var device in searcher.Get())
                    {
                        var name = device["Name"]?.ToString();
                        var deviceId = device["DeviceID"]?.ToString();

                        if (!string.IsNullOrEmpty(name) && name.Contains("CH340"))
                        {
                            // For a device named "USB-SERIAL CH340 (COM5)", LastIndexOf finds
                            // "(COM" and +1 skips the "(", giving "COM5)". The Trim then strips
                            // the ")" to leave "COM5".
                            var com = name.Substring(name.LastIndexOf("(COM") + 1).Trim('(', ')');
                            ArduinoPort = com;
                            return new ArduinoResult { Success = true, Message = "CH340 cihazı bulundu.", Port = com };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new ArduinoResult { Success = false, Message = "WMI hatası: " + ex.Message, Port = "" };
            }

            return new ArduinoResult { Success = false, Message = "Arduino bulunamadı.", Port = "" };
        }

        [LogAspect]
        public static ArduinoResult LoadHex()
        {
            try
            {
                if (string.IsNullOrEmpty(ArduinoPort))
                    return new ArduinoResult { Success = false, Message = "Arduino bulunamadı", Port = "" };

                // The hex file is read from the folder of the running assembly and flashed as for
                // an Uno R3 board, to the port found by Search.
                ArduinoSketchUploader uploader = new ArduinoSketchUploader(
                    new ArduinoSketchUploaderOptions
                    {
                        FileName = Path.Combine(
                            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                            "StandardFirmata.ino.hex"),
                        PortName = ArduinoPort,
                        ArduinoModel = ArduinoModel.UnoR3
                    });

                uploader.UploadSketch();

                return new ArduinoResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new ArduinoResult { Success = false, Message = "Arduino Hex yükleme sırasında bir hata oluştu: " + ex.Message };
            }
        }

        [LogAspect]
        public static ArduinoResult Send(List<Tuple<int, int>> pins)
        {
            try
            {
                if (_connection == null)
                {
                    // With no Firmata connection nothing can be sent, so this fails.
                    return new ArduinoResult { Success = false, Message = "Arduino bulunamadı" };
                }

                _connection.Open();
                using (var session = new ArduinoSession(_connection))
                {
                    // Item1 is the pin number and Item2 the value passed to SetDigitalPin. Every
                    // pin's mode is set to PwmOutput before any value is written, so for [(9,
                    // 128), (10, 0)] both modes are set first, then 128 and 0 are written.
                    foreach (var pin in pins)
                        session.SetDigitalPinMode(pin.Item1, Solid.Arduino.Firmata.PinMode.PwmOutput);

                    foreach (var pin in pins)
                        session.SetDigitalPin(pin.Item1, pin.Item2);
                }
                _connection.Close();

                return new ArduinoResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new ArduinoResult { Success = false, Message = "Arduino Hata: " + ex.Message };
            }
        }
    }

    /// <summary>
    /// Port is filled only by Search; LoadHex and Send leave it null.
    /// </summary>
    public class ArduinoResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Port { get; set; }
    }
}
