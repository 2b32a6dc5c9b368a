/*
 * Records a finished CPR evaluation and pushes it to the cloud. UpdateCompleteData stamps the
 * panel's data item with device, timing and score properties. It copies them into a summary entry
 * placed at the front of the "CPREvalResults" item kept by LocalStorageController, writes the full
 * item to a JSON file in app data, plays a sound and then starts UpdateOnCloud. UdapteStatus
 * copies device status into the panel and routes evaluation states by device version. Each
 * UpdateOnCloud overload uploads two JSON files in order and saves a table entity only when both
 * uploads report success.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using TalmeRix.AXIUI.AXIUIComponents.Models;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using TalmeRix.AXIUI.WinAI;
using TalmeRix.CloudServices;
using TalmeRix.DeviceService;
using TalmeRix.Helpers;
using TalmeRix.MAUI.AXIUI.SpecificComponents;
using TalmeRix.Models;
using TalmeRix.TableDataEntity.Specific;
using TalmeRix.TableDataEntity;
using TalmeRix.Utility;
using TalmeRix.Views;
using DravaRen.Helpers;
using DravaRen.UI;
using TalmeRix.AXIUI.AXIUIComponents.BaseComponents;

namespace TalmeRix;

public partial class TalmeRixKioskModePage : ContentPage
{
    public partial class CPREvalPanel: INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Called with the final scores; date is recorded only together with a non-empty file, so
        /// without a video file the date argument is unused.
        /// </summary>
        public void UpdateCompleteData(CRPEvalCompleteData data, DateTime date, string? file = null)
        {
            // The chat-view entry is queued on the UI thread and not awaited, so it may appear
            // after the properties below are set and the file is saved.
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
            {

                ChatPELTAVIAViewPanelContent.Add("AddEvalData", "CRPEvalCompleteData", data, null, MDXItemCommand, true);
            });

            // The flag is raised by hand with OnPropertyChanged so bound views see the completed
            // state.
            this.IsEvalCompleted = true;
            OnPropertyChanged(nameof(IsEvalCompleted));
            CPREvalPanelContent?.UpdateCompleteData(data);
            // These keys are read back by exact spelling further down, so a renamed key here would
            // copy null into the summary entry.
            this.Data.Properties.Set("DeviceID", Device.Id.ToString());
            this.Data.Properties.Set("DeviceName", Device.Name);
            // Timeestamp and LastTimeestamp come from two separate UtcNow calls, so they can
            // differ slightly.
            this.Data.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));
            this.Data.Properties.Set("PanelGuid", this.Guid);
            // Version is stored as "P" here whatever the Version property currently holds.
            this.Data.Properties.Set("Version", "P");
            this.Data.Properties.Set("LastTimeestamp", DateTime.UtcNow.ToString("O"));
            this.Data.Properties.Set("DataKind", "CRPEvalCompleteData");
            // When no file is given, EvalVideoFile and EvalVideoRecordDate are not set here, and
            // the summary entry later copies whatever Get returns for them.
            if (!string.IsNullOrEmpty(file))
            {
                this.Data.Properties.Set("EvalVideoFile", file);
                this.Data.Properties.Set("EvalVideoRecordDate", date.ToString("O"));
            }
            // Scores are stored as strings through ToString, in the same form the summary entry
            // copies.
            this.Data.Properties.Set("CPREvalLevel", data.CPREvalLevel.ToString());
            this.Data.Properties.Set("CPRDeptLevel", data.CPRDeptLevel.ToString());
            this.Data.Properties.Set("CPRDeptSucessCount", data.CPRDeptSucessCount.ToString());
            this.Data.Properties.Set("CPRSpeedLevel", data.CPRSpeedLevel.ToString());
            this.Data.Properties.Set("CPRSpeedSucessCount", data.CPRSpeedSucessCount.ToString());
            this.Data.Properties.Set("CPRRelaxLevel", data.CPRRelaxLevel.ToString());
            this.Data.Properties.Set("CPRRelaSucessCount", data.CPRRelaSucessCount.ToString());
            this.Data.Properties.Set("CPRPostureLevel", data.CPRPostureLevel.ToString());
            this.Data.Properties.Set("CPRPostureSucessCount", data.CPRPostureSucessCount.ToString());
            // One upper-case GUID is used as RowKey on both the data item and its summary entry,
            // which links the two.
            string id = System.Guid.NewGuid().ToString().ToUpper();
            this.Data.Properties.Set("RowKey", id);
                    // Finds the "CPREvalResults" child or creates it; a new child is saved at
                    // once, so it exists in storage even if the block below is skipped.
                    var axicprdataitem = LocalStorageController.Instance.GetAXICPRDataItem();
                    var evaldataitem = axicprdataitem.GetDataItemByName("CPREvalResults");
                    if (evaldataitem == null)
                    {
                        evaldataitem = new DravaRen.Data.DataItem()
                        {
                            Name = "CPREvalResults",
                            Guid = System.Guid.NewGuid().ToString().ToUpper(),
                            Properties = new DravaRen.Data.Properties() { },
                            Items = new List<DravaRen.Data.DataItem>() { },
                        };
                        axicprdataitem.Items.Add(evaldataitem);
                        LocalStorageController.Instance.SaveAXICPRDataItem();
                    }
                    if (this.Data != null)  
                    {                  
                        // For a Data.Guid of "ABC", the name is "ABC.CPR.JSON", the same name used
                        // for the local file and for the uploaded blob, so all three must stay in
                        // step.
                        this.Data.Properties.Set("FileName", this.Data.Guid + ".CPR.JSON");
                        // The summary entry shares Data.Guid as its own Guid and carries the
                        // evaluated user's fields plus copies of the stamped properties.
                        var evalresultsdataitem = new DravaRen.Data.DataItem()
                        {
                            Name = "LocalCPREvalResult",
                            Guid = this.Data.Guid,
                            Properties = new DravaRen.Data.Properties() { },
                            Items = new List<DravaRen.Data.DataItem>() { },
                        };
                        evalresultsdataitem.Properties.Set("EvalUserName", EvalUserName);
                        evalresultsdataitem.Properties.Set("EvalUserContact", EvalUserContact);
                        evalresultsdataitem.Properties.Set("EvalUserGuid", EvalUserGuid);
                        evalresultsdataitem.Properties.Set("EvalUserKey", EvalUserKey);
                        evalresultsdataitem.Properties.Set("EvalUserAge", EvalUserAge);
                        evalresultsdataitem.Properties.Set("EvalUserGender", EvalUserGender);
                        evalresultsdataitem.Properties.Set("MicroCode", MicroCode);
                        evalresultsdataitem.Properties.Set("DataKind", this.Data.Properties.Get("DataKind"));
                        evalresultsdataitem.Properties.Set("EvalVideoFile", this.Data.Properties.Get("EvalVideoFile"));
                        evalresultsdataitem.Properties.Set("EvalVideoRecordDate", this.Data.Properties.Get("EvalVideoRecordDate"));
                        evalresultsdataitem.Properties.Set("DeviceID", this.Data.Properties.Get("DeviceID"));
                        evalresultsdataitem.Properties.Set("DeviceName", this.Data.Properties.Get("DeviceName"));
                        evalresultsdataitem.Properties.Set("Timeestamp", this.Data.Properties.Get("Timeestamp"));
                        evalresultsdataitem.Properties.Set("LastTimeestamp", this.Data.Properties.Get("LastTimeestamp"));
                        evalresultsdataitem.Properties.Set("PanelGuid", this.Data.Properties.Get("PanelGuid"));
                        evalresultsdataitem.Properties.Set("FileName", this.Data.Guid + ".CPR.JSON");
                        evalresultsdataitem.Properties.Set("Version", this.Data.Properties.Get("Version"));
                        evalresultsdataitem.Properties.Set("CPREvalLevel", this.Data.Properties.Get("CPREvalLevel"));
                        evalresultsdataitem.Properties.Set("CPRDeptLevel", this.Data.Properties.Get("CPRDeptLevel"));
                        evalresultsdataitem.Properties.Set("CPRDeptSucessCount", this.Data.Properties.Get("CPRDeptSucessCount"));
                        evalresultsdataitem.Properties.Set("CPRSpeedLevel", this.Data.Properties.Get("CPRSpeedLevel"));
                        evalresultsdataitem.Properties.Set("CPRSpeedSucessCount", this.Data.Properties.Get("CPRSpeedSucessCount"));
                        evalresultsdataitem.Properties.Set("CPRRelaxLevel", this.Data.Properties.Get("CPRRelaxLevel"));
                        evalresultsdataitem.Properties.Set("CPRRelaSucessCount", this.Data.Properties.Get("CPRRelaSucessCount"));
                        evalresultsdataitem.Properties.Set("CPRPostureLevel", this.Data.Properties.Get("CPRPostureLevel"));
                        evalresultsdataitem.Properties.Set("CPRPostureSucessCount", this.Data.Properties.Get("CPRPostureSucessCount"));
                        evalresultsdataitem.Properties.Set("RowKey", id);

                        // Inserting at index 0 keeps the newest result first; if Insert throws,
                        // the entry is appended so it is still kept.
                        try
                        {
                            evaldataitem.Items.Insert(0, evalresultsdataitem);
                        }
                        catch {
                            evaldataitem.Items.Add(evalresultsdataitem);
                        }

                        // The file is written before UpdateOnCloud runs, because the upload reads
                        // it back from this same path.
                        var fileName = this.Data.Guid + ".CPR.JSON";
                        var filePath = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, fileName);
                        DravaRen.Data.DataController.SaveDataItem(filePath, this.Data);
                        AudioHelper.Instance.PlayAudio("completeeval.mp3");
                        // UpdateOnCloud returns at its first await, so this method does not wait
                        // for the upload, and upload errors are traced inside it.
                        UpdateOnCloud(data, this.Data.Guid);
                    }                    
                    // A second save persists the inserted summary entry; it runs even when Data is
                    // null.
                    LocalStorageController.Instance.SaveAXICPRDataItem();           
        }

        public bool IsEvalMode { get; set; } = false;

        public string Mode { get; set; } = "CPR Training";
        public string EvalStatus { get; set; }


        /// <summary>
        /// Starts as "P" and is overwritten by each status update.
        /// </summary>
        public string Version { get; set; } = "P";
        /// <summary>
        /// Marked async but has no await, so it runs synchronously. Mode fields are copied even
        /// when no panel content exists; routing happens only when CPREvalPanelContent is set.
        /// Unknown versions or statuses do nothing beyond forwarding the status.
        /// </summary>
        public async void UdapteStatus(CPRDeviceStatus data)
        {
            IsEvalMode = data.IsEvalMode;
            this.Mode = data.Mode;
            this.Version = data.DeviceVersion;
            this.EvalStatus = data.EvalStatus;

            if (CPREvalPanelContent != null)
            {
                CPREvalPanelContent.UdapteStatus(data);
                switch (data.DeviceVersion)
                {
                    // P400 devices report Evaluation* states, while "P" devices use the Evaluete*
                    // spellings below, so each version matches only its own strings.
                    case "P400":
                        switch (data.EvalStatus)
                        {
                            case "Evaluating":
                                break;
                            case "EvaluationSuccess":
                                // On success the status object is passed so the panel can show its
                                // values; on failure ShowResults is called without data.
                                CPREvalPanelContent.ShowResults(data);
                                break;
                            case "EvaluationFailed":
                                CPREvalPanelContent.ShowResults();
                                break;
                            case "EvaluationCompleted":
                                // Sends an anonymous object holding the raw status, the panel data
                                // item, mode and status to the chat view.
                                ChatPELTAVIAViewPanelContent.Add("AddEvalData", "CPRModeValueChanged", (object)(new { data, Data, Mode, EvalStatus }), (DravaRen.Data.DataItem)null, MDXItemCommand, true);

                                break;
                        }
                        break;
                    case "P":
                        switch (data.EvalStatus)
                        {
                            case "Evalueting":
                                break;
                            case "EvalResult":
                                break;
                            case "EvalueteFailed":
                                break;
                            case "EvalueteCompleted":
                                // For "P" devices completion is only flagged on the status object;
                                // the panel gets no other call here.
                                data.IsCompleted = true;

                                break;
                        }
                        break;
                }
            }
        }


        /// <summary>
        /// async void, so callers cannot await it. The body runs in Task.Run off the calling
        /// thread. Without internet access nothing is uploaded and nothing is retried here. It
        /// writes CurrentAICPRDataItemEntity, the same field the P400 overload uses.
        /// </summary>
        private async void UpdateOnCloud(CRPEvalCompleteData data, string guid)
        {
            await Task.Run(async () =>
            {
                try
                {

                    if (Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
                    {
                        // The entity gets a new upper-case GUID as its first constructor argument
                        // and the data item's Guid as its second; MicroCodeLink is a fresh 8-digit
                        // code from gen_Digits.
                        CurrentAICPRDataItemEntity = new TalmeRix.TableDataEntity.Specific.AICPRDataItemEntity(System.Guid.NewGuid().ToString().ToUpper(), guid)
                        {
                            BlobGuid = (this.Data.Guid + ".CPR.JSON"),
                            RegiserationDate = DateTime.UtcNow,
                            DataKind = "CRPEvalCompleteData",
                            JsonData = DravaRen.Helpers.JsonDataController.GetJSONStringFromData(data),
                            DeviceID = this.Name,
                            MicroCode = this.MicroCode,
                            MicroCodeLink = gen_Digits(8),
                            PayStatus = "Assigned",
                            UserGuid = this.EvalUserGuid,
                            UserKey = this.EvalUserKey,
                            UserID = this.EvalUserID,
                            UserName = this.EvalUserName,
                            UserContact = this.EvalUserContact,
                        };
                        // The CPR file upload must succeed before the CPROD file is tried, and
                        // both must succeed before the entity is saved, so a failed upload leaves
                        // no table row.
                        if (await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, this.Data.Guid + ".CPR.JSON"), this.Data.Guid + ".CPR.JSON", axicprdatacontainer))
                        {
                            if (await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, this.Data.Guid + ".CPROD.JSON"), this.Data.Guid + ".CPROD.JSON", axicprdatacontainer))
                            {
                                await AICPRCloudServiceManagerV2.Instance.SaveAICPRDataItemEntityAsync(CurrentAICPRDataItemEntity);
                            }                           
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are traced with type name, message, inner message and stack trace,
                    // then swallowed.
                    Trace.WriteLine($"{GetType().Name}= {e.Message}{e.InnerException?.Message} {e.StackTrace}");
                }
            });

        }
        /// <summary>
        /// Same upload sequence for P400 results, but awaited directly without Task.Run and tagged
        /// "CPREvalP400CompleteData"; the blob name still uses ".CPR.JSON".
        /// </summary>
        private async Task UpdateOnCloud(CPREvalP400CompleteData data, string guid)
        {
            try
            {
                if (Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
                {
                        CurrentAICPRDataItemEntity = new TalmeRix.TableDataEntity.Specific.AICPRDataItemEntity(System.Guid.NewGuid().ToString().ToUpper(), guid)
                    {
                        BlobGuid = (this.Data.Guid + ".CPR.JSON"),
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
                        UserContact = this.EvalUserContact,
                    };
                    if (await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, this.Data.Guid + ".CPR.JSON"), this.Data.Guid + ".CPR.JSON", axicprdatacontainer))
                    {
                        if (await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, this.Data.Guid + ".CPROD.JSON"), this.Data.Guid + ".CPROD.JSON", axicprdatacontainer))
                        {
                            await AICPRCloudServiceManagerV2.Instance.SaveAICPRDataItemEntityAsync(CurrentAICPRDataItemEntity);
                        }
                    }
                }
            }
            catch(Exception e) {
                Trace.WriteLine($"{GetType().Name}= {e.Message}{e.InnerException?.Message} {e.StackTrace}");
            }
        }
        /// <summary>
        /// Repeats "0123456789" length times, shuffles the characters by sorting on fresh GUIDs and
        /// keeps the first length characters. For length 8 there are 80 characters and each digit
        /// occurs 8 times, so a digit can repeat and the result can start with 0. Length 0 gives an
        /// empty string; a negative length makes StringBuilder.Insert throw.
        /// </summary>
        public string gen_Digits(int length)
        {
            var chars = new StringBuilder().Insert(0, "0123456789", length).ToString().ToCharArray();
            var str = string.Join("", chars.OrderBy(o => System.Guid.NewGuid()).Take(length));
            return str;
        }
    }
}
