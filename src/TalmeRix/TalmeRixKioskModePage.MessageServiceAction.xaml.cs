using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Microsoft.Maui.Networking;

namespace TalmeRix
{
	public partial class TalmeRixKioskModePage : global::Microsoft.Maui.Controls.ContentPage
	{
		private async void EditMessageServiceAction(object pagedata)
		{
			this.busyindicator.IsVisible = true;
			try
			{
				DravaRen.Data.DataItem localAppData = DravaRen.Helpers.LocalStorageController.Instance.GetCommonDataItem();
				string curatormode = localAppData.Properties.Get("CuratorMode") as string;
				switch (curatormode)
				{
					case "PublicCurator":
						this.aicprpublicmode.IsChecked = true;
						break;
					case "ProfessionalCurator":
						this.aicprpromode.IsChecked = true;
						break;
				}
				CurrentCPREnvData.CycleCount = localAppData.Properties.Get("CycleCount") != null ? Int32.Parse(localAppData.Properties.Get("CycleCount") as string) : CurrentCPREnvData.CycleCount;
				CurrentCPREnvData.CCCount = localAppData.Properties.Get("CCCount") != null ? Int32.Parse(localAppData.Properties.Get("CCCount") as string) : CurrentCPREnvData.CCCount;
				CurrentCPREnvData.ARCount = localAppData.Properties.Get("ARCount") != null ? Int32.Parse(localAppData.Properties.Get("ARCount") as string) : CurrentCPREnvData.ARCount;
				CurrentCPREnvData.CCStandbyInterval = localAppData.Properties.Get("CCStandbyInterval") != null ? Int32.Parse(localAppData.Properties.Get("CCStandbyInterval") as string) : CurrentCPREnvData.CCStandbyInterval;
				CurrentCPREnvData.EvalPracticeLevel = localAppData.Properties.Get("EvalPracticeLevel") != null ? Int32.Parse(localAppData.Properties.Get("EvalPracticeLevel") as string) : CurrentCPREnvData.EvalPracticeLevel;
				CurrentCPREnvData.BLEModeEnable = localAppData.Properties.Get("BLEModeEnable") != null ? Boolean.Parse(localAppData.Properties.Get("BLEModeEnable") as string) : CurrentCPREnvData.BLEModeEnable;
				CurrentCPREnvData.CuratorGroupKey = localAppData.Properties.Get("CuratorGroupKey") as string;
				CurrentCPREnvData.CuratorKey = localAppData.Properties.Get("CuratorKey") as string;
				CurrentCPREnvData.Update();
				foreach (var item in CPREvalltems)
				{
					item.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
					item.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
					item.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
					item.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
				}
				await LoadContentAndConfig();

				if (!String.IsNullOrEmpty(this.MicroCode))
				{
					var PELTAVIACuratorDataEntity = await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorDataEntityByMicroCodeAsync(this.MicroCode);
					this.CurrentPELTAVIACuratorDataEntity = PELTAVIACuratorDataEntity;
					VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.Connect(this.MicroCode);
					this.AddUSerUrl = "http://www.curator-portal.example/iam?microcode=" + this.MicroCode;
					Trace.WriteLine("AddUSerUrl = " + this.AddUSerUrl);
					OnPropertyChanged("AddUSerUrl");
				}

				var sharedCode = localAppData.Properties.Get("CuratorShareMicroCode") as string;

				if (!string.IsNullOrWhiteSpace(sharedCode))
				{
					// Give everything a brief moment to initialize
					await Task.Delay(500);

					VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.Connect(sharedCode);

					this.editMessage.Text = sharedCode;
				}

				await Task.Delay(2000);

				#region CPR_CONNECTION
				var aicprLocalStorage = DravaRen.Helpers.LocalStorageController.Instance.GetAXICPRDataItem();
				DravaRen.Data.DataItem BluetoothDeviceList = aicprLocalStorage.GetDataItemByName("BluetoothDeviceList");
				if (BluetoothDeviceList == null)
				{
					BluetoothDeviceList = new DravaRen.Data.DataItem() { Name = "BluetoothDeviceList", Guid = Guid.NewGuid().ToString().ToUpper(), Properties = new DravaRen.Data.Properties(), Items = new List<DravaRen.Data.DataItem>() };
					aicprLocalStorage.Items.Add(BluetoothDeviceList);
					DravaRen.Helpers.LocalStorageController.Instance.SaveAXICPRDataItem();
				}
				//위치 권한 확인
				await CheckAndRequestLocationPermission();

				await CheckAndRequestStorageReadPermission();
				await CheckAndRequestStorageWritePermission();
				await CheckAndRequestMediaPermission();

				var isblestatus = await CheckBluetoothStatus();

				if (isblestatus)
				{
					//bluetooth is enabled
					if (!DeviceService.BluetoothDeviceServiceManager.Instance.IsOn())
					{
						await DeviceService.BluetoothDeviceServiceManager.Instance.TrySetStateAsync(true);
						await Task.Delay(1000);

						DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치에  연결을 시도합니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
						List<string> DeviceNames = new List<string>();
						foreach (DravaRen.Data.DataItem BluetoothDevice in BluetoothDeviceList.Items)
						{
							var activeUUID = BluetoothDevice.Properties.Get("LastConnectedDevice") as string;
							var lastconnectedDeviceName = BluetoothDevice.Properties.Get("LastConnectedDeviceName") as string;
							var lastconnectedDevice = BluetoothDevice.Properties.Get("LastConnectedDeviceAddress") as string;
							if (String.IsNullOrEmpty(lastconnectedDeviceName))
								break;

							DeviceNames.Add(lastconnectedDeviceName);
							var guid = System.Guid.NewGuid().ToString().ToUpper();
							var cprEvalPanel = new CPREvalPanel
							{
								ActiveDeviceUUID = activeUUID,
								Height = this.scrollView.Height,
								Name = lastconnectedDeviceName,
								Description = "연결중...",
								Icon = "internet_connection.png",
								CPREvalPanelContent = new TalmeRix.AXIUI.AXIUIComponents.SpecificComponents.CPRTrainingPanelComponentView(),
								Guid = guid,
								MDXItemCommand = this.MDXContentItemCommand,
								CurrentCommandParamData = new CommandParamData { Guid = guid, CommandParam = "Select" },
								CurrentCommandParamDataReconnect = new CommandParamData { Guid = guid, CommandParam = "Reconnect" },
								CurrentCommandParamDataStartEval = new CommandParamData { Guid = guid, CommandParam = "StartEval" },
								CurrentLongPressedCommandParamData = new CommandParamData { Guid = guid, CommandParam = "LongPressed" },
								CurrentCommandParamDataViewCPRResult = new CommandParamData { Guid = guid, CommandParam = "ViewCPRResultPanel" }
							};
							cprEvalPanel.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
							cprEvalPanel.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
							cprEvalPanel.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
							cprEvalPanel.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
							this.CPREvalltems.Add(cprEvalPanel);
							var btDevice = new BTDevice
							{
								Device = null,
								Name = lastconnectedDeviceName,
								Description = "연결중...",
								Icon = "internet_connection_x.png"
							};
							this.BTDeviceltems.Add(btDevice);
							Trace.WriteLine(lastconnectedDevice + " is added");
							break;
						}

						List<BLEDeviceInfo> connectiongAttemptDevice = new List<BLEDeviceInfo>();
						foreach (DravaRen.Data.DataItem BluetoothDevice in BluetoothDeviceList.Items)
						{
							var activeUUID = BluetoothDevice.Properties.Get("LastConnectedDevice") as string;
							var lastconnectedDeviceName = BluetoothDevice.Properties.Get("LastConnectedDeviceName") as string;

							if (String.IsNullOrEmpty(lastconnectedDeviceName))
								continue;

							var connAttemptDevice = new BLEDeviceInfo();
							connAttemptDevice.ServiceUUID = activeUUID;
							connAttemptDevice.DeviceName = lastconnectedDeviceName;
							connAttemptDevice.IsConByServiceUUID = false;
							connAttemptDevice.IsConByDeviceName = false;
							connectiongAttemptDevice.Add(connAttemptDevice);
							Trace.WriteLine(lastconnectedDeviceName + ": " + activeUUID + " is trying to connect");

							var device = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(activeUUID));
							if (device != null)
								connAttemptDevice.IsConByServiceUUID = true;
							break;
						}

						foreach (var device in connectiongAttemptDevice)
						{
							if (!device.IsConByServiceUUID)
							{
								DeviceNames.Add(device.DeviceName);
							}
						}

						if (DeviceNames.Count > 0)
						{
							DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + DeviceNames.FirstOrDefault() + "에  연결을 시도합니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
							var devices = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectWithScan(DeviceNames);
							if (devices != null)
							{
								foreach (var device in devices)
								{
									Trace.WriteLine(device.Name + " is found");
									var result = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(device);
									if (!result)
									{
										//연결할수 없습니다.
										DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + device.Name + "에  연결할수 없습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
									}
								}
								this.HasReconnectView = false;
								OnPropertyChanged("HasReconnectView");
							}
							else
							{
								this.HasReconnectView = true;
								OnPropertyChanged("HasReconnectView");
								DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + DeviceNames.FirstOrDefault() + "에  연결할수 없습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
							}
						}
					}
					else
					{
						List<string> DeviceNames = new List<string>();
						foreach (DravaRen.Data.DataItem BluetoothDevice in BluetoothDeviceList.Items)
						{
							var activeUUID = BluetoothDevice.Properties.Get("LastConnectedDevice") as string;
							var lastconnectedDeviceName = BluetoothDevice.Properties.Get("LastConnectedDeviceName") as string;
							var lastconnectedDevice = BluetoothDevice.Properties.Get("LastConnectedDeviceAddress") as string;
							if (!String.IsNullOrEmpty(lastconnectedDeviceName))
							{
								DeviceNames.Add(lastconnectedDeviceName);
								var guid = System.Guid.NewGuid().ToString().ToUpper();
								var cprEvalPanel = new CPREvalPanel
								{
									ActiveDeviceUUID = activeUUID,
									Height = this.scrollView.Height,
									Name = lastconnectedDeviceName,
									Description = "연결중...",
									Icon = "internet_connection.png",
									CPREvalPanelContent = new TalmeRix.AXIUI.AXIUIComponents.SpecificComponents.CPRTrainingPanelComponentView(),
									Guid = guid,
									MDXItemCommand = this.MDXContentItemCommand,
									CurrentCommandParamData = new CommandParamData { Guid = guid, CommandParam = "Select" },
									CurrentCommandParamDataReconnect = new CommandParamData { Guid = guid, CommandParam = "Reconnect" },
									CurrentCommandParamDataStartEval = new CommandParamData { Guid = guid, CommandParam = "StartEval" },
									CurrentLongPressedCommandParamData = new CommandParamData { Guid = guid, CommandParam = "LongPressed" },
									CurrentCommandParamDataViewCPRResult = new CommandParamData { Guid = guid, CommandParam = "ViewCPRResultPanel" }
								};
								cprEvalPanel.CurrentCPRDataParaser.MaxCycleCount = CurrentCPREnvData.CycleCount;
								cprEvalPanel.CurrentCPRDataParaser.MAXCCRunCount = CurrentCPREnvData.CCCount;
								cprEvalPanel.CurrentCPRDataParaser.MAXARRunCount = CurrentCPREnvData.ARCount;
								cprEvalPanel.CurrentCPRDataParaser.CCEventInterval = CurrentCPREnvData.CCStandbyInterval;
								this.CPREvalltems.Add(cprEvalPanel);
								var btDevice = new BTDevice
								{
									Device = null,
									Name = lastconnectedDeviceName,
									Description = "연결중...",
									Icon = "internet_connection_x.png"
								};
								this.BTDeviceltems.Add(btDevice);
								Trace.WriteLine(lastconnectedDevice + " is added");
								break;
							}
						}

						List<BLEDeviceInfo> connectiongAttemptDevice = new List<BLEDeviceInfo>();
						foreach (DravaRen.Data.DataItem BluetoothDevice in BluetoothDeviceList.Items)
						{
							var activeUUID = BluetoothDevice.Properties.Get("LastConnectedDevice") as string;
							var lastconnectedDeviceName = BluetoothDevice.Properties.Get("LastConnectedDeviceName") as string;

							if (String.IsNullOrEmpty(lastconnectedDeviceName))
								continue;

							var connAttemptDevice = new BLEDeviceInfo();
							connAttemptDevice.ServiceUUID = activeUUID;
							connAttemptDevice.DeviceName = lastconnectedDeviceName;
							connAttemptDevice.IsConByServiceUUID = false;
							connAttemptDevice.IsConByDeviceName = false;
							connectiongAttemptDevice.Add(connAttemptDevice);
							Trace.WriteLine(lastconnectedDeviceName + ": " + activeUUID + " is trying to connect");

							var device = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(new Guid(activeUUID));
							if (device != null)
								connAttemptDevice.IsConByServiceUUID = true;
						}

						foreach (var device in connectiongAttemptDevice)
						{
							if (!device.IsConByServiceUUID)
							{
								DeviceNames.Add(device.DeviceName);
							}
						}

						if (DeviceNames.Count > 0)
						{
							DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + DeviceNames.FirstOrDefault() + "에  연결을 시도합니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
							var devices = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectWithScan(DeviceNames);
							if (devices != null)
							{
								foreach (var device in devices)
								{
									Trace.WriteLine(device.Name + " is found");
									var result = await DeviceService.BluetoothDeviceServiceManager.Instance.ConnectKnown(device);
									if (!result)
									{
										//연결할수 없습니다.
										DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + device.Name + "에  연결할수 없습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
									}
								}
								this.HasReconnectView = false;
								OnPropertyChanged("HasReconnectView");
							}
							else
							{
								this.HasReconnectView = true;
								OnPropertyChanged("HasReconnectView");
								DravaRen.Helpers.SystemMessageHelper.ToastMessage("CPR 장치" + DeviceNames.FirstOrDefault() + "에  연결할수 없습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
							}
						}
					}
				}
				else
				{
					await this.RequestBluetoothAccess();
				}

				#endregion CPR_CONNECTION

				this.busyindicator.IsVisible = false;
			}
			catch (Exception exp)
			{
				Trace.WriteLine(exp.Message + exp.InnerException?.Message + " " + exp.StackTrace);
				this.busyindicator.IsVisible = false;
			}

			if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
			{
				this.InternetConnectionIocon = "internet_connection.png";
			}
			else
			{
				this.InternetConnectionIocon = "internet_connection_x.png";
			}
			OnPropertyChanged("InternetConnectionIocon");

			this.busyindicator.IsVisible = false;
			await SetCheckCPROperationMode(CPROperationState.StandBy, true);
		}
	}
}
