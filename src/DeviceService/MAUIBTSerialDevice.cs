/*
 * Turns raw bytes from a CPR device into typed results and republishes them as DeviceRead events.
 * Parse hands the bytes to an EvvaZoParser kept for the object's lifetime, then walks each
 * ParserResult and picks a branch by its Result string. Most branches stamp this object's DeviceID
 * and DeviceName onto the result's Data object, write a trace line, and raise DeviceRead with the
 * branch name as Command and the whole ParserResult as Param, so handlers read the stamped data
 * through Param. DeviceID and DeviceName should be set before bytes arrive, or null is stamped.
 */
using System.Diagnostics;

namespace DeviceService
{
    public class MAUIBTSerialDevice : IDisposable
    {
        /// <summary>
        /// Created once in the constructor and reused by every Parse call, so any state the parser
        /// keeps between calls belongs to this device.
        /// </summary>
        EvvaZoParser _parser;
        public MAUISerial CurrentMAUISerial { get; set; }
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public event EventHandler<DeviceEventArgs> DeviceRead;
        public event EventHandler Connected;
        public event EventHandler DisConnected;
        public void Dispose()
        {
            
        }

        public MAUIBTSerialDevice()
        {
            _parser = new EvvaZoParser();
        }
       
        /// <summary>
        /// Results are handled in the order the parser returns them, and each raises at most one
        /// event. A Result string with no case here is dropped without a trace line or event, and
        /// so are MoreNeed results.
        /// </summary>
        public void Parse(byte[] bytes)
        {
            var results = _parser.Parse(bytes);
            foreach (ParserResult pr in results)
            {
                var result = pr.Result;
                switch (result)
                {
                    // A connect result only writes a trace line: no event is raised, and the
                    // device's own ID and name are not copied into DeviceID or DeviceName.
                    case "CPRDeviceConnected":
                        CPRDevice deviceInfo = pr.Data as CPRDevice;
                        var deviceName = deviceInfo.DeviceName;
                        Trace.WriteLine($"CPRDeviceConnected  : DeviceID = {deviceInfo.DeviceID}, {deviceInfo.DeviceName} ");
                        break;
                    case "CRPAckData":
                        var ackData = pr.Data as CRPAckData;
                        Trace.WriteLine($"CRPAckData  : IsAck = {ackData.IsAck}");
                        ackData.DeviceID = DeviceID;
                        ackData.DeviceName = DeviceName;
                        // The ack event carries DeviceId and DeviceName in the event arguments as
                        // well as on the data, which not every branch below does.
                        if (DeviceRead != null)
                        {
                            DeviceRead(this, new DeviceEventArgs { DeviceId = DeviceID, DeviceName = DeviceName, Command = DeviceEventArgs.LogEvent.CRPAckData.ToString(), Param = pr });
                        }
                        break;
                    case "CPRCompleteStatusExtData":
                        var completeStatusExtData = pr.Data as CPRCompleteStatusExtData;
                        Trace.WriteLine($"CPRCompleteStatusExtData = {completeStatusExtData.CRPEvalEventDataIndex} ");
                        completeStatusExtData.DeviceID = DeviceID;
                        completeStatusExtData.DeviceName = DeviceName;
                        if (DeviceRead != null)
                        {
                            // This event leaves DeviceId and DeviceName unset in the arguments, so
                            // handlers must read them from the data stamped above, reached through
                            // Param.
                            DeviceRead(this, new DeviceEventArgs { Command = DeviceEventArgs.LogEvent.CPRCompleteStatusExtData.ToString(), Param = pr });
                        }
                        break;
                    case "CRPEvalEventData":
                        var crpEvalEventData = pr.Data as CRPEvalEventData;
                        Trace.WriteLine($"CRPEvalEventData = {crpEvalEventData.CRPEvalEventDataKind} CRPEvalEventDataIndex = {crpEvalEventData.CRPEvalEventDataIndex}");
                        crpEvalEventData.DeviceID = DeviceID;
                        crpEvalEventData.DeviceName = DeviceName;
                        // The kind decides how the four raw fields CRPEvalEventData1 to
                        // CRPEvalEventData4 fill the named fields. A kind outside 1 to 5 sets none
                        // of them, but the event is still raised with the raw fields intact.
                        switch (crpEvalEventData.CRPEvalEventDataKind)
                        {
                            case 1:
                                // Two fields combine with the first as the high part:
                                // CRPEvalEventData1 = 1 and CRPEvalEventData2 = 44 give 1 * 256 +
                                // 44 = 300.
                                crpEvalEventData.PostureChangeTime2 = crpEvalEventData.CRPEvalEventData1 * 256 + crpEvalEventData.CRPEvalEventData2;
                                crpEvalEventData.HOT = crpEvalEventData.CRPEvalEventData3 * 256 + crpEvalEventData.CRPEvalEventData4;
                                break;
                            case 2:
                                // Kind 2 copies the four raw values across unchanged, with no
                                // combining.
                                crpEvalEventData.CompressDept = crpEvalEventData.CRPEvalEventData1;
                                crpEvalEventData.RelaxationHeight = crpEvalEventData.CRPEvalEventData2;
                                crpEvalEventData.CompressInterval = crpEvalEventData.CRPEvalEventData3;
                                crpEvalEventData.CompressPostureStatus = crpEvalEventData.CRPEvalEventData4;
                                break;
                            case 3:
                                crpEvalEventData.PostureChangeTime1 = crpEvalEventData.CRPEvalEventData1 * 256 + crpEvalEventData.CRPEvalEventData2;
                                break;
                            case 4:
                                crpEvalEventData.BreathingCapacity = crpEvalEventData.CRPEvalEventData1;
                                crpEvalEventData.BreathingInHTime = crpEvalEventData.CRPEvalEventData2;
                                // Only the breathing time spans two fields here, combined high
                                // part first as in kind 1; the other two are single values.
                                crpEvalEventData.BreathingTime = crpEvalEventData.CRPEvalEventData3 * 256 + crpEvalEventData.CRPEvalEventData4;
                                break;
                            case 5:
                                crpEvalEventData.BreathingExHTime = crpEvalEventData.CRPEvalEventData1;
                                break;

                        }
                        if (DeviceRead != null)
                        {
                            DeviceRead(this, new DeviceEventArgs { Command = DeviceEventArgs.LogEvent.CRPEvalEventData.ToString(), Param = pr });
                        }
                        break;
                    case "CRPEvalExtTotalCompleteData":
                        var crpEvalExtTotalCompleteData = pr.Data as CRPEvalExtTotalCompleteData;
                        Trace.WriteLine($"CRPEvalExtTotalCompleteData = {crpEvalExtTotalCompleteData.CPREvalLevel} CPRDeptLevel = {crpEvalExtTotalCompleteData.CPRDeptLevel} CPRRelaxLevel =  {crpEvalExtTotalCompleteData.CPRRelaxLevel}");
                        crpEvalExtTotalCompleteData.DeviceID = DeviceID;
                        crpEvalExtTotalCompleteData.DeviceName = DeviceName;
                        if (DeviceRead != null)
                        {
                            DeviceRead(this, new DeviceEventArgs { Command = DeviceEventArgs.LogEvent.CRPEvalExtTotalCompleteData.ToString(), Param = pr });
                        }
                        break;
                    case "ChestCompressionEvData":
                        var chestCompressionEvData = pr.Data as ChestCompressionEvData;
                        Trace.WriteLine($"ChestCompressionEvData = {chestCompressionEvData.CPRInterval} CPRRunCount = {chestCompressionEvData.CPRRunCount} CPRError =  {chestCompressionEvData.CPRError}");
                        chestCompressionEvData.DeviceID = DeviceID;
                        chestCompressionEvData.DeviceName = DeviceName;
                        if (DeviceRead != null)
                        {
                            DeviceRead(this, new DeviceEventArgs { DeviceId = DeviceID, DeviceName = DeviceName, Command = DeviceEventArgs.LogEvent.ChestCompressionEvData.ToString(), Param = pr });
                        }
                        break;
                    case "CRPEvalCompleteData":
                        var crpEvalCompleteData = pr.Data as CRPEvalCompleteData;
                        crpEvalCompleteData.DeviceID = DeviceID;
                        crpEvalCompleteData.DeviceName = DeviceName;
                        Trace.WriteLine($"CRPEvalCompleteData = {crpEvalCompleteData.CPREvalLevel}");
                        if (DeviceRead != null)
                        {
                            DeviceRead(this, new DeviceEventArgs { DeviceId = DeviceID, DeviceName = DeviceName, Command = DeviceEventArgs.LogEvent.CRPEvalCompleteData.ToString(), Param = pr });
                        }
                        break;
                    case "CPRRealTimeData":
                        // CPRComplete40 and CPRSetAck frames come under these two names with no
                        // Data; the event is still raised.
                        var cprRealTimeData = pr.Data as CPRRealTimeData;
                        // The null-conditional assignment skips stamping when Data is null or not
                        // a CPRRealTimeData, so such results still reach handlers, with the IDs
                        // only in the event arguments.
                        cprRealTimeData?.DeviceID = DeviceID;
                        cprRealTimeData?.DeviceName = DeviceName;
                        if (DeviceRead != null)
                        {
                            DeviceRead(this, new DeviceEventArgs { DeviceId = DeviceID, DeviceName = DeviceName, Command = DeviceEventArgs.LogEvent.CPRRealTimeData.ToString(), Param = pr });
                        }
                        break;
                    case "CPRDeviceStatus":
                        var cprStatus = pr.Data as CPRDeviceStatus;
                        // Same null-tolerant stamping, but this event puts no DeviceId or
                        // DeviceName in its arguments. When Data is not a CPRDeviceStatus, only
                        // the sender ties the event to this object.
                        cprStatus?.DeviceID = DeviceID;
                        cprStatus?.DeviceName = DeviceName;
                        if (DeviceRead != null)
                        {
                            DeviceRead(this, new DeviceEventArgs { Command = DeviceEventArgs.LogEvent.CPRDeviceStatus.ToString(), Param = pr });
                        }
                        break;
                    case "MoreNeed":
                        break;
                }
            }
            // Empties the returned list after every event has been raised. The ParserResult
            // objects already handed out in Param are not affected.
            results.Clear();
        }
    }
}
