/*
 * Reacts to each parsed device message for the main page: the ParserResult.Result string picks a
 * branch, and that branch casts Data with as to the payload type it expects. Live CPR events feed
 * the shared _cprseqlist, the timeline chart and the chat panel. That flow is gated by
 * _isEvalStarted, which CPRDeviceStatus messages set and clear. During a guided instruction,
 * relaxation events are also scored into _currentInstructionResult. Reservation lookups and
 * CPRDeviceCommand commands move the page between operation states and reset a common set of
 * fields. _videoeducationcomplete, set by the skip and self-training commands, decides whether a
 * later status message may switch a reserved session into evaluation or training. CPRComplete
 * builds the result view from either downloaded cloud data or the locally gathered list.
 */
using TalmeRix;
using TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;
using TalmeRix.CloudServices;
using TalmeRix.Helpers;
using DravaRen.Helpers;
using TalmeRix.TableDataEntity;
using TalmeRix.TableDataEntity.Specific;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using DeviceService;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;
using VelleRio.CloudService;
using VelleRio.CloudService.Azure;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;
using Plugin.BLE;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using static TalmeRix.AXIUI.AXIUIComponents.SpecificComponents.CPRTrainingPanelComponentView;
using static TalmeRix.CloudServices.AICPRCloudServiceManagerV2;

namespace TalmeRix;

public partial class TalmeRixMainPage : ContentPage
{
	/// <summary>
	/// Async void, so the raiser gets control back at the first await. A later message can be
	/// handled while an earlier branch is still awaiting network, speech or delays, and both then
	/// touch the same fields.
	/// </summary>
	private async void _Instance_CRPDataIncomingMessageProtocal(object? sender, ParserResult? message)
	{
		// Declared before the switch because both the UserReservationRequest and CPRComplete
		// blocks assign it. Each assigns it before reading, so nothing carries over between
		// messages.
		DravaRen.Data.DataItem data;

		var received = message;

		System.Diagnostics.Trace.WriteLine("DeviceMessage = "+ received.Result);

		// Result is the message key. Keys written as nameof(...) equal the payload class name, so
		// renaming one of those classes changes the key this switch expects; the literal keys do
		// not follow renames.
		switch (received.Result)
		{
			case nameof(CPREvalUserMssageParam):
				{
					DeviceService.CPREvalUserMssageParam para = received.Data as DeviceService.CPREvalUserMssageParam;

					System.Diagnostics.Trace.WriteLine(received.Result +" " +para.Command);

					// Only the AddUser command changes the shown user; any other command returns
					// before the properties are touched.
					if (para.Command != "AddUser")
						return;

					this.UserName = para.EvalUserNameValue;

					this.EvalUserInfo = para.EvalUserCodeValue;

					// Both properties are notified by hand after both are set, so bound views
					// refresh with a matching name and code.
					this.OnPropertyChanged(nameof(UserName));
					this.OnPropertyChanged(nameof(EvalUserInfo));
					break;
				}

			case "ChestCompressionEvData":
				{
					var evdata = received.Data as DeviceService.ChestCompressionEvData;

					// Panels are matched on Guid equal to the device ID. Where is lazy, so Any and
					// First each scan CPREvalltems again.
					var rpanelF = this.CPREvalltems.Where(s => s.Guid == evdata.DeviceID);

					// The first message from an unknown device only creates its panel, shows the
					// grid and returns. That message's data is not passed to UpdateRealtimeData,
					// so a device's values appear from its second message on.
					if (!rpanelF.Any())
					{
						var newrpanel = new TalmeRixMainPage.CPREvalPanel { Guid = evdata.DeviceID, Icon = "internet_connection.png", CPREvalPanelContent = new CPRTrainingPanelComponentView() };

						this.CPREvalltems.Add(newrpanel);

						if (this.cprEvaulationGrid.IsVisible == false)
							this.cprEvaulationGrid.IsVisible = true;

						return;
					}
					else
					{
						rpanelF.First().UpdateRealtimeData(evdata);
					}

					// Re-checked on updates too, so an update for an existing panel also brings
					// the grid into view.
					if (this.cprEvaulationGrid.IsVisible == false)
						this.cprEvaulationGrid.IsVisible = true;

					break;
				}

			case "CCEventRelaxation":

				// Everything in this branch sits in a try whose catch discards the exception. A
				// payload that fails a cast or lookup ends handling of this one message with no
				// notice or log.
				try
				{
					var compevd = received.Data as CPRSequenceData;

					if (this._cprseqlist == null)
						this._cprseqlist = new List<CPRSequenceData>();

					// The event is appended before the chart is told about it, because the chart
					// receives the whole list together with the new item. CCEventCompression
					// messages are not appended, so for compressions the list grows by one entry
					// per relaxation event.
					this._cprseqlist.Add(compevd);

					this.cprEvalTimelineChartViewPanel.Add(_cprseqlist, compevd);

					// Outside an evaluation, the chat panel gets two entries built from this one
					// payload, labelled compression and relaxation. While one of the four guided
					// instruction states is active, the chat entries are skipped.
					if (!_isEvalStarted)
					{
						switch (this._CurrentCPRInstructionState)
						{
							case CPRInstructionState.CompressInstruction:
							case CPRInstructionState.RelaxInstruction:
							case CPRInstructionState.IntervalInstruction:
							case CPRInstructionState.PostureInstruction:
								break;

							default:
								this.chatPELTAVIAViewPanel.Add("AddEvalData", "CCEventCompression", compevd.CycleCount, compevd.CCRunCount, compevd.Data, null, this.MDXContentItemCommand);
								this.chatPELTAVIAViewPanel.Add("AddEvalData", "CCEventRelaxation", compevd.CycleCount, compevd.CCRunCount, compevd.Data, null, this.MDXContentItemCommand);
								break;
						}
					}

					// The counters are stored on every event but only notified in eval mode.
					// Outside it, bound displays keep their last shown values until another
					// notification for these properties.
					this.CurrentCycle = compevd.CycleCount;
					this.CurrentCurrentRunCount = compevd.CCRunCount;

					if (this.IsEvalMode)
					{
						this.OnPropertyChanged(nameof(CurrentCurrentRunCount));
						this.OnPropertyChanged(nameof(CurrentCycle));
					}

					// Scores this event against the instruction in progress, adding 1 to Count for
					// each scored event. Every listed state except StandBy ends by sending a
					// CancelOperation SystemeMessage through WeakReferenceMessenger; states not
					// listed neither score nor send.
					switch (this._CurrentCPRInstructionState)
					{
						case CPRInstructionState.IntervalInstruction:

							var eivddata = compevd.Data as CRPEvalCCEventData;

							// The as cast gives null for other payload types; then nothing is
							// scored, but CancelOperation is still sent.
							if (eivddata != null)
							{
								this._currentInstructionResult.Count += 1;

								this._currentInstructionResult.PervValue = 0.5;

								// CompressInterval is divided by 100.0 before grading: a raw 60
								// becomes 0.6. The returned level is multiplied by 100 before
								// being added, so a returned 1 adds 100 to Level. Interval and
								// posture scoring both set PervValue to 0.5; the compress and
								// relax branch leaves it unchanged.
								var ci = (eivddata.CompressInterval / 100.0);

								this._currentInstructionResult.Level += CPRDataParaser.GetCompressionIntervalLevel(ci) * 100;

								this._currentInstructionResult.CurrrentTime = DateTime.Now;
							}

							WeakReferenceMessenger.Default.Send(
										  new SystemeMessage("CancelOperation"));

							break;

						case CPRInstructionState.PostureInstruction:

							var posture = compevd.Data as CRPEvalCCEventData;

							if (posture != null)
							{
								this._currentInstructionResult.Count += 1;

								this._currentInstructionResult.PervValue = 0.5;

								var cd = (posture.CompressDept / 100.0);

								var issl = posture.IsCompressPostureStatus;

								// Posture is graded from this depth level plus a second argument:
								// 0 when IsCompressPostureStatus is true, 3 when it is false.
								var cdl = CPRDataParaser.GetCompressionDepthLevel(cd);

								this._currentInstructionResult.Level += CPRDataParaser.GetCompressionLocationLevel(cdl, (issl ? 0 : 3)) * 100;

								this._currentInstructionResult.CurrrentTime = DateTime.Now;
							}

							WeakReferenceMessenger.Default.Send(
											new SystemeMessage("CancelOperation"));

							break;

						case CPRInstructionState.CompressInstruction:
						case CPRInstructionState.RelaxInstruction:

							var ccdivddata = compevd.Data as CRPEvalCCEventData;

							if (ccdivddata != null)
							{
								this._currentInstructionResult.Count += 1;

								// Depth uses the same /100.0 scaling as the interval, so a raw 50
								// gives 0.5; its level goes to Level.
								var cd = (ccdivddata.CompressDept / 100.0);

								this._currentInstructionResult.Level += CPRDataParaser.GetCompressionDepthLevel(cd) * 100;

								// RelaxationHeight is scaled by 10.0, not 100.0, so a raw 25
								// becomes 2.5. Its level is graded against the depth level just
								// computed and summed into LevelSecond, separate from the depth
								// total in Level.
								var rh = (ccdivddata.RelaxationHeight / 10.0);

								this._currentInstructionResult.LevelSecond += CPRDataParaser.GetCompressionRelaxationLevel(CPRDataParaser.GetCompressionDepthLevel(cd), rh) * 100;

								this._currentInstructionResult.CurrrentTime = DateTime.Now;
							}

							WeakReferenceMessenger.Default.Send(
										  new SystemeMessage("CancelOperation"));

							break;

						// These states score nothing but still send CancelOperation; StandBy
						// neither scores nor sends.
						case CPRInstructionState.CompleteInstruction:
						case CPRInstructionState.DoComplexPraticsInstruction:
							WeakReferenceMessenger.Default.Send(
										   new SystemeMessage("CancelOperation"));
							break;
						case CPRInstructionState.StandBy:
							break;
					}
				}
				catch (Exception ex)
				{

				}

				break;

			case "CurrentCPREnvData":
				{
					var curenv = received.Data as CPREnvData;

					// A payload that is not CPREnvData is ignored and the previous environment
					// stays. The stored value supplies the counts in the CCEventReady and ARReady
					// chat messages and the EvalPracticeLevel threshold for the CPRComplete
					// colours.
					if (curenv == null)
						break;

					this.CurrentCPREnvData = curenv;

					this.CurrentCPREnvData?.Update();

					this.OnPropertyChanged(nameof(CurrentCPREnvData));

					break;
				}

			case "AREventInH":
				{
					var aread = received.Data as CPRSequenceData;

					if (this._cprseqlist == null)
						this._cprseqlist = new List<CPRSequenceData>();

					// Inhale events are not appended to _cprseqlist or charted. The chat panel
					// shows only the last item of the event's List, or null when Data is not
					// CRPEvalAREventData.
					var aceddata = aread.Data as CRPEvalAREventData;

					if (!this._isEvalStarted)
						this.chatPELTAVIAViewPanel.Add("AddEvalData", "AREventInH", aread.CycleCount, aread.ARRunCount, aceddata != null ? aceddata.List.Last() : null, null, this.MDXContentItemCommand);

					break;
				}

			case "AREventExH":
				{
					var areevd = received.Data as CPRSequenceData;

					if (this._cprseqlist == null)
						this._cprseqlist = new List<CPRSequenceData>();

					// Exhale events are appended even during an evaluation, so the list keeps
					// growing. The chart and chat updates below are skipped while _isEvalStarted
					// is true, unlike relaxation events, which reach the chart either way.
					this._cprseqlist.Add(areevd);

					if (this._isEvalStarted)
						break;

					this.cprEvalTimelineChartViewPanel.Add(_cprseqlist, areevd);

					var arevddata = areevd.Data as CRPEvalAREventData;

					this.chatPELTAVIAViewPanel.Add("AddEvalData", "AREventExH", areevd.CycleCount, areevd.ARRunCount, arevddata != null ? arevddata.List.Last() : null, null, this.MDXContentItemCommand);

					break;
				}

			case nameof(DeviceService.UserReservationRequest):
				{
					data = received.Data as DravaRen.Data.DataItem;

					try
					{
						if (!string.IsNullOrEmpty(data.Guid))
						{
							// IsSlaveMessage is read as a string. Absent means false and the
							// lookup proceeds, and "True" or "true" skips the whole branch. A
							// value bool.Parse rejects throws into the catch below, which shows an
							// alert.
							if (!(data.Properties.Get("IsSlaveMessage") == null ? false : bool.Parse( data.Properties.Get("IsSlaveMessage") as string)))
							{
								// The message Guid is used as the row key of the reservation. A
								// null result goes to the else branch, which clears the current
								// reservation and announces that the code could not be confirmed.
								var result = await VelleRio.CloudService.Azure.CloudServices.PELTAVIACuratorServiceManagerV2.Instance.GetPELTAVIACuratorReservationDataEntityByRowkeyAsync(data.Guid);

								if (result != null)
								{
									// Only Reserved, Complete and Cancel act; any other status
									// leaves the page and the current reservation as they were.
									switch (result.ReservationStatus)
									{
										case "Reserved":
											// Instruction state is reset before the reservation is
											// stored. The shown name falls back to a fixed label
											// when the entity's Name is empty.
											this.InitPraticesIntruction();

											this.CurrentPELTAVIACuratorReservationDataEntity = result;

											this.UserName = !string.IsNullOrEmpty(result.Name) ? result.Name : "평가참여자";

											// Start and end are converted to local time. The date
											// uses a long month, day, weekday and year pattern,
											// and the two times use the hh:mm:ss pattern.
											this.EvalUserInfo = $"{result.ReservationStartDate.ToLocalTime().Date.ToString("MMMM d, dddd, yyyy")}에 {result.ReservationStartDate.ToLocalTime().ToString("hh:mm:ss")} - {result.ReservationEndDate.ToLocalTime().ToString("hh:mm:ss")} 시간에 평가가 예약되었습니다.";

											this.OnPropertyChanged(nameof(EvalUserInfo));
											this.OnPropertyChanged(nameof(UserName));

											// 예약 코드도 표시해준다.
											this.editRegCode.Text = data.Properties.Get("RsvCode") as string;

											SystemMessageHelper.ToastMessage($"{this.UserName}님의 확인의 예약이 확인되었습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);


											if (this.kindMethodTab.SelectedIndex != 0)
												this.kindMethodTab.SelectedIndex = 0;

											await this.SetCheckCPROperationMode(CPROperationState.VideoEducation);

											this.InitReservationTimer(result.ReservationStartDate, result.ReservationEndDate);

											break;
										case "Complete":

											// Clearing the entity matters later, because
											// CPRDeviceStatus handling switches into evaluation or
											// training only while a reservation entity is set.
											this.CurrentPELTAVIACuratorReservationDataEntity = null;

											SystemMessageHelper.ToastMessage($"평가가 완료된 예약입니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);

											await TextToSpeech.Default.SpeakAsync($"평가가 완료된 예약입니다.").ConfigureAwait(false);
											break;


										case "Cancel":
											this.CurrentPELTAVIACuratorReservationDataEntity = null;
											SystemMessageHelper.ToastMessage($"평가가 취소된 예약입니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
											await TextToSpeech.Default.SpeakAsync($"평가가 취소된 예약입니다.").ConfigureAwait(false);
											break;
									}


								}
								else
								{
									// 독립모드.
									this.CurrentPELTAVIACuratorReservationDataEntity = null;
									SystemMessageHelper.ToastMessage($"현재 위치의 부스에서 예약코드를 확인할수 없습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);

									await TextToSpeech.Default.SpeakAsync($"현재 위치의 부스에서 예약코드를 확인할수 없습니다.").ConfigureAwait(false);

									await TextToSpeech.Default.SpeakAsync($"부스위치와 예약코드를 확인하세요").ConfigureAwait(false);
								}
							}
						}
					}
					catch (Exception ex)
					{
						// Any failure in the lookup branch is shown as an alert with the class
						// name, messages and stack trace. That includes the bool.Parse above and
						// the awaited calls.
						await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("오류발생", $"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "확인");

					}

					break;
				}

			case nameof(CPRDeviceCommand):
				{
					var cmmd = (received.Data as CPRDeviceCommand);
					System.Diagnostics.Trace.WriteLine("data.Command = "+ cmmd.Command);

					switch (cmmd.Command)
					{
						// StandByMode, CancelReservation and WakeUp run the same reset of media,
						// reservation, timer, user, results, sequence list, selectors, chart and
						// chat, so a field added to one needs adding to the others. Here the mode
						// is set first, a failed reset shows an alert, and an ACK is sent either
						// way.
						case "StandByMode":

							// The toast appears only when leaving another state, so repeated
							// StandByMode commands switch silently.
							if (this.CurrentCPROperationState != CPROperationState.StandBy)
								SystemMessageHelper.ToastMessage($"대기화면으로 이동합니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);

							await this.SetCheckCPROperationMode(CPROperationState.StandBy);

							this.InitPraticesIntruction();

							try
							{
								this.mediaElement.Stop();

								this.CurrentPELTAVIACuratorReservationDataEntity = null;

								this._videoeducationcomplete = false;

								this.kindMethodTab.SelectedIndex = 0;

								this.StopReservationTimer();

								this.HasReservationTimer = false;

								this.OnPropertyChanged(nameof(HasReservationTimer));

								this.UserName = null;

								this.EvalUserInfo = null;

								this.InitEvalResult();

								// Null-or-clear leaves _cprseqlist existing and empty, which
								// CPRComplete checks before it builds results.
								if (this._cprseqlist == null)
									this._cprseqlist = new List<CPRSequenceData>();
								else
									this._cprseqlist.Clear();

								if (this.segmentedControl.SelectedIndex != 0)
									this.segmentedControl.SelectedIndex = 0;

								this.cprEvalTimelineChartViewPanel.Init();
								this.chatPELTAVIAViewPanel.Clear();

								this.OnPropertyChanged(nameof(EvalUserInfo));
								this.OnPropertyChanged(nameof(UserName));
							}
							catch (Exception ex)
							{
								await this.DisplayAlert("확인", $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}", "확인");
							}

							// The ACK follows the reset whether or not it threw. Then a still-open
							// wait popup is closed, and errors while closing it are ignored.
							this.ReplyAck();

							try
							{
								if (this.sfWaitPopup.IsOpen)
									this.sfWaitPopup.IsOpen = false;
							}
							catch
							{
							}

							break;

						// Ack를 보내라고 요청함
						case "ACK":
							// Acks tagged FromPELTAVIACurator get no reply, so two peers answering
							// each other's acks cannot loop forever.
							if (!string.Equals(cmmd.CommandParam, "FromPELTAVIACurator"))
								this.ReplyAck();
							break;

						// The three video-open commands are accepted and change nothing.
						case "OpenCCVideo":
							break;
						case "OpenARVideo":
							break;
						case "OpenAEDVideo":
							break;

						// 교육 시작 명령.
						case "OpenVideoEducation":

							// Sets VideoEducation mode, then awaits OperationInstruction; errors
							// from either are logged, not shown.
							try
							{
								await this.SetCheckCPROperationMode(CPROperationState.VideoEducation);

								await this.OperationInstruction();
							}
							catch (Exception ex)
							{
								LogServiceHelper.Instance.Log(this.MicroCode, "Error", this.GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
							}

							break;

						// 비디오 교육을 시작함.
						case "StartVideEducation":

							// 탭 컨트룰 원위치.
							if (this.kindMethodTab.SelectedIndex != 0)
								this.kindMethodTab.SelectedIndex = 0;

							// Restarts from the first video. The index and completion flag are
							// reset before SetVideoIndex, and the file read afterwards is the
							// _videolist entry at whatever _videoplayIndex then holds.
							_videoplayIndex = 0;

							_videoeducationcomplete = false;

							SetVideoIndex();

							var file = _videolist[_videoplayIndex];

							// The name is resolved under AppDataDirectory. When that file does not
							// exist, nothing plays and no message is shown.
							if (File.Exists(System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, file)))
							{
								this.mediaElement.Source = MediaSource.FromFile(System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, file));

								this.mediaElement.ShouldAutoPlay = true;
								this.mediaElement.Play();
							}
							break;

						// Same reset as StandByMode, but with no try and no ACK, and with StandBy
						// mode and InitPraticesIntruction applied last instead of first. An
						// exception here is not caught inside this branch.
						case "CancelReservation":

							this.mediaElement.Stop();

							this.CurrentPELTAVIACuratorReservationDataEntity = null;

							this._videoeducationcomplete = false;

							this.kindMethodTab.SelectedIndex = 0;

							this.StopReservationTimer();

							this.HasReservationTimer = false;

							this.OnPropertyChanged(nameof(HasReservationTimer));

							this.UserName = null;

							this.EvalUserInfo = null;

							this.InitEvalResult();

							if (this._cprseqlist == null)
								this._cprseqlist = new List<CPRSequenceData>();
							else
								this._cprseqlist.Clear();

							if (this.segmentedControl.SelectedIndex != 0)
								this.segmentedControl.SelectedIndex = 0;

							this.cprEvalTimelineChartViewPanel.Init();
							this.chatPELTAVIAViewPanel.Clear();

							this.OnPropertyChanged(nameof(EvalUserInfo));
							this.OnPropertyChanged(nameof(UserName));

							await this.SetCheckCPROperationMode(CPROperationState.StandBy);

							this.InitPraticesIntruction();

							break;

						case "WakeUp":

							// WakeUp moves to ReservationRegisteration mode before resetting, logs
							// reset errors instead of showing them, then ACKs like StandByMode.
							await this.SetCheckCPROperationMode(CPROperationState.ReservationRegisteration);

							if (this.kindMethodTab.SelectedIndex != 0)
								this.kindMethodTab.SelectedIndex = 0;

							try
							{
								this.mediaElement.Stop();

								this.CurrentPELTAVIACuratorReservationDataEntity = null;

								this._videoeducationcomplete = false;

								this.kindMethodTab.SelectedIndex = 0;

								this.StopReservationTimer();

								this.HasReservationTimer = false;

								this.OnPropertyChanged(nameof(HasReservationTimer));

								this.UserName = null;

								this.EvalUserInfo = null;

								this.InitEvalResult();

								if (this._cprseqlist == null)
									this._cprseqlist = new List<CPRSequenceData>();
								else
									this._cprseqlist.Clear();

								if (this.segmentedControl.SelectedIndex != 0)
									this.segmentedControl.SelectedIndex = 0;

								this.cprEvalTimelineChartViewPanel.Init();
								this.chatPELTAVIAViewPanel.Clear();

								this.OnPropertyChanged(nameof(EvalUserInfo));
								this.OnPropertyChanged(nameof(UserName));
							}
							catch (Exception ex)
							{
								LogServiceHelper.Instance.Log(this.MicroCode, "Error", this.GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
							}

							this.ReplyAck();

							try
							{
								if (this.sfWaitPopup.IsOpen)
									this.sfWaitPopup.IsOpen = false;
							}
							catch
							{
							}

							break;

						case "CompleteReservationEval":

							// Ends a reservation without clearing results or the sequence list, so
							// the last evaluation stays on screen. The toast is built before
							// UserName is cleared, so it still names the participant; moving the
							// clearing above it would lose the name.
							this.CurrentPELTAVIACuratorReservationDataEntity = null;

							this._videoeducationcomplete = false;

							this.kindMethodTab.SelectedIndex = 0;

							this.StopReservationTimer();

							this.HasReservationTimer = false;

							this.OnPropertyChanged(nameof(HasReservationTimer));

							SystemMessageHelper.ToastMessage($"{this.UserName}님의 확인의 평가가 완료되었습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);

							await this.SetCheckCPROperationMode(CPROperationState.Complete);

							this.UserName = null;

							this.EvalUserInfo = null;

							this.OnPropertyChanged(nameof(EvalUserInfo));
							this.OnPropertyChanged(nameof(UserName));


							break;

						// Marks video education as done so a later CPRDeviceStatus with a
						// reservation can proceed. It switches to SelfTranining and tab 1, then
						// tells the peer with a VideoEducationComplete command.
						case "SkipVideoEducation":
							try
							{
								_videoplayIndex = 0;
								this.mediaElement.Stop();
								this.mediaElement.Source = null;
								SetVideoIndex();
								_videoeducationcomplete = true;

								await SetCheckCPROperationMode(CPROperationState.SelfTranining, false);

								this.kindMethodTab.SelectedIndex = 1;

								CPRDeviceCommand cmd = new CPRDeviceCommand { Command = "VideoEducationComplete" };

								// The command is wrapped in the same ParserResult shape this
								// handler receives, with Result set to the CPRDeviceCommand class
								// name, and serialized to JSON. It goes through the BLE server
								// service when _isServiceBLEConnected is set, otherwise through
								// MicroPlatformPubSub to CuratorShareMicroCode.
								var devicecmd = new DeviceService.ParserResult { Result = nameof(CPRDeviceCommand), Data = cmd };

								if (this._isServiceBLEConnected)
								{
									var service = DependencyService.Get<IBLEServerService>();

									service.Send(Encoding.Default.GetBytes(DravaRen.Data.JSONDataController.GetJSONStringFromData(devicecmd)));
								}
								else
								{
									VelleRio.CloudService.Azure.CloudServices.MicroPlatformPubSub.Instance.SendTo(this.CuratorShareMicroCode, DravaRen.Data.JSONDataController.GetJSONStringFromData(devicecmd));
								}

								GC.Collect();
							}
							catch (Exception ex)
							{

							}
							break;
						// Prepares a fresh self-training run: list cleared, both selectors moved
						// to index 1, video paused, and chart, chat and results reset. The video
						// flag is set only when a reservation exists, which lets later status
						// messages switch that reservation into training or evaluation.
						case "CPRSelfTrainingMode":
							if (this._cprseqlist == null)
								this._cprseqlist = new List<CPRSequenceData>();
							else
								this._cprseqlist.Clear();


							if (this.segmentedControl.SelectedIndex != 1)
								this.segmentedControl.SelectedIndex = 1;

							if (this.kindMethodTab.SelectedIndex != 1)
								this.kindMethodTab.SelectedIndex = 1;

							this.mediaElement.Pause();

							this.cprEvalTimelineChartViewPanel.Init();
							this.chatPELTAVIAViewPanel.Clear();


							this.InitEvalResult();

							if (this.CurrentPELTAVIACuratorReservationDataEntity != null)
								this._videoeducationcomplete = true;

							await this.SetCheckCPROperationMode(CPROperationState.SelfTranining);

							// After a 500 ms pause, the guided instructions start only when the
							// instruction state is StandBy, so a repeated command does not restart
							// a running instruction.
							await System.Threading.Tasks.Task.Delay(500);



							Trace.WriteLine("CPRSelfTraining...PraticesIntruction.");
							if (this._CurrentCPRInstructionState == CPRInstructionState.StandBy)
								this.PraticesIntruction();


							break;
					}
					break;
				}

			// CurrentCPREnvData is read with ?., and a null inside string interpolation renders as
			// empty text. Until an environment message arrives, the count in this and the ARReady
			// message is blank.
			case "CCEventReady":

				if (this._cprseqlist == null)
					this._cprseqlist = new List<CPRSequenceData>();

				this.chatPELTAVIAViewPanel.Add("AddStartEvalMsg", null, $"가습압박을 {this.CurrentCPREnvData?.CCCount}회를 진행에 주세요");

				break;

			case "ARReady":

				if (this._cprseqlist == null)
					this._cprseqlist = new List<CPRSequenceData>();

				this.chatPELTAVIAViewPanel.Add("AddStartEvalMsg", null, $"인공호흡을 {this.CurrentCPREnvData?.ARCount}회를 진행에 주세요");

				break;

			// Compression events go only to the chat panel, and only outside an evaluation. They
			// are not stored in _cprseqlist or charted, and any exception is discarded.
			case "CCEventCompression":

				try
				{
					var ccevd = received.Data as CPRSequenceData;

					if (this._cprseqlist == null)
						this._cprseqlist = new List<CPRSequenceData>();

					if(!this._isEvalStarted)
						this.chatPELTAVIAViewPanel.Add("AddEvalData", "CCEventCompression", ccevd.CycleCount, ccevd.CCRunCount, ccevd.Data, null, this.MDXContentItemCommand);

				}
				catch (Exception ex)
				{

				}

				break;

			case "CPRComplete":
				{
					data = received.Data as DravaRen.Data.DataItem;

					// Completion is ignored until some branch has created _cprseqlist. The first
					// sequence or ready message, or any reset, creates it.
					if (this._cprseqlist == null)
						break;

					Trace.WriteLine(data.Guid ?? "");

					SystemMessageHelper.ToastMessage($"평가가 완료되어 데이터를 분석중입니다.....잠시 기다리세요", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);

					// With internet access, results come from the cloud copy and IsDetailView is
					// set true. Without it, they come from the incoming item and the locally
					// gathered _cprseqlist, with IsDetailView false.
					if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
					{
						// The stored entity is looked up by the message Guid. When none exists, an
						// alert quotes that Guid, and the completion toast at the end still
						// appears.
						var entity = await TalmeRix.CloudServices.AICPRCloudServiceManagerV2.Instance.GetAICPRDataItemEntityByDataGuidAsync(data.Guid);

						if (entity != null)
						{
							try
							{
								// Dispatch queues the tab switch and report reveal; the download
								// below starts without waiting for them.
								this.Dispatcher.Dispatch(() =>
								{
									this.kindMethodTab.SelectedIndex = 2;

									if (!this.cprEvalReportViewPanel.IsVisible)
										this.cprEvalReportViewPanel.IsVisible = true;
								});

								var json = await TalmeRix.CloudServices.AICPRCloudServiceManagerV2.Instance.DownloadToStringFromContainerAsync(entity.BlobGuid, axicprdatacontainer, null);

								// DateParseHandling.None keeps date values as strings. The
								// timestamp reads below use as string with DateTime.Parse and
								// would get null if Json.NET had turned those values into DateTime
								// objects.
								this.Data = JsonConvert.DeserializeObject<DravaRen.Data.DataItem>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });

								var parser = new CPREvalDataItemParser();

								parser.Parse(this.Data);

								this.cprEvalTimelineChartViewPanel.Update(parser);

								this.cprEvalReportViewPanel.Update(parser, true);

								try
								{
									// The cloud item uses long property names held as strings,
									// while the offline branch reads short keys such as EU, LT, TS
									// and TCPR. A user name of Public is replaced by a fixed
									// label.
									this.UserName = this.Data.Properties.Get("EvalUserName") as string == "Public" ? "평가생" : this.Data.Properties.Get("EvalUserName") as string;

									// A missing timestamp falls back to the current UTC time;
									// present values are parsed with the current culture.
									var lastTimestamp = this.Data.Properties.Get("LastTimeestamp") != null ? DateTime.Parse(this.Data.Properties.Get("LastTimeestamp") as string) : DateTime.UtcNow;

									var timestamp = this.Data.Properties.Get("Timeestamp") != null ? DateTime.Parse(this.Data.Properties.Get("Timeestamp") as string) : DateTime.UtcNow;

									this.TimestampString = timestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");

									// The mm\:ss TimeSpan format shows only the minutes component
									// and the seconds. A start of 10:01:05 and a last of 10:03:20
									// give 02:15, while a span of 1:05:03 shows 05:03.
									this.DurationString = (lastTimestamp - timestamp).ToString("mm\\:ss");

									// Counts arrive as strings, and a missing one becomes 0. A
									// MaxCycleCount of 0 leaves TimeChartPanelList empty.
									this.MaxCycleCount = this.Data.Properties.Get("MaxCycleCount") != null ? int.Parse(this.Data.Properties.Get("MaxCycleCount") as string) : 0;
									this.MAXARRunCount = this.Data.Properties.Get("MAXARRunCount") != null ? int.Parse(this.Data.Properties.Get("MAXARRunCount") as string) : 0;
									this.MAXCCRunCount = this.Data.Properties.Get("MAXCCRunCount") != null ? int.Parse(this.Data.Properties.Get("MAXCCRunCount") as string) : 0;

									this.TimeChartPanelList.Clear();

									// One timeline panel per cycle, numbered from 1. With
									// MaxCycleCount 3, panels for cycles 1, 2 and 3 each get the
									// parser's sequence items whose CycleCount matches.
									for (int i = 0; i < this.MaxCycleCount; i++)
									{
										var panel = new TalmeRixMainPage.TimeChartPanel { Content = new TalmeRix.Views.CPREvalTimelineChartViewPanel(), Cycle = i + 1 };

										this.TimeChartPanelList.Add(panel);

										var cyclelist = new List<CPRSequenceData>();

										foreach (var item in parser.CPRSequenceDataList)
										{
											if (item.CycleCount == i + 1)
												cyclelist.Add(item);
										}

										panel.Content.Update(cyclelist);

										Trace.WriteLine($"TimeChartPanelList ={i}");
									}

									// HasAREval is set true when MAXARRunCount is above 0; this
									// branch does not set it to false.
									if (this.MAXARRunCount > 0)
									{
										this.HasAREval = true;
										this.IsCCOnlyMode = false;
									}
									else
									{
										this.IsCCOnlyMode = true;
									}

									// Each total is parsed with the current culture and rounded up
									// before the int cast, so 87.2 becomes 88 and 90.0 stays 90. A
									// missing key passes null to double.Parse, which throws into
									// the outer catch and skips the remaining totals and
									// notifications.
									this.TotalCPRLevel = (int)Math.Ceiling(double.Parse(this.Data.Properties.Get("TotalCPRLevel") as string));
									this.TotalCCLevel = (int)Math.Ceiling(double.Parse(this.Data.Properties.Get("TotalCCLevel") as string));
									this.TotalCCCLevel = (int)Math.Ceiling(double.Parse(this.Data.Properties.Get("TotalCCCLevel") as string));
									this.TotalCCRLevel = (int)Math.Ceiling(double.Parse(this.Data.Properties.Get("TotalCCRLevel") as string));
									this.TotalCCILevel = (int)Math.Ceiling(double.Parse(this.Data.Properties.Get("TotalCCILevel") as string));
									this.TotalCCPLevel = (int)Math.Ceiling(double.Parse(this.Data.Properties.Get("TotalCCPLevel") as string));
									this.TotalARLevel = (int)Math.Ceiling(double.Parse(this.Data.Properties.Get("TotalARLevel") as string));
									this.TotalHOTLevel = (int)Math.Ceiling(double.Parse(this.Data.Properties.Get("TotalHOTLevel") as string));
									this.TotalCCFLevel = (int)Math.Ceiling(double.Parse(this.Data.Properties.Get("TotalCCFLevel") as string));

									this.CPResultDataList.Clear();

									// CC-only results list the CCC, CCR, CCP and CCI levels;
									// otherwise the list holds the CC, AR, HOT and CCF totals.
									if (this.IsCCOnlyMode)
									{
										this.CPResultDataList.Add(new CPRResultData { Kind = "압박점수", Level = this.TotalCCCLevel });
										this.CPResultDataList.Add(new CPRResultData { Kind = "이완점수", Level = this.TotalCCRLevel });
										this.CPResultDataList.Add(new CPRResultData { Kind = "자세점수", Level = this.TotalCCPLevel });
										this.CPResultDataList.Add(new CPRResultData { Kind = "빈도점수", Level = this.TotalCCILevel });
									}
									else
									{
										this.CPResultDataList.Add(new CPRResultData { Kind = "가슴압박", Level = this.TotalCCLevel });
										this.CPResultDataList.Add(new CPRResultData { Kind = "인공호흡", Level = this.TotalARLevel });
										this.CPResultDataList.Add(new CPRResultData { Kind = "HOT", Level = this.TotalHOTLevel });
										this.CPResultDataList.Add(new CPRResultData { Kind = "CCF", Level = this.TotalCCFLevel });
									}

									try
									{
										Trace.WriteLine($"TotalCCCLevel = {this.TotalCCCLevel} TotalCCRLevel = {this.TotalCCRLevel} TotalCCILevel = {this.TotalCCILevel} TotalCCPLevel={this.TotalCCPLevel}");

										// DataGuid and RowKey come from the incoming message item,
										// not the downloaded one, and become the query values of
										// WebAppLinkUrl.
										var dataGuid = data.Properties.Get("DataGuid") as string;
										var rowKey = data.Properties.Get("RowKey") as string;

										this.WebAppLinkUrl = "http://www.cpr-share.example/ishareadv?guid=" + dataGuid + "&rowkey=" + rowKey;

										var common = DravaRen.Helpers.LocalStorageController.Instance.GetCommonDataItem();

										// CuratorShareMicroCode is replaced only when the common
										// local item holds a non-blank value; MicroCodeLink falls
										// back to empty text.
										if (!string.IsNullOrWhiteSpace(common.Properties.Get("CuratorShareMicroCode") as string))
											this.CuratorShareMicroCode = common.Properties.Get("CuratorShareMicroCode") as string;

										this.MicroCodeLink = this.CuratorShareMicroCode ?? "";

										this.IsDetailView = true;
									}
									catch (Exception ex)
									{
										await this.DisplayAlert("오류", $"CPRComplete F = {ex.Message}. {ex.StackTrace} {ex.InnerException?.StackTrace}", "OK");
									}

									try
									{
										// A total must be strictly above EvalPracticeLevel to turn
										// green: 81 against 80 is green, and 80 against 80 is
										// orange. With no CurrentCPREnvData, the lifted comparison
										// with null is false, so every colour here is orange.
										if (this.TotalCPRLevel > this.CurrentCPREnvData?.EvalPracticeLevel)
											this.TotalCPRLevelColor = Colors.Green;
										else
											this.TotalCPRLevelColor = Colors.Orange;

										if (this.TotalCCLevel > this.CurrentCPREnvData?.EvalPracticeLevel)
											this.TotalCCLevelColor = Colors.Green;
										else
											this.TotalCCLevelColor = Colors.Orange;

										if (this.TotalARLevel > this.CurrentCPREnvData?.EvalPracticeLevel)
											this.TotalARLevelColor = Colors.Green;
										else
											this.TotalARLevelColor = Colors.Orange;

										if (this.TotalHOTLevel > this.CurrentCPREnvData?.EvalPracticeLevel)
											this.TotalHOTLevelColor = Colors.Green;
										else
											this.TotalHOTLevelColor = Colors.Orange;

										if (this.TotalCCCLevel > this.CurrentCPREnvData?.EvalPracticeLevel)
											this.TotalCCCLevelColor = Colors.Green;
										else
											this.TotalCCCLevelColor = Colors.Orange;

										if (this.TotalCCRLevel > this.CurrentCPREnvData?.EvalPracticeLevel)
											this.TotalCCRLevelColor = Colors.Green;
										else
											this.TotalCCRLevelColor = Colors.Orange;

										if (this.TotalCCPLevel > this.CurrentCPREnvData?.EvalPracticeLevel)
											this.TotalCCPLevelColor = Colors.Green;
										else
											this.TotalCCPLevelColor = Colors.Orange;

										if (this.TotalCCILevel > this.CurrentCPREnvData?.EvalPracticeLevel)
											this.TotalCCILevelColor = Colors.Green;
										else
											this.TotalCCILevelColor = Colors.Orange;
									}
									catch (Exception ex)
									{
										await this.DisplayAlert("오류", $"CPRComplete A = {ex.Message}. {ex.StackTrace} {ex.InnerException?.StackTrace}", "OK");
									}

									this.OnPropertyChanged("IsDetailView");
									this.OnPropertyChanged("WebAppLinkUrl");
									this.OnPropertyChanged("MicroCodeLink");
									this.OnPropertyChanged("UserName");
									this.OnPropertyChanged("MAXCCRunCount");
									this.OnPropertyChanged("MAXARRunCount");
									this.OnPropertyChanged("MaxCycleCount");
									this.OnPropertyChanged("TimestampString");
									this.OnPropertyChanged("DurationString");
									this.OnPropertyChanged("HasAREval");
									this.OnPropertyChanged("TotalCPRLevel");
									this.OnPropertyChanged("TotalCCLevel");
									this.OnPropertyChanged("TotalARLevel");
									this.OnPropertyChanged("TotalHOTLevel");
									this.OnPropertyChanged("TotalCCFLevel");
									this.OnPropertyChanged("TotalCCCLevel");
									this.OnPropertyChanged("TotalCCRLevel");
									this.OnPropertyChanged("TotalCCPLevel");
									this.OnPropertyChanged("TotalCCILevel");
									this.OnPropertyChanged("TotalCPRLevelColor");
									this.OnPropertyChanged("TotalCCLevelColor");
									this.OnPropertyChanged("TotalCCCLevelColor");
									this.OnPropertyChanged("TotalCCRLevelColor");
									this.OnPropertyChanged("TotalCCILevelColor");
									this.OnPropertyChanged("TotalCCPLevelColor");
									this.OnPropertyChanged("TotalARLevelColor");
									this.OnPropertyChanged("TotalHOTLevelColor");
									this.OnPropertyChanged("TotalCCFLevelColor");
									this.OnPropertyChanged("IsCCOnlyMode");
								}
								catch (Exception ex)
								{
									Trace.WriteLine($"CPRComplete B = {ex.Message}. {ex.StackTrace} {ex.InnerException?.StackTrace}");

									LogServiceHelper.Instance.Log(this.MicroCode, "Error", this.GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
								}
							}
							catch (Exception ex)
							{
								Trace.WriteLine($"CPRComplete D = {ex.Message}. {ex.StackTrace} {ex.InnerException?.StackTrace}");

								LogServiceHelper.Instance.Log(this.MicroCode, "Error", this.GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
							}
						}
						else
						{
							await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("오류발생", "클라우드에 " + data.Guid + " 데이터가 존재하지 않습니다. 관리자에게 문의하세요", "확인");
						}
					}
					else
					{
						try
						{
							// Offline, the incoming item itself becomes Data, and the timeline is
							// drawn from the locally gathered _cprseqlist.
							this.Data = data;

							this.cprEvalTimelineChartViewPanel.Update(this._cprseqlist);

							this.UserName = this.Data.Properties.Get("EU") as string == "Public" ? "평가생" : this.Data.Properties.Get("EU") as string;

							try
							{
								// The local item holds LT and TS as DateTime values, so they are
								// unboxed rather than parsed. A failure here is logged, and the
								// previous time strings stay.
								var lastTimestamp = (DateTime)this.Data.Properties.Get("LT");

								var timestamp = (DateTime)this.Data.Properties.Get("TS");

								this.TimestampString = timestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");

								this.DurationString = (lastTimestamp - timestamp).ToString("mm\\:ss");
							}
							catch (Exception ex)
							{
								LogServiceHelper.Instance.Log(this.MicroCode, "Error", this.GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
							}

							this.MaxCycleCount = this.Data.Properties.Get("MaxCycleCount") != null ? int.Parse(this.Data.Properties.Get("MaxCycleCount") as string) : 0;
							this.MAXARRunCount = this.Data.Properties.Get("MAXARRunCount") != null ? int.Parse(this.Data.Properties.Get("MAXARRunCount") as string) : 0;
							this.MAXCCRunCount = this.Data.Properties.Get("MAXCCRunCount") != null ? int.Parse(this.Data.Properties.Get("MAXCCRunCount") as string) : 0;

							this.TimeChartPanelList.Clear();

							for (int index = 0; index < this.MaxCycleCount; index++)
							{
								var view = new TalmeRixMainPage.TimeChartPanel { Content = new TalmeRix.Views.CPREvalTimelineChartViewPanel(), Cycle = index + 1 };

								this.TimeChartPanelList.Add(view);

								// cycle is copied each iteration because the lambda is queued
								// through the Dispatcher and runs after the loop; capturing index
								// would see its final value.
								var cycle = index + 1;

								this.Dispatcher.Dispatch(() =>
								{
									view.Content.Update(this._cprseqlist.Where(s => s.CycleCount == cycle).ToList());
								});

								Trace.WriteLine($"TimeChartPanelList ={index}");
							}

							if (this.MAXARRunCount > 0)
							{
								this.HasAREval = true;
								this.IsCCOnlyMode = false;
							}
							else
							{
								this.IsCCOnlyMode = true;
							}

							this.TotalCPRLevel = (int)Math.Ceiling(double.Parse(this.Data.Properties.Get("TCPR") as string));
							this.TotalCCLevel = (int)Math.Ceiling(double.Parse(this.Data.Properties.Get("TCC") as string));
							this.TotalCCCLevel = (int)Math.Ceiling(double.Parse(this.Data.Properties.Get("TCCC") as string));
							this.TotalCCRLevel = (int)Math.Ceiling(double.Parse(this.Data.Properties.Get("TCCR") as string));
							this.TotalCCILevel = (int)Math.Ceiling(double.Parse(this.Data.Properties.Get("TCCI") as string));
							this.TotalCCPLevel = (int)Math.Ceiling(double.Parse(this.Data.Properties.Get("TCCP") as string));
							this.TotalARLevel = (int)Math.Ceiling(double.Parse(this.Data.Properties.Get("TA") as string));
							this.TotalHOTLevel = (int)Math.Ceiling(double.Parse(this.Data.Properties.Get("TH") as string));
							this.TotalCCFLevel = (int)Math.Ceiling(double.Parse(this.Data.Properties.Get("TCCF") as string));

							this.CPResultDataList.Clear();

							if (this.IsCCOnlyMode)
							{
								this.CPResultDataList.Add(new CPRResultData { Kind = "압박점수", Level = this.TotalCCCLevel });
								this.CPResultDataList.Add(new CPRResultData { Kind = "이완점수", Level = this.TotalCCRLevel });
								this.CPResultDataList.Add(new CPRResultData { Kind = "자세점수", Level = this.TotalCCPLevel });
								this.CPResultDataList.Add(new CPRResultData { Kind = "빈도점수", Level = this.TotalCCILevel });
							}
							else
							{
								this.CPResultDataList.Add(new CPRResultData { Kind = "흉부압박", Level = this.TotalCCLevel });
								this.CPResultDataList.Add(new CPRResultData { Kind = "인공호흡", Level = this.TotalARLevel });
								this.CPResultDataList.Add(new CPRResultData { Kind = "HOT", Level = this.TotalHOTLevel });
								this.CPResultDataList.Add(new CPRResultData { Kind = "CCF", Level = this.TotalCCFLevel });
							}

							var dataGuid = data.Properties.Get("DataGuid") as string;
							var rowKey = data.Properties.Get("RowKey") as string;

							this.WebAppLinkUrl = "http://www.cpr-share.example/ishareadv?guid=" + dataGuid + "&rowkey=" + rowKey;

							var common = DravaRen.Helpers.LocalStorageController.Instance.GetCommonDataItem();

							if (!string.IsNullOrWhiteSpace(common.Properties.Get("CuratorShareMicroCode") as string))
								this.CuratorShareMicroCode = common.Properties.Get("CuratorShareMicroCode") as string;

							this.MicroCodeLink = this.CuratorShareMicroCode ?? "";

							this.IsDetailView = false;

							if (this.TotalCPRLevel > this.CurrentCPREnvData.EvalPracticeLevel)
								this.TotalCPRLevelColor = Colors.Green;
							else
								this.TotalCPRLevelColor = Colors.Orange;

							if (this.TotalCCLevel > this.CurrentCPREnvData.EvalPracticeLevel)
								this.TotalCCLevelColor = Colors.Green;
							else
								this.TotalCCLevelColor = Colors.Orange;

							if (this.TotalARLevel > this.CurrentCPREnvData.EvalPracticeLevel)
								this.TotalARLevelColor = Colors.Green;
							else
								this.TotalARLevelColor = Colors.Orange;

							if (this.TotalHOTLevel > this.CurrentCPREnvData.EvalPracticeLevel)
								this.TotalHOTLevelColor = Colors.Green;
							else
								this.TotalHOTLevelColor = Colors.Orange;

							if (this.TotalCCCLevel > this.CurrentCPREnvData.EvalPracticeLevel)
								this.TotalCCCLevelColor = Colors.Green;
							else
								this.TotalCCCLevelColor = Colors.Orange;

							if (this.TotalCCRLevel > this.CurrentCPREnvData.EvalPracticeLevel)
								this.TotalCCRLevelColor = Colors.Green;
							else
								this.TotalCCRLevelColor = Colors.Orange;

							if (this.TotalCCPLevel > this.CurrentCPREnvData.EvalPracticeLevel)
								this.TotalCCPLevelColor = Colors.Green;
							else
								this.TotalCCPLevelColor = Colors.Orange;

							if (this.TotalCCILevel > this.CurrentCPREnvData.EvalPracticeLevel)
								this.TotalCCILevelColor = Colors.Green;
							else
								this.TotalCCILevelColor = Colors.Orange;

							this.OnPropertyChanged("IsDetailView");
							this.OnPropertyChanged("WebAppLinkUrl");
							this.OnPropertyChanged("MicroCodeLink");
							this.OnPropertyChanged("UserName");
							this.OnPropertyChanged("MAXCCRunCount");
							this.OnPropertyChanged("MAXARRunCount");
							this.OnPropertyChanged("MaxCycleCount");
							this.OnPropertyChanged("TimestampString");
							this.OnPropertyChanged("DurationString");
							this.OnPropertyChanged("HasAREval");
							this.OnPropertyChanged("TotalCPRLevel");
							this.OnPropertyChanged("TotalCCLevel");
							this.OnPropertyChanged("TotalARLevel");
							this.OnPropertyChanged("TotalHOTLevel");
							this.OnPropertyChanged("TotalCCFLevel");
							this.OnPropertyChanged("TotalCCCLevel");
							this.OnPropertyChanged("TotalCCRLevel");
							this.OnPropertyChanged("TotalCCPLevel");
							this.OnPropertyChanged("TotalCCILevel");
							this.OnPropertyChanged("TotalCPRLevelColor");
							this.OnPropertyChanged("TotalCCLevelColor");
							this.OnPropertyChanged("TotalCCCLevelColor");
							this.OnPropertyChanged("TotalCCRLevelColor");
							this.OnPropertyChanged("TotalCCILevelColor");
							this.OnPropertyChanged("TotalCCPLevelColor");
							this.OnPropertyChanged("TotalARLevelColor");
							this.OnPropertyChanged("TotalHOTLevelColor");
							this.OnPropertyChanged("TotalCCFLevelColor");
							this.OnPropertyChanged("IsCCOnlyMode");

							this.kindMethodTab.SelectedIndex = 2;
						}
						catch (Exception ex)
						{
							Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");

							LogServiceHelper.Instance.Log(this.MicroCode, "Error", this.GetType().FullName, $"{ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
						}
					}

					// Shown after either branch, including when the cloud entity was missing or a
					// step failed.
					SystemMessageHelper.ToastMessage($"평가가 완료되어 데이터를 분석을 완료했습니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);

					break;
				}

			case "CRPEvalCompleteData":
				{
					DeviceService.CRPEvalCompleteData epoint = received.Data as DeviceService.CRPEvalCompleteData;

					// Same create-then-update pattern as ChestCompressionEvData: a new device's
					// first completion message only creates its panel and is not applied.
					var epanelF = this.CPREvalltems.Where(s => s.Guid == epoint.DeviceID);

					if (!epanelF.Any())
					{
						var newepanle = new TalmeRixMainPage.CPREvalPanel { Guid = epoint.DeviceID, Icon = "internet_connection.png", CPREvalPanelContent = new CPRTrainingPanelComponentView() };

						this.CPREvalltems.Add(newepanle);

						if (this.cprEvaulationGrid.IsVisible == false)
							this.cprEvaulationGrid.IsVisible = true;

						return;
					}
					else
					{
						epanelF.First().UpdateCompleteData(epoint);
					}

					if (this.cprEvaulationGrid.IsVisible == false)
						this.cprEvaulationGrid.IsVisible = true;

					break;
				}

			case nameof(DeviceService.CPRDeviceStatus):
				{
					var status = (received.Data as DeviceService.CPRDeviceStatus);

					try
					{
						// Version is matched as text. 32 drives the evaluation and training
						// transitions, 17 only hides the chart and clears chat, and other versions
						// are ignored.
						switch (status.Version.ToString())
						{
							case "32":

								switch (status.Mode)
								{
									// Mode 1 starts an evaluation: instruction state is reset, and
									// after 500 ms _isEvalStarted goes true, which stops chat
									// entries and exhale charting from sequence events. Events
									// handled during that wait still see the earlier flag.
									case 1:

										this.InitPraticesIntruction();

										await System.Threading.Tasks.Task.Delay(500);

										this._isEvalStarted = true;

										this.cprEvalTimelineChartViewPanel.Init();
										this.chatPELTAVIAViewPanel.Clear();


										this.InitEvalResult();

										if (this._cprseqlist == null)
											this._cprseqlist = new List<CPRSequenceData>();
										else
											this._cprseqlist.Clear();


										// With a reservation, evaluation mode starts only once
										// video education is complete; otherwise a toast asks the
										// user to finish the video. Without a reservation, no mode
										// change happens here.
										if(this.CurrentPELTAVIACuratorReservationDataEntity != null)
										{
											if(this._videoeducationcomplete)
											{
												await this.SetCheckCPROperationMode(CPROperationState.Evaulation, false);

												if (this.kindMethodTab.SelectedIndex != 1)
													this.kindMethodTab.SelectedIndex = 1;

												SystemMessageHelper.ToastMessage($"평가를 진행합니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
											}
											else
											{
												SystemMessageHelper.ToastMessage($"비디오 시청을 마무리해주세요.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
											}

										}

										// Hiding the registration code's keyboard is queued to the
										// UI thread; the counters below are reset without waiting
										// for it.
										this.Dispatcher.Dispatch(async () =>
										{
											if (this.editRegCode.IsSoftKeyboardShowing())
											{
												await this.editRegCode.HideKeyboardAsync(CancellationToken.None);
											}
										});


										this.CurrentCycle = 0;

										this.CurrentCurrentRunCount = 0;

										this.OnPropertyChanged(nameof(CurrentCurrentRunCount));

										this.OnPropertyChanged(nameof(CurrentCycle));

										break;

									// Mode 0 returns to training: _isEvalStarted goes false at
									// once, with no delay and no instruction reset. A reservation
									// with completed video then switches to SelfTranining.
									case 0:

										this._isEvalStarted = false;

										this.cprEvalTimelineChartViewPanel.Init();
										this.chatPELTAVIAViewPanel.Clear();

										this.InitEvalResult();

										if (this._cprseqlist == null)
											this._cprseqlist = new List<CPRSequenceData>();
										else
											this._cprseqlist.Clear();

										if (this.CurrentPELTAVIACuratorReservationDataEntity != null)
										{
											if (this._videoeducationcomplete)
											{
												await this.SetCheckCPROperationMode(CPROperationState.SelfTranining, false);

												if (this.kindMethodTab.SelectedIndex != 1)
													this.kindMethodTab.SelectedIndex = 1;

												SystemMessageHelper.ToastMessage($"교육을 진행합니다.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
											}
											else
											{
												SystemMessageHelper.ToastMessage($"비디오 시청을 마무리해주세요.", CommunityToolkit.Maui.Core.ToastDuration.Long, 18);
											}
										}

										this.Dispatcher.Dispatch(async () =>
										{
											if (this.editRegCode.IsSoftKeyboardShowing())
											{
												await this.editRegCode.HideKeyboardAsync(CancellationToken.None);
											}
										});

										this.CurrentCycle = 0;

										this.CurrentCurrentRunCount = 0;

										this.OnPropertyChanged(nameof(CurrentCurrentRunCount));

										this.OnPropertyChanged(nameof(CurrentCycle));

										break;
								}

								break;

							case "17":

								if (status.Mode == 1 | status.Mode == 0)
								{
									this.cprEvalTimelineChartViewPanel.IsVisible = false;
									this.chatPELTAVIAViewPanel.Clear();
								}

								break;
						}
					}
					catch (Exception ex)
					{
						// Errors from status handling are written to the trace only.
						Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
					}
					break;
				}
		}
	}



}
