/*
 * Keeps track of serial ports and the devices reported through them, and turns port traffic into
 * this manager's own connect, disconnect and read events. A scan opens each newly listed port name
 * and subscribes to its events. A port's "CPRDeviceConnected" reports then add or remove
 * MAUIBTSerialDevice entries keyed by device name, and "PackedDataArrived" payloads go to the
 * entry with the matching DeviceID, whose reads are passed on through DeviceRead. Two dictionaries
 * hold the shared state: open ports, and the devices reached through them. Each device keeps the
 * port it arrived on, so RequestCommand can write back through that port, and losing a port
 * removes both the port and its devices.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;


using System.Threading.Tasks;

namespace DeviceService
{
    public class MAUISerialServiceManager
    {
        /// <summary>
        /// Open ports, checked by ScanSerialPort so that a port already held is not opened twice.
        /// </summary>
        private Dictionary<string, MAUISerial> _connectedDevices;
        /// <summary>
        /// Devices reached through the ports, keyed by DeviceName; each entry holds the port it
        /// came from in CurrentMAUISerial.
        /// </summary>
        private Dictionary<string, MAUIBTSerialDevice> _connectedNTDevices;

        /// <summary>
        /// Lazy builds the shared instance on the first read of Instance, and its default mode
        /// makes that creation thread-safe.
        /// </summary>
        private static readonly Lazy<MAUISerialServiceManager> instanceHolder =
            new(() => new MAUISerialServiceManager());
        public static MAUISerialServiceManager Instance => instanceHolder.Value;

        /// <summary>
        /// Port names from the last listing; the constructor fills it and each scan clears and
        /// refills it.
        /// </summary>
        List<string> serialportlist = new List<string> { };


        public MAUISerialServiceManager()
        {
            _connectedDevices = new Dictionary<string, MAUISerial>();
            _connectedNTDevices = new Dictionary<string, MAUIBTSerialDevice>();


          // Only lists port names here; no port is opened until ScanSerialPort runs.
          var PortNames = SerialPort.GetPortNames();
            foreach (var port in PortNames)
            {
                serialportlist.Add(port);
                System.Diagnostics.Trace.WriteLine($"port = " + port);
            }
        }
        /// <summary>
        /// Set to true when a device entry is added in Port_DeviceRead.
        /// </summary>
        public bool IsConnected { get; set; }
        /// <summary>
        /// Because it is async void, the caller cannot await the scan or observe its exceptions;
        /// ports are tried one after another, each connect awaited before the next.
        /// </summary>
        public async void ScanSerialPort()
        {
            // Clearing first drops port names that are no longer listed, though an entry for such
            // a port in the open-port dictionary stays.
            serialportlist.Clear();

            var PortNames = SerialPort.GetPortNames();
            foreach (var port in PortNames)
            {
                serialportlist.Add(port);
                System.Diagnostics.Trace.WriteLine($"port = " + port);
            }

            foreach (string device in serialportlist)
            {
                // Ports already held are skipped, so repeated scans only open new ports.
                if (!_connectedDevices.ContainsKey(device))
                {
                    MAUISerial mAUISerial = new MAUISerial();

                    // Handlers are attached only after a successful connect, and a port that fails
                    // to open is not stored, so the next scan tries it again.
                    if (await mAUISerial.ConnectAsync(device))
                    {
                        mAUISerial.Connected += Port_Connected;
                        mAUISerial.DeviceRead += Port_DeviceRead;
                        mAUISerial.DisConnected += Port_DisConnected;
                        mAUISerial.NotAvaiilableConnection += Port_NotAvaiilableConnection;

                        _connectedDevices.Add(device, mAUISerial);
                        System.Diagnostics.Trace.WriteLine($"ADD Serial Port " + device + $" .... " );
                    }
                    
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine($"Has Serial Port " + device + $" .... ");
                }
            }
        }

        /// <summary>
        /// Receives parsed traffic from every open port; sender is the port that produced it, and
        /// it becomes a new device's CurrentMAUISerial.
        /// </summary>
        private void Port_DeviceRead(object? sender, DeviceEventArgs e)
        {
            ParserResult data = e.Param as ParserResult;

            // Result names the kind of report; any other value is ignored.
            switch (data.Result)
            {
                case "CPRDevicePortClosed":
                    System.Diagnostics.Trace.WriteLine($"CPRDevicePortClosed .... ");
                    break;
                case "PackedDataArrived":
                    {
                        var device = data.Data as CPRSerialBTDeviceData;

                        // Only IDs below 255 are routed; the first device entry with the same
                        // DeviceID gets the payload, whichever port the payload came in on.
                        if (int.Parse(device.DeviceID) < 255)
                        {
                            var result =_connectedNTDevices.Where(s => s.Value.DeviceID == device.DeviceID);
                            if(result.Any())
                            {
                                var ble = result.First().Value;

                                if (ble != null)
                                {
                                    ble.Parse(device.Data);
                                }
                            }
                        }
                    }
                    break;

                case "CPRDeviceConnected":
                    {
                        var device = data.Data as CPRDevice;

                        System.Diagnostics.Trace.WriteLine($"CPRDeviceConnected  : DeviceID = {device.DeviceID}, {device.DeviceName} ");
                         
                        // A name already registered is only ever removed here, when its ID is 255,
                        // while a new name is added when its ID is below 255. For example, ID "3"
                        // for name "A" adds A with DeviceID "3", and a later ID "255" for "A"
                        // disposes and removes it.
                        if (_connectedNTDevices.ContainsKey(device.DeviceName))
                        {
                            int id = int.Parse(device.DeviceID);
                            if ( id < 255)
                            {
                                //IGNORED
                            }
                            else if( id == 255)
                            {                             
                                var result = _connectedNTDevices.Where(s => s.Key == device.DeviceName);
                                if (result.Any())
                                {
                                    if (DeviceDisconnected != null)
                                    {
                                        var args=new DeviceEventArgs
                                        {
                                            Command = "DeviceDisconnected",
                                            Param = result.First().Value
                                        };
                                        // Listeners get the device before it is disposed and
                                        // removed, so they can still read it.
                                        DeviceDisconnected?.Invoke(this, args);
                                    }
                                    result.First().Value.Dispose();
                                    result.First().Value.DeviceRead -= Device_DeviceRead;
                                    _connectedNTDevices.Remove(device.DeviceName);
                                }
                            }
                        }
                        else
                        {
                            int id = int.Parse(device.DeviceID);
                            if (id < 255)
                            {
                                MAUIBTSerialDevice value = new MAUIBTSerialDevice
                                {
                                    CurrentMAUISerial = sender as MAUISerial,
                                    DeviceID = device.DeviceID,
                                    DeviceName = device.DeviceName
                                };
                                // Reads from the new entry are forwarded out through this
                                // manager's DeviceRead.
                                value.DeviceRead += Device_DeviceRead;

                                _connectedNTDevices.Add(device.DeviceName, value);
                                IsConnected = true;

                                System.Diagnostics.Trace.WriteLine($"Request DeviceConnected  : DeviceID = {device.DeviceID}, {device.DeviceName} ");

                                if (DeviceConnected != null)
                                {
                                    var args = new DeviceEventArgs
                                    {
                                        Command = "DeviceConnected",
                                        Param = value
                                    };
                                    DeviceConnected?.Invoke(this, args);
                                }
                            }
                            else if (id == 255)
                            {
                                var result = _connectedNTDevices.Where(s => s.Key == device.DeviceName);
                                if (result.Any())
                                {
                                    if (DeviceDisconnected != null)
                                    {
                                        var args = new DeviceEventArgs
                                        {
                                            Command = "DeviceDisconnected",
                                            Param = result.First().Value
                                        };
                                        DeviceDisconnected?.Invoke(this, args);
                                    }
                                    result.First().Value.Dispose();
                                    result.First().Value.DeviceRead -= Device_DeviceRead;

                                    _connectedNTDevices.Remove(device.DeviceName);
                                }
                            }                            
                        }
                    }
                    break;
            }

        }
        private void Device_DisConnected(object? sender, EventArgs e)
        {

        }

        /// <summary>
        /// Hands a manikin's reading on to whoever listens to this manager at that moment.
        /// </summary>
        private void Device_DeviceRead(object? sender, DeviceEventArgs e)
        {
            DeviceRead?.Invoke(sender, e);
        }

        /// <summary>
        /// Param holds a MAUIBTSerialDevice when raised for a device, and the MAUISerial port
        /// itself when raised from Port_Connected or Port_DisConnected.
        /// </summary>
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceEventArgs> DeviceConnectionLost;
        public event EventHandler<DeviceEventArgs> DeviceScanTimeout;
        public event EventHandler<DeviceEventArgs> DeviceRead;


        /// <summary>
        /// Called when a port can no longer be used. The manikins reached through that port are
        /// removed and reported. The port's own handlers are removed before it is disposed,
        /// so it raises no further events into this manager.
        /// </summary>
        private void Port_NotAvaiilableConnection(object? sender, EventArgs e)
        {
            MAUISerial device = sender as MAUISerial;
            if (device != null)
            {

                // Every device whose CurrentMAUISerial is this port is detached, reported and
                // removed.
                var finddevice = _connectedNTDevices.Where(s => s.Value.CurrentMAUISerial == device);
                if ( finddevice.Any() )
                {
                    foreach (var item in finddevice)
                    {
                        item.Value.DeviceRead -= Device_DeviceRead;
                        if(DeviceDisconnected != null)
                        {
                            var args = new DeviceEventArgs 
                            { 
                                Command = "DeviceDisconnected", 
                                Param = item.Value 
                            };
                            DeviceDisconnected?.Invoke(this, args);
                        }
                        _connectedNTDevices.Remove(item.Key);
                    }                    
                }
                device.Connected -= Port_Connected;
                device.DeviceRead -= Port_DeviceRead;
                device.DisConnected -= Port_DisConnected;
                device.NotAvaiilableConnection -= Port_NotAvaiilableConnection;

                device.Dispose();
                // The entry is removed under the port's DeviceID.
                _connectedDevices.Remove(device.DeviceID);
                System.Diagnostics.Trace.WriteLine($"Port_NotAvaiilableConnection = " + device.DeviceID);
            }
        }

        /// <summary>
        /// Reports the port itself as disconnected; neither dictionary changes, so its devices stay
        /// registered.
        /// </summary>
        private void Port_DisConnected(object? sender, EventArgs e)
        {
            MAUISerial device = sender as MAUISerial;       
            if (DeviceDisconnected != null)
            {
                var args = new DeviceEventArgs
                {
                    Command = "DeviceDisconnected",
                    Param = device
                };
                DeviceDisconnected?.Invoke(this, args);
            }

        }

        /// <summary>
        /// Adds the port under its DeviceID and raises DeviceConnected only on the first report for
        /// that ID.
        /// </summary>
        private void Port_Connected(object? sender, EventArgs e)
        {
            MAUISerial device = sender as MAUISerial;
            if (device != null)
            {
                if (!_connectedDevices.ContainsKey(device.DeviceID))
                {
                    _connectedDevices.Add(device.DeviceID, device);
                    if (DeviceConnected != null)
                    {
                        var args = new DeviceEventArgs
                        {
                            Command = "DeviceConnected",
                            Param = device
                        };
                        DeviceConnected?.Invoke(this, args);
                    }
                }
            }
        }


        /// <summary>
        /// Writes the command through the port of each device whose DeviceName equals devicename,
        /// awaiting each one in turn. With no match nothing is sent, and the result is true in
        /// every case.
        /// </summary>
        public async Task<bool> RequestCommand(string command, string option =null,  string? devicename =null)
        {
            foreach (var device in _connectedNTDevices)
            {
                System.Diagnostics.Trace.WriteLine($"RequestCommand = {command} {device.Value.DeviceID} {devicename}");

                if (device.Value.DeviceName == devicename)                 
                {
                    // The device's DeviceID goes with the command and option to its port's
                    // RequestCommand.
                    await device.Value.CurrentMAUISerial.RequestCommand(device.Value.DeviceID, command, option);
                }                   
            }
            return true;
        }
    }
}
