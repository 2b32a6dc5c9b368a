using TalmeRix.AXIUI.AXIUIComponents.Extensions;
using TalmeRix.AXIUI.AXIUIComponents;
using TalmeRix.Devices;
using TalmeRix.Helpers;
using TalmeRix.Models;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using System.IO.Compression;
using System.Text.Json;
using TalmeRix.TableDataEntity.Specific;
using TalmeRix.TableDataEntity.Share;
using static TalmeRix.GlobalAppData;
using DravaRen.Data;
using DravaRen.Helpers;
using System.Diagnostics;
using System.Net.Http.Json;
using Microsoft.Maui.Graphics;
using SkiaSharp.Views.Maui.Controls;
using Syncfusion.Maui.ListView;
using System.Timers;
using TabView = Syncfusion.Maui.TabView.SfTabView;
using TabItem = Syncfusion.Maui.TabView.SfTabItem;
using TalmeRix.Views.Talk;
using DynamicDependency.AXIUI;
using TalmeRix.Views;
using AXIUIComponents;
using Camera.MAUI;
using YoutubeExplode;
using TalmeRix.Controls;
using Microsoft.VisualBasic;

#if ANDROID
using StaticDependency.Kiosk.AXIUI;
#endif

namespace TalmeRix;

public partial class TalmeRixKioskModePage : ContentPage
{
	public partial class CPREvalPanel : INotifyPropertyChanged, IDisposable
	{
		public async void UpdateRealtimeData(DeviceService.CPRRealTimeData data, DateTime date, string file = null)
		{
			try
			{
				if (_CPRDataParaser == null)
				{
					return;
				}
				CPRState cprstate = _CPRDataParaser.Add(data);
				CPREvalPanelContent?.UpdateRealtimeItemData(_CPRDataParaser.CurrentCPRRunState , data);
				switch (cprstate)
				{
					case CPRState.Debug:
						ChatPELTAVIAViewPanelContent.Add("DebugString :" + _CPRDataParaser.DebugString, Colors.Red);
						break;
					case CPRState.CancelEvent:
						ChatPELTAVIAViewPanelContent.Add($"CancelEvent : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회:  {_CPRDataParaser.Depth / 10d}mm, {_CPRDataParaser.DepthMax / 10d}mm. {_CPRDataParaser.DepthMin / 10d}mm  Interval: {_CPRDataParaser.CCEventInterval / 100d}s Timestamp{_CPRDataParaser.TimeStamp}s", Colors.DarkBlue);

						MDXItemCommand?.Execute(new CommandParamData { Guid = Guid, CommandParam = "CPRCancel"});
						break;
					case CPRState.CCTrainingEventReady:
						ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, $"가습압박을 {_CPRDataParaser.MAXCCRunCount}회를 진행에 주세요");
						MDXItemCommand?.Execute(new CommandParamData { Guid = Guid, CommandParam = "CCEventReady", Data = _CPRDataParaser.CurrentCPREvalListData.Last() });
						GC.Collect();
						break;
					case CPRState.CCEventReady:
						var lastevalData = _CPRDataParaser.CurrentCPREvalListData.Last();
						if (lastevalData != null)
						{
							CPREvalPanelContent?.UpdateModeChange("CCReady", _CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount);
							if (_CPRDataParaser.CycleCount <= _CPRDataParaser.MaxCycleCount)
							{
								if(_CPRDataParaser.MAXARRunCount > 0)
								{
									ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, $"가습압박을 {_CPRDataParaser.MAXCCRunCount}회를 진행에 주세요");
									MDXItemCommand?.Execute(new CommandParamData { Guid = Guid, CommandParam = "CCEventReady", Data = lastevalData });
									await AXIAPIController.SynthesisToSpeakerFromCSAsync($"가습압박을 {_CPRDataParaser.MAXCCRunCount}회를 진행에 주세요");
								}
								else
								{
									ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg", null, $"가습압박을 {_CPRDataParaser.MAXCCRunCount}회를 진행에 주세요");
									MDXItemCommand?.Execute(new CommandParamData { Guid = Guid, CommandParam = "CCEventReady", Data = lastevalData });
									await AXIAPIController.SynthesisToSpeakerFromCSAsync($"{_CPRDataParaser.CycleCount}번째 사이클로  가습압박을 진행중입니다.");
								}
							}
						}
						break;
					case CPRState.AREventReady:
						CPREvalPanelContent?.UpdateModeChange("ARReady", _CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount);
						ChatPELTAVIAViewPanelContent.Add("AddStartEvalMsg" , null ,$"인공호흡을 {_CPRDataParaser.MAXARRunCount}회를 진행에 주세요");
						MDXItemCommand?.Execute(new CommandParamData { Guid = Guid, CommandParam = "AREventReady", Data = _CPRDataParaser.CurrentCPREvalListData.Last() });
						await TextToSpeech.Default.SpeakAsync($"인공호흡을 {_CPRDataParaser.MAXARRunCount}회를 진행에 주세요").ConfigureAwait(false);
						break;
					case CPRState.CCEventCompression:
						if(_CPRDataParaser.CycleCount == 1)
						{
							if (_CPRDataParaser.CCRunCount == 1)
							{
								_starttime = DateTime.UtcNow;
								MDXItemCommand?.Execute(new CommandParamData { Guid = Guid, CommandParam = "CPREvalStart", Data = _CPRDataParaser.CurrentCPREvalListData.Last() });
								CPREvalPanelContent?.UpdateModeChange("Start", _CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount);
							}
								
						}
						else if(_CPRDataParaser.CCRunCount - 1 == 1)
						{
							var lastAREventEntityData = _CPRDataParaser.GetLastAREventDataOnCycle(_CPRDataParaser.CycleCount);
							if (lastAREventEntityData != null)
							{
								foreach (var d in lastAREventEntityData.List)
								{

								}
							}

						}

						var lastccdata = _CPRDataParaser.GetLastCCDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount);
						if (lastccdata != null)
						{
							int cycle = _CPRDataParaser.CycleCount;
							int cccount = _CPRDataParaser.CCRunCount;
							var evaldata = _CPRDataParaser.CurrentCPREvalListData.Last();
							CPREvalPanelContent?.UpdateRealtimeData("CC", cycle, cccount, lastccdata);
							Application.Current.Dispatcher.Dispatch(() =>
							{
								if (IsEvalMode && cycle == 1 && cccount == 1)
								{
									var displayPropertiesx = Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo;
									var popupx = new DriverChangedPopup() { WidthRequest = 400 };
									this.ShowPopup(popupx);

									Task.Run(async () =>
									{
										await Task.Delay(1000);

										popupx.Close();
									});
								}
							});
						}
						else
						{
							ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회", Colors.Red, true);
						}
						break;
					case CPRState.CCEventRelaxation:
						var lastccRelaxdata = _CPRDataParaser.GetLastCCDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount - 1);
						if (lastccRelaxdata != null)
						{
							int cycle = _CPRDataParaser.CycleCount;
							int cccount = _CPRDataParaser.CCRunCount;
							var evaldata = _CPRDataParaser.CurrentCPREvalListData.Last();
							if (IsEvalMode == true)
							{
								CurrentCycle = cycle;
								CurrentCurrentRunCount = cccount - 1;
								OnPropertyChanged(nameof(CurrentCycle));
								OnPropertyChanged(nameof(CurrentCurrentRunCount));
								CPREvalPanelContent?.UpdateModeChange("CCReady", CurrentCycle, CurrentCurrentRunCount);
							}
							else
							{
								CurrentCycle = cycle;
								CurrentCurrentRunCount = cccount - 1;
								OnPropertyChanged(nameof(CurrentCycle));
								OnPropertyChanged(nameof(CurrentCurrentRunCount));
								CPREvalPanelContent?.UpdateModeChange("CCReady", CurrentCycle, CurrentCurrentRunCount);
							}
							CPREvalPanelContent?.UpdateRealtimeData("CCR", cycle, cccount - 1, lastccRelaxdata);

							Application.Current.Dispatcher.Dispatch(() =>
							{
								var displayProperties = Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo;
								var popup = new RunningStepPopup() { WidthRequest = 400 };
								popup.SetMessage($"Cycle {cycle} Count {cccount - 1}");
								this.ShowPopup(popup);

								Task.Run(async () =>
								{
									await Task.Delay(800);

									popup.Close();
								});
							});
							MDXItemCommand?.Execute(new CommandParamData { Guid = Guid, CommandParam = "CCEventRelaxation", Data = evaldata });
						}
						else
						{
							ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput : Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.CCRunCount}회", Colors.Red, true);
						}
						break;
					case CPRState.AREventInH:
						if(_CPRDataParaser.IsEvaluationMode)
						{
							var lastardata = _CPRDataParaser.GetLastARDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount);
							if (lastardata != null)
							{
								CPREvalPanelContent?.UpdateRealtimeData("AR", _CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount, lastardata);
								ChatPELTAVIAViewPanelContent.Add("AddEvalData", "AREventInH", _CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount, lastardata, null, MDXItemCommand);
								MDXItemCommand?.Execute(new CommandParamData { Guid = Guid, CommandParam = "AREventInH", Data = _CPRDataParaser.CurrentCPREvalListData.Last() });
							}
							else
							{
								ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput  AREventInH: Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.ARRunCount}회", Colors.Red, true);
							}
						}
						else
						{
							var lastardata = _CPRDataParaser.LastARCPRSequenceData;
							if (lastardata != null)
							{
								CPREvalPanelContent?.UpdateRealtimeData("AR", lastardata.CycleCount, lastardata.ARRunCount, lastardata.Data);
								var arData = (lastardata.Data as CRPEvalAREventData);
								ChatPELTAVIAViewPanelContent.Add("AddEvalData", "AREventInH", lastardata.CycleCount, lastardata.ARRunCount, arData.List.Last(), null, MDXItemCommand);
								MDXItemCommand?.Execute(new CommandParamData { Guid = Guid, CommandParam = "AREventInH", Data = lastardata });
							}
							else
							{
								ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput  AREventInH: Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.ARRunCount}회", Colors.Red, true);
							}
						}
						break;
					case CPRState.AREventExH:
						if (_CPRDataParaser.IsEvaluationMode)
						{
							var lastardata = _CPRDataParaser.GetLastARDataOnCycleAndRunCount(_CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount - 1);
							var d = _CPRDataParaser.GetAREventDataOnCycle(_CPRDataParaser.CycleCount);
							if (d != null)
							{
								ChatPELTAVIAViewPanelContent.Add("AddEvalData", "AREventExH", _CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount - 1, d, null, MDXItemCommand);
								MDXItemCommand?.Execute(new CommandParamData { Guid = Guid, CommandParam = "AREventExH", Data = _CPRDataParaser.CurrentCPREvalListData.Last() });
							}
							else
							{
								ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput  AREventExH: Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.ARRunCount}회", Colors.Red, true);
							}
							CPREvalTimelineChartContent.Add(_CPRDataParaser.CurrentCPREvalListData, _CPRDataParaser.CurrentCPREvalListData.LastOrDefault());
						}
						else
						{
							var lastardata = _CPRDataParaser.LastARCPRSequenceData;
							if (lastardata != null)
							{
								var arData = (lastardata.Data as CRPEvalAREventData);
								ChatPELTAVIAViewPanelContent.Add("AddEvalData", "AREventExH", lastardata.CycleCount, lastardata.ARRunCount - 1, arData.List.Last(), null, MDXItemCommand);
								MDXItemCommand?.Execute(new CommandParamData { Guid = Guid, CommandParam = "AREventExH", Data = lastardata });
							}
							else
							{
								ChatPELTAVIAViewPanelContent.Add($"DebugString Ouput  AREventExH: Cycle {_CPRDataParaser.CycleCount} 회 /{_CPRDataParaser.ARRunCount}회", Colors.Red, true);
							}
							CPREvalPanelContent?.UpdateModeChange("ARReady", _CPRDataParaser.CycleCount, _CPRDataParaser.ARRunCount);

							CPREvalTimelineChartContent.Add(_CPRDataParaser.CurrentCPREvalListData, lastardata);
						}
						break;
					case CPRState.Complete:
						try
						{

							CPREvalTimelineChartContent.Update(_CPRDataParaser.CurrentCPREvalListData);
						}
						catch (Exception ex) { }

						StringBuilder stringBuilder = new StringBuilder();
						if (_CPRDataParaser.MAXARRunCount > 0)
						{
							stringBuilder.AppendLine($"총평가점수 {(int)Math.Ceiling(_CPRDataParaser.TotalCPRLevel)} 압박점수 {(int)Math.Ceiling(_CPRDataParaser.TotalCCLevel)} 점  인공호흡점수 {(int)Math.Ceiling(_CPRDataParaser.TotalARLevel)} 점 HOT 점수: {(int)Math.Round(_CPRDataParaser.TotalHOTLevel)} 점  CCF 점수 {(int)Math.Round(_CPRDataParaser.TotalCCFLevel)} 점 ");
						}
						else
						{
							stringBuilder.AppendLine($"총평가점수 {(int)Math.Ceiling(_CPRDataParaser.TotalCPRLevel)} 압박점수는 {Math.Ceiling(_CPRDataParaser.TotalCCCLevel)}점, 이완점수는 {Math.Ceiling(_CPRDataParaser.TotalCCRLevel)}점, 빈도점수는 {Math.Ceiling(_CPRDataParaser.TotalCCILevel)}점, 자세점수는 {Math.Ceiling(_CPRDataParaser.TotalCCPLevel)}점 ");
						}

						CPREvalPanelContent?.UpdateModeChange("Complete", _CPRDataParaser.CycleCount, _CPRDataParaser.CCRunCount);
						ChatPELTAVIAViewPanelContent.Add(stringBuilder.ToString(), Colors.Red);
						CPREvalPanelContent?.CompleteCPRData(_CPRDataParaser);
						IsEvalCompleted = true;
						OnPropertyChanged(nameof(IsEvalCompleted));
						try
						{
							await BuildDataOnStorage(date, file);
							var itemCompleteData = new DataItem
							{
								Name = "CPRDataP400",
								Guid = System.Guid.NewGuid().ToString().ToUpper(),
								Properties = new Properties(),
								Items = [.. new List<DataItem>()],
							};

							itemCompleteData.Guid = CurrentAICPRDataItemEntity.PartitionKey;
							itemCompleteData.Properties.Set("RowKey", CurrentAICPRDataItemEntity.RowKey);
							itemCompleteData.Properties.Set("DataGuid", Data.Guid);
							itemCompleteData.Properties.Set("EU", EvalUserName);
							itemCompleteData.Properties.Set("LT", Data.Properties.Get("LastTimeestamp") as string);
							itemCompleteData.Properties.Set("TS", Data.Properties.Get("Timeestamp") as string);
							itemCompleteData.Properties.Set("TCPR", _CPRDataParaser.TotalCPRLevel.ToString("0.0"));
							itemCompleteData.Properties.Set("TCC", _CPRDataParaser.TotalCCLevel.ToString("0.0"));
							itemCompleteData.Properties.Set("TCCC", _CPRDataParaser.TotalCCCLevel.ToString("0.0"));
							itemCompleteData.Properties.Set("TCCR", _CPRDataParaser.TotalCCRLevel.ToString("0.0"));
							itemCompleteData.Properties.Set("TCCI", _CPRDataParaser.TotalCCILevel.ToString("0.0"));
							itemCompleteData.Properties.Set("TCCP", _CPRDataParaser.TotalCCPLevel.ToString("0.0"));
							itemCompleteData.Properties.Set("TA", _CPRDataParaser.TotalARLevel.ToString("0.0"));
							itemCompleteData.Properties.Set("TH", _CPRDataParaser.TotalHOTLevel.ToString("0.0"));
							itemCompleteData.Properties.Set("TCCF", _CPRDataParaser.TotalCCFLevel.ToString("0.0"));
							MDXItemCommand?.Execute(new CommandParamData { Guid = Guid, CommandParam = "CPRComplete", Data = itemCompleteData });

							await AXIAPIController.SynthesisToSpeakerFromCSAsync($"평가가 완료되었습니다.  최종평가점수는 {Math.Ceiling(_CPRDataParaser.TotalCPRLevel)}점입니다.");
							if (_CPRDataParaser.MAXARRunCount > 0)
							{
								await AXIAPIController.SynthesisToSpeakerFromCSAsync($"평가가 완료되었습니다.  최종평가점수는 {Math.Ceiling(_CPRDataParaser.TotalCPRLevel)}점입니다.");
							}
							else
							{
								await AXIAPIController.SynthesisToSpeakerFromCSAsync($"압박점수는 {Math.Ceiling(_CPRDataParaser.TotalCCCLevel)}점, 이완점수는 {Math.Ceiling(_CPRDataParaser.TotalCCRLevel)}점, 빈도점수는 {Math.Ceiling(_CPRDataParaser.TotalCCILevel)}점, 자세점수는 {Math.Ceiling(_CPRDataParaser.TotalCCPLevel)}점입니다.");
							}
						}
						catch (Exception ex) { ChatPELTAVIAViewPanelContent.Add("Error: " + ex.Message, Colors.Red); }
						break;
				}

			}
			catch (Exception ex)
			{
				//调试
				ChatPELTAVIAViewPanelContent.Add("Error: "+ex.Message, Colors.Red);
			}
		}

		public void UpdateRealtimeData(string kind, object obj)
		{
            if (kind == "CRPEvalEventData")
            {
				var data = (obj as DeviceService.CRPEvalEventData);
                switch (data.CRPEvalEventDataKind)
                {
					//시작/이벤트
					case 1:
                        ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"시작 : D{data.CRPEvalEventDataKind}, 횟수: {data.CRPEvalEventDataIndex} 압박시작시간: {data.CRPEvalEventData1 * 100}ms, HOT:{data.CRPEvalEventData1 * 100}ms ", null, null);
						break;
                    //가슴압박
					case 2:
                        ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"가슴압박 : D{data.CRPEvalEventDataKind}, 횟수: {data.CRPEvalEventDataIndex} 압박깊이: {data.CRPEvalEventData1}mm, 이완높이:{data.CRPEvalEventData2}mm 압박간견:{data.CRPEvalEventData3 * 10}ms ");
                        break;
					//인공호흡시작 간격
					case 3:
						ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"인공호흡시작/간격 : D{data.CRPEvalEventDataKind}, 횟수: {data.CRPEvalEventDataIndex} 인공호흡시작: {data.CRPEvalEventData1 * 100}ms, 인공호흡사이:{data.CRPEvalEventData2 * 100}ms ");
						break;
					//인공호흡
					case 4:
                        ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"인공호흡 : D{data.CRPEvalEventDataKind}, 횟수: {data.CRPEvalEventDataIndex} 인공호흡량: {data.CRPEvalEventData1 * 10}ml, 흡기:{data.CRPEvalEventData2 * 10}ms, 호흡:{data.CRPEvalEventData3 * 100}ms ");
						break;
					//호기
					case 5:
						ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"인공호흡 : D{data.CRPEvalEventDataKind}, 횟수: {data.CRPEvalEventDataIndex} 호기: {data.CRPEvalEventData1 * 10}ms");
						break;
				}
            }
			else if (kind == "CRPEvalExtTotalCompleteData")
			{
				var data = (obj as DeviceService.CRPEvalExtTotalCompleteData);
				ChatPELTAVIAViewPanelContent.Add("AddTestData", null, $"CRPEvalExtTotalCompleteData Index = {data.CPREvalLevel}");
			}
		}

		public void UpdateRealtimeData(DeviceService.ChestCompressionEvData data)
		{
			if (data.IsCPREvalComplete)
			{

				IsEvalCompleted = data.IsCPREvalComplete;
				return;
			}
			else
			{
				if(IsEvalCompleted == true)
				{
					IsEvalCompleted = false;
					OnPropertyChanged(nameof(IsEvalCompleted));
				}
			}

			CPREvalPanelContent?.UpdateRealtimeData(data);
			if (data.CPRRunCount == 1)
			{
				Data = new DataItem
				{
					Name = "CPRData",
					Guid = System.Guid.NewGuid().ToString().ToUpper(),
					Properties = new Properties(),
					Items = [.. new List<DataItem>()],
				};

				Data.Properties.Set("DeviceID", Device.Id.ToString());
				Data.Properties.Set("DeviceName", Device.Name);
				Data.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));
				Data.Properties.Set("PanelGuid", Guid);

				var item = new DataItem
				{
					Name = "CPRDataEvent",
					Guid = System.Guid.NewGuid().ToString().ToUpper(),
					Properties = new Properties(),
					Items = [.. new List<DataItem>()],
				};

				item.Properties.Set("DataKind", "ChestCompressionEvData");
				item.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));
				item.Properties.Set("CPRRunCount", data.CPRRunCount.ToString());
				item.Properties.Set("CPREvResult", data.CPREvResult.ToString());
				item.Properties.Set("CPRInterval", data.CPRInterval.ToString());
				item.Properties.Set("CPRError", data.CPRError.ToString());
				item.Properties.Set("IsCPRRelaxInsufficent", data.IsCPRRelaxInsufficent.ToString());
				item.Properties.Set("IsCPRDeptInsufficent", data.IsCPRDeptInsufficent.ToString());
				item.Properties.Set("IsCPRDeptOverflow", data.IsCPRDeptOverflow.ToString());
				item.Properties.Set("IsCPRPosturError", data.IsCPRPosturError.ToString());
				item.Properties.Set("IsCPRIntervalError", data.IsCPRIntervalError.ToString());
				item.Properties.Set("IsCPRNoactive", data.IsCPRNoactive.ToString());
				item.Properties.Set("IsCPREvalComplete", data.IsCPREvalComplete.ToString());
				Data.Items.Add(item);
			}
            else
            {

				var item = new DataItem
				{
					Name = "CPRDataEvent",
					Guid = System.Guid.NewGuid().ToString().ToUpper(),
					Properties = new Properties(),
					Items = [.. new List<DataItem>()],
				};

				item.Properties.Set("DataKind", "ChestCompressionEvData");
				item.Properties.Set("Timeestamp", DateTime.UtcNow.ToString("O"));
				item.Properties.Set("CPRRunCount", data.CPRRunCount.ToString());
				item.Properties.Set("CPREvResult", data.CPREvResult.ToString());
				item.Properties.Set("CPRInterval", data.CPRInterval.ToString());
				item.Properties.Set("CPRError", data.CPRError.ToString());
				item.Properties.Set("IsCPRRelaxInsufficent", data.IsCPRRelaxInsufficent.ToString());
				item.Properties.Set("IsCPRDeptInsufficent", data.IsCPRDeptInsufficent.ToString());
				item.Properties.Set("IsCPRDeptOverflow", data.IsCPRDeptOverflow.ToString());
				item.Properties.Set("IsCPRPosturError", data.IsCPRPosturError.ToString());
				item.Properties.Set("IsCPRIntervalError", data.IsCPRIntervalError.ToString());
				item.Properties.Set("IsCPRNoactive", data.IsCPRNoactive.ToString());
				item.Properties.Set("IsCPREvalComplete", data.IsCPREvalComplete.ToString());
				Data?.Items.Add(item);
			}

			ChatPELTAVIAViewPanelContent.Add("AddEvalData", "ChestCompressionEvData", data, null, MDXItemCommand);

		}
	}
}
