/*
 * Runs the page's spoken CPR training flows, where each line appears in the chat panel and is read
 * aloud by text-to-speech. One flow is a narrated orientation. The other runs four 30-second
 * drills in turn: hand position and posture, compression depth, recoil and rate. Each drill waits
 * on WaitTimer and then scores the InstructionResult gathered during that window. Between drills,
 * _CurrentCPRInstructionState advances, the result object is replaced, and a CPRPraticsInfoPopup
 * built from the new state must be accepted before the next drill starts. Each flow ends by
 * sending a CPRDeviceCommand as JSON, over BLE when _isServiceBLEConnected is set and through
 * MicroPlatformPubSub otherwise.
 */
using DravaRen.Data;
using System.Diagnostics;
using VelleRio.CloudService.Azure.CloudServices;
using System.Text;
using System.Text.Json;
using Microsoft.Maui.Platform;
using TalmeRix.Helpers;
using VelleRio.CloudService.Azure;
using Azure;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Newtonsoft.Json;
using CommunityToolkit.Maui.Views;
using System.Diagnostics.Contracts;
using Microsoft.Maui.Media;
using System.Xml.XPath;
using Microsoft.Maui.ApplicationModel;
using CommunityToolkit.Maui.Core.Primitives;
using TalmeRix.Views;

namespace TalmeRix;

public partial class TalmeRixMainPage : ContentPage
{
    /// <summary>
    /// Runs the four step drills and then reports that step education is done. Because it is async
    /// void, no caller can await it or observe its exceptions, so everything is caught at the
    /// bottom and only logged. Most cancellation checks below repeat the same reset: clear the
    /// panel, set StandBy, dispose and null _pisource, then return.
    /// </summary>
    private async void  PraticesIntruction()
    {
        try {
            // A new source and token are created for each run, and _pisource is disposed and set
            // to null on the cancellation exits and at the successful end.
            _pisource = new CancellationTokenSource();
            _pitoken = _pisource.Token;

            // StandBy is held until the tab switch and panel clear are done, so the posture stage
            // begins with an empty chat panel.
            _CurrentCPRInstructionState = CPRInstructionState.StandBy;

            // The tab change is run through the main thread, so the UI control is changed on the
            // UI thread wherever this method was started from.
            await MainThread.InvokeOnMainThreadAsync(() => { kindMethodTab.SelectedIndex = 1; });
            

            chatPELTAVIAViewPanel.Clear();

            _CurrentCPRInstructionState = CPRInstructionState.PostureInstruction;

            // This is a fresh result for the posture drill. Nothing in this method adds to its
            // Count or Level, so after the wait they hold only what was recorded during the
            // window.
            _currentInstructionResult = new InstructionResult();


            // The stage picture (pi1.svg) is posted under the "EvalData" key before the text, so
            // it appears above the instruction lines.
            chatPELTAVIAViewPanel.Add("EvalData", "pi1.svg", true);
            chatPELTAVIAViewPanel.Add("압박위치 및 자세 실습입니다.", Colors.Black, true);
            // ConfigureAwait(true) keeps each continuation on the captured context, so the panel
            // updates after a spoken line run where the method was before. Each SpeakAsync
            // finishes speaking before the next line is shown.
            await TextToSpeech.Default.SpeakAsync("압박위치 및 자세 실습입니다.").ConfigureAwait(true);

            // The displayed line writes the fraction as digits, while the spoken copy below spells
            // it out in words so that text-to-speech reads it naturally.
            chatPELTAVIAViewPanel.Add("화면과 같이 가슴뼈 하단부 2분의1 지점을 팔을 곧게 펴서 수직으로 손뒤꿈치로만 압박합니다. ", Colors.Black, true);
            await TextToSpeech.Default.SpeakAsync("화면과 같이 가슴뼈 하단부 이분의 일 지점을 팔을 곧게 펴서 수직으로 손뒤꿈치로만 압박합니다. ").ConfigureAwait(true);

            // Checked after a spoken prompt, so a cancel requested while speech was playing stops
            // the flow before the next prompt.
            if (_token.IsCancellationRequested)
            {

                chatPELTAVIAViewPanel.Clear();
                _CurrentCPRInstructionState = CPRInstructionState.StandBy;
                _pisource.Dispose();
                _pisource = null;
                return;
            }

            chatPELTAVIAViewPanel.Add("자 그럼 준비가 되셨다면 30초 동안 연습을 시작하세요.", Colors.Black, true);
            await TextToSpeech.Default.SpeakAsync("자 그럼 준비가 되셨다면 30초 동안 연습을 시작하세요.").ConfigureAwait(true);

            if (_token.IsCancellationRequested)
            {
                chatPELTAVIAViewPanel.Clear();
                _CurrentCPRInstructionState = CPRInstructionState.StandBy;
                _pisource.Dispose();
                _pisource = null;
                return;
            }

            // The 30 matches the 30-second practice window announced in the prompt above.
            await WaitTimer(30);

            chatPELTAVIAViewPanel.Add("실습을 종료하겠습니다.", Colors.Black, true);
            await TextToSpeech.Default.SpeakAsync("실습을 종료하겠습니다.").ConfigureAwait(true);

            if (_token.IsCancellationRequested)
            {
                chatPELTAVIAViewPanel.Clear();
                _CurrentCPRInstructionState = CPRInstructionState.StandBy;
                _pisource.Dispose();
                _pisource = null;
                return;
            }

            // With Count at 0 the average below would divide by zero, so an empty window shows the
            // "not practised" message instead.
            if (_currentInstructionResult.Count > 0)
            {
                // The score is the average per compression, rounded. For example, Level 2550 over
                // Count 30 gives 85.
                double point = Math.Round(_currentInstructionResult.Level / _currentInstructionResult.Count);

                chatPELTAVIAViewPanel.Add($"{_currentInstructionResult.Count}회 압박하여 {point}점을 취득했습니다.", Colors.Black, true);
                // Passing needs both an average of at least 80 and at least 30 compressions. For
                // example, 85 over 30 compressions passes, and exactly 80 also passes because the
                // test is strictly below 80. An average of 90 over 25 compressions fails on the
                // count alone.
                if (point < 80.0 || _currentInstructionResult.Count < 30)
                {
                    chatPELTAVIAViewPanel.Add("압박위치 및 자세를 정확히 해주세요", Colors.Red, true);
                    await TextToSpeech.Default.SpeakAsync("압박위치 및 자세를 정확히 해주세요").ConfigureAwait(true);
                }
                else
                {
                    chatPELTAVIAViewPanel.Add("압박위치 및 자세가 정확합니다", Colors.Black, true);
                    await TextToSpeech.Default.SpeakAsync("압박위치 및 자세가 정확합니다").ConfigureAwait(true);
                }
            }
            else
            {
                chatPELTAVIAViewPanel.Add("연습이 진행되지 않았습니다.", Colors.Red, true);
                await TextToSpeech.Default.SpeakAsync("연습이 진행되지 않았습니다.").ConfigureAwait(true);
            }

            if (_token.IsCancellationRequested)
            {
                chatPELTAVIAViewPanel.Clear();
                _CurrentCPRInstructionState = CPRInstructionState.StandBy;
                _pisource.Dispose();
                _pisource = null;
                return;
            }

            // The state moves to the depth stage and the result is reset before the popup. That
            // way the popup is built for the depth stage and the posture totals are dropped.
            _CurrentCPRInstructionState = CPRInstructionState.CompressInstruction;
            _currentInstructionResult = new InstructionResult();

            await TextToSpeech.Default.SpeakAsync("다음 단계 실습이 준비되셨으면 화면에 압박깊이 실습 시작을 터치해주세요.").ConfigureAwait(true);

            if (_token.IsCancellationRequested)
            {
                chatPELTAVIAViewPanel.Clear();
                _CurrentCPRInstructionState = CPRInstructionState.StandBy;
                _pisource.Dispose();
                _pisource = null;
                return;
            }

            // The page size is read again here so the popup matches the page's size at this
            // moment. For example, a 1200×800 page gives an 840×640 popup (70% of the width, 80%
            // of the height).
            double screenHeight = this.Height;
            double screenWidth = this.Width;

            var properties = new CPRPraticsInfoPopup(_CurrentCPRInstructionState)
            {
                Size = new Size(screenWidth * 0.7, screenHeight * 0.8),
            };

            // Only an explicit false ends the flow here. A null or any other non-bool result falls
            // through, and the depth drill starts.
            var result = await this.ShowPopupAsync(properties);

            if (result is bool)
            {
                bool practice = (bool)result;

                if (practice == false)
                    return;
            }






            chatPELTAVIAViewPanel.Add("EvalData", "pi2.svg", true);
            // The displayed line writes the depth as "5~6cm", while the spoken copy spells out the
            // range and the unit for text-to-speech.
            chatPELTAVIAViewPanel.Add("압박깊이 실습입니다. 화면과 같이 압박위치를 5~6cm 깊이로 수직으로 압박합니다. 준비가 되셨다면 30초 동안 연습을 시작하세요.", Colors.Black, true);
            await TextToSpeech.Default.SpeakAsync("압박깊이 실습입니다. 화면과 같이 압박위치를 5에서 6센티미터 깊이로 수직으로 압박합니다. 준비가 되셨다면 30초 동안 연습을 시작하세요.").ConfigureAwait(true);

            if (_token.IsCancellationRequested)
            {
                chatPELTAVIAViewPanel.Clear();
                _CurrentCPRInstructionState = CPRInstructionState.StandBy;
                _pisource.Dispose();
                _pisource = null;
                return;
            }

            // This is the depth practice window, with the same 30-second length as the posture
            // drill.
            await WaitTimer(30);

            chatPELTAVIAViewPanel.Add("실습을 종료하겠습니다.", Colors.Black, true);
            await TextToSpeech.Default.SpeakAsync("실습을 종료하겠습니다.").ConfigureAwait(true);

            if (_currentInstructionResult.Count > 0)
            {
                // Depth is scored by the same rule as posture: Level divided by Count, rounded,
                // and a pass needs 80 or more from at least 30 compressions.
                double point = Math.Round(_currentInstructionResult.Level / _currentInstructionResult.Count);

                chatPELTAVIAViewPanel.Add($"{_currentInstructionResult.Count}회 압박하여 {point}점을 취득했습니다.", Colors.Black, true);
                if (point < 80.0 || _currentInstructionResult.Count < 30)
                {
                    chatPELTAVIAViewPanel.Add("압박깊이를 정확히 해주세요.", Colors.Red, true);
                    await TextToSpeech.Default.SpeakAsync("압박깊이를 정확히 해주세요.").ConfigureAwait(true);
                }
                else
                {
                    chatPELTAVIAViewPanel.Add("압박깊이가 정확합니다.", Colors.Black, true);
                    await TextToSpeech.Default.SpeakAsync("압박깊이가 정확합니다.").ConfigureAwait(true);
                }
            }
            else
            {
                chatPELTAVIAViewPanel.Add("압박깊이 연습이 진행되지 않았습니다.", Colors.Red, true);
                await TextToSpeech.Default.SpeakAsync("압박깊이  연습이 진행되지 않았습니다.").ConfigureAwait(true);
            }

            // Unlike the other checks, this one leaves the panel as it is, so the depth feedback
            // stays visible after a cancel.
            if (_token.IsCancellationRequested)
            {
                _CurrentCPRInstructionState = CPRInstructionState.StandBy;
                _pisource.Dispose();
                _pisource = null;
                return;
            }

            // This switches to the recoil stage with a new result before the spoken prompt and the
            // popup that gate the recoil drill.
            _CurrentCPRInstructionState = CPRInstructionState.RelaxInstruction;
            _currentInstructionResult = new InstructionResult();

            await TextToSpeech.Default.SpeakAsync("다음 단계 실습이 준비되셨으면 화면에 압박이완 실습 시작을 터치해주세요.").ConfigureAwait(true);

            screenHeight = this.Height;
            screenWidth = this.Width;

            // The popup is rebuilt from the new state, so its content follows the recoil stage,
            // sized the same way as before.
            properties = new CPRPraticsInfoPopup(_CurrentCPRInstructionState)
            {
                Size = new Size(screenWidth * 0.7, screenHeight * 0.8),

            };

            result = await this.ShowPopupAsync(properties);

            if (result is bool)
            {
                bool practice = (bool)result;

                if (practice == false)
                    return;
            }
            chatPELTAVIAViewPanel.Add("EvalData", "pi3.svg", true);
            chatPELTAVIAViewPanel.Add("압박이완 실습입니다. 화면과 같이 가슴이 충분히 복구될수 있도록 이완을 해주세요. 준비가 되셨다면 30초 동안 연습을 시작하세요.", Colors.Black, true);
            await TextToSpeech.Default.SpeakAsync("압박이완 실습입니다. 화면과 같이 가슴이 충분히 복구될수 있도록 이완을 해주세요. 준비가 되셨다면 30초 동안 연습을 시작하세요.").ConfigureAwait(true);
            if (_token.IsCancellationRequested)
            {
                chatPELTAVIAViewPanel.Clear();
                _CurrentCPRInstructionState = CPRInstructionState.StandBy;
                _pisource.Dispose();
                _pisource = null;
                return;
            }

            // The cancellation check follows straight after the wait, so a cancel during the
            // recoil window skips the closing message and the scoring.
            await WaitTimer(30);

            if (_token.IsCancellationRequested)
            {
                chatPELTAVIAViewPanel.Clear();
                _CurrentCPRInstructionState = CPRInstructionState.StandBy;
                _pisource.Dispose();
                _pisource = null;
                return;
            }

            chatPELTAVIAViewPanel.Add("실습을 종료하겠습니다.", Colors.Black, true);
            await TextToSpeech.Default.SpeakAsync("실습을 종료하겠습니다.").ConfigureAwait(true);

            if (_currentInstructionResult.Count > 0)
            {

                // Recoil is scored from LevelSecond instead of Level, with the same thresholds.
                // For example, LevelSecond 2700 over Count 30 gives 90, which passes.
                double point = Math.Round(_currentInstructionResult.LevelSecond / _currentInstructionResult.Count);
                chatPELTAVIAViewPanel.Add($"{_currentInstructionResult.Count}회 압박하여 {point}점을 취득했습니다.", Colors.Black, true);

                if (point < 80.0 || _currentInstructionResult.Count < 30)
                {
                    chatPELTAVIAViewPanel.Add("압박이완을 정확히 해주세요.", Colors.Red, true);
                    await TextToSpeech.Default.SpeakAsync("압박이완을 정확히 해주세요.").ConfigureAwait(true);
                }
                else
                {
                    chatPELTAVIAViewPanel.Add("압박이완이 정확합니다.", Colors.Black, true);
                    await TextToSpeech.Default.SpeakAsync("압박이완이 정확합니다.").ConfigureAwait(true);
                }
            }
            else
            {
                chatPELTAVIAViewPanel.Add("압박이완 연습이 진행되지 않았습니다.", Colors.Red, true);
                await TextToSpeech.Default.SpeakAsync("압박이완 연습이 잰행되지 않았습니다.").ConfigureAwait(true);
            }

            if (_token.IsCancellationRequested)
            {
                chatPELTAVIAViewPanel.Clear();
                _CurrentCPRInstructionState = CPRInstructionState.StandBy;
                _pisource.Dispose();
                _pisource = null;
                return;
            }

            // This moves to the rate stage with a new result, ready for the popup below.
            _CurrentCPRInstructionState = CPRInstructionState.IntervalInstruction;
            _currentInstructionResult = new InstructionResult();

            await TextToSpeech.Default.SpeakAsync("다음 단계 실습이 준비되셨으면 화면에 압박속도 실습 시작을 터치해주세요.").ConfigureAwait(true);

            if (_token.IsCancellationRequested)
            {
                chatPELTAVIAViewPanel.Clear();
                _CurrentCPRInstructionState = CPRInstructionState.StandBy;
                _pisource.Dispose();
                _pisource = null;
                return;
            }

            screenHeight = this.Height;
            screenWidth = this.Width;

            properties = new CPRPraticsInfoPopup(_CurrentCPRInstructionState)
            {
                Size = new Size(screenWidth * 0.7, screenHeight * 0.8),

            };

            result = await this.ShowPopupAsync(properties);

            if (result is bool )
            {
                bool practice = (bool)result;

                if (practice == false )
                    return;
            }


            chatPELTAVIAViewPanel.Add("EvalData", "pi4.svg", true);
            chatPELTAVIAViewPanel.Add("압박속도 실습입니다. 압박속도는 분당 100에서 120회의 속도로 압박합니다. 준비가 되셨다면 30초 동안 연습을 시작하세요.", Colors.Black, true);
            // The speech stops after the rate sentence, and the start request is then shown and
            // spoken separately as the metronome prompt.
            await TextToSpeech.Default.SpeakAsync("압박속도 실습입니다. 압박속도는 분당 100에서 120회의 속도로 압박합니다. ").ConfigureAwait(true);
            chatPELTAVIAViewPanel.Add("준비되셨으면, 메트로놈 소리에 맞추어 30초동안 연습을 시작하세요.", Colors.Black, true);
            await TextToSpeech.Default.SpeakAsync("준비되셨으면, 메트로놈 소리에 맞추어 30초동안 연습을 시작하세요.").ConfigureAwait(true);

            if (_token.IsCancellationRequested)
            {
                chatPELTAVIAViewPanel.Clear();
                _CurrentCPRInstructionState = CPRInstructionState.StandBy;
                _pisource.Dispose();
                _pisource = null;
                return;
            }

            // The tick.wav metronome starts only after the cancellation check, so a cancel before
            // the window plays no metronome. It then runs into the 30-second wait so the user can
            // pace compressions to it.
            AudioHelper.Instance.PlayAudio("tick.wav");

            await WaitTimer(30);

            if (_token.IsCancellationRequested)
            {
                chatPELTAVIAViewPanel.Clear();
                _CurrentCPRInstructionState = CPRInstructionState.StandBy;
                _pisource.Dispose();
                _pisource = null;
                return;
            }

            chatPELTAVIAViewPanel.Add("실습을 종료하겠습니다.", Colors.Black, true);
            await TextToSpeech.Default.SpeakAsync("실습을 종료하겠습니다.").ConfigureAwait(true);

            if (_currentInstructionResult.Count > 0)
            {
                // Rate is scored from Level again: rounded average, with a pass at 80 or more from
                // at least 30 compressions.
                double point = Math.Round(_currentInstructionResult.Level / _currentInstructionResult.Count);
                chatPELTAVIAViewPanel.Add($"{_currentInstructionResult.Count}회 압박하여 {point}점을 취득했습니다.", Colors.Black, true);
                if (point < 80.0 || _currentInstructionResult.Count < 30)
                {
                    chatPELTAVIAViewPanel.Add("압박속도를 정확히 해주세요.", Colors.Red, true);
                    await TextToSpeech.Default.SpeakAsync("압박속도를 정확히 해주세요.").ConfigureAwait(true);
                }
                else
                {
                    chatPELTAVIAViewPanel.Add("압박속도가 정확합니다.", Colors.Black, true);
                    await TextToSpeech.Default.SpeakAsync("압박속도가 정확합니다.").ConfigureAwait(true);
                }
            }
            else
            {
                chatPELTAVIAViewPanel.Add("압박속도 진행되지 않았습니다.", Colors.Red, true);
                await TextToSpeech.Default.SpeakAsync("압박속도 진행되지 않았습니다.").ConfigureAwait(true);
            }



            // The drills are marked complete before the cancellation check, so a cancel at this
            // point still sends the state back to StandBy.
            _CurrentCPRInstructionState = CPRInstructionState.CompleteInstruction;

            if (_token.IsCancellationRequested)
            {
                chatPELTAVIAViewPanel.Clear();
                _CurrentCPRInstructionState = CPRInstructionState.StandBy;
                _pisource.Dispose();
                _pisource = null;
                return;
            }

            chatPELTAVIAViewPanel.Add("이상으로 CPR 단계별 실습을 마칩니다.", Colors.Black, true);
            await TextToSpeech.Default.SpeakAsync("이상으로 CPR 단계별 실습을 마칩니다.").ConfigureAwait(true);
            chatPELTAVIAViewPanel.Add("다음은 종합실습 입니다.", Colors.Black, true);
            await TextToSpeech.Default.SpeakAsync("다음은 종합실습 입니다.").ConfigureAwait(true);

            if (_token.IsCancellationRequested)
            {
                chatPELTAVIAViewPanel.Clear();
                _CurrentCPRInstructionState = CPRInstructionState.StandBy;
                _pisource.Dispose();
                _pisource = null;
                return;
            }


            chatPELTAVIAViewPanel.Add("충분히 휴식을 취해 주시고 준비되셨으면 화면에 종합실습 시작을 터치해주세요.", Colors.Black, true);
            await TextToSpeech.Default.SpeakAsync("충분히 휴식을 취해 주시고 준비되셨으면 화면에 종합실습 시작을 터치해주세요.").ConfigureAwait(true);

            if (_token.IsCancellationRequested)
            {
                chatPELTAVIAViewPanel.Clear();
                _CurrentCPRInstructionState = CPRInstructionState.StandBy;
                _pisource.Dispose();
                _pisource = null;
                return;
            }

            screenHeight = this.Height;
             screenWidth = this.Width;

            // This popup gates the combined practice and is built from CompleteInstruction.
            properties = new CPRPraticsInfoPopup(_CurrentCPRInstructionState)
            {
                Size = new Size(screenWidth * 0.7, screenHeight * 0.8),

            };

             result = await this.ShowPopupAsync(properties);

            if (result is bool)
            {
                bool practice = (bool)result;

                // Unlike the earlier popups, a false result here also sets StandBy and releases
                // _pisource before leaving.
                if (practice == false)
                {
                    _CurrentCPRInstructionState = CPRInstructionState.StandBy;
                    _pisource.Dispose();
                    _pisource = null;
                    return;
                }
            }

            chatPELTAVIAViewPanel.Add("종합실습을 시작하세요.", Colors.Black, true);
            await TextToSpeech.Default.SpeakAsync("종합실습을 시작하세요.").ConfigureAwait(true);
            // DoComplexPraticsInstruction stays set after the method returns, because the
            // successful path never resets to StandBy.
            _CurrentCPRInstructionState = CPRInstructionState.DoComplexPraticsInstruction;

            // The source is released on the successful path, and no later step reads _pitoken.
            _pisource.Dispose();
            _pisource = null;


            // The step-drill messages are cleared from the panel before completion is reported.
            chatPELTAVIAViewPanel.Clear();

            // The StepEducationComplete command is wrapped in a ParserResult tagged
            // "CPRDeviceCommand" and sent from within a main-thread call.
            await MainThread.InvokeOnMainThreadAsync(() => {


                CPRDeviceCommand did = new CPRDeviceCommand() { Command = "StepEducationComplete" };
                DeviceService.ParserResult dresult = new DeviceService.ParserResult() { Result = "CPRDeviceCommand", Data = did };

                // BLE is tried first. When it is connected, the JSON string is turned into bytes
                // with Encoding.Default, which is UTF-8 on .NET, and sent through the BLE server.
                // Otherwise the same JSON string goes through MicroPlatformPubSub to
                // CuratorShareMicroCode.
                if (_isServiceBLEConnected)
                {
                    DependencyService.Get<IBLEServerService>().Send(System.Text.Encoding.Default.GetBytes(JSONDataController.GetJSONStringFromData(dresult)));
                }
                else
                {
                    MicroPlatformPubSub.Instance.SendTo(CuratorShareMicroCode, JSONDataController.GetJSONStringFromData(dresult));
                }
            });
        }
        catch (Exception e)
        {
            // Logging is dispatched to the page's dispatcher. The text joins the exception
            // message, the inner message if there is one, and the stack trace. A missing inner
            // exception adds nothing, because ?. gives null and concatenation treats null as
            // empty.
            this.Dispatcher.Dispatch(async () =>
            {
                LogServiceHelper.Instance.Log(MicroCode, "Error", this.GetType().FullName, e.Message + e.InnerException?.Message + " " + e.StackTrace);
            });
        }
    }

    /// <summary>
    /// Narrates the three-part course: step practice, combined practice, and a two-minute
    /// evaluation with two attempts. It then switches to self-training and reports
    /// VideoEducationComplete. It returns a Task, so unlike the drill method its exceptions reach
    /// whoever awaits it. It has no cancellation points, so once started it speaks the whole
    /// script.
    /// </summary>
    async Task OperationInstruction()
    {
        // bk.svg is shown during the welcome narration and is replaced by pi8.svg just before the
        // real-time feedback graph is described.
        evalStepImage.Source = "bk.svg";

        await TextToSpeech.Default.SpeakAsync("CPR 실습 부스에 오신 것을 환영합니다.").ConfigureAwait(true);
        await TextToSpeech.Default.SpeakAsync("온라인 교육은 잘 들으셨죠? 이론 평가 합격을 축하드립니다.").ConfigureAwait(true);
        await TextToSpeech.Default.SpeakAsync("이제 실습을 하신 후 평가만 통과하시면 최종 수료됩니다.").ConfigureAwait(true);
        await TextToSpeech.Default.SpeakAsync("CPR 실습진행 과정을 안내 드리겠습니다.").ConfigureAwait(true);
        // Two-second pauses separate the spoken parts of the course description.
        await Task.Delay(2000);


        await TextToSpeech.Default.SpeakAsync("첫번째 과정은 단계별 실습입니다.").ConfigureAwait(true);

        await TextToSpeech.Default.SpeakAsync("단계별 실습은 압박위치 및 자세, 압박 깊이, 압박 이완, 압박 속도에 대하여 각각 30초씩 실습을 진행합니다.").ConfigureAwait(true);
        await Task.Delay(2000);




        await TextToSpeech.Default.SpeakAsync("두번째 과정은 종합실습과정입니다.").ConfigureAwait(true);
        await TextToSpeech.Default.SpeakAsync("단계별로 실습하신 압박위치 및 정확한 자세, 압박깊이, 완전이완, 압박속도 4가지를 종합적으로 실습 해볼 수 있는 과정입니다.").ConfigureAwait(true);
        await Task.Delay(2000);




        await TextToSpeech.Default.SpeakAsync("마지막 과정은 CPR 평가입니다.").ConfigureAwait(true);
        await TextToSpeech.Default.SpeakAsync("CPR 평가는 이분간 진행되며, 평가 기회는 두번 주어지니 최선을 다해주세요").ConfigureAwait(true);
        evalStepImage.Source = "pi8.svg";
        await Task.Delay(2000);

        await TextToSpeech.Default.SpeakAsync("다음은 CPR 실시간 피드백에 대한 설명입니다. 실시간 피드백 그래프가 파란색일 때 정상적인 CPR을 수행하고 있다는 표시입니다.실시간 그래프를 파란색으로 만들어 주세요.").ConfigureAwait(true);



        await TextToSpeech.Default.SpeakAsync("지금부터 실습을 시작하겠습니다.").ConfigureAwait(true);

        await Task.Delay(2000);
        // The flag is set only after the whole script has been spoken, before the mode change
        // below.
        _videoeducationcomplete = true;
        // This is awaited, so self-training mode is set before the tab switch and before
        // VideoEducationComplete is sent.
        await SetCheckCPROperationMode(CPROperationState.SelfTranining, true);

        // This is set directly instead of through MainThread, and it depends on the earlier
        // ConfigureAwait(true) awaits having kept the continuation on the captured context.
        kindMethodTab.SelectedIndex = 1;

        // The send is the same as for step completion, but the command is VideoEducationComplete
        // and it is not wrapped in a main-thread call.
        CPRDeviceCommand did = new CPRDeviceCommand() { Command = "VideoEducationComplete" };
        DeviceService.ParserResult dresult = new DeviceService.ParserResult() { Result = "CPRDeviceCommand", Data = did };


        if (_isServiceBLEConnected)
        {
            DependencyService.Get<IBLEServerService>().Send(System.Text.Encoding.Default.GetBytes(JSONDataController.GetJSONStringFromData(dresult)));
        }
        else
        {
            MicroPlatformPubSub.Instance.SendTo(CuratorShareMicroCode, JSONDataController.GetJSONStringFromData(dresult));
        }
    }
}
