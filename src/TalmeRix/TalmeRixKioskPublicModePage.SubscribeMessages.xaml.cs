using System.Diagnostics;
using System.Text.Json;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Maui.Core.Primitives;
using TalmeRix.Helpers;
using DravaRen.Helpers;
using DravaRen.Data;
using VelleRio.CloudService.Azure;
using VelleRio.CloudService.Azure.CloudServices;
using DeviceService;
using VelleRio.CloudService.Azure.TableDataEntity;
using CommunityToolkit.Maui.Core.Platform;
using Microsoft.Maui.Media;
using Microsoft.Maui.Layouts;
using static System.Net.Mime.MediaTypeNames;
using Newtonsoft.Json;
using System.Threading.Channels;
using Microsoft.Maui.Platform;
using static Azure.Core.HttpHeader;
using Azure;
using Azure.Data.Tables;
using Microsoft.Maui.ApplicationModel;
using TalmeRix.Views;
using TalmeRix.AXIUI.AXIUIComponents;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Storage;
using VelleRio;
#if WINDOWS
#endif
#if ANDROID
using Android.Media;
using Android.Content;
using Android.OS;
#elif MACCATALYST
using AVFoundation;
using Foundation;
using UIKit;
#endif

namespace TalmeRix;

public partial class TalmeRixKioskPublicModePage : ContentPage
{
    private async void OnPELTAVIASubscribeMessage(object sender, DeviceEventArgs e)
    {
        ParserResult parserresult = (ParserResult)e.Param;

        System.Diagnostics.Trace.WriteLine(parserresult.Result ?? "");

        switch (parserresult.Result ?? "")
        {
            case "CPREvalUserMssageParam":
                {

                    var data = parserresult.Data as CPREvalUserMssageParam;

                    System.Diagnostics.Trace.WriteLine(parserresult.Result + " " + data.Command);

                    if (data.Command == "AddUser")
                    {
                        var user = EvalUserltems.Where(s => s.Guid == data.Guid);
                        if (user.Any())
                        {
                            var EvalUserCode = user.FirstOrDefault();
                            var findindex = EvalUserltems.IndexOf(EvalUserCode);
                            EvalUserltems[findindex] = new EvalUserViewModel()
                            {
                                Guid = data.Guid,
                                EvalUserNameValue = data.EvalUserNameValue
                            };


                            foreach (var pnl in CPREvalltems)
                            {
                                pnl.EvalUserName = data.EvalUserNameValue;
                                pnl.EvalUserGuid = data.Guid;
                                pnl.EvalUserKey = data.EvalUserCodeValue;
                                pnl.EvalUserGender = data.Gnder.ToString();
                                pnl.Update();
                                await AXIAPIController.SynthesisToSpeakerFromCSAsync(pnl.EvalUserName + "님을  등록하였습니다. ");
                            }
                        }
                        else
                        {
                            EvalUserltems.Add(new EvalUserViewModel()
                            {
                                Guid = data.Guid,
                                EvalUserNameValue = data.EvalUserNameValue
                            }); ;
                            foreach (var pnl in CPREvalltems)
                            {
                                pnl.EvalUserName = data.EvalUserNameValue;
                                pnl.EvalUserGuid = data.Guid;
                                pnl.EvalUserKey = data.EvalUserCodeValue;
                                pnl.EvalUserContact = data.MPValue;
                                pnl.EvalUserGender = data.Gnder.ToString();
                                pnl.Update();
                                await AXIAPIController.SynthesisToSpeakerFromCSAsync(pnl.EvalUserName + "님을  등록하였습니다. ");
                            }
                        }

                        if (EvalUserltems?.Count > 0)
                        {
                            HasCPREvalUser = true;
                        }
                        else
                        {
                            HasCPREvalUser = false;
                        }

                        OnPropertyChanged("HasCPREvalUser");

                        kindMethodTab.SelectedIndex = 1;



                    }

                }
                break;

            case "DataItem":
                {
                    var dataitem = parserresult.Data as DataItem;
                    if (dataitem.Name == "Command")
                    {
                        var Param = dataitem.Properties.Get("CommandParam") as string;
                        if (Param == "ReqeustCPRDeviceList")
                        {
                            var data = new DravaRen.Data.DataItem()
                            {
                                Guid = Guid.NewGuid().ToString().ToUpper(),
                                Name = "Command",
                                Properties = new DravaRen.Data.Properties(),
                                Items = new System.Collections.Generic.List<DravaRen.Data.DataItem>()
                            };

                            data.Properties.Set("CommandParam", "CPRDeviceList");

                            foreach (var pnl in CPREvalltems)
                            {
                                var item = new DravaRen.Data.DataItem()
                                {
                                    Guid = Guid.NewGuid().ToString().ToUpper(),
                                    Name = "DeciceItem",
                                    Properties = new DravaRen.Data.Properties(),
                                    Items = new System.Collections.Generic.List<DravaRen.Data.DataItem>()
                                };

                                item.Properties.Set("DeviceID", pnl.Device.Id.ToString());
                                item.Properties.Set("DeviceName", pnl.Device.Name);
                                item.Properties.Set("EvalUserName", pnl.EvalUserName);
                                data.Items.Add(item);

                            }

                            ParserResult parsedata = new ParserResult();
                            parsedata.Result = "DataItem";
                            parsedata.Data = data;

                            await Task.Run(async () =>
                            {
                                await Task.Delay(100);
                                MicroPlatformPubSub.Instance.SendTo(
                                    BluetoothDeviceServiceManager.Instance.CurrentMicroCode,
                                    JSONDataController.GetJSONStringFromData(parsedata));
                            });

                        }


                    }



                }
                break;

            case "UserReservationRequest":
                {
                    var dataItem = parserresult.Data as DravaRen.Data.DataItem;

                    try
                    {
                        bool isMaster = dataItem.Properties.Get("IsMasterMessage") != null ? bool.Parse(dataItem.Properties.Get("IsMasterMessage") as string) : false;
                        if (isMaster) break;

                        sysTimerElpased.Stop();
                        sysTimerElpased.Start();

                        if (!ServiceBLEManager.Instance.IsConnected)
                        {
                            BluetoothDeviceServiceManager.Instance.DiscoveryDisable = true;
                            await ServiceBLEManager.Instance.StartScanningAndConnect();
                            BluetoothDeviceServiceManager.Instance.DiscoveryDisable = false;
                        }

                        if (!string.IsNullOrEmpty(dataItem.Guid))
                        {
                            var RomotereservertioDataInfolist = await PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorReservationDataEntityByRowkeyAsync(dataItem.Guid);
                            if (RomotereservertioDataInfolist != null)
                            {
                                switch (RomotereservertioDataInfolist.ReservationStatus)
                                {
                                    case "Reserved":
                                        {
                                            editUserName.Text = dataItem.Properties.Get("RsvCode") as string;
                                            CurrentPELTAVIACuratorReservationDataEntity = RomotereservertioDataInfolist;
                                            var evallist = EvalUserltems.Where(s => s.Guid == dataItem.Guid);
                                            if (evallist.Any())
                                            {
                                                var EvalUserCode = evallist.FirstOrDefault();
                                                var findindex = EvalUserltems.IndexOf(EvalUserCode);
                                                EvalUserltems[findindex] = new EvalUserViewModel()
                                                {
                                                    Guid = dataItem.Guid,
                                                    EvalUserNameValue = RomotereservertioDataInfolist.Name
                                                };

                                                var evalUserName = string.IsNullOrEmpty(RomotereservertioDataInfolist.Name) ? "평가참여자" : RomotereservertioDataInfolist.Name;

                                                foreach (var pnl in CPREvalltems)
                                                {
                                                    pnl.EvalUserName = evalUserName;
                                                    pnl.EvalUserGuid = RomotereservertioDataInfolist.RowKey;
                                                    pnl.EvalUserKey = RomotereservertioDataInfolist.ReservationCode;
                                                    pnl.EvalUserID = RomotereservertioDataInfolist.ID;
                                                    pnl.Update();
                                                    await Microsoft.Maui.Media.TextToSpeech.Default.SpeakAsync(pnl.EvalUserName + "님을  등록하였습니다. ");
                                                }
                                            }
                                            else
                                            {
                                                EvalUserltems.Add(new EvalUserViewModel()
                                                {
                                                    Guid = dataItem.Guid,
                                                    EvalUserNameValue = RomotereservertioDataInfolist.Name
                                                });

                                                var findevlaUserName = string.IsNullOrEmpty(RomotereservertioDataInfolist.Name) ? "평가참여자" : RomotereservertioDataInfolist.Name;

                                                foreach (var pnl in CPREvalltems)
                                                {
                                                    pnl.EvalUserName = findevlaUserName;
                                                    pnl.EvalUserGuid = RomotereservertioDataInfolist.RowKey;
                                                    pnl.EvalUserKey = RomotereservertioDataInfolist.ReservationCode;
                                                    pnl.EvalUserID = RomotereservertioDataInfolist.ID;
                                                    pnl.Update();
                                                    await Microsoft.Maui.Media.TextToSpeech.Default.SpeakAsync(pnl.EvalUserName + "님을 등록하였습니다. ");
                                                }
                                            }

                                            if (EvalUserltems?.Count > 0)
                                            {
                                                HasCPREvalUser = true;
                                            }
                                            else
                                            {
                                                HasCPREvalUser = false;
                                            }

                                            OnPropertyChanged("HasCPREvalUser");

                                            UserName = string.IsNullOrEmpty(RomotereservertioDataInfolist.Name) ? "평가참여자" : RomotereservertioDataInfolist.Name;

                                            EvalUserInfo = $"{RomotereservertioDataInfolist.ReservationStartDate.ToLocalTime().Date.ToString("MMMM d, dddd, yyyy")}에 {RomotereservertioDataInfolist.ReservationStartDate.ToLocalTime().ToString("tt h:mm:ss")} - {RomotereservertioDataInfolist.ReservationEndDate.ToLocalTime().ToString("tt h:mm:ss")} 시간에 평가가 예약되었습니다.";
                                            _videoEducationModeComplete = false;

                                            OnPropertyChanged("EvalUserInfo");
                                            OnPropertyChanged("UserName");

                                            SystemMessageHelper.ToastMessage($"{this.UserName}님의 확인의 예약이 확인되었습니다.");

                                            InitReservationTimer(RomotereservertioDataInfolist.ReservationStartDate, RomotereservertioDataInfolist.ReservationEndDate);
                                            this.Dispatcher.Dispatch(InformationSync);
                                        }
                                        break;
                                    case "Complete":
                                        {
                                            SystemMessageHelper.ToastMessage($"평가가 완료된 예약입니다.");
                                        }
                                        break;
                                }




                            }
                            else
                            {
                                SystemMessageHelper.ToastMessage("예약정보가 확인되지 않습니다. 예약번호를 다시 확인하세요!");
                            }
                        }
                    }
                    catch
                    {
                    }

                }
                break;

            case "CPRRealTimeData":
                break;

            case "CPRDeviceCommand":
                {
                    var data = parserresult.Data as CPRDeviceCommand;

                    if (data.Command == "WakeUp")
                    {
                        await this.SetCheckCPROperationMode(CPROperationState.ReservationRegisteration);
                    }

                    break;
                }

            case "ChestCompressionEvData":
                break;

            case "CRPAckData":
                {
                    var data = parserresult.Data as DeviceService.CRPAckData;

                    bool IsAck = data.IsAck;

                    _hasAck = true;

                }
                break;

            case "CRPEvalCompleteData":
                {

                    break;
                }

        }
    }
}
