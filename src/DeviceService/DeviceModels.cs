namespace DeviceService
{
    /// <summary>
    /// One device event: Command names it (a LogEvent name or a connection event), Param carries
    /// the ParserResult, the device or the port it is about.
    /// </summary>
    public class DeviceEventArgs : EventArgs
    {
        /// <summary>
        /// The names are the Result strings the pages switch on.
        /// </summary>
        public enum LogEvent
        {
            CRPAckData,
            CPRCompleteStatusExtData,
            CRPEvalEventData,
            CRPEvalExtTotalCompleteData,
            ChestCompressionEvData,
            CRPEvalCompleteData,
            CPRRealTimeData,
            CPRDeviceStatus,
            CPRDevicePortClosed,
            PackedDataArrived,
            CPRDeviceConnected,
        }

        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string Command { get; set; }
        public object Param { get; set; }
    }

    /// <summary>
    /// Real-time reading (depth 0.1 mm, breathing ml, timer 1/100 s); the fields are those of
    /// TalmeRix.CPRRealTimeDataEx, plus the device it came from.
    /// </summary>
    public class CPRRealTimeData : TalmeRix.CPRRealTimeDataEx
    {
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
    }

    /// <summary>
    /// The eleven total levels of an evaluation (TalmeRix.CRPEvalLevelCCNthCompleteData), plus the
    /// device it came from.
    /// </summary>
    public class CRPEvalExtTotalCompleteData : TalmeRix.CRPEvalLevelCCNthCompleteData
    {
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
    }

    public class CRPEvalCompleteData
    {
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public int CPREvalLevel { get; set; }
        public int CPRDeptLevel { get; set; }
        public int CPRDeptSucessCount { get; set; }
        public int CPRSpeedLevel { get; set; }
        public int CPRSpeedSucessCount { get; set; }
        public int CPRRelaxLevel { get; set; }
        public int CPRRelaSucessCount { get; set; }
        public int CPRPostureLevel { get; set; }
        public int CPRPostureSucessCount { get; set; }
    }

    public class CPRDeviceStatus
    {
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public int Mode { get; set; }
        public int Version { get; set; }
        public int CPRCount { get; set; }
        public bool IsCPREvalMode { get; set; }
        public bool IsCPREvalCompleteMode { get; set; }
        public bool IsRealtimeMode { get; set; }
        public bool IsCPRCycleResultDetailAutoSendMode { get; set; }
        public bool CPRDevciceHasError { get; set; }
    }

    public class ChestCompressionEvData
    {
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public bool IsCPRRelaxInsufficent { get; set; }
        public bool IsCPRDeptInsufficent { get; set; }
        public bool IsCPRDeptOverflow { get; set; }
        public bool IsCPRPosturError { get; set; }
        public bool IsCPRIntervalError { get; set; }
        public bool IsCPRNoactive { get; set; }
        public bool IsCPREvalComplete { get; set; }
        public int CPRRunCount { get; set; }
        public int CPRError { get; set; }
        public int CPRInterval { get; set; }
        public int CPREvResult { get; set; }
    }

    /// <summary>
    /// One evaluation event: the kind (CRPEvalEventDataKindEnum), cycle, index and four raw bytes,
    /// and the values the receiver derives from them by kind.
    /// </summary>
    public class CRPEvalEventData
    {
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public int CRPEvalEventDataKind { get; set; }
        public int CRPEvalEventDataCycle { get; set; }
        public int CRPEvalEventDataIndex { get; set; }
        public int CRPEvalEventData1 { get; set; }
        public int CRPEvalEventData2 { get; set; }
        public int CRPEvalEventData3 { get; set; }
        public int CRPEvalEventData4 { get; set; }
        public int PostureChangeTime1 { get; set; }
        public int PostureChangeTime2 { get; set; }
        public int HOT { get; set; }
        public int CompressDept { get; set; }
        public int RelaxationHeight { get; set; }
        public int CompressInterval { get; set; }
        public int CompressPostureStatus { get; set; }
        public int BreathingCapacity { get; set; }
        public int BreathingInHTime { get; set; }
        public int BreathingTime { get; set; }
        public int BreathingExHTime { get; set; }
    }

    public class CPRCompleteStatusExtData
    {
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public int CRPEvalEventDataCycle { get; set; }
        public int CRPEvalEventDataKind { get; set; }
        public int CRPEvalEventDataIndex { get; set; }
        public int CPREvResultLevel { get; set; }
        public bool IsTrainingMode { get; set; }
        public bool IsCCCompleteMode { get; set; }
        public bool IsInitMode { get; set; }
        public bool HasCCRelaxError { get; set; }
        public bool HasCCDepthInSufficentError { get; set; }
        public bool HasCCDepthOverflowError { get; set; }
        public bool HasCCPostureError { get; set; }
        public bool HasCCIntervalError { get; set; }
        public bool HasARCapacityInsufficentError { get; set; }
        public bool HasARCapacityOverflowError { get; set; }
        public bool HasARInHInsufficentError { get; set; }
        public bool HasARInHOverflowError { get; set; }
        public bool HasARExHInsufficentError { get; set; }
        public bool HasARExHOverflowError { get; set; }
        public bool HasARBreathInsufficentError { get; set; }
        public bool HasABBreathOverflowError { get; set; }
        public bool HasPC1InsufficentError { get; set; }
        public bool HasPC1OverflowError { get; set; }
        public bool HasPC2InsufficentError { get; set; }
        public bool HasPC2OverflowError { get; set; }
        public bool HasHOTInsufficentError { get; set; }
        public bool HasHOTOverflowError { get; set; }
    }

    public class CRPAckData
    {
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public bool IsAck { get; set; }
    }

    /// <summary>
    /// A manikin joining (id below 255) or leaving (id 255) the serial relay.
    /// </summary>
    public class CPRDevice
    {
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
    }

    /// <summary>
    /// One manikin frame carried by the serial relay, with the manikin's relay id.
    /// </summary>
    public class CPRSerialBTDeviceData
    {
        public string DeviceID { get; set; }
        public byte[] Data { get; set; }
    }
}
