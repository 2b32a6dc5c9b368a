/*
 * Reads one CPR evaluation record from a DravaRen DataItem and turns it into session totals and
 * per-cycle scores. Parse copies header properties into fields: user, timestamps, loop limits and
 * stored totals. It then turns each child item named CRPEvalCCEventData or CRPEvalAREventData into
 * a CPRSequenceData entry, appended to CPRSequenceDataList in input order. Finally it calls Calac,
 * which finds entries by cycle and run number through the lookup helpers and grades their raw
 * values with CPRDataParaser. Calac builds CycleResultList with one CycleResult per cycle and
 * overwrites the Total... levels, so Parse must run before the lookups or results mean anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalmeRix
{
    /// <summary>
    /// CPRSequenceDataList is never cleared, so a second Parse call appends to the events of the
    /// first, and the first-match lookups keep returning the earlier entries.
    /// </summary>
    public class CPREvalDataItemParser
    {
        /// <summary>
        /// Loop bounds for Calac: cycles 1..MaxCycleCount and compression runs 1..MAXCCRunCount per
        /// cycle. Parse replaces these defaults with the record's values. They are also the
        /// divisors of every average, so a run absent from the data counts as zero.
        /// </summary>
        public int MaxCycleCount { get; set; } = 2;
        public int MAXCCRunCount { get; set; } = 30;
        /// <summary>
        /// Breaths per cycle, used as the divisor for breath averages; zero or less makes Calac
        /// skip respiration scoring entirely.
        /// </summary>
        public int MAXARRunCount { get; set; } = 2;

        public String? DeviceID { get; set; }
        public String? DeviceName { get; set; }
        public String? DurationString { get; set; }
        public String? TimestampString { get; set; }
        public String? UserName { get; set; }

        public int CycleCount { get; set; } = 1;
        public int CCRunCount { get; set; } = 1;
        public int ARRunCount { get; set; } = 1;

        /// <summary>
        /// Parse fills the stored totals, rounded. Calac then overwrites TotalCPRLevel,
        /// TotalCCLevel, TotalARLevel, TotalHOTLevel and TotalCCFLevel, so the stored values remain
        /// only if Calac throws before reaching them. TotalCCC/CCR/CCI/CCPLevel are set only by
        /// Calac, as raw averages not multiplied by 100.
        /// </summary>
        public double TotalCPRLevel { get; set; }
        public double TotalCCLevel { get; set; }
        public double TotalCCCLevel { get; set; }
        public double TotalCCRLevel { get; set; }
        public double TotalCCILevel { get; set; }
        public double TotalCCPLevel { get; set; }
        public double TotalARLevel { get; set; }
        public double TotalHOTLevel { get; set; }
        public double TotalCCFLevel { get; set; }

        /// <summary>
        /// Raw sums of HOT values and compression spans in event timestamp units; Calac sets them
        /// only when MAXARRunCount is positive.
        /// </summary>
        public double TotalHOTTime { get; set; }
        public double TotalComressionTime { get; set; }

        /// <summary>
        /// Holds every parsed event in the order of data.Items. The lookups scan it linearly and
        /// return the first match, so an entry that repeats a cycle/run key is never seen.
        /// </summary>
        public List<CPRSequenceData> CPRSequenceDataList { get; set; }
        public CPREvalDataItemParser()
        {
            this.CPRSequenceDataList = new List<CPRSequenceData>();
        }
        /// <summary>
        /// Returns the wrapper of the first AR entry whose CycleCount equals cycle, or null;
        /// ARRunCount is not checked.
        /// </summary>
        public CPRSequenceData? GetARDataOnCycle(int cycle)
        {
            foreach (var data in this.CPRSequenceDataList)
            {
                if (data.CycleCount == cycle && data.DataKind == "CRPEvalAREventData")
                {
                    return data;
                }
            }
            return null;
        }
        /// <summary>
        /// Same search as GetARDataOnCycle but returns the payload, which is also null when Data is
        /// not a CRPEvalAREventData.
        /// </summary>
        public CRPEvalAREventData? GetAREventDataOnCycle(int cycle)
        {
            foreach (var data in this.CPRSequenceDataList)
            {
                if (data.CycleCount == cycle && data.DataKind == "CRPEvalAREventData")
                {
                    return data.Data as CRPEvalAREventData;
                }
            }
            return null;
        }
        /// <summary>
        /// Matches cycle - 1, so it returns the AR entry of the preceding cycle; for cycle 1 it
        /// finds something only if the input contains cycle 0.
        /// </summary>
        public CPRSequenceData? GetLastARDataOnCycle(int cycle)
        {
            foreach (var data in this.CPRSequenceDataList)
            {
                if (data.CycleCount == cycle - 1 && data.DataKind == "CRPEvalAREventData")
                {
                    return data;
                }
            }
            return null;
        }
        public CRPEvalAREventData? GetLastAREventDataOnCycle(int cycle)
        {
            foreach (var data in this.CPRSequenceDataList)
            {
                if (data.CycleCount == cycle - 1 && data.DataKind == "CRPEvalAREventData")
                {
                    return data.Data as CRPEvalAREventData;
                }
            }
            return null;
        }
        /// <summary>
        /// Treats runcount as a 1-based index into the breath list, so runcount 3 returns List[2].
        /// If a matching entry has too few breaths, or runcount is zero or negative, the scan moves
        /// on to later entries of the same cycle and finally returns null.
        /// </summary>
        public CRPEvalARItemEventData? GetLastARDataOnCycleAndRunCount(int cycle, int runcount)
        {
            foreach (var data in this.CPRSequenceDataList)
            {
                if (data.CycleCount == cycle && data.DataKind == "CRPEvalAREventData")
                {
                    var aradata = data.Data as CRPEvalAREventData;
                    if (aradata != null && runcount > 0 && aradata.List.Count >= runcount)
                    {
                        return aradata.List[runcount - 1];
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Matches on the (CycleCount, CCRunCount) pair that Calac iterates over and returns the
        /// payload of the first such compression entry.
        /// </summary>
        public CRPEvalCCEventData? GetLastCCDataOnCycleAndRunCount(int cycle, int runcount)
        {
            foreach (var data in this.CPRSequenceDataList)
            {
                if (data.CycleCount == cycle && data.CCRunCount == runcount && data.DataKind == "CRPEvalCCEventData")
                {
                    return data.Data as CRPEvalCCEventData;
                }
            }
            return null;
        }
        public CPRSequenceData? GetLastCCDataOfCPRSequenceDataOnCycleAndRunCount(int cycle, int runcount)
        {
            foreach (var data in this.CPRSequenceDataList)
            {
                if (data.CycleCount == cycle && data.CCRunCount == runcount && data.DataKind == "CRPEvalCCEventData")
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Null until Calac runs; Calac replaces it with a new list in which index c - 1 holds
        /// cycle c.
        /// </summary>
        public List<CycleResult> CycleResultList { get; set; }
        /// <summary>
        /// A missing or malformed limit or total property throws from here uncaught; only
        /// exceptions from Calac are swallowed at the end.
        /// </summary>
        public void Parse(DravaRen.Data.DataItem data)
        {
            System.Diagnostics.Trace.WriteLine(DravaRen.Data.JSONDataController.GetJSONStringFromData(data) ?? "");
            // The account name "Public" is replaced with a fixed display label; any other value,
            // including null, is copied as is.
            if ((data.Properties.Get("EvalUserName") as string) == "Public")
            {
                this.UserName = "평가생";
            }
            else
            {
                this.UserName = data.Properties.Get("EvalUserName") as string;
            }
            // Each timestamp falls back to the current UTC time when its property is absent, so a
            // record missing both gets a near-zero duration. DateTime.Parse still throws if the
            // value is present but not a date string.
            DateTime first = data.Properties.Get("LastTimeestamp") != null ? DateTime.Parse(data.Properties.Get("LastTimeestamp") as String) : DateTime.UtcNow;
            DateTime second = data.Properties.Get("Timeestamp") != null ? DateTime.Parse(data.Properties.Get("Timeestamp") as String) : DateTime.UtcNow;
            this.TimestampString = second.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            // The mm\:ss format shows only the minutes component and the seconds, with no sign. A
            // 1 h 2 min 5 s gap prints as 02:05, and a negative gap prints as its magnitude.
            this.DurationString = (first - second).ToString("mm\\:ss");
            this.MaxCycleCount = Int32.Parse(data.Properties.Get("MaxCycleCount") as String);
            this.MAXARRunCount = Int32.Parse(data.Properties.Get("MAXARRunCount") as String);
            this.MAXCCRunCount = Int32.Parse(data.Properties.Get("MAXCCRunCount") as String);

            // Math.Round here rounds half to even, so 72.5 becomes 72 and 73.5 becomes 74.
            this.TotalCPRLevel = Math.Round(Double.Parse(data.Properties.Get("TotalCPRLevel") as String));
            this.TotalCCLevel =  Math.Round(Double.Parse(data.Properties.Get("TotalCCLevel") as String));
            this.TotalARLevel =  Math.Round(Double.Parse(data.Properties.Get("TotalARLevel") as String));
            this.TotalHOTLevel =  Math.Round(Double.Parse(data.Properties.Get("TotalHOTLevel") as String));
            this.TotalCCFLevel =  Math.Round(Double.Parse(data.Properties.Get("TotalCCFLevel") as String));

            // Child items with any other name are skipped, and each recognised item adds exactly
            // one entry, keeping the input order the first-match lookups depend on.
            foreach (var eval in data.Items){
                switch(eval.Name){
                    case "CRPEvalCCEventData":{
                        var cpr_data = new CPRSequenceData();
                        var cc_data = new CRPEvalCCEventData();
                        cpr_data.DataKind = "CRPEvalCCEventData";
                        // These are the keys Calac looks compression events up by; values outside
                        // 1..MaxCycleCount or 1..MAXCCRunCount are stored but never scored.
                        cpr_data.CycleCount = Int32.Parse(eval.Properties.Get("CycleCount") as String);
                        cpr_data.CCRunCount = Int32.Parse(eval.Properties.Get("CCRunCount") as String);

                        cc_data.Date = DateTime.Parse(eval.Properties.Get("TimeStamp") as string);
                        cc_data.CompressDept = Int32.Parse(eval.Properties.Get("CompressDept") as String);
                        cc_data.RelaxationHeight = Int32.Parse(eval.Properties.Get("RelaxationHeight") as String);
                        cc_data.IsCompressPostureStatus = Boolean.Parse(eval.Properties.Get("IsCompressPostureStatus") as String);
                        cc_data.CompressInterval = Int32.Parse(eval.Properties.Get("CompressInterval") as String);
                        cc_data.EventTimestamp = Int32.Parse(eval.Properties.Get("EventTimestamp") as String);
                            
                        cpr_data.Data = cc_data;
                        this.CPRSequenceDataList.Add(cpr_data);
                        break;
                    }
                    case "CRPEvalAREventData":{
                        var cpr_data = new CPRSequenceData();
                        var ar_data = new CRPEvalAREventData();
                        // The breath list exists even for an event with no child items, so Calac's
                        // FirstOrDefault/LastOrDefault calls see an empty list rather than null.
                        ar_data.List = new List<CRPEvalARItemEventData>();
                        cpr_data.DataKind = "CRPEvalAREventData";
                        cpr_data.CycleCount = Int32.Parse(eval.Properties.Get("CycleCount") as String);
                        cpr_data.ARRunCount = Int32.Parse(eval.Properties.Get("ARRunCount") as String);

                        ar_data.Date = DateTime.Parse(eval.Properties.Get("TimeStamp") as string);
                        ar_data.HOT = Int32.Parse(eval.Properties.Get("HOT") as String);
                        ar_data.PostureChangeTime1 = Int32.Parse(eval.Properties.Get("PostureChangeTime1") as String);
                        ar_data.PostureChangeTime2 = Int32.Parse(eval.Properties.Get("PostureChangeTime2") as String);
                        ar_data.EventTimestamp = Int32.Parse(eval.Properties.Get("EventTimestamp") as String);
                        // Breaths keep child order; Calac takes the first and last of them for the
                        // event's time span.
                        foreach(var arr in eval.Items){
                            var item = new CRPEvalARItemEventData();
                            item.BreathingCapacity = Int32.Parse(arr.Properties.Get("BreathingCapacity") as string);
                            item.BreathingInHTime = Int32.Parse(arr.Properties.Get("BreathingInHTime") as string);
                            item.BreathingExHTime = Int32.Parse(arr.Properties.Get("BreathingExHTime") as string);
                            item.BreathingTime = Int32.Parse(arr.Properties.Get("BreathingTime") as string);
                            item.EventTimestamp = Int32.Parse(arr.Properties.Get("EventTimestamp") as string);
                            ar_data.List.Add(item);
                        }
                        cpr_data.Data = ar_data;
                        this.CPRSequenceDataList.Add(cpr_data);
                        break;
                    }
                }
            }
            // Any exception from Calac is discarded and Parse returns normally. Fields Calac
            // assigned before the throw keep their new values, and the rest keep what was parsed
            // above.
            try{
                Calac();
            }catch{
                
            }
            
        
        }

        /// <summary>
        /// Keeps two sets of accumulators. The comp_lv_* sums run over the whole session and become
        /// the Total... averages. The comp_lv_cr_* sums are reset after each cycle and feed that
        /// cycle's CycleResult.
        /// </summary>
        private void Calac()
        {
            this.CycleResultList = new List<CycleResult>();
            double comp_time_total = 0;
            double comp_lv_cont_h = 0;
            double comp_lv_con_depth = 0;

            double comp_lv_relax_total = 0;

            double comp_lv_loc_total = 0;

            double comp_lv_cr_depth = 0;
            double comp_lv_cr_t = 0;
            double comp_lv_cr_relax = 0;
            double comp_lv_cr_loc = 0;
            for (int c = 1; c <= this.MaxCycleCount; c++){
                double new_comp_time_total = 0;
                double first_date_in_cycle = 0;
                double last_date_in_cycle = 0;
                bool has_first_date_in_cycle = false;
                // Each (c, r) pair is looked up separately, so runs are scored in run order
                // whatever the input order, and only the first entry per pair counts.
                for (int r = 1; r <= this.MAXCCRunCount; r++){
                    var cc_eval_event = this.GetLastCCDataOnCycleAndRunCount(c, r);
                    if(cc_eval_event != null){
                        // Raw integers are scaled before grading: CompressInterval and
                        // CompressDept by 1/100 (55 → 0.55), RelaxationHeight by 1/10. The depth
                        // grade is computed once and reused for relaxation and location grading.
                        comp_lv_cont_h += CPRDataParaser.GetCompressionIntervalLevel(cc_eval_event.CompressInterval / 100.0);

                        var depth = CPRDataParaser.GetCompressionDepthLevel(cc_eval_event.CompressDept / 100.0);
                        comp_lv_con_depth += depth;

                        comp_lv_relax_total += CPRDataParaser.GetCompressionRelaxationLevel(depth, (cc_eval_event.RelaxationHeight / 10.0));
                        // Location is graded with 3 when IsCompressPostureStatus is false and 0
                        // when it is true, together with the depth grade.
                        comp_lv_loc_total += CPRDataParaser.GetCompressionLocationLevel(depth, cc_eval_event.IsCompressPostureStatus == false ? 3 : 0, true);

                        comp_lv_cr_t += CPRDataParaser.GetCompressionIntervalLevel(cc_eval_event.CompressInterval / 100.0);
                        comp_lv_cr_depth += depth;
                        comp_lv_cr_relax += CPRDataParaser.GetCompressionRelaxationLevel(depth, (cc_eval_event.RelaxationHeight / 10.0));
                        comp_lv_cr_loc += CPRDataParaser.GetCompressionLocationLevel(depth, cc_eval_event.IsCompressPostureStatus == false ? 3 : 0, true);
                        // Cycle time spans from the first to the last run recorded in the cycle,
                        // so a missing first or last run shortens it instead of corrupting it.
                        if(!has_first_date_in_cycle)
                            first_date_in_cycle = (double)cc_eval_event.EventTimestamp;
                        has_first_date_in_cycle = true;
                        last_date_in_cycle = (double)cc_eval_event.EventTimestamp;
                    }
                }
                // With no compression event in the cycle both dates stay 0, giving a span of 0; a
                // single event also gives 0.
                new_comp_time_total = last_date_in_cycle - first_date_in_cycle;
                comp_time_total += new_comp_time_total;

                CPRDataParaser.GetTotalCompressionLevel(new_comp_time_total / 100.0);

                var item = new CycleResult();
                item.Cycle = c;
                // Levels divide by MAXCCRunCount, not by the runs found: 15 of 30 runs each graded
                // 1 give 0.5. With MAXCCRunCount 0 the sums are 0 and the result is NaN.
                item.LocationLevel = comp_lv_cr_loc / this.MAXCCRunCount;
                item.DepthLevel = comp_lv_cr_depth / this.MAXCCRunCount;
                item.RelaxLevel = comp_lv_cr_relax / this.MAXCCRunCount;
                item.IntervalLevel = comp_lv_cr_t / this.MAXCCRunCount;
                this.CycleResultList.Add(item);

                // Per-cycle sums are cleared so the next cycle starts from zero, while the session
                // sums keep growing.
                comp_lv_cr_t = 0;
                comp_lv_cr_depth = 0;
                comp_lv_cr_relax = 0;
                comp_lv_cr_loc = 0;
            }
            // The chained assignment stores the session average in both the property and the
            // local, so the TotalCCLevel formula below works on averages. The divisor is runs
            // times cycles, for example 30 × 2 = 60.
            this.TotalCCILevel = comp_lv_cont_h = comp_lv_cont_h / (this.MAXCCRunCount * this.MaxCycleCount);
            this.TotalCCCLevel = comp_lv_con_depth = comp_lv_con_depth / (this.MAXCCRunCount * this.MaxCycleCount);
            this.TotalCCRLevel = comp_lv_relax_total = comp_lv_relax_total / (this.MAXCCRunCount * this.MaxCycleCount);
            this.TotalCCPLevel = comp_lv_loc_total = comp_lv_loc_total / (this.MAXCCRunCount * this.MaxCycleCount);
            // Mean of the four averages times 100: 0.8, 0.6, 1.0 and 0.6 give 0.75, so
            // TotalCCLevel is 75.
            this.TotalCCLevel = ((comp_lv_con_depth + comp_lv_relax_total + comp_lv_cont_h + comp_lv_loc_total) / 4) * 100.0;

            // With no breaths configured, respiration is not scored: TotalCCFLevel becomes 100,
            // TotalCPRLevel equals TotalCCLevel, and every CycleResult keeps HasAREval false.
            if(this.MAXARRunCount > 0){
                double total_hot = 0;
                double resp_lv_time_total = 0;
                double resp_lv_capop_total = 0;
                double resp_lv_inhop_total = 0;
                double resp_lv_exhop_total = 0;

                double resp_lv_hot_total = 0;
                double resp_lv_posture1_total = 0;
                double resp_lv_posture2_total = 0;

                // The underscored accumulators are per-cycle copies of the session sums above;
                // they are cleared after each cycle's CycleResult is filled.
                double resp_lv_time_total_ = 0;
                double resp_lv_capop_total_ = 0;
                double resp_lv_inhop_total_ = 0;
                double resp_lv_exhop_total_ = 0;

                double resp_lv_hot_total_ = 0;
                double resp_lv_posture1_total_ = 0;
                double resp_lv_posture2_total_ = 0;
                for (int c = 1; c <= this.MaxCycleCount; c++){
                    // Only the first AR entry of each cycle is scored; any further AR entry for
                    // the same cycle is ignored.
                    var ar_eval_event = this.GetAREventDataOnCycle(c);
                    if(ar_eval_event != null){
                        total_hot += ar_eval_event.HOT;
                        // An event with no breaths spans no time, as one with a single breath.
                        resp_lv_time_total += CPRDataParaser.GetRespirationIntervalTimeLevel((Double)((ar_eval_event.List.LastOrDefault()?.EventTimestamp - ar_eval_event.List.FirstOrDefault()?.EventTimestamp) ?? 0) / 100.0);
                        resp_lv_hot_total += CPRDataParaser.GetRespirationHOTLevel(ar_eval_event.HOT / 100.0);
                        resp_lv_posture1_total += CPRDataParaser.GetRespirationPostureChangeTime1Level(ar_eval_event.PostureChangeTime1 / 100.0);
                        resp_lv_posture2_total += CPRDataParaser.GetRespirationPostureChangeTime2Level(ar_eval_event.PostureChangeTime2 / 100.0);


                        resp_lv_time_total_  += CPRDataParaser.GetRespirationIntervalTimeLevel((Double)((ar_eval_event.List.LastOrDefault()?.EventTimestamp - ar_eval_event.List.FirstOrDefault()?.EventTimestamp) ?? 0) / 100.0);
                        resp_lv_hot_total_ += CPRDataParaser.GetRespirationHOTLevel(ar_eval_event.HOT / 100.0);
                        resp_lv_posture1_total_ += CPRDataParaser.GetRespirationPostureChangeTime1Level(ar_eval_event.PostureChangeTime1 / 100.0);
                        resp_lv_posture2_total_ += CPRDataParaser.GetRespirationPostureChangeTime2Level(ar_eval_event.PostureChangeTime2 / 100.0);
                        // Every breath in the event is graded, even beyond MAXARRunCount, while
                        // the averages still divide by MAXARRunCount.
                        foreach(var eval in ar_eval_event.List){
                            resp_lv_capop_total += CPRDataParaser.GetRespirationCapacityLevel(eval.BreathingCapacity);
                            resp_lv_inhop_total += CPRDataParaser.GetRespirationInHTimeLevel(eval.BreathingInHTime / 100.0);
                            resp_lv_exhop_total += CPRDataParaser.GetRespirationExHTimeLevel(eval.BreathingExHTime / 100.0);

                            resp_lv_capop_total_ += CPRDataParaser.GetRespirationCapacityLevel(eval.BreathingCapacity);
                            resp_lv_inhop_total_ += CPRDataParaser.GetRespirationInHTimeLevel(eval.BreathingInHTime / 100.0);
                            resp_lv_exhop_total_ += CPRDataParaser.GetRespirationExHTimeLevel(eval.BreathingExHTime / 100.0);
                        }
                    }
                    // The compression loop added cycles 1..MaxCycleCount in order, so index c - 1
                    // is cycle c. HasAREval is set for every cycle here, including cycles with no
                    // AR entry, whose levels are then 0.
                    var item = this.CycleResultList[c - 1];
                    item.BreatheCapacityLevel = resp_lv_capop_total_ / this.MAXARRunCount;
                    // Time, HOT and posture come from one event per cycle, so they are stored as
                    // graded, not averaged.
                    item.RespirationTimeLevel = resp_lv_time_total_;
                    item.HOTLevel = resp_lv_hot_total_;
                    item.PS1Level = resp_lv_posture1_total_;
                    item.PS2Level = resp_lv_posture2_total_;
                    item.RespirationExHTimeLevel = resp_lv_exhop_total_ / this.MAXARRunCount;
                    item.RespirationIhHTimeLevel = resp_lv_inhop_total_ / this.MAXARRunCount;
                    item.HasAREval = true;

                    resp_lv_time_total_ = 0;
                    resp_lv_inhop_total_ = 0;
                    resp_lv_capop_total_ = 0;
                    resp_lv_exhop_total_ = 0;

                    resp_lv_hot_total_ = 0;
                    resp_lv_posture1_total_ = 0;
                    resp_lv_posture2_total_ = 0;
                }
              

                // Breath averages divide by breaths per cycle times cycles, e.g. 2 × 2 = 4,
                // however many breaths were recorded.
                resp_lv_capop_total = resp_lv_capop_total / (this.MAXARRunCount * this.MaxCycleCount);
                resp_lv_inhop_total = resp_lv_inhop_total / (this.MAXARRunCount * this.MaxCycleCount);
                resp_lv_exhop_total = resp_lv_exhop_total / (this.MAXARRunCount * this.MaxCycleCount);

                // Mean of the three breath averages as a percentage: 0.9, 0.6 and 0.9 give 80.
                this.TotalARLevel = ((resp_lv_capop_total + resp_lv_inhop_total + resp_lv_exhop_total) / 3.0) * 100.0;
                // Posture and HOT grades are one per cycle, so they average over MaxCycleCount.
                resp_lv_posture1_total = resp_lv_posture1_total / this.MaxCycleCount;
                resp_lv_posture2_total = resp_lv_posture2_total / this.MaxCycleCount;
                resp_lv_hot_total = resp_lv_hot_total / this.MaxCycleCount;
                this.TotalHOTLevel = ((resp_lv_posture1_total + resp_lv_posture2_total + resp_lv_hot_total) / 3.0) * 100.0;
                // Compression time as a share of compression plus HOT time: 3000 and 1000 give
                // 3000 / 4000 × 100 = 75. If both totals are 0 the result is NaN.
                this.TotalCCFLevel = comp_time_total / (total_hot + comp_time_total) * 100.0;
                this.TotalHOTTime = total_hot;
                this.TotalComressionTime = comp_time_total;
                // Plain mean of the three percentages, e.g. (75 + 60 + 90) / 3 = 75.
                this.TotalCPRLevel = (this.TotalCCLevel + this.TotalARLevel + this.TotalHOTLevel) / 3.0;
            }else{
                this.TotalARLevel = 0;
                this.TotalHOTLevel = 0;
                this.TotalCCFLevel = 100;
                this.TotalCPRLevel = this.TotalCCLevel;
            }
        }
    }
}
