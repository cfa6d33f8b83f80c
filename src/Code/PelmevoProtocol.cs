/*
 * Drives a framed request/response protocol over a serial port at 9600 baud with 8 data bits, even
 * parity and one stop bit. A background poller collects incoming bytes in RxBuffer, and after 20
 * ms without new bytes it parses them as one frame. A frame that passes the length, end-marker and
 * checksum checks completes the pending TaskCompletionSource and is passed to OnDataReceived.
 * Outgoing frames carry destination, 0x80, command, length, data, checksum and 0xAA.
 * exchangeSemaphore lets only one send-and-wait exchange run at a time, and semaphore keeps port
 * writes apart from the poller's read and parse passes. Extensions adds per-file Serilog loggers,
 * a task timeout, a build time read from the version, and JSON-copy helpers.
 */
using Serilog.Core;
using Serilog.Events;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using System.IO.Ports;
using System.Windows.Threading;

using Newtonsoft.Json;

using System.Management;
using System.IO;

namespace WPF_fjernkontrol.Code
{
    class PelmevoProtocol : IAsyncDisposable
    {
        /// <summary>
        /// Null until the first Init, and replaced when Init gets a different port name.
        /// </summary>
        SerialPort serialPort;
        /// <summary>
        /// Set when a buffer passes the size and 0xAA checks in ParseRxBuffer.
        /// </summary>
        DateTime LastCom = DateTime.MinValue;
        /// <summary>
        /// Holds received byte values as ints. PollComport appends to it, and ParseRxBuffer trims,
        /// checks and clears it, both from within the poller's semaphore-held pass.
        /// </summary>
        List<int> RxBuffer = new();
        /// <summary>
        /// The running poller, awaited by DisposeAsync so it has left its loop before the port is
        /// disposed.
        /// </summary>
        Task? RecieverTask;
        bool IsRunning;
        /// <summary>
        /// Has one permit and is shared by the poller, SendMessageRaw and IsIdle, so a write never
        /// overlaps a read-and-parse pass.
        /// </summary>
        SemaphoreSlim semaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Limits the debug dot trace to one every 500 ms.
        /// </summary>
        DateTime NextPollTrace = DateTime.MinValue;
        /// <summary>
        /// Has one permit and is held for a whole exchange plus a trailing 100 ms, so only one
        /// caller waits on tcs at a time.
        /// </summary>
        SemaphoreSlim exchangeSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// The earliest time the next frame may go out; SendMessage sets it 100 ms after each send.
        /// </summary>
        DateTime NextMessage = DateTime.MinValue;
        /// <summary>
        /// Set by Init and chooses between a single write and the split mark/even parity write in
        /// SendMessageRaw.
        /// </summary>
        bool IsBluetooth;
        /// <summary>
        /// Receives every frame that passes the checks, including replies that also complete tcs.
        /// It is called from the poller task, not the UI thread.
        /// </summary>
        public Action<int[]> OnDataReceived;


        public PelmevoProtocol()
        {
        }

        /// <summary>
        /// False when no port has been created yet.
        /// </summary>
        public bool PortOpen => serialPort?.IsOpen ?? false;

        /// <summary>
        /// Looks the port up in WMI's Win32_SerialPort by DeviceID. Backslashes and single quotes
        /// are escaped for the WQL string literal. The port counts as Bluetooth when its
        /// PNPDeviceID contains BTHENUM, the Windows Bluetooth enumerator, in any letter case; no
        /// matching row gives false.
        /// </summary>
        private bool CheckIfPortIsBluetooth(string port)
        {
            var escapedPort = (port ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            var searcher = new ManagementObjectSearcher("Select PNPDeviceID from WIN32_SerialPort where DeviceID='" + escapedPort + "'");
            foreach (ManagementObject queryObj in searcher.Get())
            {
                if (queryObj.Properties.Count > 0)
                {
                    var PNPDeviceID = queryObj.Properties["PNPDeviceID"].Value?.ToString() ?? "";
                    if (PNPDeviceID.Contains("BTHENUM", StringComparison.InvariantCultureIgnoreCase))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An empty name does nothing. A new port name first disposes the old port and waits for
        /// its poller to end, so two pollers never read at once, then opens the new port and starts
        /// a poller. The same name only reopens the port and starts a poller if none is running.
        /// Open failures show a message and are not rethrown.
        /// </summary>
        public async Task Init(string port)
        {
            if (string.IsNullOrEmpty(port))
                return;
            if (serialPort?.PortName != port)
            {
                await DisposeAsync();
                try
                {
                    IsBluetooth = CheckIfPortIsBluetooth(port);
                    serialPort = new(port, 9600, Parity.Even, 8, StopBits.One);
                    serialPort.WriteTimeout = 1000;
                    serialPort.ReadTimeout = 1000;
                    // Zero turns off replacement of bytes received with a parity error, so they
                    // reach RxBuffer with their value unchanged.
                    serialPort.ParityReplace = 0;
                    serialPort.ErrorReceived += (sender, args) =>
                    {
                        if (args.EventType == SerialError.Frame)
                        {
                        }

                    };
                    serialPort.Open();
                    IsRunning = true;
                    // The poller starts only after Open succeeds, so a failed open leaves
                    // IsRunning false for the reopen branch to handle.
                    RecieverTask = Task.Run(ComportPollerTask);
                }
                catch
                {
                    MessageBox.Show("Could not open port: " + port);
                }
            }
            else
            {
                try
                {
                    if (!serialPort.IsOpen)
                        serialPort.Open();
                    // A port whose first open failed has no poller yet.
                    if (!IsRunning)
                    {
                        IsRunning = true;
                        RecieverTask = Task.Run(ComportPollerTask);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Could not open port: " + port);
                }
            }
        }



        /// <summary>
        /// Runs about every 10 ms until IsRunning is cleared. A pass that finds waiting bytes reads
        /// them and restarts the stopwatch. A pass with no new bytes parses the buffer once 20 ms
        /// have passed since the last read. For example, a reply arriving in two chunks 5 ms apart
        /// is joined in RxBuffer and parsed only after the line has been quiet for 20 ms.
        /// </summary>
        public async Task ComportPollerTask()
        {
            var sinceLastRead = new Stopwatch();
            while (IsRunning)
            {
                var more = true;
                // While the port is closed, for example after PollComport closed it on a read
                // error, the loop keeps running without reading until Init or CheckPort reopens
                // it.
                if (serialPort.IsOpen)
                {
                    await semaphore.WaitAsync();
                    try
                    {

                        var readBytes = serialPort.BytesToRead;
                        {
                            if (readBytes > 0)
                            {
                                try
                                {
                                    await PollComport();
                                    sinceLastRead.Restart();
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show($"Error reading comport: {ex}");
                                }
                            }
                            else
                            {
                                if (RxBuffer.Any() && sinceLastRead.ElapsedMilliseconds >= 20)
                                {
                                    Debug.WriteLine($"{DateTime.Now:HH:mm:ss.fff} P: {RxBuffer.Count} / {readBytes} Remaning");
                                    // Every return path of ParseRxBuffer gives false, so this loop
                                    // makes one parse call per quiet period.
                                    while (more)
                                    {
                                        more = await ParseRxBuffer();
                                    }
                                    // The buffer is emptied even when parsing rejected it, so
                                    // leftover bytes never join the next frame.
                                    RxBuffer.Clear();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    finally
                    {
                        semaphore.Release();
                    }

                }

                if (NextPollTrace < DateTime.Now)
                {
                    Debug.Write('.');
                    NextPollTrace = DateTime.Now.AddMilliseconds(500);
                }
                await Task.Delay(10);
            }
        }

        /// <summary>
        /// Keeps reading while bytes remain, because more can arrive during a read, and widens each
        /// byte to an int. A read error is written to the console and closes the port, which makes
        /// PortOpen false so sends return early until the port is reopened.
        /// </summary>
        public async Task PollComport()
        {

            lock (RxBuffer)
            {
                try
                {
                    while (serialPort.IsOpen && serialPort.BytesToRead > 0)
                    {
                        var buffer = new byte[serialPort.BytesToRead];
                        serialPort.Read(buffer, 0, buffer.Length);
                        RxBuffer.AddRange(buffer.Select(x => (int)x));
                    }
                }
                catch (Exception ex)
                {
                    Console.Write($"{DateTime.Now} Error: {ex}");
                    serialPort.Close();
                }
            }
        }

        /// <summary>
        /// Sends the command, 0x30 by default, and repeats it until the reply's command byte is
        /// 0x31, 0x14, 0x16, 0x39 or 0x3B. Exceptions, including the 3 s timeout, count as a failed
        /// try. With totalRetries 5 there are five sends, and the callback gets "Retry 1" to "Retry
        /// 5"; the last one comes just before the empty result is returned. Cancellation is checked
        /// before each send and returns the last reply, which may be empty or not accepted.
        /// </summary>
        public async Task<int[]> ReadAll(int destination, int cmd = 0x30, CancellationToken? ct = null, Action<string> callback = null, int totalRetries = 5)
        {
            int[] response = new int[0];
            var retries = totalRetries;
            while (response.Length < 3 ||
                   (response[2] != 0x31 && response[2] != 0x14 && response[2] != 0x16 && response[2] != 0x39 && response[2] != 0x3b))
            {
                if (retries != totalRetries)
                {
                    callback?.Invoke($"Retry {totalRetries - retries}");
                }
                if (retries == 0)
                    return new int[0];
                if (ct?.IsCancellationRequested == true)
                    return response;
                try
                {
                    response = await SendMessageWithResponse(destination, cmd, null, TimeSpan.FromSeconds(3));
                }
                catch
                {
                }
                await Task.Delay(50);
                retries--;
            }
            return response;
        }


        /// <summary>
        /// Sends command 0x22 with the register's low and high byte, then the value's low and high
        /// byte. For register 300 and value 1000 the data is 0x2C, 0x01, 0xE8, 0x03. The cast to
        /// short keeps the low 16 bits, so 40000 goes out as 0x40, 0x9C. Returns true only for a
        /// reply with command 0x08; any exception or other reply gives false.
        /// </summary>
        public async Task<bool> WriteRegister(int destination, int register, int value, TimeSpan? timeout = null)
        {
            try
            {
                Debug.WriteLine($"{DateTime.Now:HH:mm:ss.fff} WriteRegister dest:{destination} reg: {register} with {value}");
                var vbyte = BitConverter.GetBytes((short)value);
                var response = await SendMessageWithResponse(destination, 0x22, new int[] { register % 256, register / 256, vbyte[0], vbyte[1] }, timeout);
                if (response.Length > 3 && response[2] == 0x08)
                    return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Sends command 0x21 with the register bytes and two zero value bytes. It accepts a reply
        /// with command 0x22 and reads a signed 16-bit value from frame bytes 6 and 7, low byte
        /// first, so 0xFF, 0xFF gives -1. Any other reply throws TimeoutException, and a timeout
        /// while waiting propagates as well.
        /// </summary>
        public async Task<int> ReadRegister(int destination, int register, TimeSpan? timeout = null)
        {
            var response = await SendMessageWithResponse(destination, 0x21, new int[] { register % 256, register / 256, 0x00, 0x00 }, timeout);
            if (response.Length > 3 && response[2] == 0x22)
            {
                return BitConverter.ToInt16(response.Select(x => (byte)x).ToArray(), 6);
            }
            throw new TimeoutException("wrong response");
        }

        /// <summary>
        /// Returns the first valid frame parsed after the send, whatever its source or command,
        /// because ParseRxBuffer completes whichever tcs is current. A closed port gives an empty
        /// array at once. A missing reply throws TimeoutException after the timeout, 3 s by
        /// default. The 100 ms wait in finally runs on every path before the next exchange can
        /// start.
        /// </summary>
        public async Task<int[]> SendMessageWithResponse(int destination, int command, int[]? data = null, TimeSpan? timeout = null)
        {

            await exchangeSemaphore.WaitAsync();
            try
            {
                if (!PortOpen)
                {
                    return new int[0];
                }
                timeout ??= TimeSpan.FromSeconds(3);
                Debug.WriteLine($"{DateTime.Now:HH:mm:ss.fff} SendMessageWithResponse Sending");
                await SendMessage(destination, command, data);
                Debug.WriteLine($"{DateTime.Now:HH:mm:ss.fff} SendMessageWithResponse Waiting");
                int[] result = await tcs.Task.WithTimeout(timeout.Value);
                Debug.WriteLine($"{DateTime.Now:HH:mm:ss.fff} SendMessageWithResponse Response {result?.Length}");
                return result;
            }
            finally
            {
                await Task.Delay(100);
                exchangeSemaphore.Release();
            }
        }

        /// <summary>
        /// Uses the same lock and trailing 100 ms as an exchange but does not wait; a reply that
        /// arrives still completes tcs and goes to OnDataReceived.
        /// </summary>
        public async Task SendMessageDirect(int destination, int command, int[]? data = null)
        {

            await exchangeSemaphore.WaitAsync();
            try
            {
                if (!PortOpen)
                {
                    return;
                }
                await SendMessage(destination, command, data);
            }
            finally
            {
                await Task.Delay(100);
                exchangeSemaphore.Release();
            }
        }

        /// <summary>
        /// Tries up to 10 times for a reply with command 0x08. A closed port gives empty replies,
        /// so all 10 tries run before the TimeoutException here. A timeout inside
        /// SendMessageWithResponse is not caught, so it ends the retries at once.
        /// </summary>
        public async Task<int[]> SendMessageWithAck(int destination, int command, int[]? data = null, TimeSpan? timeout = null)
        {
            int[] response = new int[0];
            var retries = 10;
            while ((response.Length < 3 || response[2] != 0x08) && retries > 0)
            {
                response = await SendMessageWithResponse(destination, command, data, timeout);
                await Task.Delay(50);
                retries--;
            }
            if (response.Length < 3 || response[2] != 0x08)
                throw new TimeoutException("Failed to get ACK");
            return response;
        }


        /// <summary>
        /// Replaced before each write and in IsIdle. Because the new source exists before the bytes
        /// go out, a fast reply always has a pending source to complete.
        /// </summary>
        TaskCompletionSource<int[]> tcs = new TaskCompletionSource<int[]>();

        /// <summary>
        /// The length byte counts the whole frame, 4 header bytes plus data plus checksum and 0xAA.
        /// The checksum makes all bytes sum to 0 mod 256. For destination 1, command 0x30 and no
        /// data, the header is 0x01, 0x80, 0x30, 0x06, summing to 183; adding 0xAA (170) gives 353,
        /// so the checksum is 512 - 353 = 159 (0x9F). Data values are cast to byte, keeping only
        /// the low 8 bits.
        /// </summary>
        private async Task SendMessage(int destination, int command, int[]? data = null)
        {
            if (NextMessage > DateTime.Now)
                await Task.Delay(Math.Max(0, (int)(NextMessage - DateTime.Now).TotalMilliseconds));

            data ??= new int[0];
            List<byte> message = new List<byte>()
            {
                (byte)destination,
                0x80,
                (byte)command,
                (byte)(6+data.Length)
            };
            message.AddRange(data.Select(x => (byte)x));
            byte checksum = 0;
            foreach (var b in message)
            {
                checksum -= b;
            }
            checksum -= 0xAA;
            message.Add(checksum);
            message.Add(0xAA);
            tcs = new TaskCompletionSource<int[]>();

            await SendMessageRaw(message.ToArray());
            NextMessage = DateTime.Now.AddMilliseconds(100);
        }

        /// <summary>
        /// On a closed port nothing is written; SendMessage has still replaced tcs and moved
        /// NextMessage by then.
        /// </summary>
        public async Task SendMessageRaw(byte[] data)
        {
            if (!PortOpen)
                return;
            string logString = $"{DateTime.Now:HH:mm:ss.fff} TX: {string.Join(",", data.Select(x => x.ToString("X")))}";
            Debug.WriteLine(logString);
            await semaphore.WaitAsync();
            try
            {
                if (IsBluetooth)
                    serialPort.Write(data, 0, data.Length);
                else
                {
                    // Sends the first byte with the parity bit forced to 1 and the rest with even
                    // parity. Write returns once the bytes are handed to the driver, so the 25 ms
                    // pause gives the first byte time to leave before the parity setting changes.
                    // Bluetooth ports get the whole frame in one write at the port's even parity.
                    serialPort.Parity = Parity.Mark;
                    serialPort.Write(data, 0, 1);
                    await Task.Delay(25);
                    serialPort.Parity = Parity.Even;
                    serialPort.Write(data, 1, data.Length - 1);
                }
            }
            finally
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// Leading and trailing zero bytes are stripped first, and fewer than 6 remaining bytes,
        /// the size of an empty frame, are rejected. The byte at index Length-1 must be 0xAA, and
        /// the first Length bytes must sum to 0 mod 256, so the frame 01,80,30,06,9F,AA passes.
        /// Bytes after Length are not checked but stay in the array that is handed on.
        /// </summary>
        private async Task<bool> ParseRxBuffer()
        {
            if (!RxBuffer.Any())
            {
                Debug.WriteLine($"RX: NO DATA");
                return false;
            }

            string logString = $"{DateTime.Now:HH:mm:ss.fff} RX RAW: {string.Join(",", RxBuffer.Select(x => x.ToString("X")))}";

            var trimmedMessage = RxBuffer.SkipWhile(x => x == 0).Reverse().SkipWhile(x => x == 0).Reverse().ToList();
            RxBuffer.Clear();
            RxBuffer.AddRange(trimmedMessage);

            if (RxBuffer.Count < 6)
            {
                Debug.WriteLine($"RX: TOO SMALL, ignoring");
                return false;
            }

            logString = $"{DateTime.Now:HH:mm:ss.fff} RX: {string.Join(",", RxBuffer.Select(x => x.ToString("X")))}";

            Debug.WriteLine(logString);

            if (!RxBuffer.Any(x => x == 0xAA))
            {
                Debug.WriteLine($"RX: NO AA FOUND, ignoring");
                return false;
            }

            LastCom = DateTime.Now;
            int Destination = RxBuffer[0];

            int Source = RxBuffer[1];
            int Command = RxBuffer[2];
            int Length = RxBuffer[3];
            if (Length == 0 || RxBuffer.Count < Length || RxBuffer[Length - 1] != 0xAA)
            {
                RxBuffer.Clear();
                return false;
            }
            var message = RxBuffer.Take(Length);
            byte checksum = 0;
            foreach (var b in message)
            {
                checksum -= (byte)b;
            }
            if (checksum != 0)
            {
                RxBuffer.Clear();
                return false;
            }
            // Only a pending source is completed, so a frame that arrives when no exchange is
            // waiting goes only to OnDataReceived.
            if (!tcs.Task.IsCompleted)
                tcs.SetResult(RxBuffer.ToArray());

            // Cleared before the handler runs, so a handler that throws cannot get the same frame
            // again.
            var frame = RxBuffer.ToArray();
            RxBuffer.Clear();
            lock (this)
            {
                OnDataReceived?.Invoke(frame);
            }
            return false;
        }

        /// <summary>
        /// Reopens a closed port by calling Init with its current name, which takes the reopen
        /// branch and restarts the poller if it has stopped.
        /// </summary>
        public async Task CheckPort()
        {
            if (!serialPort.IsOpen)
            {
                try
                {
                    await Init(serialPort.PortName);
                    Console.Write(PortOpen ? "(Port Opened)" : "(Port Closed)");
                }
                catch (Exception ex)
                {
                    Console.Write("(Port Closed)");
                }
            }
        }

        /// <summary>
        /// The port is closed before IsRunning is cleared and the poller is awaited, so the
        /// poller's last pass finds the port closed and leaves within about one 10 ms delay before
        /// Dispose runs.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (serialPort != null)
            {
                serialPort.Close();
                IsRunning = false;
                if (RecieverTask != null)
                    await RecieverTask;
                serialPort?.Dispose();
            }
        }

        /// <summary>
        /// Clears the buffer under the port lock, installs a fresh tcs and waits 2 s. Any valid
        /// frame in that time returns false. Silence, noise or frames that fail the checks return
        /// true, since only a valid frame completes tcs.
        /// </summary>
        internal async Task<bool> IsIdle()
        {
            await semaphore.WaitAsync();
            RxBuffer.Clear();
            semaphore.Release();
            tcs = new TaskCompletionSource<int[]>();
            try
            {
                await tcs.Task.WithTimeout(TimeSpan.FromSeconds(2));
                return false;
            }
            catch
            {
            }
            return true;
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// One Serilog logger per file name, created on first use and kept for the life of the
        /// process.
        /// </summary>
        static Dictionary<string, Logger> Loggers = new Dictionary<string, Logger>();

        /// <summary>
        /// Writes an Information entry to Logs\FileName, a path relative to the current working
        /// directory. Files roll each month and at 10,000,000 bytes, the last 12 are kept, and
        /// shared allows several processes to write to the same file. A stopwatch adds its elapsed
        /// time as a prefix, such as "[42ms] text", and is then stopped.
        /// </summary>
        public static void Log(string FileName, string Log, Stopwatch stopwatch = null)
        {
            try
            {
                if (!Loggers.ContainsKey(FileName))
                {
                    var logger = new LoggerConfiguration()
            .WriteTo.File(Path.Combine("Logs", FileName),
    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
    fileSizeLimitBytes: 10000000,
    shared: true,
    retainedFileCountLimit: 12,
    rollingInterval: RollingInterval.Month,
    rollOnFileSizeLimit: true).CreateLogger();
                    Loggers.Add(FileName, logger);
                }

                if (stopwatch != null)
                {
                    Log = $"[{stopwatch.ElapsedMilliseconds}ms] {Log}";
                    stopwatch.Stop();
                }
                Loggers[FileName].Write(LogEventLevel.Information, Log);
            }
            catch (Exception) //Do not crash on logging errors
            {

            }
        }

        /// <summary>
        /// Races the task against a delay. When the task wins, the delay is cancelled and the task
        /// is awaited, so its result or exception comes through. When the delay wins,
        /// TimeoutException is thrown while the original task keeps running, and its later result
        /// is ignored.
        /// </summary>
        public static async Task<TResult> WithTimeout<TResult>(this Task<TResult> task, TimeSpan timeout)
        {
            using var timeoutCancellationTokenSource = new CancellationTokenSource();

            var completedTask = await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token));
            if (completedTask == task)
            {
                timeoutCancellationTokenSource.Cancel();
                return await task;
            }
            throw new TimeoutException("The operation has timed out.");
        }


        /// <summary>
        /// Parses the text after "+build" in the informational version with the exact format
        /// yyyy-MM-ddTHH:mm:ss:fffZ, which uses a colon before the milliseconds. A missing
        /// attribute, or "+build" absent or at position 0, returns default(DateTime). A suffix that
        /// does not match the format throws FormatException.
        /// </summary>
        public static DateTime GetLinkerTime(this Assembly assembly)
        {
            var attribute = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            if (attribute?.InformationalVersion != null)
            {
                var value = attribute.InformationalVersion;
                var index = value.IndexOf("+build");
                if (index > 0)
                {
                    value = value.Substring(index + "+build".Length);
                    return DateTime.ParseExact(value, "yyyy-MM-ddTHH:mm:ss:fffZ", CultureInfo.InvariantCulture);
                }
            }

            return default;
        }

        /// <summary>
        /// Deep copy by JSON round trip; members marked JsonIgnore are not copied and come back
        /// with their defaults.
        /// </summary>
        public static T JsonClone<T>(this T obj)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
        }

        /// <summary>
        /// Copies into another type by matching JSON property names;
        /// RegisterSelectionUI.FromRegisterSelection uses it.
        /// </summary>
        public static T2 JsonCloneTo<T2>(this object obj)
        {
            return JsonConvert.DeserializeObject<T2>(JsonConvert.SerializeObject(obj));
        }
    }
}
