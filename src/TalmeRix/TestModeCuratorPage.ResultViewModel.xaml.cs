/*
 * Turns a DataItem's string properties into CPR evaluation scores for display: overall, depth,
 * speed, relax and posture levels and success counts, plus a parsed date and its formatted
 * timestamp text. Properties are assigned one by one inside a try, so the first failure leaves
 * that property and every later one at its default.
 */
#nullable disable
namespace TalmeRix;

using Microsoft.Maui.Controls;
using DravaRen.Data;
using DravaRen.Helpers;
using System;
using System.ComponentModel;

public partial class TestModeCuratorPage : ContentPage
{
    public partial class CRPEvalCompleteDataViewModel : INotifyPropertyChanged
    {
        public CRPEvalCompleteDataViewModel(DataItem data)
        {
            try
            {
                // A missing key or a null data gives null to int.Parse, which throws; then all
                // nine counts stay 0 and Date stays default(DateTime), not DateTime.Now.
                CPREvalLevel = int.Parse(data?.Properties.Get("CPREvalLevel") as string);
                CPRDeptLevel = int.Parse(data?.Properties.Get("CPRDeptLevel") as string);
                CPRDeptSucessCount = int.Parse(data?.Properties.Get("CPRDeptSucessCount") as string);
                CPRSpeedLevel = int.Parse(data?.Properties.Get("CPRSpeedLevel") as string);
                CPRSpeedSucessCount = int.Parse(data?.Properties.Get("CPRSpeedSucessCount") as string);
                CPRRelaxLevel= int.Parse(data?.Properties.Get("CPRRelaxLevel") as string);
                CPRRelaSucessCount = int.Parse(data?.Properties.Get("CPRRelaSucessCount") as string);
                CPRPostureLevel= int.Parse(data?.Properties.Get("CPRPostureLevel") as string);
                CPRPostureSucessCount= int.Parse(data?.Properties.Get("CPRPostureSucessCount") as string);
                // The "Timeestamp" key is tried before "TimeStamp"; DateTime.Now is used only when
                // both are absent, and a non-string value becomes null and makes Parse throw.
                Date = ((data?.Properties.Get("Timeestamp") ?? data?.Properties.Get("TimeStamp")) != null ? DateTime.Parse((data?.Properties.Get("Timeestamp") ?? data?.Properties.Get("TimeStamp")) as string) : DateTime.Now);
                TimeStamp = DateTimeFormat.EasyFormat(Date, DateTimeKind.Utc);
            }
            catch { }
        }
        public int CPREvalLevel { get; set; } = 0;
        public int CPRDeptLevel { get; set; } = 0;
        public int CPRDeptSucessCount { get; set; } = 0;
        public int CPRSpeedLevel { get; set; } = 0;
        public int CPRSpeedSucessCount { get; set; } = 0;
        public int CPRRelaxLevel { get; set; } = 0;
        public int CPRRelaSucessCount { get; set; } = 0;
        public int CPRPostureLevel { get; set; } = 0;
        public int CPRPostureSucessCount { get; set; } = 0;
        public string TimeStamp { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// The constructor never sets Photo, Gender or Age.
        /// </summary>
        public string Photo { get; set; }
        public string Gender { get; set; }
        public int Age { get; set; }
    }
}
