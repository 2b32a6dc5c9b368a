/*
 * Holds the data models for CPR evaluation: user and device details, real-time readings, per-event
 * measurements, per-cycle level scores and total scores. CPRSequenceData and CPRSequenceDataTR are
 * two forms of the same sequence record, one with long property names and one with short ones, and
 * each has a constructor that builds it from the other. The short form marks its payload kind with
 * "CC" or "AR", and the long form uses the event class name. Newtonsoft.Json attributes decide
 * which event fields are serialized.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TalmeRix
{
    public class CPREvalUserInfo
    {
        public string UserName { get; set; }
        public string UserMobilePhone { get; set; }
        public string UserCertiCode { get; set; }
        public int Age { get; set; }
        public string Gender { get; set; }
    }

    public class CPRDeviceCommand
    {
        public string DeviceCode { get; set; }
        public string Command { get; set; }
        public string CommandParam { get; set; }
    }

    public class CPRRealTimeDataEx
    {
        public int TimerElasped { get; set; }
        public int Depth { get; set; }
        public int BreathingCapacity { get; set; }
        public bool IsNormalPressurePosture { get; set; }
        public string Date { get; set; }
    }

    /// <summary>
    /// Sequence record with readable names; DataKind says which event class sits in the untyped
    /// Data property.
    /// </summary>
    public class CPRSequenceData
    {
        public CPRSequenceData()
        {

        }

        /// <summary>
        /// Builds the readable form from the short form. For example, CY=2, CC=15, DK="CC" and a DA
        /// with CD=50 give CycleCount 2, CCRunCount 15, DataKind "CRPEvalCCEventData" and
        /// CompressDept 50. A null argument throws.
        /// </summary>
        public CPRSequenceData(CPRSequenceDataTR data)
        {
            this.CycleCount = data.CY;
            this.CCRunCount = data.CC;
            this.ARRunCount = data.AR;

            // Kind codes are matched case-sensitively; any value other than "CC" or "AR" leaves
            // DataKind and Data unset.
            switch(data.DK)
            {
                case "CC":
                    this.DataKind = "CRPEvalCCEventData";
                    // The "as" cast gives null when DA is not a CRPEvalCCEventDataTR, and the
                    // member reads below then throw, so a "CC" record must carry that exact type.
                    var cCrtData = data.DA as CRPEvalCCEventDataTR;
                    // The short form has no date, so Date is set to the time of conversion rather
                    // than carried over.
                    var crpEvalCCEventData = new CRPEvalCCEventData
                    {
                        CompressDept = cCrtData.CD,
                        RelaxationHeight = cCrtData.RH,
                        CompressInterval = cCrtData.CI,
                        IsCompressPostureStatus = cCrtData.PS,
                        EventTimestamp = cCrtData.ET,
                        Date = DateTime.UtcNow,
                    };
                    this.Data = crpEvalCCEventData;
                    break;
                // Only the kind name is mapped for AR; Data is not assigned here.
                case "AR":
                    this.DataKind = "CRPEvalAREventData";
                    break;
            }
        }

        public int CycleCount { get; set; }
        public int CCRunCount { get; set; }
        public int ARRunCount { get; set; }
        public string DataKind { get; set; }
        public object Data { get; set; }        
    }

    public class CPRSequenceDataTR
    {
        public CPRSequenceDataTR()
        {

        }

        /// <summary>
        /// Reverse of the constructor above: it maps the long kind names back to "CC" and "AR" and
        /// copies the counters. Date is dropped because the short event type has no field for it.
        /// </summary>
        public CPRSequenceDataTR(CPRSequenceData data)
        {
            this.CY = data.CycleCount;
            this.CC = data.CCRunCount;
            this.AR = data.ARRunCount;

            switch (data.DataKind)
            {
                case "CRPEvalCCEventData":
                    // As in the other direction, Data must be a CRPEvalCCEventData when DataKind
                    // names it, or the initializer below throws.
                    var crpEvalCCEventData = data.Data as CRPEvalCCEventData;
                    this.DK = "CC";
                    var cCrtData = new CRPEvalCCEventDataTR()
                    {
                        CD = crpEvalCCEventData.CompressDept,
                        RH = crpEvalCCEventData.RelaxationHeight,
                        CI = crpEvalCCEventData.CompressInterval,
                        PS = crpEvalCCEventData.IsCompressPostureStatus,
                        ET = crpEvalCCEventData.EventTimestamp,
                    };
                    this.DA = cCrtData;
                    break;
                case "CRPEvalAREventData":
                    this.DK = "AR";
                    break;
            }
        }

        public int CY { get; set; }
        public int CC { get; set; }
        public int AR { get; set; }
        public string DK { get; set; }
        /// <summary>
        /// Untyped payload; for "CC" the constructor sets it to a CRPEvalCCEventDataTR.
        /// </summary>
        public object DA { get; set; }
    }

    public class RemoteCuratorCPRData
    {
        public string Command { get; set; }
        public string DataKind { get; set; }
        public object Data { get; set; }
    }

    #region CPR Evaluation Event Data

    /// <summary>
    /// Each compression event is stamped with its UTC creation time by the constructor; callers may
    /// overwrite it.
    /// </summary>
    public class CRPEvalCCEventData
    {
        public CRPEvalCCEventData()
        {
            this.Date = DateTime.UtcNow;
        }
        public DateTime Date { get; set; }
        public int EventTimestamp { get; set; }
        public int CompressDept { get; set; }
        public int RelaxationHeight { get; set; }
        public int CompressInterval { get; set; }
        public bool IsCompressPostureStatus { get; set; }
    }

    /// <summary>
    /// Short-named twin of CRPEvalCCEventData without a Date; the field pairing is shown in the two
    /// sequence constructors.
    /// </summary>
    public class CRPEvalCCEventDataTR
    {
        public int ET { get; set; }
        public int CD { get; set; }
        public int RH { get; set; }
        public int CI { get; set; }
        public bool PS { get; set; }
    }


    public class CRPEvalAREventData
    {
        public CRPEvalAREventData()
        {
            // List starts empty, so callers can add items without a null check.
            this.List = new List<CRPEvalARItemEventData>();
            this.Date = DateTime.UtcNow;
        }
        public DateTime Date { get; set; }
        public int EventTimestamp { get; set; }
        public int PostureChangeTime1 { get; set; }
        public int PostureChangeTime2 { get; set; }
        public int HOT { get; set; }
        public List<CRPEvalARItemEventData> List { get; set; }
        /// <summary>
        /// Timestamp is left out of Newtonsoft.Json output and input, while EventTimestamp and
        /// HotTimestamp are kept.
        /// </summary>
        [JsonIgnore]
        public int Timestamp { get; set; }
        public int HotTimestamp { get; set; }
    }

    public class CRPEvalARItemEventData
    {
        public CRPEvalARItemEventData()
        {
            this.Date = DateTime.UtcNow;
        }
        public DateTime Date { get; set; }
        public int EventTimestamp { get; set; }
        public int BreathingCapacity { get; set; }
        public int BreathingInHTime { get; set; }
        public int BreathingExHTime { get; set; }
        public int BreathingTime { get; set; }
        /// <summary>
        /// As in the parent event, only Timestamp is excluded from JSON; the other fields
        /// round-trip.
        /// </summary>
        [JsonIgnore]
        public int Timestamp { get; set; }
    }

    #endregion

    #region CPR Evaluation Level Nth Complete Data

    /// <summary>
    /// Level scores for one compression run within a cycle, keyed by CycleCount and CCRunCount.
    /// </summary>
    public class CRPEvalLevelCCNthCompleteData
    {
        public int CycleCount { get; set; }
        public int CCRunCount { get; set; }
        public int CPREvalLevel { get; set; }
        public int CPRDeptLevel { get; set; }
        public int CPRSpeedLevel { get; set; }
        public int CPRRelaxLevel { get; set; }
        public int CPRPostureLevel { get; set; }
        public int BreathingCapacityLevel { get; set; }
        public int BreathingInHLevel { get; set; }
        public int BreathingExHLevel { get; set; }
        public int HOTLevel { get; set; }
        public int BreathingPostureChange1Level { get; set; }
        public int BreathingPostureChange2Level { get; set; }
    }

    /// <summary>
    /// Same keying as the compression record, but by ARRunCount, and it carries only the
    /// breathing-related levels.
    /// </summary>
    public class CRPEvalLevelARNthCompleteData
    {
        public int CycleCount { get; set; }
        public int ARRunCount { get; set; }

        public int BreathingCapacityLevel { get; set; }
        public int BreathingInHLevel { get; set; }
        public int BreathingExHLevel { get; set; }
        public int HOTLevel { get; set; }
        public int BreathingPostureChange1Level { get; set; }
        public int BreathingPostureChange2Level { get; set; }
    }

    #endregion

    #region CPR Evaluation P-400

    /// <summary>
    /// Totals are doubles, unlike the integer per-cycle levels, so they can hold fractional scores.
    /// </summary>
    public class CPREvalP400CompleteData
    {
        public string DeviceID { get; set; }        
        public string DeviceName { get; set; }
        public double TotalCPRLevel { get; set; }
        public double TotalCCLevel { get; set; }
        public double TotalCCCLevel { get; set; }
        public double TotalCCRLevel { get; set; }
        public double TotalCCILevel { get; set; }
        public double TotalCCPLevel { get; set; }
        public double TotalARLevel { get; set; }
        public double TotalHOTLevel { get; set; }
        public double TotalCCFLevel { get; set; }
    }

    #endregion
}
