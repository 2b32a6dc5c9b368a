/*
 * Part of the main page class: it holds two workspace folder paths, handlers that reset the CPR
 * training panels and send commands through the Bluetooth device manager, handlers that hide the
 * soft keyboard of the registration code editor, and nested models for data binding. Every nested
 * model implements INotifyPropertyChanged, but its auto-properties raise no events when set;
 * BTDevice and CPREvalPanel have Update, which announces their Name, Description and Icon.
 * CPREvalPanel passes realtime and completion data on to the component view it holds.
 * CRPEvalCompleteDataViewModel builds itself from a DataItem, may reload that item from a JSON
 * file in app data, and parses its scores from string properties.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Core.Platform;
namespace TalmeRix
{
    public partial class TalmeRixMainPage : ContentPage
    {
        #region section Contents


        /// <summary>
        /// Path of the "contents" folder under the local application data folder; it is a static
        /// field, so it is computed once for the class and shared by every page instance.
        /// </summary>
        static string WorkSpace = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "contents");
        /// <summary>
        /// Path of the "listcontents" folder under the same local application data root as
        /// WorkSpace.
        /// </summary>
        static string WorkSpaceLC = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "listcontents");

        #endregion

        /// <summary>
        /// Clears every training panel view, calls InitCPREval, and then sends "ControlCommand"
        /// with no arguments, but only while the manager reports a connection. As an async void
        /// method it cannot be awaited, so a caller does not know when the request has finished.
        /// </summary>
        private async void CheckCPRDeviceConnectStatus()
        {
            // The panels are reset before InitCPREval and before any device command, so data that
            // arrives after the command lands on cleared views.
            foreach (var item in CPREvalltems)
            {
                item.InitView();
            }
            InitCPREval();
            // When no device is connected, the method only resets the views and sends nothing.
            if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
            {
                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand(
                    "ControlCommand",
                    null,
                    null);
            }
        }

        /// <summary>
        /// Does the same reset as CheckCPRDeviceConnectStatus, but on a connected device it first
        /// sends "InqueryControl" for "RealTimeCPRData" and then "ControlCommand".
        /// </summary>
        private async void AddTestData()
        {
            foreach (var item in CPREvalltems)
            {
                item.InitView();
            }
            InitCPREval();
            if (DeviceService.BluetoothDeviceServiceManager.Instance.IsConnected)
            {
                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand(
                    "InqueryControl",
                    "RealTimeCPRData",
                    null);
                // A fixed 500 ms pause between the inquiry and the control command, so the two
                // requests are never sent back to back.
                await Task.Delay(500);
                await DeviceService.BluetoothDeviceServiceManager.Instance.RequestCommand(
                        "ControlCommand",
                        null,
                        null);
            }
        }

        private void ShowKindMethodTabStudy()
        {
            // Selects the tab at index 2 and makes sure the evaluation report panel is shown; the
            // panel is left as it is if it is already visible.
            kindMethodTab.SelectedIndex = 2;
            if (!cprEvalReportViewPanel.IsVisible)
                cprEvalReportViewPanel.IsVisible = true;

        }

        /// <summary>
        /// Hides the soft keyboard for the registration code editor only when it is showing;
        /// CancellationToken.None means the hide request cannot be cancelled.
        /// </summary>
        private async void HideSoftKeyboardButton_Clicked()
        {
            if (editRegCode.IsSoftKeyboardShowing())
                await editRegCode.HideKeyboardAsync(System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Hides the keyboard in the same way as HideSoftKeyboardButton_Clicked and does nothing
        /// more on cancel.
        /// </summary>
        private async void CancelRegisterButton_Clicked()
        {
            if (editRegCode.IsSoftKeyboardShowing())
                await editRegCode.HideKeyboardAsync(System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// 实时心肺复苏指示结果
        /// </summary>
        public class InstructionResult
        {
            /// <summary>
            /// 按压深度
            /// </summary>
            public double PervValue { get; set; } = 0.0;
            /// <summary>
            /// 按压深度累计分
            /// </summary>
            public double PervLevel { get; set; } = 0.0;
            /// <summary>
            /// 按压节律
            /// </summary>
            public double Level { get; set; } = 0.0;
            /// <summary>
            /// 按压节律累计分
            /// </summary>
            public double LevelSecond { get; set; } = 0.0;
            /// <summary>
            /// 按压次数
            /// </summary>
            public int Count { get; set; } = 0;
            /// <summary>
            /// 评估开始时间
            /// </summary>
            public DateTime StartTime { get; set; } = DateTime.Now;
            /// <summary>
            /// 实时说加载时间
            /// </summary>
            public DateTime CurrrentTime { get; set; } = DateTime.Now;
        }
        /// <summary>
        /// 心肺复苏评估数据（模型数据）
        /// </summary>
        public class CPRData
        {
            /// <summary>
            /// 数据项的名称
            /// </summary>
            public string? Name { get; set; }
            /// <summary>
            /// 按压下陷深度，单位为厘米(0~6)
            /// </summary>
            public double Height { get; set; } = 0.0;
        }



        /// <summary>
        /// 涉及蓝牙的设备
        /// </summary>
        public class BTDevice : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// 属性更改事件
            /// </summary>
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// CallerMemberName fills in the name of the calling member when no name is passed, so
            /// a property setter could call OnPropertyChanged() without arguments.
            /// </summary>
            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                // With no subscribers PropertyChanged is null, and the null-conditional call then
                // does nothing.
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
            /// <summary>
            /// 设备更新
            /// </summary>
            /// 
            public void Update()
            {
                // The properties are plain auto-properties, so after Name, Description or Icon is
                // changed, Update must be called for bound views to show the new values; Device is
                // not announced.
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(Icon));
            }
            /// <summary>
            /// 关联的蓝牙设备
            /// </summary>
            public Plugin.BLE.Abstractions.Contracts.IDevice? Device { get; set; }
            /// <summary>
            /// 设备名称
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// 设备描述
            /// </summary>
            public string Description { get; set; }
            /// <summary>
            /// 设备图标
            /// </summary>
            public string Icon { get; set; }

        }
        /// <summary>
        /// CPR 模拟训练面板
        /// </summary>
        public class CPREvalPanel : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// 属性更改事件
            /// </summary>
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Raises PropertyChanged for the given member name, which defaults to the caller's
            /// name.
            /// </summary>
            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
            #region

            /// <summary>
            /// 设备更新
            /// </summary>
            /// 
            public void Update()
            {
                // Same rule as in BTDevice: after setting Name, Description or Icon, call Update
                // to refresh bindings; Guid, Device and CPREvalPanelContent are not announced.
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(Icon));
            }

            #endregion


            /// <summary>
            /// 关联的唯一标识
            /// </summary>
            public string Guid { get; set; }

            /// <summary>
            /// 关联的蓝牙设备
            /// </summary>
            public Plugin.BLE.Abstractions.Contracts.IDevice? Device { get; set; }
            /// <summary>
            /// 设备名称
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// 设备描述
            /// </summary>
            public string Description { get; set; }
            /// <summary>
            /// 设备图标
            /// </summary>
            public string Icon { get; set; }
            /// <summary>
            /// 设备CPR Evalution Panel
            /// </summary>
            public TalmeRix.AXIUI.AXIUIComponents.SpecificComponents.CPRTrainingPanelComponentView CPREvalPanelContent { get; set; }
            /// <summary>
            /// 初始化视图
            /// </summary>
            public void InitView()
            {
                // When no content view is attached, the null-conditional call makes InitView do
                // nothing.
                CPREvalPanelContent?.InitView();
            }
            /// <summary>
            /// 更新训练实时数据
            /// </summary>
            /// <param name="data">来自心肺复苏设备的一个按压周期的数据</param>
            public void UpdateRealtimeData(DeviceService.ChestCompressionEvData data)
            {
                // Passes one compression cycle's data to the content view; it is silently dropped
                // if no view is attached.
                CPREvalPanelContent?.UpdateRealtimeData(data);
            }

            /// <summary>
            /// /// 更新训练完成数据
            /// </summary>
            /// <param name="data"></param>
            public void UpdateCompleteData(DeviceService.CRPEvalCompleteData data)
            {
                // Passes the final evaluation data to the content view; it is silently dropped if
                // no view is attached.
                CPREvalPanelContent?.UpdateCompleteData(data);
            }
        }

        /// <summary>
        ///  时间曲线图数据面板
        /// </summary>
        public class TimeChartPanel : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// 属性更改事件
            /// </summary>
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Raises PropertyChanged for the given member name, which defaults to the caller's
            /// name.
            /// </summary>
            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
            /// <summary>
            /// 轮次
            /// </summary>
            public int Cycle { get; set; } = new();
            /// <summary>
            /// 内容
            /// </summary>
            public Views.CPREvalTimelineChartViewPanel Content { get; set; }
        }

        /// <summary>
        /// CPR 评估结果显示面板
        /// </summary>
        public class CRPEvalResultViewModel : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// No property of this model raises this event, so a new collection assigned to
            /// CPREvaltems is not announced to bindings.
            /// </summary>
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// The evaluation result items shown by the panel, each built from one stored DataItem.
            /// </summary>
            public ObservableCollection<CRPEvalCompleteDataViewModel> CPREvaltems { get; set; }
            /// <summary>
            /// A command held on the result model, next to the item collection.
            /// </summary>
            public System.Windows.Input.ICommand MDXContentItemCommand { get; set; }
        }
        /// <summary>
        ///评估完成数据的一个面板展示数据项
        /// </summary>
        public class CRPEvalCompleteDataViewModel : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// Declared for binding, but no property of this class raises it.
            /// </summary>
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
            /// <summary>
            /// Leaves every score at 0, Date at DateTime.MinValue and Data null.
            /// </summary>
            public CRPEvalCompleteDataViewModel()
            {
            }
            /// <summary>
            /// Keeps the given item as Data, swaps in a copy loaded from JSON when its "FileName"
            /// property names a file in app data, then parses the scores. Any exception is
            /// swallowed, so fields parsed before the failure keep their values and the later ones
            /// keep their defaults.
            /// </summary>
            public CRPEvalCompleteDataViewModel(DravaRen.Data.DataItem data)
            {
                // Data is set before the try block, so it still holds the given item even if the
                // file read or parsing below throws.
                Data = data;
                try
                {
                    // 获取文件名
                    string fileName = data.Properties.Get("FileName") as string;
                    // A missing or empty "FileName" skips the file step, and Data stays as the
                    // given item.
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        // 构建完整路径
                        string filePath = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, fileName);

                        // 判断文件是否存在
                        if (File.Exists(filePath))
                        {
                            // 读取文件内容
                            string jsonText = File.ReadAllText(filePath);

                            // 将 JSON 字符串转换为 DravaRen.Data.DataItem 类的实例
                            Data = Newtonsoft.Json.JsonConvert.DeserializeObject<DravaRen.Data.DataItem>(jsonText, new Newtonsoft.Json.JsonSerializerSettings
                            {
                                DateParseHandling = Newtonsoft.Json.DateParseHandling.None
                            });

                        }
                    }
                    // The scores are read from the parameter, not from a Data reloaded from file.
                    // int.Parse throws on a missing (null) or non-numeric value; for example, if
                    // "CPRDeptLevel" is absent, CPREvalLevel is already set but every field below
                    // keeps its default.
                    CPREvalLevel = int.Parse(data?.Properties.Get("CPREvalLevel") as string);
                    CPRDeptLevel = int.Parse(data?.Properties.Get("CPRDeptLevel") as string);
                    CPRDeptSucessCount = int.Parse(data?.Properties.Get("CPRDeptSucessCount") as string);
                    CPRSpeedLevel = int.Parse(data?.Properties.Get("CPRSpeedLevel") as string);
                    CPRSpeedSucessCount = int.Parse(data?.Properties.Get("CPRSpeedSucessCount") as string);
                    CPRRelaxLevel = int.Parse(data?.Properties.Get("CPRRelaxLevel") as string);
                    CPRRelaSucessCount = int.Parse(data?.Properties.Get("CPRRelaSucessCount") as string);
                    CPRPostureLevel = int.Parse(data?.Properties.Get("CPRPostureLevel") as string);
                    CPRPostureSucessCount = int.Parse(data?.Properties.Get("CPRPostureSucessCount") as string);
                    // "Timeestamp" is tried before "TimeStamp"; if both are null, Date becomes the
                    // current time. A value that is not a string turns into null through "as
                    // string", so DateTime.Parse throws and Date and TimeStamp keep their
                    // defaults.
                    Date = (data?.Properties.Get("Timeestamp") ?? data?.Properties.Get("TimeStamp")) != null ? DateTime.Parse((data?.Properties.Get("Timeestamp") ?? data?.Properties.Get("TimeStamp")) as string) : DateTime.Now;
                    // TimeStamp is the display text produced from Date, with DateTimeKind.Utc
                    // passed to the formatter.
                    TimeStamp = DravaRen.Helpers.DateTimeFormat.EasyFormat(Date, DateTimeKind.Utc);
                }
                catch
                {

                }
            }
            /// <summary>
            /// Either the item passed to the constructor or the copy deserialized from its JSON
            /// file.
            /// </summary>
            public DravaRen.Data.DataItem Data { get; set; }
            /// <summary>
            /// Not set by either constructor.
            /// </summary>
            public string Guid { get; set; }
            /// <summary>
            /// 本次练习评级
            /// </summary>
            public int CPREvalLevel { get; set; } = new();
            /// <summary>
            /// 按压深度合格率
            /// </summary>
            public int CPRDeptLevel { get; set; } = new();
            /// <summary>
            /// 有效按压次数
            /// </summary>
            public int CPRDeptSucessCount { get; set; } = new();
            /// <summary>
            /// 按压速率合格率
            /// </summary>
            public int CPRSpeedLevel { get; set; } = new();
            /// <summary>
            /// 有效按压速度
            /// </summary>
            public int CPRSpeedSucessCount { get; set; } = new();
            /// <summary>
            /// 按压放松合格率
            /// </summary>
            public int CPRRelaxLevel { get; set; } = new();
            /// <summary>
            /// 放松按压次数
            /// </summary>
            public int CPRRelaSucessCount { get; set; } = new();
            /// <summary>
            /// 按压姿态合格率
            /// </summary>
            public int CPRPostureLevel { get; set; } = new();
            /// <summary>
            /// 有效姿态次数
            /// </summary>
            public int CPRPostureSucessCount { get; set; } = new();
            /// <summary>
            /// 评估时间
            /// </summary>
            public string TimeStamp { get; set; }
            /// <summary>
            /// 评估日期
            /// </summary>
            public DateTime Date { get; set; } = new();
            /// <summary>
            /// 头像
            /// </summary>
            public string Photo { get; set; }
            /// <summary>
            /// 性别
            /// </summary>
            public string Gender { get; set; }
            /// <summary>
            /// 年龄
            /// </summary>
            public int Age { get; set; } = new();
        }
        /// <summary>
        /// 书籍数据 展示模型
        /// </summary>
        public class PELTAVIABookViewModel : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// Declared for binding, but no property of this class raises it.
            /// </summary>
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
            /// <summary>
            /// The stored item behind this book entry.
            /// </summary>
            public DravaRen.Data.DataItem Data { get; set; }
            /// <summary>
            /// Starts with a fixed non-empty default and keeps it unless a caller assigns another
            /// value.
            /// </summary>
            public string MicroQRCode { get; set; } = "http://www.readinghub.example";
            /// <summary>
            /// Command that a view can bind for this item.
            /// </summary>
            public System.Windows.Input.ICommand MDXContentItemCommand { get; set; }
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

        /// <summary>
        /// 显微文档数据展示模型
        /// </summary>
        /// 
        public class MicroDocumentViewModel : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// Declared for binding, but no property of this class raises it.
            /// </summary>
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// New items start active.
            /// </summary>
            public bool IsActive { get; set; } = true;
            public string Guid { get; set; }
            public string TitleText { get; set; }
            public string TimeStamp { get; set; }
            public string AbstractText { get; set; }
            public string AuthorInfo { get; set; }
            public ImageSource CoverImage { get; set; }
            public string Date { get; set; }
            public string DataSize { get; set; }
            public string MicroDocumentGuid { get; set; }
            public string MicroCode { get; set; } = "00000000";
            public string QNCodeH { get; set; } = "0000";
            public string QNCodeL { get; set; } = "0000";
            /// <summary>
            /// Starts true, so a new item counts as having a code even while QNCodeH and QNCodeL
            /// still hold their defaults.
            /// </summary>
            public bool HasQNCode { get; set; } = true;
            public ImageSource UserTImage { get; set; }
            public ImageSource MarkImage { get; set; }
            public string CollabUserInfo { get; set; }
            public string AccessLevel { get; set; }
            /// <summary>
            /// Command that a view can bind for this document item.
            /// </summary>
            public System.Windows.Input.ICommand MDXContentItemCommand { get; set; }
            /// <summary>
            /// Plain string with no checks applied in this class.
            /// </summary>
            public string Permission { get; set; }
        }
    }
}
