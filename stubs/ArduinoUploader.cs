// Stand-in for the ArduinoUploader package, which no registry here serves: reads an Intel HEX
// file and writes it to an Uno R3 through its STK500 v1 bootloader.
using ArduinoUploader.Hardware;
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace ArduinoUploader.Hardware
{
    /// <summary>
    /// The real ArduinoUploader enum lists several other boards as well; this stub offers UnoR3
    /// only.
    /// </summary>
    public enum ArduinoModel
    {
        UnoR3,
    }
}

namespace ArduinoUploader
{
    public class ArduinoSketchUploaderOptions
    {
        public string FileName { get; set; }
        public string PortName { get; set; }
        public ArduinoModel ArduinoModel { get; set; }
    }

    public class ArduinoSketchUploader
    {
        private const int PageSize = 128;
        private readonly ArduinoSketchUploaderOptions options;
        private SerialPort port;

        public ArduinoSketchUploader(ArduinoSketchUploaderOptions options)
        {
            this.options = options;
        }

        public void UploadSketch()
        {
            byte[] flash = ReadHex(options.FileName, out int length);
            using (port = new SerialPort(options.PortName, 115200) { ReadTimeout = 500 })
            {
                port.Open();
                // A DTR pulse resets the board into its bootloader.
                port.DtrEnable = true;
                Thread.Sleep(50);
                port.DtrEnable = false;
                Sync();

                // The stub never reads options.ArduinoModel and always expects an ATmega328P
                // signature, whereas the real uploader picks the protocol and chip from the chosen
                // model.
                if (!Command(3, 0x75).SequenceEqual(new byte[] { 0x1E, 0x95, 0x0F }))
                    throw new IOException("The board is no ATmega328P");

                Command(0, 0x50);
                for (int address = 0; address < length; address += PageSize)
                {
                    int word = address / 2;
                    Command(0, 0x55, (byte)word, (byte)(word >> 8));
                    Command(0, new byte[] { 0x64, 0, PageSize, (byte)'F' }.Concat(flash.Skip(address).Take(PageSize)).ToArray());
                }
                Command(0, 0x51);
            }
        }

        private void Sync()
        {
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    port.DiscardInBuffer();
                    Command(0, 0x30);
                    return;
                }
                catch (TimeoutException) { }
            }
            throw new IOException("The board does not answer in sync");
        }

        // Sends one command with CRC_EOP and returns the answer between INSYNC and OK.
        private byte[] Command(int answerLength, params byte[] command)
        {
            port.Write(command.Concat(new byte[] { 0x20 }).ToArray(), 0, command.Length + 1);
            if (port.ReadByte() != 0x14)
                throw new IOException("The board is not in sync");
            var answer = new byte[answerLength];
            for (int i = 0; i < answerLength; i++)
                answer[i] = (byte)port.ReadByte();
            if (port.ReadByte() != 0x10)
                throw new IOException("The board did not answer OK");
            return answer;
        }

        // Reads data records into a 32 KiB flash image; length is the end of the highest record.
        private static byte[] ReadHex(string fileName, out int length)
        {
            byte[] flash = Enumerable.Repeat((byte)0xFF, 32 * 1024).ToArray();
            length = 0;
            foreach (string line in File.ReadAllLines(fileName).Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                if (line[0] != ':' || line.Length % 2 == 0)
                    throw new FormatException("Bad HEX line: " + line);
                byte[] record = Enumerable.Range(0, line.Length / 2).Select(i => Convert.ToByte(line.Substring(1 + 2 * i, 2), 16)).ToArray();
                if (record.Length != record[0] + 5 || record.Sum(b => b) % 256 != 0)
                    throw new FormatException("Bad HEX record or checksum: " + line);
                if (record[3] == 1)
                    break;
                if (record[3] == 0)
                {
                    int address = record[1] << 8 | record[2];
                    Array.Copy(record, 4, flash, address, record[0]);
                    length = Math.Max(length, address + record[0]);
                }
            }
            return flash;
        }
    }
}
