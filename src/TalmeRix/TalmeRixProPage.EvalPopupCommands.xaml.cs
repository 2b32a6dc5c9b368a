/*
 * Handles command events raised by the CPR evaluation popup and turns each command string into an
 * action. Most evaluation phase commands restart the elapsed-time timer and forward the command as
 * a serialized ParserResult. When ServiceBLEManager reports a connection it goes over BLE;
 * otherwise it is published through MicroPlatformPubSub to the micro code held by
 * BluetoothDeviceServiceManager. Completion walks the panels in CPREvalltems, records P400 results
 * and links the highest-scoring record to the current reservation. In reservation mode it also
 * announces a pass or fail message by text-to-speech. The other commands select, reconnect or
 * start a panel, which they look up by the Guid carried on the event.
 */
using TalmeRix.Helpers;
using TalmeRix.Controls;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using TalmeRix.ViewModels;
using TalmeRix.Services;
using DeviceService;
using DravaRen.FormControls;
using DravaRen.Helpers;
using DravaRen.Data;
using TalmeRix.Data;
using System.Threading.Tasks;
using System.Linq;
using PELTAVIADataManager.CorpusMessages;
using PELTAVIADataManager.SyncService;
using VelleRio.CloudService.Azure.CloudServices;
using TalmeRix.PELTAVIADataManager.DataEntityModel;
using PELTAVIADataManager.CloudService.Azure.CloudServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System.Net.Http.Headers;
using Windows.ApplicationModel.Contacts;
using Plugin.BLE.Abstractions;
using TalmeRix.CloudSevices;
using System.Diagnostics;

using static TalmeRix.Data.SalesNoteSchema;
using static TalmeRix.Data.SalesNoteSchema.SalesNoteEntityData;

using Syncfusion.Maui.DataSource.Extensions;
using Syncfusion.Maui.DataForm;
using Syncfusion.Maui.DataForm.Editors;
using Syncfusion.Maui.DataForm.Extensions;
using Microsoft.Maui.Dispatching;
using System.Security.Policy;
using System.Runtime.CompilerServices;

namespace TalmeRix
{
    public partial class TalmeRixProPage : ContentPage
    {
        /// <summary>
        /// CPR Evaluation 이벤트 처리 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnCPREvalCommand(object? sender, CPREvalPagePopupCommandEventArgs e)
        {
            // Any exception thrown in the switch that is not handled by an inner try reaches this
            // catch and is dropped with no action, so the async void handler does not throw back
            // to the popup.
            try
            {
                // The switch keys on the CommandParam string; a value with no matching case falls
                // to default and does nothing.
                switch (e.CommandParam)
                {
                    // CPREvalStart opens an evaluation run and forwards the command to the device
                    // or the cloud channel.
                    case "CPREvalStart":
                        // The Stop and Start pair opens each phase command (start, ready,
                        // relaxation, compression, inhale, exhale), while CPRComplete and Cancel
                        // only stop the timer.
                        this.timerTimElpased.Stop();
                        this.timerTimElpased.Start();
                        // On the BLE path the data is wrapped in CPRSequenceDataTR, which needs
                        // e.Data to be a CPRSequenceData; any other type makes the cast throw,
                        // nothing is sent and the outer catch takes the exception.
                        if (DeviceService.ServiceBLEManager.Instance.IsConnected == true)
                        {
                            var evalStartParser = new DeviceService.ParserResult()
                            {
                                Result = "CPREvalStart",
                                Data = new CPRSequenceDataTR((CPRSequenceData)e.Data)
                            };
                            // The ParserResult is serialized to JSON with its Result set to the
                            // same string as the command, so both transports carry the command
                            // name with the data.
                            string strData = JSONDataController.GetJSONStringFromData(evalStartParser);
                            await DeviceService.ServiceBLEManager.Instance.SendData(strData);
                        }
                        else
                        {
                            var evalStartParser = new DeviceService.ParserResult()
                            {
                                Result = "CPREvalStart",
                                Data = e.Data,
                            };
                            string strData = JSONDataController.GetJSONStringFromData(evalStartParser);
                            // Without a BLE link the JSON is sent through MicroPlatformPubSub to
                            // the CurrentMicroCode of BluetoothDeviceServiceManager, with e.Data
                            // in its original type rather than wrapped.
                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, strData);
                        }
                        break;
                    // AREventReady follows the same pattern as CPREvalStart: restart the timer,
                    // wrap the data for BLE, send it raw to the pubsub target.
                    case "AREventReady":
                        this.timerTimElpased.Stop();
                        this.timerTimElpased.Start();
                        if (DeviceService.ServiceBLEManager.Instance.IsConnected == true)
                        {
                            var evalReadyParser = new DeviceService.ParserResult()
                            {
                                Result = "AREventReady",
                                Data = new CPRSequenceDataTR((CPRSequenceData)e.Data)
                            };
                            string strData = JSONDataController.GetJSONStringFromData(evalReadyParser);
                            await DeviceService.ServiceBLEManager.Instance.SendData(strData);
                        }
                        else
                        {
                            var evalReadyParser = new DeviceService.ParserResult()
                            {
                                Result = "AREventReady",
                                Data = e.Data,
                            };
                            string strData = JSONDataController.GetJSONStringFromData(evalReadyParser);
                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, strData);
                        }
                        break;
                    // CCEventReady is handled the same way as AREventReady, differing only in the
                    // Result string sent.
                    case "CCEventReady":
                        this.timerTimElpased.Stop();
                        this.timerTimElpased.Start();
                        if (DeviceService.ServiceBLEManager.Instance.IsConnected == true)
                        {
                            var parser = new DeviceService.ParserResult()
                            {
                                Result = "CCEventReady",
                                Data = new CPRSequenceDataTR((CPRSequenceData)e.Data)
                            };
                            string strData = JSONDataController.GetJSONStringFromData(parser);
                            await DeviceService.ServiceBLEManager.Instance.SendData(strData);
                        }
                        else
                        {
                            var parser = new DeviceService.ParserResult()
                            {
                                Result = "CCEventReady",
                                Data = e.Data,
                            };
                            string strData = JSONDataController.GetJSONStringFromData(parser);
                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, strData);
                        }
                        break;
                    // Relaxation sends are wrapped in their own try/catch, so a cast or send
                    // failure ends this case inside it rather than at the outer handler.
                    case "CCEventRelaxation":
                        this.timerTimElpased.Stop();
                        this.timerTimElpased.Start();
                        try
                        {
                            if (DeviceService.ServiceBLEManager.Instance.IsConnected == true)
                            {
                                var parser = new DeviceService.ParserResult()
                                {
                                    Result = "CCEventRelaxation",
                                    Data = new CPRSequenceDataTR((CPRSequenceData)e.Data)
                                };
                                string strData = JSONDataController.GetJSONStringFromData(parser);
                                await DeviceService.ServiceBLEManager.Instance.SendData(strData);
                            }
                            else
                            {
                                var parser = new DeviceService.ParserResult()
                                {
                                    Result = "CCEventRelaxation",
                                    Data = e.Data,
                                };
                                string strData = JSONDataController.GetJSONStringFromData(parser);
                                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, strData);
                            }
                        }
                        catch (Exception ex)
                        { }
                        break;
                    // Compression also uses an inner try/catch so a failure is contained to this
                    // case.
                    case "CCEventCompression":
                        this.timerTimElpased.Stop();
                        this.timerTimElpased.Start();
                        try
                        {
                            if (DeviceService.ServiceBLEManager.Instance.IsConnected == true)
                            {
                                var parser = new DeviceService.ParserResult()
                                {
                                    Result = "CCEventCompression",
                                    Data = new CPRSequenceDataTR((CPRSequenceData)e.Data)
                                };
                                string strData = JSONDataController.GetJSONStringFromData(parser);
                                await DeviceService.ServiceBLEManager.Instance.SendData(strData);
                            }
                            else
                            {
                                // Unlike the other pubsub branches, this one casts e.Data to
                                // CPRSequenceData, so data of another type throws here before
                                // anything is sent and is caught by the inner catch.
                                var parser = new DeviceService.ParserResult()
                                {
                                    Result = "CCEventCompression",
                                    Data = (CPRSequenceData)e.Data,
                                };
                                string strData = JSONDataController.GetJSONStringFromData(parser);
                                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, strData);
                            }
                        }
                        catch (Exception ex)
                        { }
                        break;
                    // The inhale and exhale commands send e.Data unwrapped on both transports, so
                    // no CPRSequenceData cast is involved and any data type can be forwarded.
                    case "AREventInH":
                        this.timerTimElpased.Stop();
                        this.timerTimElpased.Start();
                        if (DeviceService.ServiceBLEManager.Instance.IsConnected == true)
                        {
                            var parser = new DeviceService.ParserResult()
                            {
                                Result = "AREventInH",
                                Data = e.Data,
                            };
                            string strData = JSONDataController.GetJSONStringFromData(parser);
                            await DeviceService.ServiceBLEManager.Instance.SendData(strData);
                        }
                        else
                        {
                            var parser = new DeviceService.ParserResult()
                            {
                                Result = "AREventInH",
                                Data = e.Data,
                            };
                            string strData = JSONDataController.GetJSONStringFromData(parser);
                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, strData);
                        }
                        break;
                    // AREventExH mirrors AREventInH, differing only in the Result string.
                    case "AREventExH":
                        this.timerTimElpased.Stop();
                        this.timerTimElpased.Start();
                        if (DeviceService.ServiceBLEManager.Instance.IsConnected == true)
                        {
                            var parser = new DeviceService.ParserResult()
                            {
                                Result = "AREventExH",
                                Data = e.Data,
                            };
                            string strData = JSONDataController.GetJSONStringFromData(parser);
                            await DeviceService.ServiceBLEManager.Instance.SendData(strData);
                        }
                        else
                        {
                            var parser = new DeviceService.ParserResult()
                            {
                                Result = "AREventExH",
                                Data = e.Data,
                            };
                            string strData = JSONDataController.GetJSONStringFromData(parser);
                            VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, strData);
                        }
                        break;
                    // CPRComplete stops the timer without restarting it, stores per-panel results,
                    // forwards the command, and in reservation mode reports pass or fail.
                    case "CPRComplete":
                        try
                        {
                            this.timerTimElpased.Stop();
                            // Each panel is handled by its Version string; only P400 panels do
                            // work here, while L330 and any other version are passed over.
                            foreach (var item in this.CPREvalltems)
                            {
                                // 평가결과 Table 저장                                
                                switch (item.Version)
                                {
                                    case "P400":
                                        // The record is added and the reservation updated only
                                        // with internet access and a current reservation entity;
                                        // without them the panel's result is still passed to
                                        // UpdateCPREvalResult below.
                                        if ((Connectivity.Current.NetworkAccess == NetworkAccess.Internet) && (this.CurrentPELTAVIACuratorReservationDataEntity != null))
                                        {
                                            _cprEvalRecordList.Add(new CPREvalRecord
                                            {
                                                TotalCPRLevel = item.CurrentCPRDataParaser.TotalCPRLevel,
                                                Entity = item.CurrentAICPRDataItemEntity,
                                                Data = item.Data,
                                            });
                                            // MaxBy takes the record with the highest
                                            // TotalCPRLevel among all records in
                                            // _cprEvalRecordList. For example, records scored 72.5
                                            // and 85.0 give the 85.0 record, and its entity's
                                            // RowKey is linked even if the current panel scored
                                            // lower.
                                            var maxValueCPREvalRecord = _cprEvalRecordList.MaxBy(t => t.TotalCPRLevel);

                                            // ContentLinkKind is set to "RowKey" together with
                                            // ContentLinkGuid, marking the linked value as the
                                            // best record entity's RowKey.
                                            this.CurrentPELTAVIACuratorReservationDataEntity.ContentLinkKind = "RowKey";
                                            this.CurrentPELTAVIACuratorReservationDataEntity.ContentLinkGuid = maxValueCPREvalRecord.Entity.RowKey;
                                            // Both link fields are set before the save, so one
                                            // awaited save stores them together on the reservation
                                            // entity.
                                            await PELTAVIACuratorServiceManagerV2.Instance.SavePELTAVIACuratorReservationDataEntityAsync(this.CurrentPELTAVIACuratorReservationDataEntity);
                                        }
                                        this.Dispatcher.Dispatch(() =>
                                        {
                                        });
                                        // Each P400 panel's Data is passed to UpdateCPREvalResult,
                                        // one await per panel in list order.
                                        await this.UpdateCPREvalResult(item.Data);
                                        break;
                                    case "L330":

                                        break;
                                    default:

                                        break;
                                }
                            }

                            // The completion command is forwarded only after the panel loop
                            // finishes, using the same transport choice as the phase commands but
                            // with e.Data unwrapped on both paths.
                            if (DeviceService.ServiceBLEManager.Instance.IsConnected == true)
                            {
                                var parser = new DeviceService.ParserResult()
                                {
                                    Result = "CPRComplete",
                                    Data = e.Data,
                                };
                                string strData = JSONDataController.GetJSONStringFromData(parser);
                                await ServiceBLEManager.Instance.SendData(strData);
                            }
                            else
                            {
                                var parser = new DeviceService.ParserResult()
                                {
                                    Result = "CPRComplete",
                                    Data = e.Data,
                                };
                                string strData = JSONDataController.GetJSONStringFromData(parser);
                                VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, strData);
                            }
                            // Reservation 일경우, 측정결과 확인합니다. 
                            if ((this.IsReservationEvalMode == true) && (this.CanCompleteEvalMode))
                            {
                                // Only the first panel in CPREvalltems is checked, because the
                                // loop body ends with break after one pass.
                                foreach (var item in this.CPREvalltems)
                                {
                                    // The completion popup is opened before the message is set, on
                                    // both the pass and the fail branch.
                                    this.completeReservationpopup.IsOpen = true;
                                    // The score is rounded up before the comparison with
                                    // EvalPracticeLevel. With a pass level of 80, a TotalCPRLevel
                                    // of 79.2 rounds to 80 and passes, while 78.9 rounds to 79 and
                                    // fails.
                                    if (CurrentCPREnvData.EvalPracticeLevel <= Math.Ceiling(item.CurrentCPRDataParaser.TotalCPRLevel))
                                    {
                                        this.EvalCompleteMsg = $"축하합니다. 총 {Math.Ceiling(item.CurrentCPRDataParaser.TotalCPRLevel)}점 합격입니다. 수료처리를 자동으로 됩니다. 수고하셨습니다. ";
                                        this.OnPropertyChanged("EvalCompleteMsg");
                                        // The spoken text is the same EvalCompleteMsg just raised
                                        // for binding; ConfigureAwait(false) lets the continuation
                                        // run off the UI thread, and only the break follows it.
                                        await TextToSpeech.Default.SpeakAsync(this.EvalCompleteMsg).ConfigureAwait(false);
                                    }
                                    else
                                    {
                                        this.EvalCompleteMsg = $"아쉽지만, 평가점수 {Math.Ceiling(item.CurrentCPRDataParaser.TotalCPRLevel)}를 획득해서, 합격점수 {this.CurrentCPREnvData.EvalPracticeLevel}이하 점수를 획득하였습니다.  다시  평가진행해주세요";
                                        // Both branches raise PropertyChanged for EvalCompleteMsg;
                                        // the string literal and nameof produce the same property
                                        // name.
                                        this.OnPropertyChanged(nameof(this.EvalCompleteMsg));
                                        await TextToSpeech.Default.SpeakAsync(this.EvalCompleteMsg).ConfigureAwait(false);
                                    }
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors during completion are logged with the page's MicroCode, full
                            // type name, message, inner message and stack trace, and do not reach
                            // the outer catch.
                            LogServiceHelper.Instance.Log(this.MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                        }
                        break;
                    // ViewCPRResultPanel shows the result of the first panel only, since the loop
                    // breaks after one UpdateCPREvalResult call; an empty list does nothing.
                    case "ViewCPRResultPanel":
                        foreach (var item in this.CPREvalltems)
                        {
                            await this.UpdateCPREvalResult(item.Data);
                            break;
                        }
                        break;
                    // Cancel stops the timer and, for each P400 panel, requests a RealtimeStop
                    // control command for that panel's device id through
                    // BluetoothDeviceServiceManager; other versions are skipped.
                    case "Cancel":
                        this.timerTimElpased.Stop();
                        foreach (var item in this.CPREvalltems)
                        {
                            switch (item.Version)
                            {
                                case "P400":
                                    // The device id is passed as a string from item.Device.Id, so
                                    // each P400 panel needs a Device set for this call.
                                    await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "RealtimeStop", item.Device.Id.ToString());
                                    this.Dispatcher.Dispatch(() =>
                                    {
                                    });
                                    break;
                                case "L330":

                                    break;
                                default:

                                    break;
                            }
                        }
                        break;
                    case "Select":
                        // GetSelectedCPREvalPanel resolves the event Guid to a panel; the as cast
                        // passes null when e.Guid is not a string.
                        var selectedCPREvalPanel = this.GetSelectedCPREvalPanel(e.Guid as string);
                        if (selectedCPREvalPanel != null)
                        {
                            // Selection is exclusive: the panel with the matching Guid gets
                            // IsSelected and an orange highlight, every other panel is reset to
                            // white, and each one calls Update to apply it.
                            foreach (var cprevalpanel in this.CPREvalltems)
                            {
                                if (selectedCPREvalPanel.Guid == cprevalpanel.Guid)
                                {
                                    cprevalpanel.IsSelected = true;
                                    cprevalpanel.SelectedColor = Color.FromRgba("#FFAB40");
                                    cprevalpanel.Update();
                                }
                                else
                                {
                                    cprevalpanel.IsSelected = false;
                                    cprevalpanel.SelectedColor = Colors.White;
                                    cprevalpanel.Update();
                                }
                            }
                            Trace.WriteLine($"CommandParamData = {selectedCPREvalPanel.Device}");
                            // Only a panel whose evaluation is completed opens
                            // CPREvalSimulatorPage modally, with that panel's Data and record
                            // entity and a fixed 781 by 1250 size.
                            if ((selectedCPREvalPanel != null) && (selectedCPREvalPanel.IsEvalCompleted))
                            {
                                await Shell.Current.Navigation.PushModalAsync(new CPREvalSimulatorPage(selectedCPREvalPanel.Data, selectedCPREvalPanel.CurrentAICPRDataItemEntity) { WidthRequest = 781, HeightRequest = 1250 });
                            }
                        }
                        break;
                    // Reconnect needs a resolved panel with a non-empty ActiveDeviceUUID; the busy
                    // indicator is shown around the connection attempts.
                    case "Reconnect":
                        var selectedCPREvalPanelReconnect = this.GetSelectedCPREvalPanel(e.Guid as string);
                        if ((selectedCPREvalPanelReconnect != null) && (string.IsNullOrEmpty(selectedCPREvalPanelReconnect.ActiveDeviceUUID) == false))
                        {
                            this.busyindicator.IsVisible = true;
                            // 연결대상 AXICPR Curator 연결확인
                            if (await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(selectedCPREvalPanelReconnect.ActiveDeviceUUID)) == null)
                            {
                                // When ConnectKnown with the stored UUID returns null, a scan
                                // filtered by the panel's Name is run, and each device found is
                                // connected in turn.
                                var deviceList = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectWithScan(new List<string>() { selectedCPREvalPanelReconnect.Name });
                                if (deviceList != null)
                                {
                                    foreach (var item in deviceList)
                                    {
                                        if (await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(item) == false)
                                        {
                                            // A device that fails to connect produces a long toast
                                            // naming that device; the loop goes on to the
                                            // remaining devices.
                                            DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + item.Name + "에  연결할수 없습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                        }
                                    }
                                }
                                else
                                {
                                    // A null scan result shows a toast naming the panel instead of
                                    // a device.
                                    DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + selectedCPREvalPanelReconnect.Name + "에  연결할수 없습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
                                }
                            }
                            // The busy indicator is hidden once the attempts end, whether they
                            // succeeded or not.
                            this.busyindicator.IsVisible = false;
                        }
                        break;
                    // StartEval dispatches its work to the page's dispatcher, so the switch
                    // returns at once and errors inside the lambda are caught by the lambda's own
                    // try/catch, not by the outer handler.
                    case "StartEval":
                        var selecteditem = this.GetSelectedCPREvalPanel(e.Guid as string);
                        if (selecteditem != null)
                        {
                            this.Dispatcher.Dispatch(async () =>
                            {
                                try
                                {
                                // When the panel's DeviceUUID connects, a MeasureStart request
                                // built by ParserRequestCommand with no data is encoded by
                                // EncodingHelper and sent over BLE.
                                if (await DeviceService.ServiceBLEManager.Instance.ConnectKnown(new Guid(selecteditem.DeviceUUID)) == true)
                                {
                                    var command = DeviceService.ParserResult.ParserRequestCommand("MeasureStart", null);
                                    await DeviceService.ServiceBLEManager.Instance.SendData(EncodingHelper.FromObject<DeviceService.ParserResult>(command));
                                }
                                else
                                {
                                    // When the connection fails, a reconnect popup is built, and
                                    // its Closed handler is attached before the popup is shown so
                                    // the outcome is read once it closes.
                                    var reconnectPage = new ReconnectCPRCuractorPopupPage();
                                    reconnectPage.Closed += (sender, e) =>
                                    {
                                        // Only a popup that closes with IsConnected true continues
                                        // to the curator check page; otherwise nothing further
                                        // happens.
                                        if (reconnectPage.IsConnected == true)
                                        {
                                            // Curator 모드 시작
                                            this.Dispatcher.Dispatch(async () =>
                                            {
                                                // The check page is created and pushed on a fresh
                                                // dispatch, so it opens after the popup's Closed
                                                // handler has returned.
                                                var rPage = new PELTAVIADocTemplete.PELTAVIAPage.CPRCuratorCheckPage();
                                                // The selected panel's record RowKey is taken as
                                                // the record to check.
                                                rPage.RowKey = selecteditem.CurrentAICPRDataItemEntity?.RowKey;
                                                // The check page is configured to show its complete
                                                // button and to check the record whose RowKey came
                                                // from the selected panel's entity.
                                                rPage.VisiabledCompleteBtn = true;
                                                // When the check page reports completion, the busy
                                                // indicator is hidden, SearchList reruns with the
                                                // current SearchText, and the completion popup
                                                // opens.
                                                rPage.EvalCompleted = (CPREvalSimulatorPage page) =>
                                                {
                                                    this.busyindicator.IsVisible = false;
                                                    this.SearchList(this.SearchText);
                                                    this.completeReservationpopup.IsOpen = true;
                                                };  // 등록완료 
                                                // The panel is marked as in reservation mode and
                                                // completed, and its start button is hidden, before
                                                // the check page is pushed.
                                                selecteditem.IsReservationEvalMode = true;
                                                selecteditem.IsEvalCompleted = true;
                                                selecteditem.StartEvalBtn.IsVisible = false;
                                                await Shell.Current.Navigation.PushModalAsync(rPage);

                                            });
                                        }
                                    };
                                    // The popup is shown from the event sender cast to Page and
                                    // anchored to the current Shell page's platform view; a sender
                                    // that is not a Page throws here and is logged by the catch
                                    // below.
                                    await ((Page)sender).ShowPopupAsync<ReconnectCPRCuractorPopupPage>(reconnectPage, Shell.Current.CurrentPage.Handler.PlatformView as View);
                                }
                                }
                                catch (Exception ex)
                                {
                                    // Failures in the dispatched start sequence are logged in the
                                    // same format as completion errors.
                                    LogServiceHelper.Instance.Log(this.MicroCode, "Error", this.GetType().FullName, ex.Message + ex.InnerException?.Message + " " + ex.StackTrace);
                                }
                            });
                        }
                        break;
                    // LongPressed only writes the panel's Device to the trace output when the Guid
                    // resolves to a panel.
                    case "LongPressed":
                        var longPressedCPREvalPanel = this.GetSelectedCPREvalPanel(e.Guid as string);
                        if (longPressedCPREvalPanel != null)
                        {
                            Trace.WriteLine($"CommandParamData = {longPressedCPREvalPanel.Device}");
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
