// Stand-in for the battery management system (BMS) device that BatteryView talks to over a
// serial line. It talks on stdin/stdout, and socat puts it behind a pseudo-terminal:
//   socat pty,raw,echo=0,link=PORT EXEC:"mono BmsDevice.exe --name N --board B ..."
// The console answers each line and then prints the prompt; `updata` (or --boot) enters the
// bootloader, which receives the firmware by XMODEM and writes it to the --image file. Device
// name, board, barcode and total coulomb come from the command line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace BmsDevice
{
    public static class Program
    {
        private const byte SOH = 0x01, CTRLC = 0x03, EOT = 0x04, ACK = 0x06, NAK = 0x15, PAD = 0x1A;
        private const string Prompt = "ralnovex>";

        private static readonly BlockingCollection<int> _input = new BlockingCollection<int>();
        private static readonly Stream _output = Console.OpenStandardOutput();
        private static readonly Dictionary<string, string> _options = new Dictionary<string, string>
        {
            { "--name", "" }, { "--board", "" }, { "--barcode", "" }, { "--coul", "0" }, { "--image", "received.bin" }
        };

        public static void Main(string[] args)
        {
            bool boot = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--boot")
                    boot = true;
                else if (_options.ContainsKey(args[i]) && i + 1 < args.Length)
                    _options[args[i]] = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: BmsDevice [--name N] [--board B] [--barcode C] [--coul N] [--image FILE] [--boot]");
                    Environment.Exit(2);
                }
            }

            Stream input = Console.OpenStandardInput();
            new Thread(() =>
            {
                int b;
                while ((b = input.ReadByte()) >= 0)
                    _input.Add(b);
                _input.CompleteAdding();
            }) { IsBackground = true }.Start();

            if (boot)
                Bootloader(true);
            ConsoleLoop();
        }

        /// <summary>The next byte from the line, -1 after the timeout; ends the program at the end of input.</summary>
        private static int Next(int timeout)
        {
            int b;
            if (_input.TryTake(out b, timeout))
                return b;
            if (_input.IsCompleted)
                Environment.Exit(0);
            return -1;
        }

        private static void Write(string text)
        {
            Write(Encoding.ASCII.GetBytes(text));
        }

        private static void Write(params byte[] bytes)
        {
            _output.Write(bytes, 0, bytes.Length);
            _output.Flush();
        }

        private static void ConsoleLoop()
        {
            StringBuilder line = new StringBuilder();
            while (true)
            {
                int b = Next(Timeout.Infinite);
                if (b == '\r' || b == '\n')
                {
                    if (Command(line.ToString().Trim()))
                        Write(Prompt);
                    line.Clear();
                }
                else if (b == CTRLC)
                    line.Clear();
                else if (b >= 0)
                    line.Append((char)b);
            }
        }

        /// <summary>Answers one console line; false when no prompt follows the answer.</summary>
        private static bool Command(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            switch (words.Length == 0 ? "" : words[0])
            {
                case "":
                    break;
                case "info":
                    Write("Device name : " + _options["--name"] + "\r\n"
                        + "Board       : " + _options["--board"] + "\r\n"
                        + "Barcode     : " + _options["--barcode"] + "\r\n");
                    break;
                case "totalcoul":
                    Write("Total Coul : " + _options["--coul"] + "\r\n");
                    break;
                case "setbar":
                    _options["--barcode"] = words.Length > 1 ? words[1].Trim() : "";
                    Write("Test result:pass\r\n");
                    break;
                case "eepclr":
                    Write("Command completed successfully\r\n");
                    break;
                case "trst":
                    Write("System reset\r\n");
                    break;
                case "quit":
                    Write("cmdquit\r\n");
                    return false;
                case "updata":
                    Bootloader(false);
                    return false;
                default:
                    Write("Unknown command: " + words[0] + "\r\n");
                    break;
            }
            return true;
        }

        private static void StartFlag()
        {
            Write((byte)'C', NAK, NAK, NAK);
        }

        /// <summary>
        /// Waits for the first frame (in boot mode repeating the start flag, answering the first
        /// `ralnovex` line with `Program start`, Ctrl-C going back to the console), then receives
        /// frames until EOT.
        /// </summary>
        private static void Bootloader(bool boot)
        {
            List<byte> image = new List<byte>();
            StringBuilder line = new StringBuilder();
            bool started = false, programStarted = false;
            byte expected = 1;
            StartFlag();
            while (true)
            {
                int b = Next(started ? Timeout.Infinite : 3000);
                if (b == SOH)
                {
                    started = true;
                    byte[] frame = new byte[131];
                    int n = 0;
                    while (n < frame.Length && (b = Next(1000)) >= 0)
                        frame[n++] = (byte)b;
                    byte sum = (byte)frame.Skip(2).Take(128).Sum(x => (int)x);
                    if (n < frame.Length || frame[0] + frame[1] != 255 || frame[130] != sum
                        || (frame[0] != expected && frame[0] != (byte)(expected - 1)))
                    {
                        Write(NAK);
                        continue;
                    }
                    if (frame[0] == expected)
                    {
                        image.AddRange(frame.Skip(2).Take(128));
                        expected++;
                    }
                    Write(ACK);
                }
                else if (b == EOT && started)
                {
                    Write(ACK);
                    int length = image.Count;
                    while (length > 0 && image[length - 1] == PAD)
                        length--;
                    File.WriteAllBytes(_options["--image"], image.Take(length).ToArray());
                    Thread.Sleep(500);
                    Write("ok");
                    return;
                }
                else if (!started)
                {
                    if (b == CTRLC)
                        return;
                    if (b < 0 && boot)
                        StartFlag();
                    else if (b == '\r' || b == '\n')
                    {
                        if (line.ToString().Trim() == "ralnovex" && !programStarted)
                        {
                            programStarted = true;
                            Write("Program start\r\n");
                            StartFlag();
                        }
                        line.Clear();
                    }
                    else if (b >= 0)
                        line.Append((char)b);
                }
            }
        }
    }
}
