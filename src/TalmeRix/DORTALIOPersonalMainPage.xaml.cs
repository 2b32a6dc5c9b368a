/*
 * Handles taps in two list views on the page. One copies the tapped evaluator's details into CPR
 * evaluation panels, and the other connects to a tapped Bluetooth device while a busy indicator is
 * shown.
 */
using DeviceService;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using DravaRen.Helpers;
using Syncfusion.Maui.ListView;
using ItemTappedEventArgs = Syncfusion.Maui.ListView.ItemTappedEventArgs;
using System.Diagnostics;

namespace TalmeRix;

public partial class AXICPRPersonalMainPage : ContentPage
{
    private void evalUserItemsListView_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        var evaluser = e.DataItem as EvalUserViewModel;
        if (evaluser != null)
        {
            // Every panel with IsSelected set receives the evaluator, so one tap can assign it to
            // several panels, with one toast per panel; if no panel is selected, nothing changes.
            foreach (CPREvalPanel cpreval in CPREvalltems)
            {
                Trace.WriteLine($"{cpreval.IsSelected} {evaluser.EvalUserNameValue}");
                if (cpreval.IsSelected)
                {
                    cpreval.EvalUserGuid = evaluser.Guid;
                    cpreval.EvalUserName = evaluser.EvalUserNameValue;
                    cpreval.EvalUserKey = evaluser.EvalUserCodeValue;
                    cpreval.EvalUserContact = evaluser.MPValue;
                    cpreval.EvalUserAge = evaluser.Age.ToString();
                    cpreval.EvalUserGender = evaluser.Gender.ToString();
                    cpreval.Update();
                    SystemMessageHelper.ToastMessage($"{evaluser.EvalUserNameValue}가 평가자로 선택되었습니다.", ToastDuration.Long);
                }
            }
        }
    }

    private async void btDeviceItemsListView_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        if (e.DataItem is BTDevice selected)
        {
            // The drawer closes and the indicator starts before the await, so the list is hidden
            // during the connection attempt.
            navigationDrawer.IsOpen = false;
            busyindicator.IsVisible = true;
            busyindicator.IsRunning = true;
            SystemMessageHelper.ToastMessage($"{selected.Name}와 연결을 시도합니다.", ToastDuration.Long);
            // A null result from ConnectKnown counts as failure: the connect grid is shown again
            // and the alert is awaited; any other result hides the grid.
            if (await BluetoothDeviceServiceManager.Instance.ConnectKnown(selected.Device.Id) == null)
            {
                connectDeviceGrid.IsVisible = true;
                await DisplayAlert("블루트스 연결오류", $"{selected.Name}을 연결할수 없습니다. 점시후 연결을 다시 시도하세요", "확인");
            }
            else
            {
                connectDeviceGrid.IsVisible = false;
                SystemMessageHelper.ToastMessage($"{selected.Name}와 연결됩니다. 잠시 기다리세요", ToastDuration.Long);
            }
            // Runs after either branch, and on failure only once the alert is dismissed.
            busyindicator.IsVisible = false;
            busyindicator.IsRunning = false;
        }
    }
}
