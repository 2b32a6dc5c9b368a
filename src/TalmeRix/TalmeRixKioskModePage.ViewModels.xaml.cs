/*
 * Declares plain view-model and record types nested in the kiosk page for binding its screens:
 * answer selection, per-run CPR evaluation records, user details, past results, document lists and
 * timeline charts. Only CRPEvalCompleteDataViewModel has logic, a constructor that turns a
 * DataItem's string properties into typed score fields. The classes implementing
 * INotifyPropertyChanged have a protected OnPropertyChanged helper, but none of their
 * auto-properties call it, so a bound view sees only the values the property holds when it reads
 * it. Collections and commands start null until the page assigns them.
 */
namespace TalmeRix;

using System;
using System.Runtime;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Net.Http;
using System.Net.Http.Json;


using Plugin.BLE.Abstractions.Contracts;

using CommunityToolkit.Maui.Views;

using RGPopup.Maui.Extensions;
using RGPopup.Maui.Pages;
using RGPopup.Maui.Services;

using CommunityToolkit.Maui.Core;


using Microsoft.Maui.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

using Vanara.PInvoke;

using Syncfusion.Maui;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.Picker;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Sliders;
using Syncfusion.Maui.LineGauge;
using Syncfusion.Maui.Gauges;
using Syncfusion.Maui.ProgressBar;
using Syncfusion.Maui.DataForm;
using Syncfusion.Maui.DataGrid;
using Syncfusion.Maui.Popup;
using Syncfusion.XlsIO;
using Syncfusion.XlsIORenderer;
using Syncfusion.Maui.Toolkit.BottomSheet;

using Azure;
using Azure.Data.Tables;


using DravaRen;
using DravaRen.Data;
using DravaRen.AI;
using DravaRen.PELTAVIALanguageSystem;
using DravaRen.AXIUIInfosystem;
using DravaRen.AXIUIInfosystem.Components;
using DravaRen.PELTAVIAStreamData;
using DravaRen.PELTAVIAWebServices;
using DravaRen.PELTAVIAStorageSystem.CloudStorageTable;
using DravaRen.PELTAVIAStorageSystem.CloudStorageBlob;
using DravaRen.PELTAVIAStorageSystem.CloudStorageSearch;
using DravaRen.RobotInfoSystem.RobotBehaviors;
using DravaRen.IOTDevices;
using DravaRen.Media;
using TalmeRix.TableDataEntity.Specific;
using DravaRen.BlobDataEntity.Specific;
using DravaRen.QNCode;
using DravaRen.Printer;
using TalmeRix.Speech;


using DravaRen.Modules.MxIOT;
using TalmeRix.APIs;
using CommunityToolkit.Maui;
using Camera.MAUI;

using YoutubeExplode;
using DravaRen.Helpers;
using DravaRen.AXIUIInfosystem.Pages;
using System.Security.Principal;
using static TalmeRix.Logics.PrintPDFGenerator;




public partial class TalmeRixKioskModePage : ContentPage
{
    
    #region ## VieModel



    // 0.평가 대상선택
    public class AnswerPanel : ObservableObject
    {
        /// <summary>
        /// Starts at -1, outside any zero-based index, so nothing counts as selected until a choice
        /// is written here.
        /// </summary>
        public int SelectedItem { get; set; } = -1;
        public ICommand NavigateCommand { get; set; }

        // 체크박스 색
        public Color Answer1TextRequestBK { get; set; } = Colors.Black;
        /// <summary>
        /// Each of the three answers has its own text colour, all black at the start.
        /// </summary>
        public Color Answer2TextRequestBK { get; set; } = Colors.Black;
        public Color Answer3TextRequestBK { get; set; } = Colors.Black;

    }    


    // ---------------      멀티평가 정보 리스트 ------------------------
    public class CPREvalRecord
    {
        /// <summary>
        /// Bundles one evaluation run: the raw DataItem, the path of its recorded video, its table
        /// entity and an overall level as a double.
        /// </summary>
        public DataItem Data{ get; set; }
        public string CPRVideoFile { get; set; }

        public  AICPRDataItemEntity Entity { get; set; }
        public double TotalCPRLevel { get; set; }
    }



    // #. 환자에게 평가 결과 제공
    public class EvalUserViewModel
    {
        public string Guid { get; set; }
        public string EvalUserNameValue { get; set; }
        public string EvalUserCodeValue { get; set; }
        public string MPValue { get; set; }
        /// <summary>
        /// Gender is an int here but a string in CRPEvalCompleteDataViewModel, so copying between
        /// the two needs a conversion.
        /// </summary>
        public int Gender { get; set; }
        public int Age { get; set; }
        public string UserDescription{ get; set; }
    }

    

    // 4. 평과 결과 표시을 위한 ViewModel
    public class CRPEvalResultViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot leave a null to invoke; CallerMemberName fills propertyName with
            // the calling member's name.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Null until the page assigns a collection; an ObservableCollection lets a bound list see
        /// items being added or removed.
        /// </summary>
        public ObservableCollection<CRPEvalCompleteDataViewModel> CPREvaltems { get; set; }
        public ICommand MDXContentItemCommand { get; set; }
    }
    // 4. 평과 결과 표시을 위한 ViewModel Items
    public class CRPEvalCompleteDataViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Parameterless constructor for filling the fields by hand; every score stays 0, Date is
        /// default(DateTime) and TimeStamp is null.
        /// </summary>
        public CRPEvalCompleteDataViewModel() {}
     

        public CRPEvalCompleteDataViewModel(DataItem data)
        {
            // Fields are set one at a time, so if a parse throws, the fields already parsed keep
            // their values and all later ones stay at their defaults; the exception is caught, so
            // the object is still created.
            try
            {
                // Each value is read as a string; a missing key, a non-string value or a null data
                // gives null, and int.Parse(null) throws. For example, if CPRSpeedLevel holds
                // "abc", the eval and depth fields are filled, while speed, relax, posture, Date
                // and TimeStamp keep their defaults.
                CPREvalLevel = int.Parse(data?.Properties.Get("CPREvalLevel") as string);
                CPRDeptLevel = int.Parse(data?.Properties.Get("CPRDeptLevel") as string); ;
                CPRDeptSucessCount = int.Parse(data?.Properties.Get("CPRDeptSucessCount") as string); ;

                CPRSpeedLevel = int.Parse(data?.Properties.Get("CPRSpeedLevel") as string);
                CPRSpeedSucessCount = int.Parse(data?.Properties.Get("CPRSpeedSucessCount") as string); ;

                CPRRelaxLevel = int.Parse(data?.Properties.Get("CPRRelaxLevel") as string);
                // The key and the property are both named CPRRelaSucessCount, without the x used
                // in CPRRelaxLevel.
                CPRRelaSucessCount = int.Parse(data?.Properties.Get("CPRRelaSucessCount") as string); ;

                CPRPostureLevel = int.Parse(data?.Properties.Get("CPRPostureLevel") as string);
                CPRPostureSucessCount = int.Parse(data?.Properties.Get("CPRPostureSucessCount") as string); ;

                // The key spelled Timeestamp is tried before TimeStamp. If neither is present, the
                // current local time is used. If a key holds a non-string value, the as-cast gives
                // null, DateTime.Parse throws and Date stays at its default.
                Date = (data?.Properties.Get("Timeestamp") ?? data?.Properties.Get("TimeStamp")) != null ?
                    DateTime.Parse((data?.Properties.Get("Timeestamp") ?? data?.Properties.Get("TimeStamp")) as string) : System.DateTime.Now;
                // Runs only after Date has been set, so a parse failure above leaves TimeStamp
                // null.
                TimeStamp = Date.EasyFormat(DateTimeKind.Utc);               
            }
            catch (Exception e) { }                           
        }

        /// <summary>
        /// The level and success-count pairs for depth, speed, relax and posture are filled only by
        /// the DataItem constructor; Photo, Gender and Age are never set there.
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
        public string Photo { get; set; }
        public string Gender { get; set; }
        public int Age { get; set; }
    }
    // ---------------      사용자 과거 평가결과 표시 ------------------------  
    public class PELTAVIABookViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(propertyName));
        }


        public ICommand MDXContentItemCommand { get; set; }
        /// <summary>
        /// Holds a non-empty default address until the page overwrites it, so a bound QR view
        /// always has a value to encode.
        /// </summary>
        public string MicroQRCode { get; set; } = "http://wwww.docs.example";


        public string Guid { get; set; }

        public string PELTAVIABookGuid { get; set; }

        public string TitleText { get; set; }

        public string TimeStamp { get; set; }

        public string AbstractText { get; set; }

        public ImageSource CoverImage { get; set; }

        public ImageSource UserTImage { get; set; }

        public string User { get; set; }

        public string MicroDocumentGuid { get; set; }

        public string PELTAVIABookKind { get; set; }

        public string MicroCode { get; set; }

       

    }


    // #. AXI안내 책 제목목록
    public class MicroDocumentViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A new item starts active and marked as having a code, with MicroCode as eight zero
        /// characters and QNCodeH and QNCodeL as four each, until real values are set.
        /// </summary>
        public bool IsActive { get; set; } = true;
        public string MicroCode { get; set; } = "00000000";
        public string QNCodeH { get; set; } = "0000";
        public string QNCodeL { get; set; } = "0000";
        public bool HasQNCode { get; set; }  = true;


        public string Guid { get; set; }

        public string TitleText { get; set; }

        public string TimeStamp { get; set; }

        public string AbstractText { get; set; }

        public string AuthorInfo { get; set; }

        public ImageSource CoverImage { get; set; }

        public string Date { get; set; }

        public string DataSize { get; set; }

        public string MicroDocumentGuid { get; set; }

        public ImageSource UserTImage { get; set; }

        public ImageSource MarkImage { get; set; }

        public string CollabUserInfo { get; set; }

        public string AccessLevel { get; set; }

        public string Permission { get; set; }



        /// <summary>
        /// Left null here; the page sets the command each item invokes when chosen.
        /// </summary>
        public ICommand MDXContentItemCommand { get; set; }



    }  
    


    // 8. 평가 결과 차트 표시
    public class TimeChartPanel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Pairs a cycle number with the timeline chart view that shows it, so a list of these
        /// panels can hold one chart per cycle.
        /// </summary>
        public int  Cycle { get; set; }
        public TalmeRix.Views.CPREvalTimelineChartViewPanel Content{ get; set; }
    }


    #endregion
}
