/*
 * Holds the view models behind the list of CPR evaluation results. CRPEvalResultViewModel carries
 * the item collection and a command. Each CRPEvalCompleteDataViewModel rebuilds one result's
 * scores and date from the string properties of a stored DataItem, such as the index entries
 * written by UpdateCompleteData.
 */
using DravaRen.Data;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace TalmeRix;

public partial class TalmeRixMultiUserPage : ContentPage
{
    public class CRPEvalResultViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public CRPEvalResultViewModel()
        {



        }



        /// <summary>
        /// The constructor does not create this collection, so it stays null until assigned.
        /// </summary>
        public ObservableCollection<CRPEvalCompleteDataViewModel> CPREvaltems { get; set; }


        public ICommand MDXContentItemCommand { get; set; }

    }

    public class CRPEvalCompleteDataViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public CRPEvalCompleteDataViewModel()
        {

        }

        /// <summary>
        /// Parses each score with int.Parse in the order listed. A null item, a missing key or a
        /// non-numeric value throws; the empty catch then keeps the scores already set, leaves the
        /// rest at 0, and skips Date and TimeStamp.
        /// </summary>
        public CRPEvalCompleteDataViewModel(DataItem data)
        {
            try
            {
                this.CPREvalLevel = int.Parse(data?.Properties.Get("CPREvalLevel") as string);
                this.CPRDeptLevel = int.Parse(data?.Properties.Get("CPRDeptLevel") as string);
                this.CPRDeptSucessCount = int.Parse(data?.Properties.Get("CPRDeptSucessCount") as string);
                this.CPRSpeedLevel = int.Parse(data?.Properties.Get("CPRSpeedLevel") as string);
                this.CPRSpeedSucessCount = int.Parse(data?.Properties.Get("CPRSpeedSucessCount") as string);
                this.CPRRelaxLevel = int.Parse(data?.Properties.Get("CPRRelaxLevel") as string);
                this.CPRRelaSucessCount = int.Parse(data?.Properties.Get("CPRRelaSucessCount") as string);
                this.CPRPostureLevel = int.Parse(data?.Properties.Get("CPRPostureLevel") as string);
                this.CPRPostureSucessCount = int.Parse(data?.Properties.Get("CPRPostureSucessCount") as string);


                // If neither "Timeestamp" nor "TimeStamp" is stored, the current local time is used as the date.
                this.Date = (data?.Properties.Get("Timeestamp") ?? data?.Properties.Get("TimeStamp")) != null ? DateTime.Parse((data?.Properties.Get("Timeestamp") ?? data?.Properties.Get("TimeStamp")) as string) : DateTime.Now;

                // TimeStamp is the display text of Date, formatted by EasyFormat with the UTC
                // kind.
                this.TimeStamp = DravaRen.Helpers.DateTimeFormat.EasyFormat(this.Date, DateTimeKind.Utc);

            }
            catch { }

        }
        /// <summary>
        /// These setters raise no PropertyChanged, so a change made after binding is not shown.
        /// </summary>
        public int CPREvalLevel { get; set; }
        public int CPRDeptLevel { get; set; }
        public int CPRDeptSucessCount { get; set; }
        public int CPRSpeedLevel { get; set; }
        public int CPRSpeedSucessCount { get; set; }
        public int CPRRelaxLevel { get; set; }
        public int CPRRelaSucessCount { get; set; }
        public int CPRPostureLevel { get; set; }
        public int CPRPostureSucessCount { get; set; }
        public string TimeStamp { get; set; }
        public DateTime Date { get; set; }

        /// <summary>
        /// Photo, Gender and Age are not filled from the DataItem and must be set separately.
        /// </summary>
        public string Photo { get; set; }
        public string Gender { get; set; }
        public int Age { get; set; }
    }
}
