/*
 * Completes a CPR evaluation for one panel and stores the result. UpdateCompleteData writes the
 * result, device and time stamps into the panel's Data properties. It then adds a summary entry
 * under the CPREvalResults node of the shared local store, writes Data to a <guid>.CPR.JSON file
 * in app data and starts a background cloud upload. The upload sends the .CPR.JSON and .CPROD.JSON
 * files to one container and records an AICPRDataItemEntity only after both uploads report
 * success. The local file is saved before UpdateOnCloud is called, because the upload reads it
 * from the same path.
 */
using TalmeRix.AXIUI.AXIUIComponents;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using TalmeRix.Helpers;
using TalmeRix.TableDataEntity.Specific;
using TalmeRix.Views;
using CommunityToolkit.Maui.Views;
using DeviceService;
using DravaRen.Data;
using DravaRen.Helpers;
using Microsoft.Maui.Storage;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using RGPopup.Maui.Pages;
using Syncfusion.Maui.Buttons;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;

namespace TalmeRix;


public partial class TalmeRixKioskPublicModePage : ContentPage
{
    public partial class CPREvalPanel : INotifyPropertyChanged, IDisposable
    {
        public void UpdateCompleteData(CRPEvalCompleteData data, DateTime date, string? file = null)
        {
            // The chat panel entry is queued to the UI thread. This method does not wait for it,
            // so the entry can appear after the code below has already run.
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                this.ChatPELTAVIAViewPanelContent.Add("AddEvalData", "CRPEvalCompleteData", data, null, this.MDXItemCommand);
            });
            IsEvalCompleted = true;
            // The change is raised after the flag is set, so bindings read the new value.
            OnPropertyChanged(nameof(IsEvalCompleted));

            // When no panel content is attached, only the record kept in Data is updated.
            this.CPREvalPanelContent?.UpdateCompleteData(data);

            // Every value below is stored as a string. The two timestamps come from separate
            // DateTime.UtcNow calls in round-trip "O" format, so they can differ slightly.
            if (this.Data != null)
            {
            Data.Properties.Set<string>("DeviceID", Device.Id.ToString());
            Data.Properties.Set<string>("DeviceName", Device.Name);
            Data.Properties.Set<string>("Timeestamp", DateTime.UtcNow.ToString("O"));

            Data.Properties.Set<string>("PanelGuid", this.Guid);

            Data.Properties.Set<string>("Version", "P");

            Data.Properties.Set<string>("LastTimeestamp", DateTime.UtcNow.ToString("O"));

            Data.Properties.Set<string>("DataKind", "CRPEvalCompleteData");

            // The video fields are set only when a file name is passed. A null or empty name
            // leaves them unset here.
            if (string.IsNullOrEmpty(file) == false)
            {
                Data.Properties.Set<string>("EvalVideoFile", file);

                Data.Properties.Set<string>("EvalVideoRecordDate", date.ToString("O"));
            }

            Data.Properties.Set<string>("CPREvalLevel", data.CPREvalLevel.ToString());

            Data.Properties.Set<string>("CPRDeptLevel", data.CPRDeptLevel.ToString());

            Data.Properties.Set<string>("CPRDeptSucessCount", data.CPRDeptSucessCount.ToString());

            Data.Properties.Set<string>("CPRSpeedLevel", data.CPRSpeedLevel.ToString());

            Data.Properties.Set<string>("CPRSpeedSucessCount", data.CPRSpeedSucessCount.ToString());

            Data.Properties.Set<string>("CPRRelaxLevel", data.CPRRelaxLevel.ToString());

            Data.Properties.Set<string>("CPRRelaSucessCount", data.CPRRelaSucessCount.ToString());

            Data.Properties.Set<string>("CPRPostureLevel", data.CPRPostureLevel.ToString());

            Data.Properties.Set<string>("CPRPostureSucessCount", data.CPRPostureSucessCount.ToString());
            }



            // A new upper-case row key is made on each call. Data and the index entry get the same
            // key so the two can be matched. The ?. makes this a no-op when Data is null.
            string rowkey = System.Guid.NewGuid().ToString().ToUpper();

            Data?.Properties.Set<string>("RowKey", rowkey);

            var rootp = LocalStorageController.Instance.GetAXICPRDataItem();

            // The results node is looked up by name under the root item returned by the local
            // store.
            var rootpd = rootp.GetDataItemByName("CPREvalResults");

            // The node is created and saved only on first use. Later calls reuse it, and it is
            // persisted even when Data is null.
            if (rootpd == null)
            {
                rootpd = new() { Name = "CPREvalResults", Guid = System.Guid.NewGuid().ToString().ToUpper(), Properties = new Properties(), Items = new() };

                rootp.Items.Add(rootpd);

                LocalStorageController.Instance.SaveAXICPRDataItem();
            }

            if (this.Data != null)
            {
                // The file name comes from Data.Guid. The same name is used for the local save and
                // the blob upload, so the three must stay in step.
                Data.Properties.Set<string>("FileName", this.Data.Guid + ".CPR.JSON");

                // The index entry shares Data's Guid and copies most values back out of
                // Data.Properties. It must therefore be built after the stamping above, or it
                // would pick up missing or older values. The copied values are stored through
                // Set<object> because Get returns them untyped.
                var item = new DataItem() { Name = "LocalCPREvalResult", Guid = this.Data.Guid, Properties = new Properties(), Items = new() };

                item.Properties.Set<string>("EvalUserName", this.EvalUserName);

                item.Properties.Set<string>("EvalUserContact", this.EvalUserContact);

                item.Properties.Set<string>("EvalUserGuid", this.EvalUserGuid);

                item.Properties.Set<string>("EvalUserKey", this.EvalUserKey);

                item.Properties.Set<string>("EvalUserAge", this.EvalUserAge);

                item.Properties.Set<string>("EvalUserGender", this.EvalUserGender);

                item.Properties.Set<string>("MicroCode", this.MicroCode);

                item.Properties.Set<object>("DataKind", this.Data.Properties.Get("DataKind"));

                item.Properties.Set<object>("EvalVideoFile", this.Data.Properties.Get("EvalVideoFile"));

                item.Properties.Set<object>("EvalVideoRecordDate", this.Data.Properties.Get("EvalVideoRecordDate"));

                item.Properties.Set<object>("DeviceID", this.Data.Properties.Get("DeviceID"));

                item.Properties.Set<object>("DeviceName", this.Data.Properties.Get("DeviceName"));

                item.Properties.Set<object>("Timeestamp", this.Data.Properties.Get("Timeestamp"));

                item.Properties.Set<object>("LastTimeestamp", this.Data.Properties.Get("LastTimeestamp"));

                item.Properties.Set<object>("PanelGuid", this.Data.Properties.Get("PanelGuid"));

                item.Properties.Set<string>("FileName", this.Data.Guid + ".CPR.JSON");

                item.Properties.Set<object>("Version", this.Data.Properties.Get("Version"));

                item.Properties.Set<object>("CPREvalLevel", this.Data.Properties.Get("CPREvalLevel"));

                item.Properties.Set<object>("CPRDeptLevel", this.Data.Properties.Get("CPRDeptLevel"));

                item.Properties.Set<object>("CPRDeptSucessCount", this.Data.Properties.Get("CPRDeptSucessCount"));

                item.Properties.Set<object>("CPRSpeedLevel", this.Data.Properties.Get("CPRSpeedLevel"));

                item.Properties.Set<object>("CPRSpeedSucessCount", this.Data.Properties.Get("CPRSpeedSucessCount"));

                item.Properties.Set<object>("CPRRelaxLevel", this.Data.Properties.Get("CPRRelaxLevel"));

                item.Properties.Set<object>("CPRRelaSucessCount", this.Data.Properties.Get("CPRRelaSucessCount"));

                item.Properties.Set<object>("CPRPostureLevel", this.Data.Properties.Get("CPRPostureLevel"));

                item.Properties.Set<object>("CPRPostureSucessCount", this.Data.Properties.Get("CPRPostureSucessCount"));

                // The same row key as Data, so the summary entry can be tied to the saved record.
                item.Properties.Set<string>("RowKey", rowkey);


                // Newest results go first. If the insert at index 0 throws, the entry is appended
                // to the end instead.
                try
                {
                    rootpd.Items.Insert(0, item);
                }
                catch
                {
                    rootpd.Items.Add(item);
                }

               
                // The save must come before UpdateOnCloud, which uploads the file from this path.
                DataController.SaveDataItem(Path.Combine(FileSystem.AppDataDirectory, this.Data.Guid + ".CPR.JSON"), this.Data);


                AudioHelper.Instance.PlayAudio("completeeval.mp3");


                // UpdateOnCloud is async void, so this call returns at once. Upload errors never
                // reach this method; they are only traced.
                this.UpdateOnCloud(data, this.Data.Guid);



            }

            // Persists the index with the new entry. This also runs when Data is null, in which
            // case no entry was added.
            LocalStorageController.Instance.SaveAXICPRDataItem();


        }



        public bool IsEvalMode { get; set; }

        public string Mode { get; set; }

        public string EvalStatus { get; set; }

        public string Version { get; set; }


        public async void UdapteStatus(CPRDeviceStatus data)
        {

        }

        /// <summary>
        /// The work runs on a pool thread through Task.Run, and every exception is caught and
        /// traced inside it. Callers get no result and cannot await completion.
        /// </summary>
        private async void UpdateOnCloud(CRPEvalCompleteData data, string guid)
        {
            await Task.Run(async () =>
            {
                try
                {

                    // Uploads happen only with full internet access. Otherwise the method returns
                    // silently and does not retry.
                    if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
                    {
                        return;
                    }

                    // The entity is keyed by a new upper-case GUID plus the guid argument. It is
                    // kept in the CurrentAICPRDataItemEntity field, which either overload
                    // overwrites on each upload. DeviceID takes the panel's Name, and
                    // MicroCodeLink is a fresh 8-digit string from gen_Digits.
                    this.CurrentAICPRDataItemEntity = new AICPRDataItemEntity(System.Guid.NewGuid().ToString().ToUpper(), guid)
                    {
                        BlobGuid = this.Data.Guid + ".CPR.JSON",

                        RegiserationDate = DateTime.UtcNow,

                        DataKind = "CRPEvalCompleteData",

                        JsonData = JsonDataController.GetJSONStringFromData<CRPEvalCompleteData>(data),

                        DeviceID = Name,

                        MicroCode = this.MicroCode,

                        MicroCodeLink = gen_Digits(8),

                        PayStatus = "Assigned",

                        UserGuid = this.EvalUserGuid,

                        UserKey = this.EvalUserKey,

                        UserID = this.EvalUserID,

                        UserName = this.EvalUserName,

                        UserContact = this.EvalUserContact
                    };

                    // The uploads are chained. The .CPROD.JSON file is sent only if the .CPR.JSON
                    // upload returns true, and the entity is saved only if both do. A failed
                    // second upload leaves the first blob in the container with no entity
                    // recorded.
                    if (await CloudServices.AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(
                        Path.Combine(FileSystem.AppDataDirectory, this.Data.Guid + ".CPR.JSON"),
                        this.Data.Guid + ".CPR.JSON",
                        axicprdatacontainer))
                    {

                        if (await CloudServices.AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(
                       Path.Combine(FileSystem.AppDataDirectory, this.Data.Guid + ".CPROD.JSON"),
                       this.Data.Guid + ".CPROD.JSON",
                       axicprdatacontainer))
                        {
                            await CloudServices.AICPRCloudServiceManagerV2.Instance.SaveAICPRDataItemEntityAsync(CurrentAICPRDataItemEntity);
                        }

                    }

                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                }
            });
            
        }


        /// <summary>
        /// Overload for P400 results with the same steps. It differs in two ways: it returns a Task
        /// a caller can await, and it runs on the caller's context without Task.Run. The blob name
        /// stays .CPR.JSON, and only DataKind and the serialized type change.
        /// </summary>
        private async Task UpdateOnCloud(CPREvalP400CompleteData data, string guid)
        {
            try
            {

                if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
                {
                    return;
                }

                this.CurrentAICPRDataItemEntity = new AICPRDataItemEntity(System.Guid.NewGuid().ToString().ToUpper(), guid)
                {
                    BlobGuid = this.Data.Guid + ".CPR.JSON",

                    RegiserationDate = DateTime.UtcNow,

                    DataKind = "CPREvalP400CompleteData",

                    JsonData = JsonDataController.GetJSONStringFromData<CPREvalP400CompleteData>(data),

                    DeviceID = Name,

                    MicroCode = this.MicroCode,

                    MicroCodeLink = gen_Digits(8),

                    PayStatus = "Assigned",

                    UserGuid = this.EvalUserGuid,

                    UserKey = this.EvalUserKey,

                    UserID = this.EvalUserID,

                    UserName = this.EvalUserName,

                    UserContact = this.EvalUserContact
                };

                // The chained uploads work the same way as in the other overload: the entity is
                // saved only after both files report success.
                if (await CloudServices.AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(
                    Path.Combine(FileSystem.AppDataDirectory, this.Data.Guid + ".CPR.JSON"),
                    this.Data.Guid + ".CPR.JSON",
                    axicprdatacontainer))
                {

                    if (await CloudServices.AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(
                   Path.Combine(FileSystem.AppDataDirectory, this.Data.Guid + ".CPROD.JSON"),
                   this.Data.Guid + ".CPROD.JSON",
                   axicprdatacontainer))
                    {
                        await CloudServices.AICPRCloudServiceManagerV2.Instance.SaveAICPRDataItemEntityAsync(CurrentAICPRDataItemEntity);
                    }

                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Returns a string rather than a number so that leading zeros are kept. Length 0 gives "".
        /// </summary>
        public string gen_Digits(int length)
        {
            // Builds a pool of "0123456789" repeated length times, so each digit appears length
            // times. For 8 that gives 80 characters, eight of each digit. A negative length makes
            // StringBuilder.Insert throw.
            var builder = new StringBuilder().Insert(0, "0123456789", length);
            char[] chars = builder.ToString().ToCharArray();

            // Shuffles the pool by sorting on a new Guid per character, then keeps the first
            // length characters. Digits can repeat, up to length times each. For example, length 8
            // might give "40719932".
            return string.Join("", chars.OrderBy(o => System.Guid.NewGuid()).Take(length));
        }
    }
}
