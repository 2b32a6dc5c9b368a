/*
 * Drives CPR training and evaluation sessions on the page. The nested panel class holds one
 * manikin's device, trainee details and parser, and turns that parser's per-run data into
 * per-cycle and total scores. The page methods switch sessions on and off. They check that a
 * reserved trainee exists and that CanEvalOrTraining holds, then stop any running recording and
 * reset each panel through InitView. Next they send the Bluetooth command sequence with fixed
 * pauses between steps. They also tell the main screen the new mode, through ServiceBLEManager
 * when it is connected and through MicroPlatformPubSub otherwise.
 */
using Camera.MAUI;
using CommunityToolkit.Maui.Core;
using DeviceService;
using DravaRen;
using DravaRen.Data;
using DravaRen.Helpers;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using VelleRio.CloudService.Azure.CloudServices;
using Plugin.BLE.Abstractions.Contracts;
using Syncfusion.Maui.ListView;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using TalmeRix.TableDataEntity.Specific;
using TalmeRix.Views;

namespace TalmeRix;

public partial class TalmeRixProPage : ContentPage
{
	public partial class CPREvalPanel : INotifyPropertyChanged, IDisposable
	{
		private CPREvalParamters _parameters;

		private const string axicprdatacontainer = "axicprdatacontainer";

		public double Height { get; set; } = -1.0;


		public string EvalUserName { get; set; } = "Public";


		public CPREnvData CurrentCPREnvData { get; set; }

		public Color SelectedColor { get; set; } = Colors.White;


		public bool IsEvalStata { get; set; } = true;


		public bool IsDeviceDisconnected { get; set; } = true;


		private CPRDataParaser _CPRDataParaser = new CPRDataParaser();

		/// <summary>
		/// Set once when the panel object is created. InitView does not reset it.
		/// </summary>
		public DateTime _starttime = DateTime.UtcNow;

		public event EventHandler<CommandParamData> RealTimeDataEvent;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Creates the chat and timeline child views. CPREvalPanelContent is not created here and
		/// must be assigned before Update(IDevice) is called, because that method writes through it
		/// without a null check.
		/// </summary>
		public CPREvalPanel()
		{
			ChatPELTAVIAViewPanelContent = new ChatPELTAVIAViewPanel();
			CPREvalTimelineChartContent = new CPREvalTimelineChartViewPanel();
			_CPRDataParaser = new CPRDataParaser();
		}

		/// <summary>
		/// Drops the references to the child views and the current entity so they can be collected.
		/// The timeline view and the parser are left in place.
		/// </summary>
		public void Dispose()
		{
			ChatPELTAVIAViewPanelContent = null;
			CPREvalPanelContent = null;
			CurrentAICPRDataItemEntity = null;
			GC.Collect();
		}

		protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// A plain wrapper over _parameters. Setting it raises no PropertyChanged, so bound views
		/// only see a new value after some later notification.
		/// </summary>
		public CPREvalParamters CurrentCPREvalParamters
		{
			get
			{
				return _parameters;
			}
			set
			{
				_parameters = value;
			}
		}

		/// <summary>
		/// Marks the panel disconnected and notifies only that one property.
		/// </summary>
		public void DisconnecStates(string state)
		{
			IsDeviceDisconnected = true;
			OnPropertyChanged("IsDeviceDisconnected");
		}

		/// <summary>
		/// Raises change notifications for the display properties in one pass, because setting them
		/// directly notifies nothing. Unlike the device overload, this one also refreshes
		/// CurrentCPREnvData.
		/// </summary>
		public void Update()
		{
			OnPropertyChanged("IsDeviceDisconnected");
			OnPropertyChanged("Name");
			OnPropertyChanged("Description");
			OnPropertyChanged("Icon");
			OnPropertyChanged("EvalUserName");
			OnPropertyChanged("EvalUserContact");
			OnPropertyChanged("IsSelected");
			OnPropertyChanged("SelectedColor");
			OnPropertyChanged("CurrentCPREnvData");
		}

		/// <summary>
		/// Stores the device on the panel and on its training view, and keeps IsDeviceDisconnected
		/// equal to whether the device is null. For example, passing null marks the panel
		/// disconnected and still pushes the null to CPREvalPanelContent.
		/// </summary>
		public void Update(IDevice device)
		{
			Device = device;
			CPREvalPanelContent.Device = Device;
			if (Device != null)
			{
				IsDeviceDisconnected = false;
			}
			else
			{
				IsDeviceDisconnected = true;
			}
			OnPropertyChanged("IsDeviceDisconnected");
			OnPropertyChanged("Name");
			OnPropertyChanged("Description");
			OnPropertyChanged("Icon");
			OnPropertyChanged("EvalUserName");
			OnPropertyChanged("EvalUserContact");
			OnPropertyChanged("IsSelected");
			OnPropertyChanged("SelectedColor");
		}

		public string EvalUserContact { get; set; }

		public string EvalUserGuid { get; set; }

		public string EvalUserKey { get; set; }

		public string EvalUserID { get; set; }

		public string EvalUserAge { get; set; }

		public string EvalUserGender { get; set; }

		public bool IsEvalCompleted { get; set; }

		public bool IsSelected { get; set; }

		public string MicroCode { get; set; }

		public IDevice Device { get; set; }

		public string ActiveDeviceUUID { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		public string Icon { get; set; }

		public string Guid { get; set; }

		public ICommand MDXItemCommand { get; set; }

		public CommandParamData CurrentCommandParamData { get; set; }

		public CommandParamData CurrentCommandParamDataViewCPRResult { get; set; }

		public CommandParamData CurrentCommandParamDataReconnect { get; set; }

		public CommandParamData CurrentCommandParamDataStartEval { get; set; }

		public CommandParamData CurrentLongPressedCommandParamData { get; set; }

		public CPRTrainingPanelComponentView CPREvalPanelContent { get; set; }

		public ChatPELTAVIAViewPanel ChatPELTAVIAViewPanelContent { get; set; }

		public CPREvalTimelineChartViewPanel CPREvalTimelineChartContent { get; set; }

		public DataItem Data { get; set; }

		public DataItem LastData { get; set; }

		public AICPRDataItemEntity CurrentAICPRDataItemEntity { get; set; }

		public CPRDataParaser CurrentCPRDataParaser => _CPRDataParaser;

		/// <summary>
		/// Replaces the parser with a fresh one so that no data from the previous session remains.
		/// It carries over the cycle count and the two run limits. With no existing parser, the
		/// defaults are 2 cycles, 30 compression runs and 0 respiration runs. The method is async
		/// void, so callers cannot await it, and the UI reset may finish after the caller has moved
		/// on. Any exception is caught and ignored.
		/// </summary>
		public async void InitView()
		{
			try
			{
				int maxcyclecount = 2;
				int mccrun = 30;
				int marrun = 0;
				if (_CPRDataParaser != null)
				{
					marrun = _CPRDataParaser.MAXARRunCount;
					mccrun = _CPRDataParaser.MAXCCRunCount;
					maxcyclecount = _CPRDataParaser.MaxCycleCount;
					_CPRDataParaser.Dispose();
				}
				_CPRDataParaser = null;
				GC.Collect();
				_CPRDataParaser = new CPRDataParaser();
				_CPRDataParaser.MaxCycleCount = maxcyclecount;
				_CPRDataParaser.MAXARRunCount = marrun;
				_CPRDataParaser.MAXCCRunCount = mccrun;
				// The child views are reset on the main thread because InitView can run after an
				// await on another thread.
				await MainThread.InvokeOnMainThreadAsync(delegate
				{
					CPREvalPanelContent?.InitView();
					CPREvalTimelineChartContent?.Init();
					ChatPELTAVIAViewPanelContent?.Clear();
					OnPropertyChanged("CurrentCPREnvData");
				});
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Resets the child views on the calling thread, without replacing the parser.
		/// </summary>
		public void Start()
		{
			CPREvalPanelContent?.InitView();
			CPREvalTimelineChartContent?.Init();
		}

		public List<CycleResult> CycleResultList { get; set; }

		/// <summary>
		/// Scores the session from the parser's data. The first loop fills one CycleResult per
		/// cycle with compression levels. The second loop adds respiration levels to those same
		/// results by index. Running totals accumulate across all cycles, while the loc_ values
		/// cover one cycle and are zeroed at the end of each pass. The totals are written back to
		/// the parser.
		/// </summary>
		private void CalacCPREvalResult()
		{
			CycleResultList = new List<CycleResult>();
			double totalcompressiontime = 0.0;
			double pstlevel = 0.0;
			double intervallevelsum = 0.0;
			double depthlevelsum = 0.0;
			double relaxsum = 0.0;
			double loc_level = 0.0;
			double loc_intervallevelsum = 0.0;
			double loc_depthlevelsum = 0.0;
			double loc_relaxsum = 0.0;
			double loc_pstlevel = 0.0;
			for (int c = 1; c <= _CPRDataParaser.MaxCycleCount; c++)
			{
				double rt = 0.0;
				double ut = 0.0;
				double vt = 0.0;
				for (int i = 1; i <= _CPRDataParaser.MAXCCRunCount; i++)
				{
					CRPEvalCCEventData raw = _CPRDataParaser.GetLastCCDataOnCycleAndRunCount(c, i);
					if (raw != null)
					{
						// Raw fields are scaled before being graded: interval and depth are
						// divided by 100 and relaxation height by 10. Posture maps to 3.0 when the
						// posture flag is set and to 0.0 otherwise.
						intervallevelsum += CPRDataParaser.GetCompressionIntervalLevel(raw.CompressInterval / 100.0);
						depthlevelsum += CPRDataParaser.GetCompressionDepthLevel(raw.CompressDept / 100.0);
						relaxsum += CPRDataParaser.GetCompressionRelaxationLevel(raw.RelaxationHeight / 10.0);
						pstlevel += CPRDataParaser.GetCompressionLocationLevel(raw.IsCompressPostureStatus ? 3.0 : 0.0);
						loc_intervallevelsum += CPRDataParaser.GetCompressionIntervalLevel(raw.CompressInterval / 100.0);
						loc_depthlevelsum += CPRDataParaser.GetCompressionDepthLevel(raw.CompressDept / 100.0);
						loc_relaxsum += CPRDataParaser.GetCompressionRelaxationLevel(raw.RelaxationHeight / 10.0);
						loc_pstlevel += CPRDataParaser.GetCompressionLocationLevel(raw.IsCompressPostureStatus ? 3.0 : 0.0);
						// Cycle time runs from the first run's timestamp to the last run's. The
						// start stays 0 if the first run is absent, and the end falls back to the
						// latest run found. Example: ut = 1200 and vt = 2700 give rt = 1500.
						if (i == 1)
						{
							ut = raw.EventTimestamp;
						}
						if (i == _CPRDataParaser.MAXCCRunCount || raw.EventTimestamp > vt)
						{
							vt = raw.EventTimestamp;
						}
					}
				}
				rt = vt - ut;
				totalcompressiontime += rt;
				CPRDataParaser.GetTotalCompressionLevel(rt / 100.0);
				CycleResult result = new CycleResult();
				result.Cycle = c;
				// Per-cycle averages divide by the configured run count, not by the runs actually
				// found, so a missing run counts as zero. Example: with 30 runs and depth levels
				// summing to 24, DepthLevel is 0.8.
				result.LocationLevel = loc_pstlevel / (double)_CPRDataParaser.MAXCCRunCount;
				result.DepthLevel = loc_depthlevelsum / (double)_CPRDataParaser.MAXCCRunCount;
				result.RelaxLevel = loc_relaxsum / (double)_CPRDataParaser.MAXCCRunCount;
				result.IntervalLevel = loc_intervallevelsum / (double)_CPRDataParaser.MAXCCRunCount;
				CycleResultList.Add(result);
				loc_intervallevelsum = 0.0;
				loc_depthlevelsum = 0.0;
				loc_relaxsum = 0.0;
				loc_pstlevel = 0.0;
			}
			// Session averages divide by runs times cycles. Example: with 30 runs and 2 cycles, a
			// depth sum of 48 gives 0.8.
			intervallevelsum /= (double)(_CPRDataParaser.MAXCCRunCount * _CPRDataParaser.MaxCycleCount);
			depthlevelsum /= (double)(_CPRDataParaser.MAXCCRunCount * _CPRDataParaser.MaxCycleCount);
			relaxsum /= (double)(_CPRDataParaser.MAXCCRunCount * _CPRDataParaser.MaxCycleCount);
			pstlevel /= (double)(_CPRDataParaser.MAXCCRunCount * _CPRDataParaser.MaxCycleCount);
			// The compression score is the mean of the four averaged levels, scaled by 100.
			// Example: levels of 0.8, 0.9, 1.0 and 0.7 give 3.4 / 4 * 100 = 85.
			_CPRDataParaser.TotalCCLevel = (depthlevelsum + relaxsum + intervallevelsum + pstlevel) / 4.0 * 100.0;
			double hotTotal = 0.0;
			double aRLevel = 0.0;
			double respirationIntervalTimeLevel = 0.0;
			double aR_ihTime = 0.0;
			double aR_exTime = 0.0;
			double respirationHOTLevel = 0.0;
			double respirationPS1Level = 0.0;
			double respirationPS2Level = 0.0;
			double loc_aRLevel = 0.0;
			double loc_respirationIntervalTimeLevel = 0.0;
			double loc_aR_ihTime = 0.0;
			double loc_aR_exTime = 0.0;
			double loc_respirationHOTLevel = 0.0;
			double loc_respirationPS1Level = 0.0;
			double loc_respirationPS2Level = 0.0;
			for (int j = 1; j <= _CPRDataParaser.MaxCycleCount; j++)
			{
				CRPEvalAREventData aerawrecord = _CPRDataParaser.GetAREventDataOnCycle(j);
				if (aerawrecord != null)
				{
					hotTotal += aerawrecord.HOT;
					// Each respiration record must hold at least one list entry, because First and
					// Last throw on an empty list. The interval is the span from the first entry's
					// timestamp to the last entry's.
					respirationIntervalTimeLevel += CPRDataParaser.GetRespirationIntervalTimeLevel((aerawrecord.List.Last().EventTimestamp - aerawrecord.List.First().EventTimestamp) / 100.0);
					respirationHOTLevel += CPRDataParaser.GetRespirationHOTLevel(aerawrecord.HOT / 100.0);
					respirationPS1Level += CPRDataParaser.GetRespirationPostureChangeTime1Level(aerawrecord.PostureChangeTime1 / 100.0);
					respirationPS2Level += CPRDataParaser.GetRespirationPostureChangeTime2Level(aerawrecord.PostureChangeTime2 / 100.0);
					loc_respirationIntervalTimeLevel += CPRDataParaser.GetRespirationIntervalTimeLevel((aerawrecord.List.Last().EventTimestamp - aerawrecord.List.First().EventTimestamp) / 100.0);
					loc_respirationHOTLevel += CPRDataParaser.GetRespirationHOTLevel(aerawrecord.HOT / 100.0);
					loc_respirationPS1Level += CPRDataParaser.GetRespirationPostureChangeTime1Level(aerawrecord.PostureChangeTime1 / 100.0);
					loc_respirationPS2Level += CPRDataParaser.GetRespirationPostureChangeTime2Level(aerawrecord.PostureChangeTime2 / 100.0);
					foreach (CRPEvalARItemEventData entryret in aerawrecord.List)
					{
						aRLevel += CPRDataParaser.GetRespirationCapacityLevel(entryret.BreathingCapacity);
						aR_ihTime += CPRDataParaser.GetRespirationInHTimeLevel(entryret.BreathingInHTime / 100.0);
						aR_exTime += CPRDataParaser.GetRespirationExHTimeLevel(entryret.BreathingExHTime / 100.0);
						loc_aRLevel += CPRDataParaser.GetRespirationCapacityLevel(entryret.BreathingCapacity);
						loc_aR_ihTime += CPRDataParaser.GetRespirationInHTimeLevel(entryret.BreathingInHTime / 100.0);
						loc_aR_exTime += CPRDataParaser.GetRespirationExHTimeLevel(entryret.BreathingExHTime / 100.0);
					}
				}
				// Relies on the compression loop having added exactly one result per cycle in
				// cycle order, so index j - 1 is cycle j.
				CycleResult ret = CycleResultList[j - 1];
				// Capacity and inhale/exhale levels are summed over every entry and averaged over
				// MAXARRunCount. The time, HOT and posture levels come from one record per cycle,
				// so they are stored undivided.
				ret.BreatheCapacityLevel = loc_aRLevel / (double)_CPRDataParaser.MAXARRunCount;
				ret.RespirationTimeLevel = loc_respirationIntervalTimeLevel;
				ret.HOTLevel = loc_respirationHOTLevel;
				ret.PS1Level = loc_respirationPS1Level;
				ret.PS2Level = loc_respirationPS2Level;
				ret.RespirationExHTimeLevel = loc_aR_exTime / (double)_CPRDataParaser.MAXARRunCount;
				ret.RespirationIhHTimeLevel = loc_aR_ihTime / (double)_CPRDataParaser.MAXARRunCount;
				ret.HasAREval = true;
				loc_respirationIntervalTimeLevel = 0.0;
				loc_aR_ihTime = 0.0;
				loc_aRLevel = 0.0;
				loc_aR_exTime = 0.0;
				loc_respirationHOTLevel = 0.0;
				loc_respirationPS1Level = 0.0;
				loc_respirationPS2Level = 0.0;
			}
			aRLevel /= (double)(_CPRDataParaser.MAXARRunCount * _CPRDataParaser.MaxCycleCount);
			aR_ihTime /= (double)(_CPRDataParaser.MAXARRunCount * _CPRDataParaser.MaxCycleCount);
			aR_exTime /= (double)(_CPRDataParaser.MAXARRunCount * _CPRDataParaser.MaxCycleCount);
			_CPRDataParaser.TotalARLevel = (aRLevel + aR_ihTime + aR_exTime) / 3.0 * 100.0;
			respirationPS1Level /= (double)_CPRDataParaser.MaxCycleCount;
			respirationPS2Level /= (double)_CPRDataParaser.MaxCycleCount;
			respirationHOTLevel /= (double)_CPRDataParaser.MaxCycleCount;
			// The HOT score averages the two posture-change levels and the HOT level over the
			// cycle count, scaled by 100.
			_CPRDataParaser.TotalHOTLevel = (respirationPS1Level + respirationPS2Level + respirationHOTLevel) / 3.0 * 100.0;
			// Compression fraction is compression time over compression plus HOT time. Example:
			// 1500 compression and 500 HOT give 1500 / 2000 * 100 = 75.
			_CPRDataParaser.TotalCCFLevel = totalcompressiontime / (hotTotal + totalcompressiontime) * 100.0;
			_CPRDataParaser.TotalHOTTime = hotTotal;
			_CPRDataParaser.TotalComressionTime = totalcompressiontime;
			// The overall score is the plain mean of the compression, respiration and HOT scores.
			_CPRDataParaser.TotalCPRLevel = (_CPRDataParaser.TotalCCLevel + _CPRDataParaser.TotalARLevel + _CPRDataParaser.TotalHOTLevel) / 3.0;
		}
	}

	public class CPRData
	{
		public string Name { get; set; }

		public double Height { get; set; }
	}

	/// <summary>
	/// Lazily created single page instance, built on first access to Value.
	/// </summary>
	private static readonly Lazy<TalmeRixProPage> instanceHolder = new Lazy<TalmeRixProPage>(() => new TalmeRixProPage());

	/// <summary>
	/// Both folders sit under the local application data directory.
	/// </summary>
	private static string WorkSpace = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "contents");

	private static string WorkSpaceLC = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "listcontents");

	/// <summary>
	/// Starts self-training. The guard rejects the call with a toast and returns early when no
	/// reservation is active or CanEvalOrTraining is false.
	/// </summary>
	private async void StartTrain()
	{
		if (IsReservationEvalMode)
		{
			if (!CanEvalOrTraining)
			{
				SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.", ToastDuration.Long, 18.0);
				return;
			}
		}
		else
		{
			SystemMessageHelper.ToastMessage("예약된 피평가자 정보가 확인되지 않아 진행할수 없습니다.", ToastDuration.Long, 18.0);
			return;
		}
		busyindicator.IsVisible = true;
		StopEvalTimer();
		// An active recording is stopped before the panels are reset. Its flags and icon are
		// cleared even when no camera is detected.
		if (_isvideorecorderenable)
		{
			timerTimElpased.Stop();
			if (cameraView.NumCamerasDetected > 0 && cameraView.Camera != null)
			{
				CameraResult cres2 = await cameraView.StopRecordingAsync();
				System.Diagnostics.Trace.WriteLine("StopRecordingAsync =" + cres2.ToString() + "......");
			}
			_isplayed = true;
			_isvideorecorderenable = false;
			recordStatus.Source = "stoprecord_64.png";
		}
		// InitView is async void, so the resets run concurrently with the Bluetooth commands
		// below.
		foreach (CPREvalPanel item2 in CPREvalltems)
		{
			item2.InitView();
		}
		if (BluetoothDeviceServiceManager.Instance.IsConnected)
		{
			// A dummy command is sent first, then training control, then a status inquiry, with
			// 500 ms pauses between them.
			await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
			await Task.Delay(500);
			await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training");
			await Task.Delay(500);
			// The flag is raised before the inquiry is sent, so it is already true while that
			// request is awaited.
			_statuscommandrequest = true;
			await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
		}
		busyindicator.IsVisible = false;
		// Both conditions are read again because they may have changed during the awaited commands
		// above.
		if (!IsReservationEvalMode || !CanEvalOrTraining)
		{
			return;
		}
		// The mode command goes over ServiceBLEManager when that link is up. Otherwise the same
		// JSON is published to the current micro code.
		if (ServiceBLEManager.Instance.IsConnected)
		{
			CPRDeviceCommand data = new CPRDeviceCommand
			{
				Command = "CPRSelfTrainingMode"
			};
			ParserResult result = new ParserResult
			{
				Result = "CPRDeviceCommand",
				Data = data
			};
			await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(result));
		}
		else
		{
			CPRDeviceCommand data2 = new CPRDeviceCommand
			{
				Command = "CPRSelfTrainingMode"
			};
			ParserResult result2 = new ParserResult
			{
				Result = "CPRDeviceCommand",
				Data = data2
			};
			MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(result2));
		}
		await SetCheckCPROperationMode(CPROperationState.SelfTranining, true);
	}

	private void StartEval() => StartEval(null);

	/// <summary>
	/// Unlike StartTrain, this sends the mode command and sets the operation state first. Only
	/// after that does it reset the panels and reconfigure the manikins: every panel, or only the
	/// given one (its own StartEval button) and its manikin.
	/// </summary>
	private async void StartEval(CPREvalPanel panel)
	{
		var panels = panel != null ? new List<CPREvalPanel> { panel } : CPREvalltems.ToList();
		// This is null when no panel is given or the panel has no device, and the commands then
		// carry no device id.
		string deviceId = panel?.Device?.Id.ToString();
		if (IsReservationEvalMode)
		{
			if (CanEvalOrTraining)
			{
				if (ServiceBLEManager.Instance.IsConnected)
				{
					CPRDeviceCommand data = new CPRDeviceCommand
					{
						Command = "EvaulationMode"
					};
					ParserResult result = new ParserResult
					{
						Result = "CPRDeviceCommand",
						Data = data
					};
					await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(result));
				}
				else
				{
					CPRDeviceCommand data2 = new CPRDeviceCommand
					{
						Command = "EvaulationMode"
					};
					ParserResult result2 = new ParserResult
					{
						Result = "CPRDeviceCommand",
						Data = data2
					};
					MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(result2));
				}
				await SetCheckCPROperationMode(CPROperationState.Evaulation, true);
			}
			else
			{
				SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.", ToastDuration.Long, 18.0);
				return;
			}
		}
		else
		{
			SystemMessageHelper.ToastMessage("예약된 피평가자 정보가 확인되지 않아 진행할수 없습니다.", ToastDuration.Long, 18.0);
			return;
		}
		busyindicator.IsVisible = true;
		foreach (CPREvalPanel cPREvalltem in panels)
		{
			cPREvalltem.InitView();
		}
		if (BluetoothDeviceServiceManager.Instance.IsConnected)
		{
			await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy", null, deviceId);
			await Task.Delay(500);
			foreach (CPREvalPanel cPREvalltem2 in panels)
			{
				// The control argument depends on the panel's Version. P400 gets Realtime and L330
				// gets Eval, and any other version gets no control command. A matching panel must
				// have a Device, because its Id is read without a null check.
				switch (cPREvalltem2.Version)
				{
				case "P400":
					await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Realtime", cPREvalltem2.Device.Id.ToString());
					break;
				case "L330":
					await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", cPREvalltem2.Device.Id.ToString());
					break;
				}
			}
			await Task.Delay(500);
			_statuscommandrequest = true;
			await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status", deviceId);
		}
		// Waits an extra second so the indicator stays up while the device settles after the
		// status inquiry.
		await Task.Delay(1000);
		busyindicator.IsVisible = false;
	}

	/// <summary>
	/// Has no reservation guard. It resets every panel and the evaluation state, then sends
	/// ControlCommand without an argument if Bluetooth is connected.
	/// </summary>
	private async void Restart()
	{
		foreach (CPREvalPanel cPREvalltem in CPREvalltems)
		{
			cPREvalltem.InitView();
		}
		InitCPREval();
		if (BluetoothDeviceServiceManager.Instance.IsConnected)
		{
			await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand");
		}
	}

	/// <summary>
	/// Waits 1.5 s before stopping a recording, and only does so when a camera is detected and
	/// selected. The recording flags and icon are reset in every case. Failures are only traced.
	/// </summary>
	private async void CationVideo()
	{
		try
		{
			System.Diagnostics.Trace.WriteLine("StopRecordingAsync......");
			if (cameraView.NumCamerasDetected > 0 && cameraView.Camera != null)
			{
				await Task.Delay(1500);
				CameraResult cres2 = await cameraView.StopRecordingAsync();
				System.Diagnostics.Trace.WriteLine("StopRecordingAsync =" + cres2.ToString() + "......");
			}
			_isplayed = true;
			_isvideorecorderenable = false;
			recordStatus.Source = "stoprecord_64.png";
		}
		catch (Exception ex)
		{
			System.Diagnostics.Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
		}
	}

	/// <summary>
	/// Follows the same stop-and-reset sequence as CationVideo, including the 1.5 s wait.
	/// </summary>
	private async void TestEnd()
	{
		try
		{
			System.Diagnostics.Trace.WriteLine("StopRecordingAsync......");
			if (cameraView.NumCamerasDetected > 0 && cameraView.Camera != null)
			{
				await Task.Delay(1500);
				CameraResult cres2 = await cameraView.StopRecordingAsync();
				System.Diagnostics.Trace.WriteLine("StopRecordingAsync =" + cres2.ToString() + "......");
			}
			_isplayed = true;
			_isvideorecorderenable = false;
			recordStatus.Source = "stoprecord_64.png";
		}
		catch (Exception ex)
		{
			System.Diagnostics.Trace.WriteLine($"{GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
		}
	}

	/// <summary>
	/// Restarts video education from the first video and sets the operation mode before sending the
	/// open command.
	/// </summary>
	private async void StartVideoPlay()
	{
		_videoplayIndex = 0;
		SetVideoIndex();
		// The BLE path returns early, so only the pub/sub path goes on to send the current CPR
		// data after a 100 ms pause.
		if (ServiceBLEManager.Instance.IsConnected)
		{
			await SetCheckCPROperationMode(CPROperationState.VideoEducation, true);
			CPRDeviceCommand data3 = new CPRDeviceCommand
			{
				Command = "OpenVideoEducation"
			};
			ParserResult result3 = new ParserResult
			{
				Result = "CPRDeviceCommand",
				Data = data3
			};
			await ServiceBLEManager.Instance.SendData(JSONDataController.GetJSONStringFromData(result3));
			SystemMessageHelper.ToastMessage("메인화면에서 비디오가 플레이됩니다.", ToastDuration.Long, 18.0);
			videoMessageGrid.IsVisible = true;
			return;
		}
		await SetCheckCPROperationMode(CPROperationState.VideoEducation, true);
		CPRDeviceCommand data = new CPRDeviceCommand
		{
			Command = "OpenVideoEducation"
		};
		ParserResult result = new ParserResult
		{
			Result = "CPRDeviceCommand",
			Data = data
		};
		MicroPlatformPubSub.Instance.SendTo(BluetoothDeviceServiceManager.Instance.CurrentMicroCode, JSONDataController.GetJSONStringFromData(result));
		SystemMessageHelper.ToastMessage("메인화면에서 비디오가 플레이됩니다.", ToastDuration.Long, 18.0);
		videoMessageGrid.IsVisible = true;
		await Task.Delay(100);
		SendCurrentCPRData();
	}

	/// <summary>
	/// Ends self-training. The mode is switched off before the panels are reset, and the device is
	/// then put back into Training control with the same timed sequence StartTrain uses.
	/// </summary>
	private async void EndTrain()
	{
		if (IsReservationEvalMode)
		{
			if (CanEvalOrTraining)
			{
				await SetCheckCPROperationMode(CPROperationState.SelfTranining, false);
			}
			else
			{
				SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.", ToastDuration.Long, 18.0);
				return;
			}
		}
		else
		{
			SystemMessageHelper.ToastMessage("예약된 피평가자 정보가 확인되지 않아 진행할수 없습니다.", ToastDuration.Long, 18.0);
			return;
		}
		busyindicator.IsVisible = true;
		StopEvalTimer();
		if (_isvideorecorderenable)
		{
			timerTimElpased.Stop();
			if (cameraView.NumCamerasDetected > 0 && cameraView.Camera != null)
			{
				CameraResult cres2 = await cameraView.StopRecordingAsync();
				System.Diagnostics.Trace.WriteLine("StopRecordingAsync =" + cres2.ToString() + "......");
			}
			_isplayed = true;
			_isvideorecorderenable = false;
			recordStatus.Source = "stoprecord_64.png";
		}
		foreach (CPREvalPanel cPREvalltem in CPREvalltems)
		{
			cPREvalltem.InitView();
		}
		if (BluetoothDeviceServiceManager.Instance.IsConnected)
		{
			await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
			await Task.Delay(500);
			await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Training");
			await Task.Delay(500);
			_statuscommandrequest = true;
			await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
		}
		busyindicator.IsVisible = false;
	}

	/// <summary>
	/// Ends evaluation. The mode is switched off, the panels are reset, and then the per-version
	/// control commands are resent to each panel's device. The dummy and status commands carry no
	/// device id here.
	/// </summary>
	private async void EndEval()
	{
		if (IsReservationEvalMode)
		{
			if (CanEvalOrTraining)
			{
				await SetCheckCPROperationMode(CPROperationState.Evaulation, false);
			}
			else
			{
				SystemMessageHelper.ToastMessage("훈련이나 평가가 가능하지 않습니다.", ToastDuration.Long, 18.0);
				return;
			}
		}
		else
		{
			SystemMessageHelper.ToastMessage("예약된 피평가자 정보가 확인되지 않아 진행할수 없습니다.", ToastDuration.Long, 18.0);
			return;
		}
		busyindicator.IsVisible = true;
		foreach (CPREvalPanel cPREvalltem in CPREvalltems)
		{
			cPREvalltem.InitView();
		}
		if (BluetoothDeviceServiceManager.Instance.IsConnected)
		{
			await BluetoothDeviceServiceManager.Instance.RequestCommand("SendDummy");
			await Task.Delay(500);
			foreach (CPREvalPanel cPREvalltem2 in CPREvalltems)
			{
				switch (cPREvalltem2.Version)
				{
				case "P400":
					await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Realtime", cPREvalltem2.Device.Id.ToString());
					break;
				case "L330":
					await BluetoothDeviceServiceManager.Instance.RequestCommand("ControlCommand", "Eval", cPREvalltem2.Device.Id.ToString());
					break;
				}
			}
			await Task.Delay(500);
			_statuscommandrequest = true;
			await BluetoothDeviceServiceManager.Instance.RequestCommand("InqueryControlCommand", "Status");
		}
		busyindicator.IsVisible = false;
	}

	/// <summary>
	/// Sets the result flag and raises its change by name so the result view appears.
	/// </summary>
	private void selectevalresult()
	{
		IsCPREvalResultShow = true;
		OnPropertyChanged("IsCPREvalResultShow");
	}
}
