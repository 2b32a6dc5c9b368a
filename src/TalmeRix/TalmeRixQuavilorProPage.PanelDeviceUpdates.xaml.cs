using DravaRen.Data;
using TalmeRix.TableDataEntity.Specific;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Plugin.BLE.Abstractions.Contracts;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using TalmeRix.Views;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Media;
using TalmeRix.Helpers;
#if ANDROID
using Android.Content.PM;
using Android.Media;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Platform;
using Plugin.BLE.Abstractions.Exceptions;
using Syncfusion.Maui.DataForm;
#elif IOS
using CoreLocation;
using MapKit;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Platform;
#elif WINDOWS
#endif
namespace TalmeRix;
public partial class TalmeRixQuavilorProPage : ContentPage
{
    public partial class CPREvalPanel : INotifyPropertyChanged, IDisposable
    {
        public void UpdateRealtimeData(string kind, object obj)
        {
            switch (kind)
            {
                case "CPRCompleteStatusExtData":

                    break;
                case "CRPEvalEventData":
                    {
                        var d = obj as DeviceService.CRPEvalEventData;
                        switch (d.CRPEvalEventDataKind)
                        {
                            default: break;
                            case 1:
                                {
                                    this.ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"시작 : D{d.CRPEvalEventDataKind}, 횟수: {d.CRPEvalEventDataIndex} 압박시작시간: {d.CRPEvalEventData1 * 100}ms, HOT:{d.CRPEvalEventData1 * 100}ms ");
                                }
                                break;
                            case 2:
                                {
                                    this.ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"흉부압박 : D{d.CRPEvalEventDataKind}, 횟수: {d.CRPEvalEventDataIndex} 압박깊이: {d.CRPEvalEventData1}mm, 이완높이:{d.CRPEvalEventData2}mm 압박간견:{d.CRPEvalEventData3 * 10}ms ");
                                }
                                break;
                            case 3:
                                {
                                    this.ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"인공호흡시작/간격 : D{d.CRPEvalEventDataKind}, 횟수: {d.CRPEvalEventDataIndex} 인공호흡시작: {d.CRPEvalEventData1 * 100}ms, 인공호흡사이:{d.CRPEvalEventData2 * 100}ms ");
                                }
                                break;
                            case 4:
                                {
                                    this.ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"인공호흡 : D{d.CRPEvalEventDataKind}, 횟수: {d.CRPEvalEventDataIndex} 인공호흡량: {d.CRPEvalEventData1 * 10}ml, 흡기:{d.CRPEvalEventData2 * 10}ms, 호흡:{d.CRPEvalEventData3 * 100}ms ");
                                }
                                break;
                            case 5:
                                {
                                    this.ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"인공호흡 : D{d.CRPEvalEventDataKind}, 횟수: {d.CRPEvalEventDataIndex} 호기: {d.CRPEvalEventData1 * 10}ms");
                                }
                                break;
                        }
                    }
                    break;
                case "CRPEvalExtTotalCompleteData":
                    {
                        var d = obj as DeviceService.CRPEvalExtTotalCompleteData;
                        this.ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"CRPEvalExtTotalCompleteData Index = {d.CPREvalLevel}");
                    }
                    break;
            }
        }

        public void UpdateRealtimeData(DeviceService.ChestCompressionEvData data)
        {
            if (data.IsCPREvalComplete == true)
            {
                IsEvalCompleted = data.IsCPREvalComplete;
                return;
            }
            else if (IsEvalCompleted == true)
            {
                IsEvalCompleted = false;
                OnPropertyChanged(nameof(this.IsEvalCompleted));
            }
            CPREvalPanelContent?.UpdateRealtimeData(data);
            if (data.CPRRunCount == 1)
            {
                Data = new DataItem() { Name = "CPRData", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new List<DataItem>() };
                Data.Properties.Set("DeviceID", Device.Id.ToString());
                Data.Properties.Set("DeviceName", Device.Name);
                Data.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O")); Data.Properties.Set("PanelGuid", Guid);
                var eventdataitem = new DataItem() { Name = "CPRDataEvent", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new List<DataItem>() };
                eventdataitem.Properties.Set("DataKind", "ChestCompressionEvData");
                eventdataitem.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));
                eventdataitem.Properties.Set("CPRRunCount", data.CPRRunCount.ToString());
                eventdataitem.Properties.Set("CPREvResult", data.CPREvResult.ToString());
                eventdataitem.Properties.Set("CPRInterval", data.CPRInterval.ToString());
                eventdataitem.Properties.Set("CPRError", data.CPRError.ToString());
                eventdataitem.Properties.Set("IsCPRRelaxInsufficent", data.IsCPRRelaxInsufficent .ToString());
                eventdataitem.Properties.Set("IsCPRDeptInsufficent", data.IsCPRDeptInsufficent.ToString());
                eventdataitem.Properties.Set("IsCPRDeptOverflow", data.IsCPRDeptOverflow.ToString());
                eventdataitem.Properties.Set("IsCPRPosturError", data.IsCPRPosturError.ToString());
                eventdataitem.Properties.Set("IsCPRIntervalError", data.IsCPRIntervalError.ToString());
                eventdataitem.Properties.Set("IsCPRNoactive", data.IsCPRNoactive.ToString());
                eventdataitem.Properties.Set("IsCPREvalComplete", data.IsCPREvalComplete.ToString());
                Data.Items.Add(eventdataitem);
            }
            else
            {
                var eventdataitem = new DataItem() { Name = "CPRDataEvent", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new List<DataItem>() };
                eventdataitem.Properties.Set("DataKind", "ChestCompressionEvData");
                eventdataitem.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));
                eventdataitem.Properties.Set("CPRRunCount", data.CPRRunCount.ToString());
                eventdataitem.Properties.Set("CPREvResult", data.CPREvResult.ToString());
                eventdataitem.Properties.Set("CPRInterval", data.CPRInterval.ToString());
                eventdataitem.Properties.Set("CPRError", data.CPRError.ToString());
                eventdataitem.Properties.Set("IsCPRRelaxInsufficent", data.IsCPRRelaxInsufficent.ToString());
                eventdataitem.Properties.Set("IsCPRDeptInsufficent", data.IsCPRDeptInsufficent.ToString());
                eventdataitem.Properties.Set("IsCPRDeptOverflow", data.IsCPRDeptOverflow.ToString());
                eventdataitem.Properties.Set("IsCPRPosturError", data.IsCPRPosturError.ToString());
                eventdataitem.Properties.Set("IsCPRIntervalError", data.IsCPRIntervalError.ToString());
                eventdataitem.Properties.Set("IsCPRNoactive", data.IsCPRNoactive.ToString());
                eventdataitem.Properties.Set("IsCPREvalComplete", data.IsCPREvalComplete.ToString());
                Data?.Items.Add(eventdataitem);
            }
            ChatPELTAVIAViewPanelContent.Add("AddEvalData", "ChestCompressionEvData", data, null,this.MDXItemCommand);
        }

        public void UpdateCompleteData(DeviceService.CRPEvalCompleteData data, DateTime date, string file = null)
        {
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
            {
                ChatPELTAVIAViewPanelContent.Add("AddEvalData", "CRPEvalCompleteData", data, null, this.MDXItemCommand);
            });
            this.IsEvalCompleted = true;
            OnPropertyChanged(nameof(this.IsEvalCompleted));

            CPREvalPanelContent?.UpdateCompleteData(data);
            if (Data == null) Data = new DataItem() { Name = "CPRData", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new List<DataItem>() };
            Data.Properties.Set("DeviceID", Device.Id.ToString());
            Data.Properties.Set("DeviceName", Device.Name);
            Data.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));
            Data.Properties.Set("PanelGuid", Guid);
            Data.Properties.Set("Version", "P");
            Data.Properties.Set("LastTimeestamp", DateTime.UtcNow.ToString("O"));
            Data.Properties.Set("DataKind", "CRPEvalCompleteData");
            if (!string.IsNullOrEmpty(file))
            {
                Data.Properties.Set("EvalVideoFile", file);
                Data.Properties.Set("EvalVideoRecordDate", date.ToString("O"));
            }
            Data.Properties.Set("CPREvalLevel", data.CPREvalLevel.ToString());
            Data.Properties.Set("CPRDeptLevel", data.CPRDeptLevel.ToString());
            Data.Properties.Set("CPRDeptSucessCount", data.CPRDeptSucessCount.ToString());
            Data.Properties.Set("CPRSpeedLevel", data.CPRSpeedLevel.ToString());
            Data.Properties.Set("CPRSpeedSucessCount", data.CPRSpeedSucessCount.ToString());
            Data.Properties.Set("CPRRelaxLevel", data.CPRRelaxLevel.ToString());
            Data.Properties.Set("CPRRelaSucessCount", data.CPRRelaSucessCount.ToString());
            Data.Properties.Set("CPRPostureLevel", data.CPRPostureLevel.ToString());
            Data.Properties.Set("CPRPostureSucessCount", data.CPRPostureSucessCount.ToString());
            string rowKey = System.Guid.NewGuid().ToString().ToUpper();
            Data.Properties.Set("RowKey", rowKey);
            //local save with guid

            var basedata = DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem();
            var resultdata = basedata.GetDataItemByName("CPREvalResults");
            if (resultdata == null)
            {
                resultdata = new DataItem() { Name = "CPREvalResults", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new List<DataItem>() };
                basedata.Items.Add(resultdata);
                DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();
            }
            if (Data != null)
            {
                Data.Properties.Set("FileName", Data.Guid + ".CPR.JSON");
                var newdata = new DataItem() { Name = "LocalCPREvalResult", Guid = Data.Guid, Properties = new Properties(), Items = new List<DataItem>() };

                newdata.Properties.Set("EvalUserName", this.EvalUserName);
                newdata.Properties.Set("EvalUserContact", this.EvalUserContact);
                newdata.Properties.Set("EvalUserGuid", this.EvalUserGuid);
                newdata.Properties.Set("EvalUserKey", this.EvalUserKey);
                newdata.Properties.Set("EvalUserAge", this.EvalUserAge);
                newdata.Properties.Set("EvalUserGender", this.EvalUserGender);
                newdata.Properties.Set("MicroCode", this.MicroCode);


                newdata.Properties.Set<object>("DataKind", Data.Properties.Get("DataKind"));
                newdata.Properties.Set<object>("EvalVideoFile", Data.Properties.Get("EvalVideoFile"));
                newdata.Properties.Set<object>("EvalVideoRecordDate", Data.Properties.Get("EvalVideoRecordDate"));
                newdata.Properties.Set<object>("DeviceID", Data.Properties.Get("DeviceID"));
                newdata.Properties.Set<object>("DeviceName", Data.Properties.Get("DeviceName"));
                newdata.Properties.Set<object>("Timeestamp", Data.Properties.Get("Timeestamp"));
                newdata.Properties.Set<object>("LastTimeestamp", Data.Properties.Get("LastTimeestamp"));
                newdata.Properties.Set<object>("PanelGuid", Data.Properties.Get("PanelGuid"));
                newdata.Properties.Set("FileName", Data.Guid + ".CPR.JSON");
                newdata.Properties.Set<object>("Version", Data.Properties.Get("Version"));
                newdata.Properties.Set<object>("CPREvalLevel", Data.Properties.Get("CPREvalLevel"));
                newdata.Properties.Set<object>("CPRDeptLevel", Data.Properties.Get("CPRDeptLevel"));
                newdata.Properties.Set<object>("CPRDeptSucessCount", Data.Properties.Get("CPRDeptSucessCount"));
                newdata.Properties.Set<object>("CPRSpeedLevel", Data.Properties.Get("CPRSpeedLevel"));
                newdata.Properties.Set<object>("CPRSpeedSucessCount", Data.Properties.Get("CPRSpeedSucessCount"));
                newdata.Properties.Set<object>("CPRRelaxLevel", Data.Properties.Get("CPRRelaxLevel"));
                newdata.Properties.Set<object>("CPRRelaSucessCount", Data.Properties.Get("CPRRelaSucessCount"));
                newdata.Properties.Set<object>("CPRPostureLevel", Data.Properties.Get("CPRPostureLevel"));
                newdata.Properties.Set<object>("CPRPostureSucessCount", Data.Properties.Get("CPRPostureSucessCount"));
                newdata.Properties.Set("RowKey", rowKey);
                try
                {
                    resultdata.Items.Insert(0, newdata);
                }
                catch
                {
                    resultdata.Items.Add(newdata);
                }
                DravaRen.Data.DataController.SaveDataItem(System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, Data.Guid + ".CPR.JSON"), this.Data);
                AudioHelper.Instance.PlayAudio("completeeval.mp3");
                UpdateOnCloud(data, Data.Guid);
            }
            DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();
        }

        public string Mode { get; set; }
        public string EvalStatus { get; set; }
        public string Version { get; set; }
        public async void UdapteStatus(DeviceService.CPRDeviceStatus data)
        {
            if (data.IsCPREvalCompleteMode)
            {
                EvalStatus = "평가완료상태";
                IsEvalCompleted = true;
            }
            else
            {
                EvalStatus = "평가중상태";
                IsEvalCompleted = false;
            }
            switch (data.Mode)
            {
                case 0:/*교육*/
                    Mode = "교육모드";
                    IsEvalStata = true;
                    IsEvalCompleted = false;
                    this._CPRDataParaser.IsEvaluationMode = false;
                    await TextToSpeech.GetLocalesAsync();
                    await TextToSpeech.Default.SpeakAsync("교육 모드로 전환합니다.").ConfigureAwait(false);
                    this.CPREvalPanelContent.InitView();
                    ChatPELTAVIAViewPanelContent.Add("AddStartEval", null, null);
                    ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, "교육모드입니다. 가슴압박을 시작하세요");
                    break;
                case 1:/*평가*/
                    Mode = "평가모드";
                    switch (data.Version.ToString())
                    {
                        case "32":
                            {
                                Version = "P400";
                                if (data.IsRealtimeMode == true)
                                {
                                    this.CPREvalPanelContent.InitView();
                                    IsEvalStata = false;
                                    IsEvalCompleted = false;

                                    this._CPRDataParaser.IsEvaluationMode = true;
                                    if (this._CPRDataParaser.MAXARRunCount > 0)
                                    {
                                        await TextToSpeech.Default.SpeakAsync($"가슴압박 {this._CPRDataParaser.MAXCCRunCount}회와 인공호흡{this._CPRDataParaser.MAXARRunCount}회로  {this._CPRDataParaser.MaxCycleCount}회 반복합니다.").ConfigureAwait(false);
                                    }
                                    else
                                    {
                                        await TextToSpeech.Default.SpeakAsync($"가슴압박 {this._CPRDataParaser.MAXCCRunCount}회와 {this._CPRDataParaser.MaxCycleCount} 싸이클을 반복합니다.").ConfigureAwait(false);
                                    }
                                    System.Diagnostics.Trace.WriteLine($"가슴압박 {this._CPRDataParaser.MAXCCRunCount}회와 인공호흡{this._CPRDataParaser.MAXARRunCount}회로  {this._CPRDataParaser.MaxCycleCount}회 반복합니다.");
                                    ChatPELTAVIAViewPanelContent.Add("AddStartEval", null, null);
                                    ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, "CPR 평가를 시작합니다. 자세를 준비하고 3초후 가슴압박을 시작하세요");
                                }
                                else
                                { 
                                    IsEvalStata = true; 
                                }
                            }
                            break;
                        case "17":
                            {
                                Version = "L330";
                                IsEvalStata = false;
                                IsEvalCompleted = false;
                                await TextToSpeech.Default.SpeakAsync("평가 모드입니다.");
                                ChatPELTAVIAViewPanelContent.Add("AddStartEval", null, null);
                                ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, "CPR 평가를 시작합니다. 자세를 준비하고 3초후 가슴압박을 시작하세요");
                            }
                            break;
                    }
                    break;
            }
            switch (data.Version.ToString())
            {
                case "32":
                    {
                        Version = "P400";
                    }
                    break;
                case "17":
                    {
                        Version = "L330";
                    } 
                    break;
            }

            OnPropertyChanged(nameof(this.Mode));
            OnPropertyChanged(nameof(this.EvalStatus));
            OnPropertyChanged(nameof(this.Version));
            OnPropertyChanged(nameof(this.IsEvalStata));
            OnPropertyChanged(nameof(this.IsEvalCompleted));
            OnPropertyChanged(nameof(this.CurrentCPREnvData));
            if (this.IsDeviceDisconnected == true)
            {
                this.IsDeviceDisconnected = false;
                OnPropertyChanged(nameof(this.IsDeviceDisconnected));
            }
            CPREvalPanelContent?.UdapteStatus(data);
        }
        private async void UpdateOnCloud(DeviceService.CRPEvalCompleteData data, string guid)
        {
            await Task.Run(async () =>
            {
                try
                {
                    if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
                    {
                        CurrentAICPRDataItemEntity = new AICPRDataItemEntity(System.Guid.NewGuid().ToString().ToUpper(), guid)
                        {
                            BlobGuid = Data.Guid + ".CPR.JSON",
                            RegiserationDate = DateTime.UtcNow,
                            DataKind = "CPREvalP400CompleteData",
                            JsonData = DravaRen.Helpers.JsonDataController.GetJSONStringFromData(data),
                            DeviceID = this.Name,
                            MicroCode = this.MicroCode,
                            MicroCodeLink = gen_Digits(8),
                            PayStatus = "Assigned",
                            UserGuid = this.EvalUserGuid,
                            UserKey = this.EvalUserKey,
                            UserID = this.EvalUserID,
                            UserName = this.EvalUserName,
                            UserContact = this.EvalUserContact
                        };
                        var b = await TalmeRix.CloudServices.AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, Data.Guid + ".CPR.JSON"),
                             Data.Guid + ".CPR.JSON", axicprdatacontainer);
                        if (b)
                        {
                            var b1 = await TalmeRix.CloudServices.AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, Data.Guid + ".CPROD.JSON"),
                                 Data.Guid + ".CPROD.JSON", axicprdatacontainer);
                            if (b1)
                            {
                                await TalmeRix.CloudServices.AICPRCloudServiceManagerV2.Instance.SaveAICPRDataItemEntityAsync(CurrentAICPRDataItemEntity);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                }
            });

        }
        private async Task UpdateOnCloud(CPREvalP400CompleteData data, string guid)
        {
            try
            {
                if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
                {
                    CurrentAICPRDataItemEntity = new AICPRDataItemEntity(System.Guid.NewGuid().ToString().ToUpper(), guid)
                    {
                        BlobGuid = Data.Guid + ".CPR.JSON",
                        RegiserationDate = DateTime.UtcNow,
                        DataKind = "CPREvalP400CompleteData",
                        JsonData = DravaRen.Helpers.JsonDataController.GetJSONStringFromData(data),
                        DeviceID = this.Name,
                        MicroCode = this.MicroCode,
                        MicroCodeLink = gen_Digits(8),
                        PayStatus = "Assigned",
                        UserGuid = this.EvalUserGuid,
                        UserKey = this.EvalUserKey,
                        UserID = this.EvalUserID,
                        UserName = this.EvalUserName,
                        UserContact = this.EvalUserContact
                    };
                    var b = await TalmeRix.CloudServices.AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, Data.Guid + ".CPR.JSON"),
                         Data.Guid + ".CPR.JSON", axicprdatacontainer);
                    if (b)
                    {
                        var b1 = await TalmeRix.CloudServices.AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, Data.Guid + ".CPROD.JSON"),
                             Data.Guid + ".CPROD.JSON", axicprdatacontainer);
                        if (b1)
                        {
                            await TalmeRix.CloudServices.AICPRCloudServiceManagerV2.Instance.SaveAICPRDataItemEntityAsync(CurrentAICPRDataItemEntity);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
        }
        public string gen_Digits(int length)
        {
            char[] cArr = (new StringBuilder()).Insert(0, "0123456789", length).ToString().ToCharArray();
            return string.Join("", cArr.OrderBy(o => System.Guid.NewGuid()).Take(length));
        }
    }
}
