// OUT OF THE BUILD (TalmeRix.csproj): first-commit members of MainPage.xaml.cs, kept unchanged.
// - ProcessBLEService: its CPRDeviceStatus, CCEventRelaxation, CCEventCompression, AREventInH and
//   CPRDeviceContect branches and CPRComplete's result page name what exists nowhere (BaseLib, CPREvalResult,
//   CPRDeviceStatus.Command, StartCompressionTimeSpan, StartColorChange, TimeRecALL, CheckCompressProc,
//   CPRDataList1/2, CEQID, CEQN, GetCPRData, CPRDeviceContect, CCPRControllerBR ...). MainPage.xaml.cs builds
//   the method with the branches whose members exist.
// - EnterAdminPopupAccept (the admin password): another version of the member TalmeRixMainPage.Commands.xaml.cs
//   holds; the page builds that fuller one (the SafeConnect QR code), which the page's admin popup asks for.
namespace TalmeRix;

public partial class TalmeRixMainPage : ContentPage
{
    /// <summary>
    /// Dispatches each parsed device result on the UI thread, because every branch touches bound
    /// properties or controls, then picks a branch by the Result text. A Result that matches no
    /// branch does nothing.
    /// </summary>
    private void ProcessBLEService(ParserResult restult)
    {
        Dispatcher.Dispatch(async () =>
        {
            // While the navigation drawer is open, or while a CPREvalMessagePopup is the current
            // page, incoming results are dropped rather than queued, so they are lost and not
            // deferred.
            var isVIEW = navigationDrawer.IsOpen;
            if (isVIEW == true)
            {
                return;
            }
            var currentPage = BaseLib.Helpers.NavigationHelper.GetCurrentPageInNavigationStack();
            if (currentPage is CPREvalMessagePopup)
            {
                return;
            }
            
            // Keeps only the latest environment data and raises the change notice by name so that
            // bindings to CurrentCPREnvData refresh.
            if (restult.Result == "CurrentCPREnvData")
            {
                var evalConOltem = restult.Data as CPREnvData;
                CurrentCPREnvData = evalConOltem;
                this.OnPropertyChanged("CurrentCPREnvData");
            }
            else   if (restult.Result == "CPRDeviceCommand")
            {
                var evalConOltem = restult.Data as CPRDeviceCommand;
                
                if(evalConOltem.Command == "RestrtCPREval")
                {

                }
            }
            else
            if (restult.Result == "CPRDeviceStatus")
            {
                var evalConOltem = restult.Data as CPRDeviceStatus;

                if (evalConOltem.Command == "CCReady")
                {

                }
            }
            else if (restult.Result == "CPREvalStart")
            {
                // The mode switch is awaited before the started flag is set, and the first tab
                // (index 0) is then forced; the index check sets SelectedIndex only when it
                // differs.
                await SetCheckCPROperationMode(CPROperationState.SelfTranining);
                
				_isEvalStarted = true;
				if (kindMethodTab.SelectedIndex != 0)
                {

                    kindMethodTab.SelectedIndex = 0;
                }    

           
            }

            else if (restult.Result == "CCReady")
            {
                // The Korean start cue is awaited, so InitCPREval and the tab switch happen only
                // after the speech ends; CCReady selects tab 0, while ARReady below selects tab 1.
                await TextToSpeech.Default.SpeakAsync("좋습니다. 시작하겠습니다.");
                InitCPREval();
                if (kindMethodTab.SelectedIndex != 0)
                {
                    kindMethodTab.SelectedIndex = 0;
                }
            }
            else if (restult.Result == "ARReady")
            {
                // Same steps as CCReady, but the second tab (index 1) is selected.
                await TextToSpeech.Default.SpeakAsync("좋습니다. 시작하겠습니다.");
                InitCPREval();
                if (kindMethodTab.SelectedIndex != 1)
                {
                    kindMethodTab.SelectedIndex = 1;
                }
            }
            else if (restult.Result == "CCEventRelaxation")
            {
                // DK names the kind of the relaxation record. "AR" and "CC" each add one CPRData
                // bar to CPRDataList, and every record, of either kind or neither, is then
                // appended to CPRDataList2.
                var evalConOltem = restult.Data as CPRSequenceDataTR;
                
                if (evalConOltem.DK == "AR")
                {
                    var erdata = evalConOltem.DA as CRPEvalAREventData;
                    // Times are made relative to the start of compression; for example, TS 15000
                    // with StartCompressionTimeSpan 12000 gives 3000. An AR bar is red with AId 1
                    // when ErrorCount is above 0, and white with AId 0 otherwise.
                    erdata.TimeSpan = (long)(evalConOltem.TS - StartCompressionTimeSpan);
                    StartColorChange(evalConOltem.DC, evalConOltem.TS - StartCompressionTimeSpan, (int)erdata.ErrorCount, evalConOltem.DV);

                    CPRData newCPRdata = new CPRData()
                    {
                        STIME = evalConOltem.TS - StartCompressionTimeSpan,
                        ETIME = TimeRecALL - 1,
                        IsAttChange = true,
                        DATTCOLOR = erdata.ErrorCount > 0 ? Colors.Red : Colors.White,
                        AId = erdata.ErrorCount > 0 ? 1 : 0
                    };
                    CPRDataList.Add(newCPRdata);
                    this.OnPropertyChanged("CPRDataList");


                }
                else if (evalConOltem.DK == "CC")
                {
                    var crpcc = evalConOltem.DA as CRPEvalCCEventDataTR;
                    crpcc.TimeSpan = evalConOltem.TS - StartCompressionTimeSpan;
                    // For CC, the color passed to StartColorChange comes from the record's Data (a
                    // CRPRelaxationInfo) rather than from DA.
                    var relaxinfo = evalConOltem.Data as CRPRelaxationInfo;
                    StartColorChange(relaxinfo.DC, evalConOltem.TS - StartCompressionTimeSpan, (int)crpcc.IsBreathOpen, evalConOltem.DV);

                    // IsBreathOpen sets the bar: 0 gives red with AId 1, while -1 and any other
                    // value give white with AId 0.
                    CPRData newCPRdata = new CPRData()
                    {
                        STIME = evalConOltem.TS - StartCompressionTimeSpan,
                        ETIME = TimeRecALL - 1,
                        IsAttChange = true,
                        DATTCOLOR = crpcc.IsBreathOpen == -1 ? Colors.White : crpcc.IsBreathOpen == 0 ? Colors.Red : Colors.White,
                        AId = crpcc.IsBreathOpen == -1 ? 0 : crpcc.IsBreathOpen == 0 ? 1 : 0
                    };
                    CPRDataList.Add(newCPRdata);
                    this.OnPropertyChanged("CPRDataList");
                }
                
                CPRDataList2.Add(evalConOltem);
                

            }
            else if (restult.Result == "CCEventCompression")
            {
                // A compression event looks up the bar its relaxation added, using TS minus
                // DA.TimeSpan made relative to the start of compression as the key, which must
                // equal that bar's STIME exactly. For example, TS 20000, DA.TimeSpan 5000 and a
                // start of 12000 give 3000, which matches the bar added at relative time 3000.
                var _Data = restult.Data as CPRSequenceDataTR;
                // This is computed before the branches below overwrite DA.TimeSpan, so the key
                // uses the value the event arrived with.
                var timespan = _Data.TS - _Data.DA.TimeSpan;
                switch (_Data.DK)
                {
                    case "AR":
                        var araed = _Data.DA as CRPEvalAREventData;
                        araed.TimeSpan = (long)(timespan - StartCompressionTimeSpan);
                        var cte = CPRDataList.First(p => p.STIME == araed.TimeSpan);
                        if (cte != null)
                        {
                            // A bar is recolored only when there is no interval error, the bar has
                            // no posture change, and at least one of the position, depth or speed
                            // error lists is non-empty, so a bar that passes always becomes red
                            // with AId 1. Any other bar keeps the color from its relaxation step.
                            if (HasCPRIntervalError == false &&
                                   cte.IsPostureChange == false &&
                                  ( araed.PosError.Count > 0 || araed.DepError.Count > 0 || araed.SpeedError.Count > 0)
                                 
                                 )
                            {
                                cte.DATTCOLOR = (araed.PosError.Count > 0 || araed.DepError.Count > 0 || araed.SpeedError.Count > 0) ? Colors.Red : Colors.Gray;
                                cte.AId =  (araed.PosError.Count > 0 || araed.DepError.Count > 0 || araed.SpeedError.Count > 0) ? 1 : -1;
                                
                                

                            }
                             
                            
                            this.OnPropertyChanged("CPRDataList");
                        }
                        else
                        {
                            return;
                        }
                        // StartColorChange runs after the bar update, with the full AR event, and
                        // CheckCompressProc then evaluates that event.
                        StartColorChange(araed.DC, timespan - StartCompressionTimeSpan, 0, -1, araed);

                        CheckCompressProc(araed);
                        break;
                    case "CC":
                        var cc = _Data.DA as CRPEvalCCEventDataTR;
                        cc.TimeSpan = timespan - StartCompressionTimeSpan;
                        var cte1 = CPRDataList.First(p => p.STIME == cc.TimeSpan);
                        if (cte1 != null)
                        {
                            // For CC, the bar turns red with AId 1 only when breathing was not
                            // open (IsBreathOpen 0), under the same interval and posture
                            // conditions.
                            if (HasCPRIntervalError == false &&
                                cte1.IsPostureChange == false &&
                                (cc.IsBreathOpen == 0 )
                              )
                            {
                                
                                cte1.DATTCOLOR = cc.IsBreathOpen == 0 ? Colors.Red : Colors.Gray;
                                cte1.AId = cc.IsBreathOpen == 0 ? 1 : -1;
                            }
                            this.OnPropertyChanged("CPRDataList");
                        }
                        else
                        {
                            return;
                        }
                        StartColorChange(cc.DC, (timespan - StartCompressionTimeSpan), (int)cc.IsBreathOpen, -1, null, cc.SpeedError);
                        
                        break;

                }

                // Each compression event that reaches this point is stored in CPRDataList1, tagged
                // with the session's CEQID and CEQN. Its TimeSpan is TS relative to the start of
                // compression, without subtracting DA.TimeSpan, so it differs from the key used to
                // find the bar.
                var serData = new CPRSequenceData()
                {
                    UUID = _Data.UUID,
                    EvalType = _Data.EvalType,
                    TimeSpan = _Data.TS - StartCompressionTimeSpan,
                    CEQID = CEQID,
                    CEQN = CEQN,
                    DataKind = _Data.DK,
                    Data = _Data.DA,

                };
                CPRDataList1.Add(serData);
            }
            else if (restult.Result == "AREventInH")
            {
                var evalConOltem = restult.Data as CPRSequenceData;
                // An AR event is checked by CheckCompressProc; an exception thrown there is traced
                // with its inner message and stack, so it does not escape the dispatched lambda.
                switch (evalConOltem.DataKind)
                {
                    case "CRPEvalAREventData":
                        try
                        {
                            CheckCompressProc((CRPEvalAREventData)evalConOltem.Data);
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine($"{ex.Message} - {ex.InnerException?.Message} {ex.StackTrace?.ToString()}");
                        }
                        break;
                    case "CRPEvalCCEventData":
                        try
                        {
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine($"{ex.Message} - {ex.InnerException?.Message} {ex.StackTrace?.ToString()}");
                        }
                        break;
                }
            }
            else if (restult.Result == "CPRComplete")
            {
                // The started flag is cleared first, and a result is built only in Evaluation
                // state. If GetPage finds no CPREvalResult page, a new one is created with the
                // result and pushed. Otherwise the evaluation is reset, the speech permission is
                // requested, two Korean closing lines are spoken in order, and GetCPRData reloads
                // the data.
                _isEvalStarted = false;
                var contentsItem = restult.Data as DravaRen.Data.DataItem;
                if (CurrentCPROperationState == CPROperationState.Evaulation)
                {
                   
                    CPREvalResult result = new CPREvalResult(restult);
                    result.CEQN = CEQN;
                    // The result's ECID and CEQID both take the page's CEQID.
                    result.CEQID = result.ECID =  CEQID;
                    var page = BaseLib.Helpers.NavigationHelper.GetPage(typeof(CPREvalResult));
                    if (page == null)
                    {
                        var newpage = BaseLib.Helpers.NavigationHelper.GetPage(typeof(CPREvalResult), result);
                        await Navigation.PushAsync(newpage);
                    }
                    else
                    {
                        InitCPREval();
                        await Microsoft.Maui.ApplicationModel.Permissions.RequestAsync<Microsoft.Maui.ApplicationModel.Permissions.Speech>();
                        await TextToSpeech.Default.SpeakAsync("훈련이 종료되었습니다.");
                        await TextToSpeech.Default.SpeakAsync("수고 많으셨습니다. 감사합니다.");

                        GetCPRData();
                        return;
                    }
                }
            }
            else if (restult.Result == "InitModeChanged")
            {
                var evalConOltem = restult.Data as CPREnvData;
            }
            else if (restult.Result == "CPRDeviceContect")
            {
                var evalConOltem = restult.Data as CPRDeviceContect;
                // Connect and DisConnect switch the controller button's icon and text to offer the
                // opposite action, and both leave it enabled; any other command changes nothing.
                switch (evalConOltem.Command)
                {
                    case "Connect":
                        CCPRControllerBR.Image = BaseLib.Helpers.ResourceHelper.GetImageFromResource("Images.bluetooth_32.png", typeof(TalmeRixMainPage));
                        CCPRControllerBR.IsEnabled = true;
                        CCPRControllerBR.Text = "CPR Controller연결 끊기";
                        break;
                    case "DisConnect":
                        CCPRControllerBR.Image = BaseLib.Helpers.ResourceHelper.GetImageFromResource("Images.bluetooth_disabled_32.png", typeof(TalmeRixMainPage));
                        CCPRControllerBR.IsEnabled = true;
                        CCPRControllerBR.Text = "CPR Controller연결 시작";
                        break;
                }
            }
        });
    }

    /// <summary>
    /// Opens the navigation drawer only when Password equals the fixed string, then clears Password
    /// and raises its change notice so that the bound entry empties; a mismatch leaves both the
    /// drawer and Password as they were.
    /// </summary>
    private async void EnterAdminPopupAccept()
    {
        if (string.Equals(Password, "ADMIN_PASSWORD_PLACEHOLDER"))
        {
            navigationDrawer.IsOpen = true;
            Password = null;
            OnPropertyChanged("Password");
        }
    }
}
