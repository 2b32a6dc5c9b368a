/*
 * Connects to a Bluetooth LE device through Plugin.BLE, turns its notifications into typed events,
 * and sends command frames back to it. Connect walks the device's services and characteristics. It
 * stores the writable characteristic whose UUID starts with 0000fff1 and subscribes to the
 * updatable one starting with 0000fff2. Each notification then goes through the parser, and every
 * recognised result is stamped with the device's id and name and raised as DeviceRead.
 * RequestCommand and WriteAsync write to the stored characteristic, so they can only send anything
 * after Connect has found it.
 */
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceService
{
    public class BluetoothDevice
    {       
        /// <summary>
        /// Connect replaces this value with its own argument, and every notification reads it to
        /// stamp id and name onto the parsed data.
        /// </summary>
        public IDevice Device { get; set; }
        public event EventHandler<DeviceEventArgs> DeviceRead;
        /// <summary>
        /// The constructor creates one parser for each device, and every notification from that
        /// device reuses it.
        /// </summary>
        EvvaZoParser _parser = null;
        /// <summary>
        /// This stays null until Connect finds a writable characteristic whose UUID starts with
        /// 0000fff1. If several match, the last one seen is kept. While it is null, WriteAsync
        /// returns -1 and RequestCommand writes nothing.
        /// </summary>
        ICharacteristic _writeICharacteristic = null;
        public BluetoothDevice(IDevice device)
        {
            Device = device;
            _parser = new EvvaZoParser();
        }

        /// <summary>
        /// Returns true on every path that completes, even when neither characteristic was found.
        /// Failures for a single service or characteristic are caught below, so only a failure of
        /// GetServicesAsync reaches the caller.
        /// </summary>
        public async Task<bool> Connect(IDevice device)
        {
            Device = device;
            var services = await device.GetServicesAsync();
            System.Diagnostics.Trace.WriteLine("device: " + device.Name + " uuid = " + device.Id);
            foreach (IService service in services)
            {
                System.Diagnostics.Trace.WriteLine("service: " + service.Name + " uuid = " + service.Id);
                try
                {
                    // ConfigureAwait(false) lets the rest of Connect continue on a thread-pool
                    // thread, so later code must not rely on the caller's synchronization context.
                    var characteristics = await service.GetCharacteristicsAsync().ConfigureAwait(false);

                    foreach (ICharacteristic characteristic in characteristics)
                    {
                        try
                        {
                            if (characteristic != null)
                            {

                                System.Diagnostics.Trace.WriteLine("characteristic: " + characteristic.Name + " uuid = " + characteristic.Id);
                                // Guid.ToString() gives the lowercase hyphenated form, so for an
                                // id of 0000fff1-... the first eight characters are "0000fff1" and
                                // match the lowercase literals below. An id with any other prefix
                                // matches neither branch.
                                var id = characteristic.Id.ToString().Substring(0, 8);
                                if (characteristic.CanWrite && id == "0000fff1")
                                {
                                    System.Diagnostics.Trace.WriteLine($"Write characteristic = {characteristic.Name} {service.Name} {service.Id} CanWrite = {characteristic.CanWrite} CanRead = {characteristic.CanRead} CanUpdate = {characteristic.CanUpdate} :{characteristic.Uuid} : {BitConverter.ToString(characteristic.Value)}");
                                    _writeICharacteristic = characteristic;
                                }
                                if (characteristic.CanUpdate && id == "0000fff2")
                                {
                                    System.Diagnostics.Trace.WriteLine($"Update characteristic = {characteristic.Name} {service.Name} {service.Id} CanWrite = {characteristic.CanWrite} CanRead = {characteristic.CanRead} CanUpdate = {characteristic.CanUpdate} :{characteristic.Uuid} : {BitConverter.ToString(characteristic.Value)}");
                                    // The handler is attached before StartUpdatesAsync, so the
                                    // first notification after updates begin already reaches
                                    // Characteristic_ValueUpdated.
                                    characteristic.ValueUpdated += Characteristic_ValueUpdated;

                                    await characteristic.StartUpdatesAsync();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure on one characteristic is logged and the loop moves on, so
                            // one bad characteristic does not stop the rest from being set up.
                            System.Diagnostics.Trace.WriteLine("characteristic = " + e.Message);
                        }
                    }

                }
                catch
                {
                    // If a service's characteristics cannot be read, that service is skipped
                    // without logging and the next one is tried.
                    continue;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs on each notification and hands the characteristic's current bytes to the parser.
        /// One notification can yield several results, and each is dispatched on its Result string.
        /// Every handled case copies the device id and name into the data object and raises
        /// DeviceRead. The event's Command equals the case label and its Param is the whole
        /// ParserResult. MoreNeed and any Result not listed raise nothing.
        /// </summary>
        private void Characteristic_ValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
        {
            var bytes = args.Characteristic.Value;
            List<ParserResult> results = _parser.Parse(bytes);

            foreach(ParserResult result in results)
            {
                string Command = result.Result;
                switch (Command)
                {
                    case "CRPAckData":
                        CRPAckData ack = result.Data as CRPAckData;
                        System.Diagnostics.Trace.WriteLine($"CRPAckData  : IsAck = {ack.IsAck}");
                        ack.DeviceID = Device.Id.ToString();
                        ack.DeviceName = Device.Name;
                        // Only some cases also fill DeviceId and DeviceName on the event args.
                        // CPRCompleteStatusExtData, CRPEvalEventData, CRPEvalExtTotalCompleteData
                        // and CPRDeviceStatus leave them unset, so handlers of those should take
                        // the id and name from the data object.
                        DeviceRead?.Invoke(this, new DeviceEventArgs() { DeviceId = Device.Id.ToString(), DeviceName = Device.Name, Command = "CRPAckData", Param = result });
                        break;
                    case "CPRCompleteStatusExtData":
                        CPRCompleteStatusExtData data = result.Data as CPRCompleteStatusExtData;
                        System.Diagnostics.Trace.WriteLine($"CPRCompleteStatusExtData = {data.CRPEvalEventDataIndex} ");
                        data.DeviceID = Device.Id.ToString();
                        data.DeviceName = Device.Name;
                        DeviceRead?.Invoke(this, new DeviceEventArgs() { Command = "CPRCompleteStatusExtData", Param = result });
                        break;
                    case "CRPEvalEventData":
                        CRPEvalEventData eventData = result.Data as CRPEvalEventData;
                        System.Diagnostics.Trace.WriteLine($"CRPEvalEventData = {eventData.CRPEvalEventDataKind} CRPEvalEventDataIndex = {eventData.CRPEvalEventDataIndex}");
                        eventData.DeviceID = Device.Id.ToString();
                        eventData.DeviceName = Device.Name;
                        // The kind decides what the four raw bytes mean. Pairs combine high byte
                        // first, so Data1 = 0x01 and Data2 = 0x2C give 1 * 256 + 44 = 300. A kind
                        // outside 1 to 5 sets no derived field, but the event is still raised
                        // below.
                        switch (eventData.CRPEvalEventDataKind)
                        {
                            case 1:
                                eventData.PostureChangeTime2 = eventData.CRPEvalEventData1 * 256 + eventData.CRPEvalEventData2;
                                eventData.HOT = eventData.CRPEvalEventData3 * 256 + eventData.CRPEvalEventData4;
                                break;
                            case 2:
                                eventData.CompressDept = eventData.CRPEvalEventData1;
                                eventData.RelaxationHeight = eventData.CRPEvalEventData2;
                                eventData.CompressInterval = eventData.CRPEvalEventData3;
                                eventData.CompressPostureStatus = eventData.CRPEvalEventData4;
                                break;
                            case 3:
                                eventData.PostureChangeTime1 = eventData.CRPEvalEventData1 * 256 + eventData.CRPEvalEventData2;
                                break;
                            case 4:
                                eventData.BreathingCapacity = eventData.CRPEvalEventData1;
                                eventData.BreathingInHTime = eventData.CRPEvalEventData2;
                                eventData.BreathingTime = eventData.CRPEvalEventData3 * 256 + eventData.CRPEvalEventData4;
                                break;
                            case 5:
                                eventData.BreathingExHTime = eventData.CRPEvalEventData1;
                                break;
                        }
                        DeviceRead?.Invoke(this, new DeviceEventArgs() { Command = "CRPEvalEventData", Param = result });
                        break;
                    case "CRPEvalExtTotalCompleteData":
                        CRPEvalExtTotalCompleteData comlpeteData = result.Data as CRPEvalExtTotalCompleteData;
                        System.Diagnostics.Trace.WriteLine($"CRPEvalExtTotalCompleteData = {comlpeteData.CPREvalLevel} CPRDeptLevel = {comlpeteData.CPRDeptLevel} CPRRelaxLevel =  {comlpeteData.CPRRelaxLevel}");
                        comlpeteData.DeviceID = Device.Id.ToString();
                        comlpeteData.DeviceName = Device.Name;
                        DeviceRead?.Invoke(this, new DeviceEventArgs() { Command = "CRPEvalExtTotalCompleteData", Param = result });
                        break;
                    case "ChestCompressionEvData":
                        ChestCompressionEvData compression = result.Data as ChestCompressionEvData;
                        System.Diagnostics.Trace.WriteLine($"ChestCompressionEvData = {compression.CPRInterval} CPRRunCount = {compression.CPRRunCount} CPRError =  {compression.CPRError}");
                        compression.DeviceID = Device.Id.ToString();
                        compression.DeviceName = Device.Name;
                        DeviceRead?.Invoke(this, new DeviceEventArgs() { DeviceId = Device.Id.ToString(), DeviceName = Device.Name, Command = "ChestCompressionEvData", Param = result });
                        break;
                    case "CRPEvalCompleteData":
                        CRPEvalCompleteData completeData = result.Data as CRPEvalCompleteData;
                        completeData.DeviceID = Device.Id.ToString();
                        completeData.DeviceName = Device.Name;
                        System.Diagnostics.Trace.WriteLine($"CRPEvalCompleteData = {completeData.CPREvalLevel}");
                        DeviceRead?.Invoke(this, new DeviceEventArgs() { DeviceId = Device.Id.ToString(), DeviceName = Device.Name, Command = "CRPEvalCompleteData", Param = result });
                        break;
                    case "CPRRealTimeData":
                        // CPRComplete40 and CPRSetAck frames come under these two names with no
                        // Data; the event is still raised.
                        CPRRealTimeData realTimeData = result.Data as CPRRealTimeData;
                        realTimeData?.DeviceID = Device.Id.ToString();
                        realTimeData?.DeviceName = Device.Name;
                        DeviceRead?.Invoke(this, new DeviceEventArgs() { DeviceId = Device.Id.ToString(), DeviceName = Device.Name, Command = "CPRRealTimeData", Param = result });
                        break;
                    case "CPRDeviceStatus":
                        CPRDeviceStatus status = result.Data as CPRDeviceStatus;
                        status?.DeviceID = Device.Id.ToString();
                        status?.DeviceName = Device.Name;
                        DeviceRead?.Invoke(this, new DeviceEventArgs() { Command = "CPRDeviceStatus", Param = result });
                    
                        break;
                    case "MoreNeed":
                        break;
                }
            }
            results.Clear();
        }

        /// <summary>
        /// Passes the bytes and token to the stored characteristic and returns the plugin's result.
        /// Returns -1 when Connect has not stored a write characteristic.
        /// </summary>
        public async Task<int> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            if(_writeICharacteristic != null) return  await _writeICharacteristic.WriteAsync(data, cancellationToken);
            return -1;
        }

        /// <summary>
        /// Maps an application command name to an EvvaZoCommand frame name, builds that frame and
        /// writes it. Any command name not listed writes nothing. Every exception is caught and
        /// discarded, and the method returns true on every path, so the result does not say whether
        /// a frame went out. No cancellation token reaches the write.
        /// </summary>
        public async Task<bool> RequestCommand(string command, string option = null)
        {
            try
            {
                byte[] data = null;
                switch (command)
                {
                    case "DisconnectDevice":
                        // DisconnectDevice becomes the DisConnectControl frame, which takes no
                        // option.
                        data = EvvaZoCommand.BuildCommand("DisConnectControl");
                        await _writeICharacteristic?.WriteAsync(data);
                        System.Diagnostics.Trace.WriteLine("DisConnectControl = " + BitConverter.ToString(data));
                        break;
                    case "ControlCommand":
                        data = EvvaZoCommand.BuildCommand("SendControl",option) ;
                        await _writeICharacteristic?.WriteAsync(data);
                        System.Diagnostics.Trace.WriteLine("ControlCommand = " + BitConverter.ToString(data));
                        break;
                    case "SendControlTraining":
                        // BuildCommand's SendControlTraining branch never reads option, so this
                        // frame is the same whatever option is given.
                        data = EvvaZoCommand.BuildCommand("SendControlTraining", option);
                        await _writeICharacteristic?.WriteAsync(data);
                        System.Diagnostics.Trace.WriteLine("ControlCommand = " + BitConverter.ToString(data));
                        break;
                    case "InqueryControlCommand":
                        // Here option selects the inquiry, either "Status" or "RealTimeCPRData".
                        // Any other value makes BuildCommand return null.
                        data = EvvaZoCommand.BuildCommand("InqueryControl",option);
                        await _writeICharacteristic?.WriteAsync(data);
                        System.Diagnostics.Trace.WriteLine("ControlCommand = " + option + " " + BitConverter.ToString(data));
                        break;
                }
            }
            catch(Exception)
            {
            }
            return true;
        }
    }
}
