/*
 * Drives a serial port that links to CPR devices: it opens the port, probes for a device, sends
 * commands and forwards parsed replies as DeviceRead events. ConnectAsync opens the port, hooks
 * DataReceived, starts a repeating ten-second dispatcher timer and sends a first scan one second
 * later. Incoming bytes go through an EvvaZoBTSerialParser. A CPRDeviceConnected reply sets
 * _hasReponse, and while it is still false a timer tick closes the port and raises
 * NotAvaiilableConnection. Device commands go out through SendPackedByteAsync, which wraps
 * EvvaZoCommand output in a checksummed frame addressed by the device's number.
 */
using System.Diagnostics;
using System.IO.Ports;

namespace DeviceService
{
    public class MAUISerial : IDisposable
    {
        public event EventHandler NotAvaiilableConnection;
        bool _hasReponse = false;
        EvvaZoBTSerialParser _parser;
        SerialPort _serialPort;
        /// <summary>
        /// Unhooks DataReceived before closing, so no further reads reach the parser. The timer is
        /// stopped but keeps its Tick handler, so a later ConnectAsync reuses it.
        /// </summary>
        public void Dispose()
        {
            timerToScan?.Stop();
            if (_serialPort != null)
            {
                _serialPort.DataReceived -= _serialPort_DataReceived;
                _serialPort.Close();
                _serialPort.Dispose();
                _serialPort = null;
            }
            GC.Collect();
        }
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public event EventHandler Connected;
        public event EventHandler DisConnected;
        IDispatcherTimer timerToScan;
        public MAUISerial()
        {
            _parser = new EvvaZoBTSerialParser();
           
        }
        public event EventHandler<DeviceEventArgs> DeviceRead;
        public bool IsOpen()
        {
            return _serialPort != null && _serialPort.IsOpen;
        }
        /// <summary>
        /// DeviceID becomes the port name. Returns false if the open fails or any later step
        /// throws, and true once the first scan has been sent.
        /// </summary>
        public async Task<bool> ConnectAsync(string portName)
        {
            DeviceID = portName;
            try
            {
                // Create a new SerialPort object
                _serialPort = new SerialPort(portName, 119200, Parity.None, 8, StopBits.One);
                _serialPort.DtrEnable = true;
                try
                {
                    _serialPort.Open();
                    if (_serialPort.IsOpen == false)
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
                
                _serialPort.DataReceived += _serialPort_DataReceived;

                // The timer is created once per instance and started on every connect, since a
                // tick that finds the port gone stops it. Tick reads the _serialPort field, so
                // after a reconnect it acts on the newest port.
                if (timerToScan == null)
                {
                    timerToScan = Application.Current.Dispatcher.CreateTimer();
                    timerToScan.Interval = TimeSpan.FromSeconds(10);
                    timerToScan.Tick += async (sender, e) =>
                    {
                        try
                        {
                            if (_serialPort.IsOpen == true)
                            {
                                await ScanDevice();
                            }
                            else
                            {
                                _serialPort.Close();
                                if (NotAvaiilableConnection != null)
                                {
                                    // The handler is typed EventHandler, so this DeviceEventArgs,
                                    // with Command CPRDevicePortClosed and this object as Param,
                                    // reaches handlers as plain EventArgs, and they must cast it
                                    // to read those values.
                                    NotAvaiilableConnection(this, new DeviceEventArgs { Command = DeviceEventArgs.LogEvent.CPRDevicePortClosed.ToString(), Param = this });
                                }
                                timerToScan.Stop();
                            }

                        
                            // This check runs after the open/closed branch on every tick. The
                            // first tick, ten seconds after Start, closes the port if no
                            // CPRDeviceConnected reply has been parsed. Only that reply sets the
                            // flag, and nothing here sets it back to false.
                            if(_hasReponse == false)
                            {
                                _serialPort.Close();
                                if (NotAvaiilableConnection != null)
                                {
                                    NotAvaiilableConnection(this, new DeviceEventArgs { Command = DeviceEventArgs.LogEvent.CPRDevicePortClosed.ToString(), Param = this });
                                }
                                timerToScan.Stop();
                            }
                        }
                        catch (Exception)
                        {
                            _serialPort.Close();
                            if (NotAvaiilableConnection != null)
                            {
                                NotAvaiilableConnection(this, new DeviceEventArgs { Command = DeviceEventArgs.LogEvent.CPRDevicePortClosed.ToString(), Param = this });
                            }
                            timerToScan.Stop();
                        }
                    };

                    timerToScan.IsRepeating = true;
                }
                timerToScan.Start();

                // The first scan waits one second and is awaited, so ConnectAsync finishes only
                // after it has been sent. A send failure here is caught below and returns false,
                // with the timer already started.
                await Task.Run(async () =>
                {
                    await Task.Delay(1000);
                    await ScanDevice();
                });

                
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{GetType().Name}= {ex.Message}" +
                                  $"{ex.InnerException?.Message} " +
                                  $"{ex.StackTrace}");
                return false; // Connection failed
            }

            return true;
        }
        /// <summary>
        /// SerialPort raises DataReceived on a secondary thread, so DeviceRead handlers do not run
        /// on the UI thread. Each call reads what is buffered, up to ReadBufferSize bytes, and
        /// passes exactly the bytes read to the parser. A chunk may end mid-frame.
        /// </summary>
        private void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            byte[] bytes = new byte[_serialPort.ReadBufferSize];
            var readLen = _serialPort.Read(bytes, 0, bytes.Length);
            if (readLen > 0)
            {
                byte[] readBytes = new byte[readLen];
                Array.Copy(bytes, 0, readBytes, 0, readLen);
                var results = _parser.Parse(readBytes);
                foreach(ParserResult pr in results)
                {
                    var result = pr.Result;
                    switch (result)
                    {
                        case "PackedDataArrived":
                            var packData = pr.Data;
                            if(DeviceRead != null)
                            {
                                // Packed-data events carry this port's DeviceID, which is the port
                                // name. The connect event below instead carries the ID and name
                                // that the device reported.
                                DeviceRead(this, new DeviceEventArgs { DeviceId = DeviceID, DeviceName = DeviceName, Command = DeviceEventArgs.LogEvent.PackedDataArrived.ToString(), Param = pr });
                            }
                            break;
                            
                        case "CPRDeviceConnected":
                            CPRDevice deviceInfo = pr.Data as CPRDevice;
                            var deviceName = deviceInfo.DeviceName;
                            Trace.WriteLine($"CPRDeviceConnected  : DeviceID = {deviceInfo.DeviceID}, {deviceInfo.DeviceName} ");
                            if (DeviceRead != null)
                            {
                                DeviceRead(this, new DeviceEventArgs { DeviceId = deviceInfo.DeviceID, DeviceName = deviceInfo.DeviceName, Command = DeviceEventArgs.LogEvent.CPRDeviceConnected.ToString(), Param = pr });
                            }
                            _hasReponse = true;
                            break;
                        case "MoreNeed":
                            break;

                    }
                }
                results.Clear();
            }
        }
        /// <summary>
        /// WriteLine appends the port's NewLine string. On a closed port the message is dropped and
        /// DisConnected is raised. None of the Send methods await anything, so each write finishes
        /// before its task is returned.
        /// </summary>
        public async Task SendMessageAsync(string message)
        {
            if (_serialPort.IsOpen)
            {
                _serialPort.WriteLine(message);

            }
            else if (DisConnected != null)
            {
                DisConnected(this, new EventArgs());
            }
        }
        public async Task SendByteAsync(byte[] data)
        {
            if (_serialPort.IsOpen)
            {
                _serialPort.Write(data, 0, data.Length );
               
            }
        }
        /// <summary>
        /// Builds a frame of data.Length + 5 bytes: 0xFA, data.Length + 4, 0x01, index, the
        /// payload, and then the XOR of all bytes before it. The checksum slot is seeded with byte
        /// 0 and the loop starts at byte 1, so byte 0 is counted once. For index 2 and payload
        /// 0x10, FA^05^01^02^10 = EC, which gives FA 05 01 02 10 EC.
        /// </summary>
        public async Task SendPackedByteAsync(int index, byte[] data)
        {
            if (_serialPort.IsOpen)
            {
                byte[] packedData = new byte[data.Length + 5];
                packedData[0] = 0xFA;
                // The byte casts keep only the low eight bits, so a payload longer than 251 bytes,
                // or an index above 255, wraps.
                packedData[1] = (byte)(data.Length + 4);
                packedData[2] = 0x01;
                packedData[3] = (byte)(index);
                Array.Copy(data, 0, packedData, 4, data.Length);
                packedData[data.Length + 4] = packedData[0];
                var xorValue = packedData[data.Length + 4];
                for (int i = 1; i < data.Length + 4; i++)
                {
                    xorValue ^= packedData[i];
                }
                packedData[data.Length + 4] = xorValue;
                _serialPort.Write(packedData, 0, packedData.Length);
                Trace.WriteLine($"ControlCommand = {BitConverter.ToString(data)}");
                Trace.WriteLine($"ControlCommand = {BitConverter.ToString(packedData)}");
            }
        }
        /// <summary>
        /// Closes the port but keeps the SerialPort object, its handler and the running timer. The
        /// next tick sees the closed port, raises NotAvaiilableConnection and stops the timer.
        /// </summary>
        public void Disconnect()
        {
            if (_serialPort != null && _serialPort.IsOpen)
            {
                _serialPort.Close();
            }
        }
        public async Task ScanDevice()
        {
            // The scan goes out raw through SendByteAsync, without the packed frame, so it carries
            // no device index and is dropped silently if the port is closed.
            var data = EvvaZoCommand.BuildCommand("ScanDevice", null, null);
            await SendByteAsync(data);
            Trace.WriteLine($"ScanDevice =  {BitConverter.ToString(data)}  ");
        }
        /// <summary>
        /// deviceid must parse as an integer, and its value becomes the frame's index byte. Each
        /// known command name maps to an EvvaZoCommand name, with option passed through. An unknown
        /// command sends nothing, and the method still returns true, as it does on every path that
        /// does not throw.
        /// </summary>
        public async Task<bool> RequestCommand(string deviceid, string command, string option = null)
        {
            var did = int.Parse(deviceid);
            switch (command)
            {
                case "DisconnectDevice":
                    var packedData = EvvaZoCommand.BuildCommand("DisConnectControl", null, null);
                    await SendPackedByteAsync(did, packedData);
                    break;
                case "ControlCommand":
                    var packedData1 = EvvaZoCommand.BuildCommand("SendControl", option, null);
                    await SendPackedByteAsync(did, packedData1);
                    break;
                case "SendControlTraining":
                    var packedData2 = EvvaZoCommand.BuildCommand("SendControlTraining", option, null);
                    await SendPackedByteAsync(did, packedData2);
                    break;
                case "InqueryControlCommand":
                    var packedData3 = EvvaZoCommand.BuildCommand("InqueryControl", option, null);
                    await SendPackedByteAsync(did, packedData3);
                    break;

            }
            return true;
        }
    }
}
