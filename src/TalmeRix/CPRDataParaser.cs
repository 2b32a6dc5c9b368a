/*
 * Turns a stream of device samples (depth, breathing capacity, a posture flag and a wrapping
 * timer) into scored CPR events. Each Add call advances a running tick count and passes the sample
 * to one of two state machines. The compression machine finds press and release peaks and logs one
 * CC record per compression. The ventilation machine finds inhale and exhale peaks and logs
 * breaths inside one AR record per cycle. Records go into CurrentCPREvalListData, tagged by cycle
 * and run number, and the lookup methods find them again by those tags. Once the last cycle ends,
 * the next Add scores every record with the static band functions, and Calac fills the totals and
 * CycleResultList.
 */
using DeviceService;
using DravaRen.Data;
using System.Diagnostics;

namespace TalmeRix
{
    /// <summary>
    /// CPR 數據解析類
    /// </summary>
    public class CPRDataParaser : IDisposable
    {
        /// <summary>
        /// Raw sample history. It grows only in evaluation mode. Outside evaluation mode every Add
        /// clears it, so CurrentStreamingData is then empty after each call.
        /// </summary>
        private List<CPRRealTimeDataEx> _data; //CPR 實時數據
        /// <summary>
        /// Highest raw depth in the current press. It is 0 after a reset, so the first sample that
        /// qualifies in Idle is always a new maximum.
        /// </summary>
        private int ccddatamax;      //CC dept 最大值
        /// <summary>
        /// Count of rising samples in Compression. In Relaxation it counts samples that do not
        /// fall, and three in a row end the release.
        /// </summary>
        private int cccount;         //CC COUNT
        /// <summary>
        /// Count of non-rising samples in Compression. Three in a row end the press. In Relaxation
        /// it counts falling samples.
        /// </summary>
        private int crcount;         //CR count
        /// <summary>
        /// Peak breathing capacity in the current breath. A peak above 299 is needed before an
        /// inhale counts.
        /// </summary>
        private int bcddatamax;      //BC Max
        /// <summary>
        /// Number of rising and falling capacity samples in one breath. They are copied to InHCount
        /// and ExHCount when each phase ends.
        /// </summary>
        private int inhcount;        //InH count
        private int exhcount;        //ExH count
        /// <summary>
        /// Tick at which the current breath phase began. At the inhale peak it moves to the peak,
        /// so AREventInterval measures inhale and exhale separately.
        /// </summary>
        private int arstarttime;     //NE Event start time
        private int arendtime;       //NE Event end time
        /// <summary>
        /// Tick of the previous compression event, or of the first press of a cycle. Compression
        /// intervals are measured from it.
        /// </summary>
        private int ccstarttime;     //CC Event start time
        private int ccendtime;       //CC Event end time
        /// <summary>
        /// Length in ticks of the last inhale (start to peak) or the last exhale (peak to end),
        /// whichever phase finished most recently.
        /// </summary>
        public int AREventInterval;  //NE Event interval
        /// <summary>
        /// Sub-state of the compression machine: Idle, Compression, Relaxation, AREventReady or
        /// CCEventReady.
        /// </summary>
        private CCState _currentCCState;//Compression state 
        /// <summary>
        /// Sub-state of the ventilation machine. It reuses the CCState values Idle, InH, ExH and
        /// CCEventReady.
        /// </summary>
        private CCState _currentARState;//Ventilation state
        /// <summary>
        /// Running tick count built up from the wrapping timer. TimeStamp and all the scoring code
        /// divide it by 100 to get seconds.
        /// </summary>
        private int timestamp;       //timestamp
        /// <summary>
        /// Last raw timer value seen. The next sample is compared with it to find the elapsed
        /// ticks.
        /// </summary>
        private int timetag;         //time tags
        /// <summary>
        /// Posture flag latched for the current compression. It is set true if any sample in the
        /// press reports normal posture, and it is cleared in Idle.
        /// </summary>
        private bool _isNormalPressurePosture;
        /// <summary>
        /// 釋放資源
        /// </summary>
        public void Dispose()
        {
            // Only the history, the baseline and a forced collection are handled here. Counters,
            // cycle state and recorded events stay as they are.
            _data?.Clear();
            _baseDepthValue = 10000;
            GC.Collect();
        }
        /// <summary>
        /// 設備ID
        /// </summary>
        public string DeviceID { get; set; }
        /// <summary>
        /// 設備名稱
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 訓練評估模式
        /// </summary>
        public bool IsEvaluationMode { get; set; } = true;
        /// <summary>
        ///  訓練用: 代綑綁送氣吸氣次數
        /// </summary>
        public int MAXARRunCount { get; set; } = 0;
        /// <summary>
        /// 訓練用: 代綑綁送氣輪次 (滿足設定值才結束綑綁送氣模式)
        /// </summary>
        public int MaxCycleCount { get; set; } = 2;
        /// <summary>
        /// 訓練用: 心肺次數 (滿足設定值才進入綑綁送氣模式)
        /// </summary>
        public int MAXCCRunCount { get; set; } = 30;
        /// <summary>
        /// 訓練用: 目前的按壓/送氣輪次
        /// </summary>
        public int CycleCount { get; set; } = 1;
        /// <summary>
        /// 訓練用: 目前按壓次數
        /// </summary>
        public int CCRunCount { get; set; } = 1;
        /// <summary>
        /// 訓練用:綑綁送氣有效吸氣
        /// </summary>
        public int ARRunCount { get; set; } = 1;
        /// <summary>
        /// 暫儲按壓深度數值
        /// </summary>
        int ccddatamin = 100000;
        /// <summary>
        /// 100000 is a sentinel above any expected reading, so the first real sample always
        /// replaces it as the minimum.
        /// </summary>
        int bcddatamin = 100000;
        /// <summary>
        /// 按壓週期
        /// </summary>
        public int CCEventInterval = 50;
        /// <summary>
        /// Interval in ticks written into each CC record. It is 50 (0.5 s) for the first
        /// compression of a cycle and the gap since the previous event after that.
        /// </summary>
        private int _ccEventInterval = 50;
        public CPRDataParaser()
        {
            // The lists start empty. Data gets an upper-case GUID string, an empty property bag
            // and an empty child list.
            _data = new List<CPRRealTimeDataEx>();
            CurrentCPREvalListData = new List<CPRSequenceData>();
            Data = new DataItem()
            {
                Guid = Guid.NewGuid().ToString().ToUpper(),
                Name = "CPRDataList",
                Properties = new Properties(),
                Items = new List<DataItem>()
            };
        }
        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // Clears history, recorded events, compression peaks and the depth baseline. Run
            // state, cycle and run counters, ventilation peaks and the tick count are not reset
            // here.
            _data.Clear();
            CurrentCPREvalListData.Clear();
            ccddatamax = 0;
            ccddatamin = 100000;
            _baseDepthValue = 10000;
        }

        /// <summary>
        /// 顯露CPR 的評估結果
        /// </summary>
        public DataItem Data { get; set; }

        /// <summary>
        /// 檢視 CPR 循環交替通後評估列表資料結果
        /// </summary>
        public List<CPRSequenceData> CurrentCPREvalListData { get; set; }

        /// <summary>
        /// 取得指定輪次 AR 評估結果
        /// </summary>
        /// <param name="cycle">輪次</param>
        /// <returns></returns>
        public CPRSequenceData GetARDataOnCycle(int cycle)
        {
            // Linear scan that returns the first AR record tagged with the cycle, or null. The
            // literal matches typeof(CRPEvalAREventData).Name, which Add stores as DataKind.
            foreach (var item in CurrentCPREvalListData)
            {
                if (item.CycleCount == cycle && item.DataKind == "CRPEvalAREventData")
                    return item;
            }
            return null;
        }
        /// <summary>
        /// 取得指定輪次 AR 評估結果
        /// </summary>
        /// <param name="cycle">輪次</param>
        /// <returns></returns>
        public CRPEvalAREventData GetAREventDataOnCycle(int cycle)
        {
            // Same search as GetARDataOnCycle, but it returns the payload. The as cast yields null
            // if the payload is not an AR event.
            foreach (var item in CurrentCPREvalListData)
            {
                if (item.CycleCount == cycle && item.DataKind == "CRPEvalAREventData")
                {
                    return item.Data as CRPEvalAREventData;
                }
            }
            return null;
        }
        /// <summary>
        /// 取得指定輪次的上一輪次 AR 評估結果
        /// </summary>
        /// <param name="cycle">輪次</param>
        /// <returns></returns>
        public CPRSequenceData GetLastARDataOnCycle(int cycle)
        {
            // Searches for cycle - 1, so calling it with cycle 1 looks for a cycle 0 record. Add
            // never writes one, so the result is null.
            foreach (var item in CurrentCPREvalListData)
            {
                if (item.CycleCount == cycle - 1 && item.DataKind == "CRPEvalAREventData")
                    return item;
            }
            return null;
        }
        /// <summary>
        /// 取得指定輪次的上一輪次 AR 評估結果
        /// </summary>
        /// <param name="cycle">輪次</param>
        /// <returns></returns>
        public CRPEvalAREventData GetLastAREventDataOnCycle(int cycle)
        {
            // Payload version of GetLastARDataOnCycle. It also looks one cycle back, and returns
            // null when nothing matches or the payload has another type.
            foreach (var item in CurrentCPREvalListData)
            {
                if (item.CycleCount == cycle - 1 && item.DataKind == "CRPEvalAREventData")
                {
                    return item.Data as CRPEvalAREventData;
                }
            }
            return null;
        }
        /// <summary>
        /// 取得指定輪次及執行次數 AR 評估結果
        /// </summary>
        /// <param name="cycle">輪次</param>
        /// <param name="runcount">執行次數</param>
        /// <returns></returns>
        public CRPEvalARItemEventData GetLastARDataOnCycleAndRunCount(int cycle, int runcount)
        {
            // Goes through AR records for the cycle in order. It returns the 1-based runcount-th
            // breath item from the first record whose list is long enough.
            foreach (var item in CurrentCPREvalListData)
            {
                if (item.CycleCount == cycle && item.DataKind == "CRPEvalAREventData")
                {
                    CRPEvalAREventData se = item.Data as CRPEvalAREventData;
                    if (se != null)
                    {
                        // For runcount 0 or below this test still passes, and the negative index
                        // makes the list indexer throw ArgumentOutOfRangeException.
                        if (se.List.Count >= runcount)
                            return se.List[runcount - 1];
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 取得指定輪次及執行次數 CC 評估結果
        /// </summary>
        /// <param name="cycle">輪次</param>
        /// <param name="runcount">執行次數</param>
        /// <returns></returns>
        public CRPEvalCCEventData GetLastCCDataOnCycleAndRunCount(int cycle, int runcount)
        {
            // Finds the CC record for one compression by cycle and CCRunCount. The completion
            // scoring calls it for every run 1..MAXCCRunCount of every cycle.
            foreach (var item in CurrentCPREvalListData)
            {
                if (item.CycleCount == cycle && item.CCRunCount == runcount && item.DataKind == "CRPEvalCCEventData")
                {
                    return item.Data as CRPEvalCCEventData;
                }
            }
            return null;
        }
        /// <summary>
        /// 取得指定輪次及執行次數 CC 評估結果
        /// </summary>
        /// <param name="cycle">輪次</param>
        /// <param name="runcount">執行次數</param>
        /// <returns></returns>
        public CPRSequenceData GetLastCCDataOfCPRSequenceDataOnCycleAndRunCount(int cycle, int runcount)
        {
            // Same match as GetLastCCDataOnCycleAndRunCount, but it returns the wrapper record
            // instead of its payload.
            foreach (var item in CurrentCPREvalListData)
            {
                if (item.CycleCount == cycle && item.CCRunCount == runcount && item.DataKind == "CRPEvalCCEventData")
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// CPR 實時資料
        /// </summary>
        public List<CPRRealTimeDataEx> CurrentStreamingData
        {
            // Returns the live list, not a copy, so callers see later additions and clears.
            get { return _data; }
        }

        /// <summary>
        /// 深度 CN
        /// </summary>
        public int Depth { get; set; }
        /// <summary>
        /// 最大深度 CM
        /// </summary>
        public int DepthMax { get; set; }
        /// <summary>
        /// 拔高 CN
        /// </summary>
        public int DepthMin { get; set; }
        /// <summary>
        /// 按壓時間週期 單位 s
        /// </summary>
        public int Interval { get; set; }
        /// <summary>
        /// 吸氣量 CC
        /// </summary>
        public int InH { get; set; }
        /// <summary>
        /// 吸氣時間 s
        /// </summary>
        public int InHTime { get; set; }
        /// <summary>
        /// 呼氣量 CC
        /// </summary>
        public int ExH { get; set; }
        /// <summary>
        /// 呼氣時間 s
        /// </summary>
        public int ExHTime { get; set; }
        /// <summary>
        /// 吸氣次數 CC
        /// </summary>
        public int InHCount { get; set; }
        /// <summary>
        /// 呼氣次數 CC
        /// </summary>
        public int ExHCount { get; set; }
        /// <summary>
        /// 時間檔
        /// </summary>
        public double TimeStamp
        {
            get
            {
                // Ticks converted to seconds. For example, 1234 ticks reads as 12.34.
                return (timestamp / 100.0d);
            }
        }
        /// <summary>
        /// 執行額外字串
        /// </summary>
        public string DebugString { get; set; }
        /// <summary>
        /// 總分
        /// </summary>
        public double TotalCPRLevel { get; set; }
        /// <summary>
        /// 按壓總分
        /// </summary>
        public double TotalCCLevel { get; set; }
        /// <summary>
        /// 按壓深度總分 --CPR-Profiler
        /// </summary>
        public double TotalCCCLevel { get; set; }
        /// <summary>
        /// 拔高準確性總分--CPR-Profiler
        /// </summary>
        public double TotalCCRLevel { get; set; }
        /// <summary>
        /// 按壓週期總分--CPR-Profiler
        /// </summary>
        public double TotalCCILevel { get; set; }
        /// <summary>
        /// 按壓流程總分--CPR-Profiler
        /// </summary>
        public double TotalCCPLevel { get; set; }
        /// <summary>
        /// 代綑送氣總分
        /// </summary>
        public double TotalARLevel { get; set; }
        /// <summary>
        /// 流暢性總分
        /// </summary>
        public double TotalHOTLevel { get; set; }
        /// <summary>
        /// 按壓比總分
        /// </summary>
        public double TotalCCFLevel { get; set; }
        /// <summary>
        /// Set from the summed first-to-last compression spans of all cycles, in ticks, when
        /// scoring completes.
        /// </summary>
        public double TotalComressionTime { get; set; }
        public double TotalHOTTime { get; set; }

        /// <summary>
        /// 取得按壓總分
        /// </summary>
        /// <param name="sec"></param>
        /// <returns></returns>
        public static double GetTotalCompressionLevel(double sec)
        {
            // Full marks for 15.0–18.0 s. For example, 16.5 scores 1.0 and 13.5 scores 0.5. Bands
            // are tested in order, and a value in none of them (above 20.9 or between two bands,
            // such as 12.95) reaches the final return and scores 0.
            if (sec < 12.9)
                return 0.2d;
            else if (sec >= 13.0 && sec <= 13.9)
                return 0.5d;
            else if (sec >= 14.0 && sec <= 14.9)
                return 0.8d;
            else if (sec >= 15.0 && sec <= 18.0)
                return 1.0d;
            else if (sec > 18 && sec <= 18.9)
                return 0.8d;
            else if (sec >= 19 && sec <= 19.9)
                return 0.5d;
            else if (sec >= 20 && sec <= 20.9)
                return 0.3d;
            return 0;
        }

        /// <summary>
        /// 取得拔高高度 Relaxation
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        public static double GetCompressionRelaxationLevel(double mm)
        {
            // Full marks under 2. From there the score drops band by band, so 3.5 scores 0.5, and
            // from 7 upward, or between bands, it scores 0.
            if (mm < 2)
                return 1d;
            else if (mm >= 2 && mm <= 2.9)
                return 0.9d;
            else if (mm >= 3 && mm <= 3.9)
                return 0.5d;
            else if (mm >= 4 && mm <= 6.9)
                return 0.3d;
            return 0d;
        }
        /// <summary>
        /// 取得拔高高度 Relaxation (修正2024.03.12)
        /// </summary>
        /// <param name="level"></param>
        /// <param name="mm"></param>
        /// <returns></returns>
        public static double GetCompressionRelaxationLevel(double level, double mm)
        {
            // Scales the depth score by how far the chest failed to return. Under 5 mm keeps the
            // full level. From 5 to 24 mm the factor is 1 - (0.95 - (24 - mm) * 0.05): 6 mm keeps
            // 0.95 of the level, 10 mm keeps 0.75, and 24 mm keeps 0.05.
            if (mm < 5)
                return level;
            else if (mm >= 5 && mm <= 24)
                return (level * (1.0f - (0.95 - ((24 - mm) * 0.05))));
            // Above 24 mm the factor would reach zero or below, so the score is 0.
            return 0d;
        }
        /// <summary>
        /// 取得按壓位置 Location 
        /// </summary>
        /// <param name="cm"></param>
        /// <returns></returns>
        public static double GetCompressionLocationLevel(double cm)
        {
            // 1–2 cm scores 0.8 and more than 2 cm scores 0.3. Anything below 1 cm, including 0,
            // scores 0.
            if (cm >= 1 && cm <= 2)
                return 0.8d;
            else if (cm > 2)
                return 0.3d;
            return 0;
        }
        /// <summary>
        /// 取得按壓位置 Location （修正2024.03.12)
        /// 不播放角色表情時不扣分，播放角色表情時才需判斷按壓姿勢
        /// </summary>
        /// <param name="cm"></param>
        /// <returns></returns>
        public static double GetCompressionLocationLevel(double level, double cm, bool donotpplay = true)
        {
            // When donotpplay is true the level passes through unchanged. The completion scoring
            // always passes true, so the location score equals the depth score. With false, cm
            // above 2 keeps 80%, so level 1.0 with cm 3 gives 0.8.
            if (donotpplay)
                return level;
            else if (cm > 2)
                return level * 0.8d;
            return level;
        }
        /// <summary>
        /// 取得按壓深度 CN depth 
        /// </summary>
        /// <param name="cm"></param>
        /// <returns></returns>
        public static double GetCompressionDepthLevel(double cm)
        {
            // Depth in cm. From 3 to under 5 cm the score rises linearly, e.g. 4.0 cm gives 0.95 - 0.9
            // * 0.5 = 0.5. From 5 to 6.5 cm it is full marks. Above 6.5 cm it decays, e.g. 6.8 cm
            // gives 0.9 - 0.03 = 0.87. Over 7 cm scores 0.
            if (cm < 3)
                return 0d;
            else if (cm >= 3 && cm < 5)
                return 0.95 - (4.9 - cm) * 0.5;
            else if (cm >= 5 && cm <= 6.5)
                return 1.0d;
            else if (cm > 6.5 && cm <= 7.0)
                return 0.9d - (cm - 6.5) * 0.1d;
            return 0d;
        }
        /// <summary>
        /// 取得按壓週期
        /// </summary>
        /// <param name="sec"></param>
        /// <returns></returns>
        public static double GetCompressionIntervalLevel(double sec)
        {
            // Seconds between compressions. 0.50–0.60 s is full marks, so 0.55 scores 1 and 0.65
            // scores 0.8. Under 0.42, above 1.0 and the gaps between bands score 0.
            if (sec < 0.42)
                return 0d;
            else if (sec >= 0.43 && sec <= 0.44)
                return 0.6d;
            else if (sec >= 0.45 && sec <= 0.49)
                return 0.9d;
            else if (sec >= 0.50 && sec <= 0.6)
                return 1d;
            else if (sec >= 0.61 && sec <= 0.67)
                return 0.8d;
            else if (sec >= 0.68 && sec <= 0.75)
                return 0.5d;
            else if (sec >= 0.76 && sec <= 0.86)
                return 0.3d;
            else if (sec >= 0.87 && sec <= 1.0)
                return 0.1d;
            return 0d;
        }

        /// <summary>
        /// 取得吹氣總分
        /// </summary>
        /// <param name="sec"></param>
        /// <returns></returns>
        public static double GetRespirationTimeLevel(double sec)
        {
            // Full marks for 3.40–3.70 s, and 3.3 scores 0.8. Above 4.5 scores 0.1. A value
            // outside every band, such as exactly 4.5 or 2.795, reaches the final return and
            // scores 0.
            if (sec < 2.79)
                return 0.1d;
            else if (sec >= 2.8 && sec <= 2.99)
                return 0.3d;
            else if (sec >= 3 && sec <= 3.19)
                return 0.6d;
            else if (sec >= 3.20 && sec <= 3.39)
                return 0.8d;
            else if (sec >= 3.40 && sec <= 3.7)
                return 1d;
            else if (sec >= 3.71 && sec <= 3.89)
                return 0.9d;
            else if (sec >= 3.90 && sec <= 4.09)
                return 0.7d;
            else if (sec >= 4.1 && sec <= 4.29)
                return 0.5d;
            else if (sec >= 4.3 && sec <= 4.49)
                return 0.3d;
            else if (sec > 4.5)
                return 0.1d;
            return 0d;
        }
        /// <summary>
        /// 取得吹氣吸氣總分
        /// </summary>
        /// <param name="sec"></param>
        /// <returns></returns>
        public static double GetRespirationInHTimeLevel(double sec)
        {
            // Inhale duration in seconds. 0.9–1.1 s is full marks, so 1.0 scores 1 and 1.25 scores
            // 0.8. Very short inhales still score 0.2, and long ones above 1.5 score 0.3.
            if (sec < 0.69)
                return 0.2d;
            else if (sec >= 0.7 && sec <= 0.79)
                return 0.5d;
            else if (sec >= 0.8 && sec <= 0.89)
                return 0.8d;
            else if (sec >= 0.9 && sec <= 1.1)
                return 1d;
            else if (sec >= 1.11 && sec <= 1.19)
                return 0.9d;
            else if (sec >= 1.2 && sec <= 1.29)
                return 0.8d;
            else if (sec >= 1.3 && sec <= 1.49)
                return 0.5d;
            else if (sec > 1.50)
                return 0.3d;
            return 0d;
        }
        /// <summary>
        /// 取得吹氣呼氣總分
        /// </summary>
        /// <param name="sec"></param>
        /// <returns></returns>
        public static double GetRespirationExHTimeLevel(double sec)
        {
            // Exhale duration in seconds. 1.4–1.6 s is full marks, so 1.5 scores 1 and 1.75 scores
            // 0.7. Below 1.09 or above 1.9 both score 0.2.
            if (sec < 1.09)
                return 0.2d;
            else if (sec >= 1.1 && sec <= 1.19)
                return 0.3d;
            else if (sec >= 1.2 && sec <= 1.29)
                return 0.5d;
            else if (sec >= 1.30 && sec <= 1.39)
                return 0.8d;
            else if (sec >= 1.4 && sec <= 1.6)
                return 1d;
            else if (sec >= 1.61 && sec <= 1.69)
                return 0.9d;
            else if (sec >= 1.7 && sec <= 1.79)
                return 0.7d;
            else if (sec >= 1.8 && sec <= 1.89)
                return 0.5d;
            else if (sec > 1.90)
                return 0.2d;
            return 0d;
        }

        /// <summary>
        /// 吹氣週期mss: 10-12/min is 6.67, AHA 2020
        /// </summary>
        /// <param name="sec"></param>
        /// <returns></returns>
        public static double GetRespirationIntervalTimeLevel(double sec)
        {
            // Receives the span from the first to the last breath's inhale peak. 5.5–6.49 s is
            // full marks, so 6.0 scores 1, and from 9.5 s upward it scores 0.
            if (sec < 2.49)
                return 0d;
            else if (sec >= 2.5 && sec <= 3.49)
                return 0.2d;
            else if (sec >= 3.5 && sec <= 4.49)
                return 0.5d;
            else if (sec >= 4.5 && sec <= 5.49)
                return 0.8d;
            else if (sec >= 5.5 && sec <= 6.49)
                return 1d;
            else if (sec >= 6.5 && sec <= 7.49)
                return 0.9d;
            else if (sec >= 7.5 && sec <= 8.49)
                return 0.7d;
            else if (sec >= 8.5 && sec <= 9.49)
                return 0.3d;
            return 0d;
        }
        /// <summary>
        /// 吹氣檢核HOT 
        /// </summary>
        /// <param name="sec"></param>
        /// <returns></returns>
        public static double GetRespirationHOTLevel(double sec)
        {
            // Receives HOT in seconds, the pause from the start of ventilation to the next cycle's
            // first press. 4.5–6.0 s is full marks, and 8.0 scores 0.8.
            if (sec < 2.99)
                return 0.1d;
            else if (sec >= 3.00 && sec <= 3.99)
                return 0.3d;
            else if (sec >= 4 && sec <= 4.49)//調偏移
                return 0.8d;
            else if (sec >= 4.50 && sec <= 6.00)//調偏移
                return 1d;
            else if (sec >= 6.01 && sec <= 7.99)
                return 0.9d;
            else if (sec >= 8 && sec <= 9.99)
                return 0.8d;
            else if (sec >= 10 && sec <= 12)
                return 0.5d;
            else if (sec > 12.01)
                return 0.2d;
            return 0d;
        }
        /// <summary>
        /// 吹氣姿勢調整時間一
        /// </summary>
        /// <param name="sec"></param>
        /// <returns></returns>
        public static double GetRespirationPostureChangeTime1Level(double sec)
        {
            // Receives the time from the start of the ventilation record to the first inhale.
            // 0.70–0.90 s scores 1, and 1.1 scores 0.7.
            if (sec < 0.39)
                return 0.2d;
            else if (sec >= 0.4 && sec <= 0.59)
                return 0.5d;
            else if (sec >= 0.6 && sec <= 0.69)
                return 0.9d;
            else if (sec >= 0.70 && sec <= 0.90)
                return 1d;
            else if (sec >= 0.91 && sec <= 0.99)
                return 0.9d;
            else if (sec >= 1 && sec <= 1.19)
                return 0.7d;
            else if (sec >= 1.20 && sec <= 1.39)
                return 0.3d;
            else if (sec > 1.40)
                return 0.1d;
            return 0d;
        }
        /// <summary>
        /// 吹氣姿勢調整時間二
        /// </summary>
        /// <param name="sec"></param>
        /// <returns></returns>
        public static double GetRespirationPostureChangeTime2Level(double sec)
        {
            // Receives the time from the last exhale to the first compression of the next cycle.
            // 0.6–0.8 s scores 1, and 0.35 scores 0.5.
            if (sec < 0.29)
                return 0.2d;
            else if (sec >= 0.30 && sec <= 0.39)
                return 0.5d;
            else if (sec >= 0.40 && sec <= 0.59)
                return 0.9d;
            else if (sec >= 0.6 && sec <= 0.80)
                return 1d;
            else if (sec >= 0.81 && sec <= 0.89)
                return 0.9d;
            else if (sec >= 0.90 && sec <= 1.09)
                return 0.7d;
            else if (sec >= 1.10 && sec <= 1.29)
                return 0.3d;
            else if (sec > 1.30)
                return 0.1d;
            return 0d;
        }

        /// <summary>
        /// 取得呼吸吸氣量 ml
        /// </summary>
        /// <param name="ml"></param>
        /// <returns></returns>
        public static double GetRespirationCapacityLevel(double ml)
        {
            // Takes the raw breath peak capacity without scaling. 500–600 scores 1, 650 scores 0.7
            // and 350 scores 0.5. Values between bands, such as 199.5 or 800 exactly, score 0.
            if (ml < 199)
                return 0d;
            else if (ml >= 200 && ml <= 299)
                return 0.2d;
            else if (ml >= 300 && ml <= 399)
                return 0.5d;
            else if (ml >= 400 && ml <= 499)
                return 0.7d;
            else if (ml >= 500 && ml <= 600)
                return 1.0;
            else if (ml >= 601 && ml <= 649)
                return 0.8d;
            else if (ml >= 650 && ml <= 699)
                return 0.7d;
            else if (ml >= 700 && ml <= 799)
                return 0.3d;
            else if (ml > 800)
                return 0.1d;
            return 0d;
        }

        /// <summary>
        /// 上一輪代綑AR評估結果
        /// </summary>
        public CPRSequenceData LastARCPRSequenceData { get; set; }
        /// <summary>
        /// 上一輪心肺壓甦評估結果
        /// </summary>
        public CPRSequenceData LastCCCPRSequenceData { get; set; }

        /// <summary>
        /// Lowest raw depth seen so far, used as the zero point for depth checks. It starts at
        /// 10000, and Init and Dispose set it back to that.
        /// </summary>
        int _baseDepthValue = 10000;//defualt

        /// <summary>
        /// Add lowers the baseline to the current sample before it calls this, so for that sample
        /// the result is its height above the lowest reading. For example, baseline 350 and depth
        /// 500 give 150, which passes the greater-than-100 press test.
        /// </summary>
        int GetRealDepth(int depth)
        {
            if (depth < _baseDepthValue)
                return depth;
            return depth - _baseDepthValue;
        }
        /// <summary>
        /// 新增一筆CPR 資料
        /// </summary>
        /// <param name="rtdata"></param>
        /// <returns></returns>
        public CPRState Add(CPRRealTimeData rtdata)
        {
            try
            {
                // Handles the timer wrapping. A smaller raw value than the last one is taken as a
                // wrap past 255, so timetag 250 followed by 4 adds 255 - 250 + 4 = 9 ticks.
                // Otherwise the plain difference is added.
                timestamp += rtdata.TimerElasped < timetag ? (255 - timetag + rtdata.TimerElasped) : (rtdata.TimerElasped - timetag);
                timetag = rtdata.TimerElasped;

                // Must run before the state machines so GetRealDepth measures against a baseline
                // that already includes this sample.
                if (_baseDepthValue > rtdata.Depth)
                {
                    _baseDepthValue = rtdata.Depth;
                }
                // Evaluation mode keeps every sample with a UTC round-trip ("O") time string.
                // Training mode instead switches between compression and ventilation directly from
                // the sensor readings.
                if (IsEvaluationMode)
                {
                    var item = new CPRRealTimeDataEx()
                    {
                        TimerElasped = rtdata.TimerElasped,
                        Depth = rtdata.Depth,
                        BreathingCapacity = rtdata.BreathingCapacity,
                        IsNormalPressurePosture = rtdata.IsNormalPressurePosture,
                        Date = DateTime.UtcNow.ToString("O")
                    };
                    _data.Add(item);
                }
                else
                {
                    //實際訓練不需儲存歷程 
                    if (MAXARRunCount > 0)
                    {
                        // This switch changes the run state before the main switch below. The same
                        // sample is then handled by the newly chosen machine.
                        switch (_currentCPRRunState)
                        {
                            case CPRRunState.CCState:
                                {
                                    // A shallow depth with a capacity above 200 is taken as a
                                    // breath. A fresh AR record with all three stamps set to now
                                    // opens a ventilation phase, and ARRunCount restarts at 1.
                                    if (rtdata.Depth < 100 && rtdata.BreathingCapacity > 200)
                                    {
                                        _currentCPRRunState = CPRRunState.ARState;
                                        _currentARState = CCState.Idle;
                                        ARRunCount = 1;
                                        var arevent = new CRPEvalAREventData()
                                        {
                                            EventTimestamp = timestamp,
                                            Timestamp = timestamp,
                                            HotTimestamp = timestamp
                                        };
                                        CPRSequenceData sequence = new CPRSequenceData()
                                        {
                                            CycleCount = CycleCount,
                                            ARRunCount = ARRunCount,
                                            DataKind = typeof(CRPEvalAREventData).Name,
                                            Data = arevent
                                        };
                                        CurrentCPREvalListData.Add(sequence);
                                        this.LastARCPRSequenceData = sequence;
                                    }
                                }
                                break;
                            case CPRRunState.ARState:
                                {
                                    // A raw depth above 200 returns to compression with the press
                                    // machine in Idle, and this same sample is then checked as a
                                    // possible press start.
                                    if (rtdata.Depth > 200)
                                    {
                                        _currentCPRRunState = CPRRunState.CCState;
                                        _currentCCState = CCState.Idle;
                                    }
                                }
                                break;
                        }
                    }
                    _data.Clear();
                }

                // Main dispatch. CCState runs the press machine, ARState runs the breath machine,
                // CompleteState scores once, and IdleState does nothing, so Add then returns
                // CPRState.Idle.
                switch (_currentCPRRunState)
                {
                    case CPRRunState.CCState:
                        try
                        {
                            //Compression Process
                            switch (_currentCCState)
                            {
                                // Waits for a press. Every sample clears the posture latch. A
                                // sample more than 100 above the baseline that beats ccddatamax
                                // starts a compression on that same sample.
                                case CCState.Idle:
                                    {
                                        _isNormalPressurePosture = false;
                                        //下壓已經超過 100
                                        if (GetRealDepth(rtdata.Depth) > 100)
                                        {
                                            // Keeps the press's starting depth as the minimum,
                                            // because Compression tests the rise from it.
                                            if (ccddatamin > rtdata.Depth)
                                                ccddatamin = rtdata.Depth;
                                            //正常下壓
                                            if (ccddatamax < rtdata.Depth)
                                            {
                                                ccddatamax = rtdata.Depth;
                                                _isNormalPressurePosture = rtdata.IsNormalPressurePosture;
                                                // On a cycle's first press the cycle start time is
                                                // taken. From cycle 2 on, the previous cycle's
                                                // ventilation record is also closed out.
                                                if (CycleCount == 1)//第一次循環不需要檢檢查姿勢
                                                {
                                                    if (CCRunCount == 1)
                                                        ccstarttime = timestamp;
                                                }
                                                else
                                                {
                                                    if (CCRunCount == 1)
                                                    {
                                                        ccstarttime = timestamp;
                                                    //取上一次AR(Ventilation) 的結束時間
                                                    var p = this.GetARDataOnCycle(CycleCount - 1);
                                                    if (p != null)
                                                    {
                                                        if (p.DataKind == typeof(CRPEvalAREventData).Name)
                                                        {
                                                            var ae = p.Data as CRPEvalAREventData;
                                                            // Each new maximum during Idle overwrites HOT, so
                                                            // the value ends up at the sample where the
                                                            // cycle's first Compression is entered.
                                                            ae.HOT = timestamp - ae.HotTimestamp;
                                                            // Measured from the record's Timestamp, which the
                                                            // final exhale of the previous cycle set. The
                                                            // Compression branch overwrites it when the first
                                                            // compression event is logged.
                                                            ae.PostureChangeTime2 = timestamp - ae.Timestamp;
                                                        }
                                                    }
                                                    }
                                                }
                                                // The next sample is handled by the Compression
                                                // branch, so depth must keep rising or holding there
                                                // for the press to be judged.
                                                _currentCCState = CCState.Compression;
                                            }
                                        }
                                        else//結束
                                        {
                                            // Below the press threshold all press counters and
                                            // peaks reset, so a partial movement leaves nothing
                                            // behind.
                                            crcount = 0;
                                            cccount = 0;
                                            ccddatamax = 0;
                                            ccddatamin = 100000;
                                            _isNormalPressurePosture = false;
                                        }
                                    }
                                    break;
                                case CCState.Compression:
                                    {

                                        // A new maximum restarts the non-rising count. A press
                                        // ends only after three samples in a row fail to beat the
                                        // peak.
                                        if (ccddatamax < rtdata.Depth)
                                        {
                                            ccddatamax = rtdata.Depth;
                                            cccount++;
                                            crcount = 0;
                                            // The posture flag is only ever latched true here, so
                                            // one normal-posture sample in the press marks the
                                            // whole compression as normal.
                                            if (rtdata.IsNormalPressurePosture)
                                            {
                                                _isNormalPressurePosture = rtdata.IsNormalPressurePosture;
                                            }
                                        }
                                        else
                                        {
                                            crcount++;
                                            if (rtdata.IsNormalPressurePosture)
                                            {
                                                _isNormalPressurePosture = rtdata.IsNormalPressurePosture;
                                            }
                                            // Only the third non-rising sample after the peak is
                                            // judged. Samples one and two just wait.
                                            if (crcount > 2)
                                            {
                                                // The press counts if the peak is more than 100
                                                // above the starting depth, or the current raw depth
                                                // is under 200. For example, entry 1200 and peak
                                                // 1700 give 500 and pass. Failing both, the count
                                                // resets and the machine keeps watching for a new
                                                // peak.
                                                if (ccddatamax - ccddatamin > 100 || rtdata.Depth < 200)//20240221 取min<200
                                                {
                                                    _currentCCState = CCState.Relaxation;
                                                    this.Depth = ccddatamax - ccddatamin;
                                                    this.DepthMax = ccddatamax;
                                                    if (CycleCount != 1)
                                                    {
                                                        if (CCRunCount == 1)
                                                        {
                                                            // For cycles after the first, the first compression
                                                            // event also sets the previous cycle's
                                                            // posture-change time, replacing the value written
                                                            // in Idle.
                                                            var pq = this.GetAREventDataOnCycle(CycleCount - 1);
                                                            {
                                                                if (pq != null)
                                                                    pq.PostureChangeTime2 = timestamp - pq.Timestamp;
                                                            }
                                                        }
                                                    }

                                                    // CompressDept is the raw peak, not the height above
                                                    // the baseline. RelaxationHeight is the trough of
                                                    // the previous release, which is 0 before any
                                                    // release. CompressInterval starts with the previous
                                                    // interval and is corrected below on this same
                                                    // object, which is already in the list.
                                                    CRPEvalCCEventData ccnextevent = new CRPEvalCCEventData()
                                                    {
                                                        EventTimestamp = timestamp,
                                                        CompressDept = ccddatamax,
                                                        RelaxationHeight = this.DepthMin,
                                                        IsCompressPostureStatus = _isNormalPressurePosture,
                                                        CompressInterval = _ccEventInterval
                                                    };
                                                    CPRSequenceData sequence = new CPRSequenceData()
                                                    {
                                                        CycleCount = CycleCount,
                                                        CCRunCount = CCRunCount,
                                                        DataKind = typeof(CRPEvalCCEventData).Name,
                                                        Data = ccnextevent
                                                    };
                                                    CurrentCPREvalListData.Add(sequence);
                                                    this.LastCCCPRSequenceData = sequence;
                                                    // For example, with ccstarttime 1000 and this event
                                                    // at 1055, a later press gets 55 ticks (0.55 s,
                                                    // scored 1.0). The first press of a cycle has no
                                                    // earlier event, so it gets the default 50.
                                                    if (CCRunCount == 1)//第一次按壓使用預設週期
                                                    {
                                                        _ccEventInterval = 50;
                                                        ccnextevent.CompressInterval = _ccEventInterval;
                                                    }
                                                    else
                                                    {
                                                        _ccEventInterval = (timestamp - ccstarttime);
                                                        ccnextevent.CompressInterval = _ccEventInterval;
                                                    }
                                                    ccstarttime = timestamp;
                                                    crcount = 0;
                                                    cccount = 0;
                                                    // Resetting the minimum to the sentinel lets
                                                    // Relaxation start tracking the trough from its
                                                    // first sample.
                                                    ccddatamin = 100000;
                                                    return CPRState.CCEventCompression;
                                                }
                                                else
                                                    crcount = 0;
                                            }
                                        }
                                    }
                                    break;
                                case CCState.Relaxation:
                                    {
                                        // Each lower reading extends the release and clears the
                                        // count of non-falling samples. The trough is confirmed
                                        // after three non-falling samples in a row.
                                        if (ccddatamin > rtdata.Depth)
                                        {
                                            ccddatamin = rtdata.Depth;
                                            crcount++;
                                            cccount = 0;
                                        }
                                        else
                                        {
                                            cccount++;
                                            // A release deeper than 100 from peak to trough
                                            // completes the compression. Its trough becomes
                                            // DepthMin, which the next CC record stores as
                                            // RelaxationHeight.
                                            if (cccount > 2)
                                            {
                                                //確認現在狀態
                                                if (ccddatamax - ccddatamin > 100)
                                                {
                                                    _currentCCState = CCState.Idle;
                                                    this.Depth = ccddatamax - ccddatamin;
                                                    this.DepthMin = ccddatamin;
                                                    crcount = 0;
                                                    cccount = 0;
                                                    ccddatamax = 0;
                                                    ccddatamin = 100000;
                                                    // After the MAXCCRunCount-th compression in
                                                    // evaluation mode, CCRunCount is set to 1 and the
                                                    // increment below makes it 2. AREventReady sets it
                                                    // back to 1 on the next sample. Outside evaluation
                                                    // mode the count is not wrapped here.
                                                    if (IsEvaluationMode)
                                                    {
                                                        if (CycleCount == 1)//第一次心肺壓甦即可切吹氣
                                                        {
                                                            if (CCRunCount == MAXCCRunCount)
                                                            {
                                                                CCRunCount = 1;
                                                                _currentCCState = CCState.AREventReady;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (CCRunCount == MAXCCRunCount)
                                                            {
                                                                CCRunCount = 1;
                                                                _currentCCState = CCState.AREventReady;
                                                            }
                                                        }
                                                    }
                                                    // The counter moves on only after the full release,
                                                    // so the CC record logged at the press keeps the
                                                    // number it had then.
                                                    CCRunCount++;
                                                    return CPRState.CCEventRelaxation;
                                                }
                                                else
                                                {
                                                    // A shallow release that returns near the baseline
                                                    // drops back to Idle without counting the
                                                    // compression. The CC record already logged for it
                                                    // stays in the list. Otherwise the machine keeps
                                                    // waiting.
                                                    if (GetRealDepth(rtdata.Depth) < 100) //結束 dept 在正常區間內
                                                    {
                                                        this.Depth = ccddatamax - ccddatamin;
                                                        this.DepthMax = ccddatamax;
                                                        this.DepthMin = ccddatamin;

                                                        crcount = 0;
                                                        cccount = 0;
                                                        ccddatamax = 0;
                                                        ccddatamin = 100000;
                                                        _currentCCState = CCState.Idle;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                case CCState.AREventReady:
                                    {
                                        // Entered on the sample after the final compression of a
                                        // cycle. With breaths configured it opens the cycle's AR
                                        // record, whose HotTimestamp starts the pause that the
                                        // next cycle's first press closes.
                                        if (MAXARRunCount > 0)
                                        {
                                            _currentCCState = CCState.Idle;
                                            _currentCPRRunState = CPRRunState.ARState;//開始進入吹氣輪
                                            if (CycleCount == 1)
                                            {
                                                ARRunCount = 1;
                                                CCRunCount = 1;
                                                var arevent = new CRPEvalAREventData()
                                                {
                                                    EventTimestamp = timestamp,
                                                    Timestamp = timestamp,
                                                    HotTimestamp = timestamp
                                                };
                                                CPRSequenceData sequence = new CPRSequenceData()
                                                {
                                                    CycleCount = CycleCount,
                                                    ARRunCount = ARRunCount,
                                                    DataKind = typeof(CRPEvalAREventData).Name,
                                                    Data = arevent
                                                };
                                                CurrentCPREvalListData.Add(sequence);
                                            }
                                            else
                                            {
                                                ARRunCount = 1;
                                                CCRunCount = 1;
                                                var arevent = new CRPEvalAREventData()
                                                {
                                                    EventTimestamp = timestamp,
                                                    Timestamp = timestamp,
                                                    HotTimestamp = timestamp
                                                };
                                                CPRSequenceData sequence = new CPRSequenceData()
                                                {
                                                    CycleCount = CycleCount,
                                                    ARRunCount = ARRunCount,
                                                    DataKind = typeof(CRPEvalAREventData).Name,
                                                    Data = arevent
                                                };
                                                CurrentCPREvalListData.Add(sequence);
                                            }
                                            return CPRState.AREventReady;
                                        }
                                        else
                                        {
                                            // With no breaths configured, the cycle ends here. If
                                            // it is the last cycle, the run moves to
                                            // CompleteState, and the cycle number still advances,
                                            // so MaxCycleCount 2 ends with CycleCount 3.
                                            _currentCCState = CCState.Idle;
                                            _currentARState = CCState.Idle;
                                            _currentCPRRunState = CPRRunState.CCState;
                                            if (CycleCount == 1)
                                            {
                                                if (CycleCount == MaxCycleCount)
                                                    _currentCPRRunState = CPRRunState.CompleteState;
                                                _ccEventInterval = 50;
                                                CycleCount++;
                                                ARRunCount = 1;
                                                CCRunCount = 1;
                                            }
                                            else
                                            {
                                                if (CycleCount == MaxCycleCount)
                                                    _currentCPRRunState = CPRRunState.CompleteState;
                                                _ccEventInterval = 50;
                                                CycleCount++;
                                                ARRunCount = 1;
                                                CCRunCount = 1;
                                            }
                                            return CPRState.CCEventReady;
                                        }
                                    }
                                // Advances to the next cycle and resets the counts and default
                                // interval. Unlike the other cycle-end paths, it never checks
                                // MaxCycleCount.
                                case CCState.CCEventReady:
                                    {
                                        _currentCCState = CCState.Idle;
                                        _currentCPRRunState = CPRRunState.CCState;
                                        if (CycleCount == 1)
                                        {
                                            _ccEventInterval = 50;
                                            CycleCount++;
                                            ARRunCount = 1;
                                            CCRunCount = 1;
                                        }
                                        else
                                        {
                                            _ccEventInterval = 50;
                                            CycleCount++;
                                            ARRunCount = 1;
                                            CCRunCount = 1;
                                        }
                                        return CPRState.CCTrainingEventReady;
                                    }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Keeps the message, inner message and stack trace. Fields changed
                            // before the throw stay changed, and the same state is tried again on
                            // the next sample.
                            DebugString = ex.Message + ex.InnerException?.Message + " " + ex.StackTrace;
                            return CPRState.Debug;
                        }
                        break;
                    // The ventilation machine runs only while the raw depth is 100 or less. Deeper
                    // samples skip it entirely and Add returns CPRState.Idle.
                    case CPRRunState.ARState:
                        try
                        {
                            //Ventilation process
                            if (rtdata.Depth <= 100)
                            {
                                switch (_currentARState)
                                {
                                    case CCState.Idle:
                                        {
                                            // A capacity above 199 that beats the current peak
                                            // starts an inhale on this sample and makes sure the
                                            // cycle's AR record has an item for this breath.
                                            if (rtdata.BreathingCapacity > 199)
                                            {
                                                if (bcddatamin > rtdata.BreathingCapacity)
                                                    bcddatamin = rtdata.BreathingCapacity;

                                                if (bcddatamax < rtdata.BreathingCapacity)
                                                {
                                                    bcddatamax = rtdata.BreathingCapacity;
                                                    _currentARState = CCState.InH;
                                                    arstarttime = timestamp;

                                                    #region AREvent
                                                    var aest = this.GetAREventDataOnCycle(CycleCount);
                                                    if (aest != null)
                                                    {
                                                        if (ARRunCount == 1)
                                                        {
                                                            // An item is appended only while the list is shorter
                                                            // than the breath number. A restart after a rejected
                                                            // shallow breath therefore reuses the existing item
                                                            // instead of adding a second one.
                                                            if (aest.List.Count < ARRunCount)
                                                            {
                                                                var are = new CRPEvalARItemEventData()
                                                                {
                                                                    EventTimestamp = timestamp,
                                                                    Timestamp = timestamp,
                                                                };
                                                                // Only the first breath sets this, measured from the
                                                                // AR record's creation stamp. Later breaths leave it
                                                                // alone.
                                                                aest.PostureChangeTime1 = timestamp - aest.Timestamp;
                                                                aest.List.Add(are);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (aest.List.Count < ARRunCount)
                                                            {
                                                                var are = new CRPEvalARItemEventData()
                                                                {
                                                                    EventTimestamp = timestamp,
                                                                    Timestamp = timestamp,
                                                                };
                                                                aest.List.Add(are);
                                                            }
                                                        }
                                                    }

                                                    #endregion
                                                }
                                            }
                                            else
                                            {
                                                inhcount = 0;
                                                exhcount = 0;
                                                bcddatamax = 0;
                                                bcddatamin = 100000;
                                            }
                                        }
                                        break;
                                    case CCState.InH:
                                        {
                                            // Rising capacity extends the inhale. The first sample
                                            // that does not rise ends it, and the peak is then
                                            // judged.
                                            if (bcddatamax < rtdata.BreathingCapacity)
                                            {
                                                bcddatamax = rtdata.BreathingCapacity;
                                                inhcount++;
                                            }
                                            else
                                            {
                                                // A peak above 299 counts as a real inhale and moves
                                                // to exhale tracking. A smaller peak discards the
                                                // attempt and returns to Idle with peaks reset.
                                                if (bcddatamax > 299)
                                                {
                                                    InH = bcddatamax;
                                                    InHCount = inhcount;
                                                    _currentARState = CCState.ExH;
                                                    bcddatamin = 100000;
                                                    arendtime = timestamp;
                                                    // Inhale length runs from the first rising sample to
                                                    // the peak. Resetting arstarttime lets the exhale be
                                                    // timed from the peak.
                                                    AREventInterval = (arendtime - arstarttime);
                                                    arstarttime = timestamp;

                                                    #region AREvent
                                                    var arde = this.GetLastARDataOnCycleAndRunCount(CycleCount, ARRunCount);
                                                    if (arde != null)
                                                    {
                                                        // For example, inhale start at 500 and peak at 600
                                                        // give 100 ticks (1.0 s, full marks). Moving
                                                        // Timestamp to the peak makes the exhale time start
                                                        // there.
                                                        arde.BreathingInHTime = timestamp - arde.Timestamp;
                                                        arde.Timestamp = timestamp;
                                                        arde.EventTimestamp = timestamp;
                                                        arde.BreathingCapacity = bcddatamax;
                                                    }
                                                    #endregion
                                                    return CPRState.AREventInH;
                                                }
                                                else
                                                {
                                                    _currentARState = CCState.Idle;
                                                    inhcount = 0;
                                                    exhcount = 0;
                                                    bcddatamax = 0;
                                                    bcddatamin = 100000;
                                                }
                                            }
                                        }
                                        break;
                                    case CCState.ExH:
                                        {
                                            // Tracks the falling capacity. Each sample is also
                                            // checked against the under-199 end test below,
                                            // including samples that are not lower than the
                                            // minimum.
                                            if (bcddatamin > rtdata.BreathingCapacity)
                                            {
                                                bcddatamin = rtdata.BreathingCapacity;
                                                exhcount++;
                                            }
                                            // The exhale ends once the capacity falls below 199.
                                            // Exhaled volume is the peak minus that low reading,
                                            // so a peak of 550 and a low of 150 give 400.
                                            if (bcddatamin < 199)
                                            {
                                                ExH = bcddatamax - bcddatamin;
                                                ExHCount = exhcount;
                                                _currentARState = CCState.Idle;

                                                #region AR
                                                if (IsEvaluationMode)
                                                {
                                                    if (CycleCount == 1)
                                                    {
                                                        // On the cycle's final breath, the AR record's
                                                        // Timestamp moves to now, and the next cycle
                                                        // measures PostureChangeTime2 from it. The machine
                                                        // then waits in CCEventReady for the next shallow
                                                        // sample.
                                                        if (ARRunCount == MAXARRunCount)
                                                        {
                                                            var aet = this.GetAREventDataOnCycle(CycleCount);
                                                            if (aet != null)
                                                            {
                                                                aet.Timestamp = timestamp;
                                                            }
                                                            _currentARState = CCState.CCEventReady;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (ARRunCount == MAXARRunCount)
                                                        {
                                                            var aet = this.GetAREventDataOnCycle(CycleCount);
                                                            if (aet != null)
                                                            {
                                                                aet.Timestamp = timestamp;
                                                            }
                                                            _currentARState = CCState.CCEventReady;
                                                        }
                                                    }
                                                    // Looks up the item before ARRunCount is
                                                    // incremented, so it still finds this breath. For
                                                    // example, a peak at 600 and an end at 750 give 150
                                                    // ticks (1.5 s).
                                                    var ste = this.GetLastARDataOnCycleAndRunCount(CycleCount, ARRunCount);
                                                    if (ste != null)
                                                    {
                                                        ste.BreathingExHTime = timestamp - ste.Timestamp;
                                                        ste.BreathingTime = ste.BreathingInHTime + ste.BreathingExHTime;
                                                        ste.Timestamp = timestamp;
                                                    }
                                                    // The breath count advances only in evaluation mode.
                                                    // In training mode every breath stays breath 1 of
                                                    // the record.
                                                    ARRunCount++;
                                                }
                                                #endregion

                                                bcddatamax = 0;
                                                bcddatamin = 100000;
                                                arendtime = timestamp;
                                                // arstarttime was moved to the inhale peak, so this
                                                // is the exhale length alone.
                                                AREventInterval = arendtime - arstarttime;
                                                return CPRState.AREventExH;
                                            }
                                        }
                                        break;
                                    case CCState.CCEventReady:
                                        {
                                            // Reached on the first sample at depth 100 or less
                                            // after the final breath. If this was the last cycle,
                                            // the next Add runs the scoring. The cycle number
                                            // still increments either way.
                                            _currentARState = CCState.Idle;
                                            _currentCPRRunState = CPRRunState.CCState;
                                            if (CycleCount == 1)
                                            {
                                                if (CycleCount == MaxCycleCount)
                                                    _currentCPRRunState = CPRRunState.CompleteState;
                                                _ccEventInterval = 50;
                                                CycleCount++;
                                                ARRunCount = 1;
                                                CCRunCount = 1;
                                            }
                                            else
                                            {
                                                if (CycleCount == MaxCycleCount)
                                                    _currentCPRRunState = CPRRunState.CompleteState;
                                                _ccEventInterval = 50;
                                                CycleCount++;
                                                ARRunCount = 1;
                                                CCRunCount = 1;
                                            }
                                            return CPRState.CCEventReady;
                                        }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugString = ex.Message + ex.InnerException?.Message + " " + ex.StackTrace;
                            return CPRState.Debug;
                        }
                        break;
                    case CPRRunState.CompleteState:
                        {
                            #region Overall score (Done after the CPR complete)

                            // Scores every logged compression. The depth score feeds the
                            // relaxation and location scores, so a shallow press lowers all three.
                            double CCDEPTHTOTALLEVEL = 0;//按壓深度
                            double CCLOCATIONTOTALLEVEL = 0;//按壓位置
                            double CCINTERVALTOTALLEVEL = 0;//按壓週期
                            double CCRELAXESTOTALLEVEL = 0;//放鬆程度
                            double TotalCountTime = 0;//按壓總時間
                            double TotalHOTTime = 0;//中斷總時間
                            for (int i = 1; i <= MaxCycleCount; i++)
                            {
                                double cctime = 0;
                                double stime = 0;
                                double etime = 0;
                                for (int j = 1; j <= MAXCCRunCount; j++)
                                {
                                    var cce = this.GetLastCCDataOnCycleAndRunCount(i, j);
                                    if (cce != null)
                                    {
                                        // CompressInterval is in ticks, so 55 becomes 0.55 s.
                                        // CompressDept / 100 is passed as centimetres, so 560
                                        // becomes 5.6 and scores full marks.
                                        CCINTERVALTOTALLEVEL += GetCompressionIntervalLevel(cce.CompressInterval / 100.0d);
                                        var depthLevel = GetCompressionDepthLevel(cce.CompressDept / 100.0d);
                                        CCDEPTHTOTALLEVEL += depthLevel;
                                        // RelaxationHeight / 10 is passed as millimetres. For
                                        // example, depth level 1.0 with height 60 gives 6 mm and
                                        // keeps 0.95.
                                        CCRELAXESTOTALLEVEL += GetCompressionRelaxationLevel(depthLevel, cce.RelaxationHeight / 10.0d);
                                        // The posture flag is turned into 0 or 3 cm, but
                                        // donotpplay: true makes the call return the depth score
                                        // unchanged.
                                        CCLOCATIONTOTALLEVEL += GetCompressionLocationLevel(depthLevel, cce.IsCompressPostureStatus == false ? 3d : 0d, donotpplay: true);//正常:0,不正常：3
                                        // The first and last compressions of the cycle give the
                                        // cycle's compression span. If a cycle has no record for
                                        // either run, that end stays 0.
                                        if (j == 1)
                                        {
                                            stime = cce.EventTimestamp;
                                        }
                                        if (j == MAXCCRunCount)
                                        {
                                            etime = cce.EventTimestamp;
                                        }
                                    }
                                }
                                // For example, a first event at 1000 and a last at 2650 give 1650
                                // ticks (16.5 s) added to the total.
                                cctime = etime - stime;
                                TotalCountTime += cctime;
                                double v = GetTotalCompressionLevel(cctime / 100.0d);
                            }

                            // Divides by the expected count, not the number found. With defaults
                            // 30 × 2 = 60, so 45 perfect records and 15 missing ones average 0.75.
                            CCINTERVALTOTALLEVEL /= (MAXCCRunCount * MaxCycleCount);
                            CCDEPTHTOTALLEVEL /= (MAXCCRunCount * MaxCycleCount);
                            CCRELAXESTOTALLEVEL /= (MAXCCRunCount * MaxCycleCount);
                            CCLOCATIONTOTALLEVEL /= (MAXCCRunCount * MaxCycleCount);
                            // Mean of the four compression scores as a percentage. Calac
                            // recomputes this total and overwrites it.
                            TotalCCLevel = ((CCDEPTHTOTALLEVEL + CCRELAXESTOTALLEVEL + CCINTERVALTOTALLEVEL + CCLOCATIONTOTALLEVEL) / 4) * 100;//按壓總分

                            double EXHLevel = 0;
                            double INHLevel = 0;
                            double CAPLevel = 0;
                            double INTERVALTOTALLEVEL = 0;
                            double HOTLEVEL = 0;
                            double POSTURELEVEL = 0;
                            double POSTURELEVEL1 = 0;
                            for (int i = 1; i <= MaxCycleCount; i++)
                            {
                                var cce = this.GetAREventDataOnCycle(i);
                                if (cce != null)
                                {
                                    TotalHOTTime += cce.HOT;
                                    // Spans the first to the last breath's inhale peak. An AR
                                    // record with an empty breath list makes Last() throw, the
                                    // outer catch returns Debug, and the run stays in
                                    // CompleteState.
                                    INTERVALTOTALLEVEL += GetRespirationIntervalTimeLevel((cce.List.Last().EventTimestamp - cce.List.First().EventTimestamp) / 100.0d);
                                    HOTLEVEL += GetRespirationHOTLevel(cce.HOT / 100.0d);
                                    POSTURELEVEL += GetRespirationPostureChangeTime1Level(cce.PostureChangeTime1 / 100.0d);
                                    POSTURELEVEL1 += GetRespirationPostureChangeTime2Level(cce.PostureChangeTime2 / 100.0d);
                                    foreach (var v1 in cce.List)
                                    {
                                        CAPLevel += GetRespirationCapacityLevel(v1.BreathingCapacity);
                                        INHLevel += GetRespirationInHTimeLevel(v1.BreathingInHTime / 100.0d);
                                        EXHLevel += GetRespirationExHTimeLevel(v1.BreathingExHTime / 100.0d);
                                    }
                                }
                            }
                            // Breath scores are averaged over the configured breaths per cycle
                            // times the cycles. With MAXARRunCount 0 these become NaN, and Calac
                            // then sets fixed values.
                            CAPLevel /= (MAXARRunCount * MaxCycleCount);
                            INHLevel /= (MAXARRunCount * MaxCycleCount);
                            EXHLevel /= (MAXARRunCount * MaxCycleCount);
                            TotalARLevel = ((CAPLevel + INHLevel + EXHLevel) / 3) * 100;

                            POSTURELEVEL /= (MaxCycleCount);
                            POSTURELEVEL1 /= (MaxCycleCount);
                            HOTLEVEL /= MaxCycleCount;
                            TotalHOTLevel = ((POSTURELEVEL + POSTURELEVEL1 + HOTLEVEL) / 3) * 100;

                            // Compression fraction: compression time over compression plus pause
                            // time. For example, 3200 and 800 ticks give 80. If both are 0 the
                            // result is NaN.
                            TotalCCFLevel = (TotalCountTime / (TotalHOTTime + TotalCountTime)) * 100;
                            this.TotalHOTTime = TotalHOTTime;
                            this.TotalComressionTime = TotalCountTime;

                            TotalCPRLevel = (TotalCCLevel + TotalARLevel + TotalHOTLevel) / 3;
                            // Calac repeats this scoring, builds the per-cycle results, and
                            // overwrites the totals set above.
                            Calac();
                            // Scoring runs once. Later samples only advance the tick count, update
                            // the baseline and history, and return Idle.
                            _currentCPRRunState = CPRRunState.IdleState;
                            return CPRState.Complete;
                            #endregion
                        }
                    case CPRRunState.IdleState:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Includes the class name, unlike the two inner catches. Any exception outside
                // them, including those in scoring, ends up here.
                DebugString = $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}";
                return CPRState.Debug;
            }
            // Returned for any sample that completes no event.
            return CPRState.Idle;
        }

        /// <summary>
        /// A new parser starts in compression, waiting for the first press.
        /// </summary>
        private CPRRunState _currentCPRRunState = CPRRunState.CCState;

        public CPRRunState CurrentCPRRunState { get => _currentCPRRunState; }

        /// <summary>
        /// 循環結果
        /// </summary>
        public List<CycleResult> CycleResultList { get; set; }

        /// <summary>
        /// Repeats the completion scoring and also builds one CycleResult per cycle. Every total it
        /// sets replaces the value computed in Add's CompleteState block.
        /// </summary>
        private void Calac()
        {
            CycleResultList = new List<CycleResult>();
            double TotalCountTime = 0;//按壓總時間
            double CCINTERVALTOTALLEVEL = 0;//按壓週期
            double CCINTERVALTOTALLEVEL1 = 0;//按壓週期
            double CCDEPTHTOTALLEVEL = 0;//按壓深度
            double CCDEPTHTOTALLEVEL1 = 0;//按壓深度
            double CCRELAXESTOTALLEVEL = 0;//放鬆程度
            double CCRELAXESTOTALLEVEL1 = 0;//放鬆程度
            double CCLOCATIONTOTALLEVEL = 0;//按壓位置
            double CCLOCATIONTOTALLEVEL1 = 0;//按壓位置
            for (int i = 1; i <= MaxCycleCount; i++)
            {
                double cctime = 0;
                double stime = 0;
                double etime = 0;
                // Each score is added both to the run-wide sum and to a per-cycle sum. The
                // per-cycle sum is cleared after each cycle.
                for (int j = 1; j <= MAXCCRunCount; j++)
                {
                    var cce = this.GetLastCCDataOnCycleAndRunCount(i, j);
                    if (cce != null)
                    {
                        CCINTERVALTOTALLEVEL += GetCompressionIntervalLevel(cce.CompressInterval / 100.0d);
                        var depthLevel = GetCompressionDepthLevel(cce.CompressDept / 100.0d);
                        CCDEPTHTOTALLEVEL += depthLevel;
                        CCRELAXESTOTALLEVEL += GetCompressionRelaxationLevel(depthLevel, cce.RelaxationHeight / 10.0d);
                        CCLOCATIONTOTALLEVEL += GetCompressionLocationLevel(depthLevel, cce.IsCompressPostureStatus == false ? 3d : 0d, donotpplay: true);//正常:0,不正常：3

                        CCINTERVALTOTALLEVEL1 += GetCompressionIntervalLevel(cce.CompressInterval / 100.0d);
                        CCDEPTHTOTALLEVEL1 += depthLevel;
                        CCRELAXESTOTALLEVEL1 += GetCompressionRelaxationLevel(depthLevel, cce.RelaxationHeight / 10.0d);
                        CCLOCATIONTOTALLEVEL1 += GetCompressionLocationLevel(depthLevel, cce.IsCompressPostureStatus == false ? 3d : 0d, donotpplay: true);


                        if (j == 1)
                        {
                            stime = cce.EventTimestamp;
                        }
                        if (j == MAXCCRunCount)
                        {
                            etime = cce.EventTimestamp;
                        }
                    }
                }
                cctime = etime - stime;
                TotalCountTime += cctime;
                double v = GetTotalCompressionLevel(cctime / 100.0d);
                var cycler = new CycleResult();
                cycler.Cycle = i;
                // Per-cycle averages also divide by the expected compression count, so missing
                // records pull the cycle's score down.
                cycler.LocationLevel = CCLOCATIONTOTALLEVEL1 / MAXCCRunCount;
                cycler.DepthLevel = CCDEPTHTOTALLEVEL1 / MAXCCRunCount;
                cycler.RelaxLevel = CCRELAXESTOTALLEVEL1 / MAXCCRunCount;
                cycler.IntervalLevel = CCINTERVALTOTALLEVEL1 / MAXCCRunCount;
                CycleResultList.Add(cycler);
                // Clearing here keeps each CycleResult limited to its own cycle's compressions.
                CCINTERVALTOTALLEVEL1 = 0;
                CCDEPTHTOTALLEVEL1 = 0;
                CCRELAXESTOTALLEVEL1 = 0;
                CCLOCATIONTOTALLEVEL1 = 0;

            }

            CCINTERVALTOTALLEVEL /= (MAXCCRunCount * MaxCycleCount);
            TotalCCILevel = CCINTERVALTOTALLEVEL * 100;//按壓週期

            CCDEPTHTOTALLEVEL /= (MAXCCRunCount * MaxCycleCount);
            TotalCCCLevel = CCDEPTHTOTALLEVEL * 100;//按壓深度


            CCRELAXESTOTALLEVEL /= (MAXCCRunCount * MaxCycleCount);
            TotalCCRLevel = CCRELAXESTOTALLEVEL * 100;//放鬆程度
            CCLOCATIONTOTALLEVEL /= (MAXCCRunCount * MaxCycleCount);
            TotalCCPLevel = CCLOCATIONTOTALLEVEL * 100;//按壓位置
            TotalCCLevel = ((CCDEPTHTOTALLEVEL + CCRELAXESTOTALLEVEL + CCINTERVALTOTALLEVEL + CCLOCATIONTOTALLEVEL) / 4) * 100;//按壓總分
            // Breath and pause scores are built only when breaths are configured. Otherwise the
            // fixed values at the end apply.
            if (this.MAXARRunCount > 0)
            {
                double TotalHOTTime = 0;
                double EXHLevel = 0;
                double INHLevel = 0;
                double CAPLevel = 0;

                double EXHLevel1 = 0;
                double INHLevel1 = 0;
                double CAPLevel1 = 0;
                double INTERVALTOTALLEVEL = 0;
                double HOTLEVEL = 0;
                double POSTURELEVEL = 0;
                double POSTURELEVEL1 = 0;
                double INTERVALLEVEL = 0;
                double HOTLEVEL1 = 0;
                double POSTURELEVEL21 = 0;
                double POSTURELEVEL11 = 0;
                for (int i = 1; i <= MaxCycleCount; i++)
                {
                    var cce = this.GetAREventDataOnCycle(i);
                    if (cce != null)
                    {
                        TotalHOTTime += cce.HOT;
                        // The same breath-span score as in Add's scoring. An empty breath list
                        // makes Last() throw, and Add's outer catch turns that into Debug.
                        INTERVALTOTALLEVEL += GetRespirationIntervalTimeLevel((cce.List.Last().EventTimestamp - cce.List.First().EventTimestamp) / 100.0d);
                        HOTLEVEL += GetRespirationHOTLevel(cce.HOT / 100.0d);
                        POSTURELEVEL += GetRespirationPostureChangeTime1Level(cce.PostureChangeTime1 / 100.0d);
                        POSTURELEVEL1 += GetRespirationPostureChangeTime2Level(cce.PostureChangeTime2 / 100.0d);

                        INTERVALLEVEL += GetRespirationIntervalTimeLevel((cce.List.Last().EventTimestamp - cce.List.First().EventTimestamp) / 100.0d);
                        HOTLEVEL1 += GetRespirationHOTLevel(cce.HOT / 100.0d);
                        POSTURELEVEL11 += GetRespirationPostureChangeTime1Level(cce.PostureChangeTime1 / 100.0d);
                        POSTURELEVEL21 += GetRespirationPostureChangeTime2Level(cce.PostureChangeTime2 / 100.0d);
                        foreach (var v1 in cce.List)
                        {
                            CAPLevel += GetRespirationCapacityLevel(v1.BreathingCapacity);
                            INHLevel += GetRespirationInHTimeLevel(v1.BreathingInHTime / 100.0d);
                            EXHLevel += GetRespirationExHTimeLevel(v1.BreathingExHTime / 100.0d);

                            CAPLevel1 += GetRespirationCapacityLevel(v1.BreathingCapacity);
                            INHLevel1 += GetRespirationInHTimeLevel(v1.BreathingInHTime / 100.0d);
                            EXHLevel1 += GetRespirationExHTimeLevel(v1.BreathingExHTime / 100.0d);
                        }

                    }
                    // The compression loop added exactly MaxCycleCount results in cycle order, so
                    // index i - 1 is cycle i.
                    var cycleresult = CycleResultList[i - 1];
                    cycleresult.BreatheCapacityLevel = CAPLevel1 / MAXARRunCount;
                    // The span, pause and posture levels come from the single AR record found for
                    // the cycle, so they are stored as is, without averaging.
                    cycleresult.RespirationTimeLevel = INTERVALLEVEL;
                    cycleresult.HOTLevel = HOTLEVEL1;
                    cycleresult.PS1Level = POSTURELEVEL11;
                    cycleresult.PS2Level = POSTURELEVEL21;
                    cycleresult.RespirationExHTimeLevel = EXHLevel1 / MAXARRunCount;
                    cycleresult.RespirationIhHTimeLevel = INHLevel1 / MAXARRunCount;
                    // Set for each cycle even when no AR record was found. That cycle's breath
                    // levels then stay 0.
                    cycleresult.HasAREval = true;
                    INTERVALLEVEL = 0;
                    HOTLEVEL1 = 0;
                    CAPLevel1 = 0;
                    POSTURELEVEL11 = 0;

                    POSTURELEVEL21 = 0;
                    EXHLevel1 = 0;
                    INHLevel1 = 0;
                }
                // Run-wide averages divide by configured breaths × cycles, matching the
                // compression scores. For example, 2 × 2 = 4 breaths expected.
                CAPLevel /= (MAXARRunCount * MaxCycleCount);
                INHLevel /= (MAXARRunCount * MaxCycleCount);
                EXHLevel /= (MAXARRunCount * MaxCycleCount);
                TotalARLevel = ((CAPLevel + INHLevel + EXHLevel) / 3) * 100;

                POSTURELEVEL /= (MaxCycleCount);
                POSTURELEVEL1 /= (MaxCycleCount);
                HOTLEVEL /= MaxCycleCount;
                TotalHOTLevel = ((POSTURELEVEL + POSTURELEVEL1 + HOTLEVEL) / 3) * 100;

                // Uses the compression spans from this method's first loop and the HOT values from
                // the AR records, both in ticks.
                TotalCCFLevel = (TotalCountTime / (TotalHOTTime + TotalCountTime)) * 100;
                this.TotalHOTTime = TotalHOTTime;
                this.TotalComressionTime = TotalCountTime;

                TotalCPRLevel = (TotalCCLevel + TotalARLevel + TotalHOTLevel) / 3;
                return;
            }
            // With no ventilation configured, the compression score alone is the CPR score, and
            // the fraction is a fixed 100.
            TotalARLevel = 0;
            TotalHOTLevel = 0;
            TotalCCFLevel = 100;
            TotalCPRLevel = TotalCCLevel;
        }
    }
}
