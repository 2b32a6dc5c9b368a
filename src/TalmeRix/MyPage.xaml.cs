/*
 * A page binds itself as its own binding context and exposes two commands. Given "Save", the
 * navigate command sends the three entry fields' values as a user-info message on the "UserUpdate"
 * token, then shows a confirmation. The menu command only traces its parameter.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Storage;
using System.Diagnostics;
using System.Windows.Input;

namespace TalmeRix;

public partial class MyPage : ContentPage
{
    //---------------------------------------------------------
    public MyPage()
    {
        InitializeComponent();

        // InitPage reads the named entry controls, so it must run after InitializeComponent
        // creates them.
        InitPage();
    }

    //------------------------ Property -----------------------
    public ICommand NavigateCommand { get; set; }
    public ICommand MenuCommand { get; set; }

    //---------------------------------------------------------
    void InitPage()
    {
        NavigateCommand = new Command<string>(async (param) =>
        {
            if (param == "Save")
            {
                // Recipients registered for the "UserUpdate" token receive this message.
                WeakReferenceMessenger.Default.Send(new MessageData()
                {
                    Command = "UserUpdateInfo",
                    Data = new CPREvalUserInfo
                    {
                        UserName = editUserName.Text,
                        UserMobilePhone = editUserPhoneNO.Text,
                        UserCertiCode = editUserCode.Text
                    }
                }, "UserUpdate");

                await this.DisplayAlert("확인", " 평가자 이름을 " + editUserName.Text + "으로 설정했습니다.", "확인");
            }

            Trace.WriteLine(string.Format("NavigateCommand = {0}", param));
        }, (arg) =>
        {
            // Result stays true for any argument, so the command is never disabled.
            bool result = true;

            if (arg == "ExitPage") result = true;
            return result;
        });

        MenuCommand = new Command<object>(async (param) =>
        {
            if (param is CommandParamData)
            {
                CommandParamData data = param as CommandParamData;
                Trace.WriteLine("data = " + data.Guid + ", " + data.CommandParam);
            }
            //-----------------------
            Trace.WriteLine(string.Format("MenuCommand = {0}", param));
        }, (arg) =>
        {
            bool result = true;

            if (arg is string && ((string)arg) == "ExitPage") result = true;
            return result;
        });


        // This assignment follows both command assignments because the properties raise no change
        // notifications, so bindings read them only when the context is set.
        BindingContext = this;
    }
}
