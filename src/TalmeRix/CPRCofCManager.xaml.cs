/*
 * A popup that binds to itself and exposes two commands for its XAML to invoke. It also listens
 * for messenger messages sent under its own class name. Navigating with "Save" closes the popup
 * with a null result, and "ExitPage" closes it with false. Each close is awaited under a
 * five-second cancellation token, and every navigation parameter is traced afterwards.
 */
namespace TalmeRix;

using CommunityToolkit.Mvvm.Messaging;
using DravaRen;
using System;
using System.Threading;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using System.Diagnostics;
using Command = Microsoft.Maui.Controls.Command;

public partial class CPRCofCManager : CommunityToolkit.Maui.Views.Popup
{
    public CPRCofCManager()
    {
        // XAML elements are created before InitPage assigns BindingContext, so bindings resolve
        // against commands that already exist.
        InitializeComponent();
        InitPage();
        this.Closed += Popup_Closed;
        this.Opened += Popup_Opened;
    }

    /// <summary>
    /// Assigned once in InitPage with no change notification, so bindings see it only because
    /// BindingContext is set after both commands are created.
    /// </summary>
    public ICommand NavigateCommand { get; set; }
    public ICommand MDXContentItemCommand { get; set; }

    private void InitPage()
    {
        NavigateCommand = new Microsoft.Maui.Controls.Command<string>(async (param) =>
        {
            CancellationTokenSource cts;
            switch (param)
            {
                case "Save":
                    
                    // The token cancels after five seconds, bounding the awaited close. "Save"
                    // passes a null result while "ExitPage" passes false, so a caller awaiting the
                    // result can tell them apart.
                    cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                    await CloseAsync(null, cts.Token);
                    break;

                case "ExitPage":

                    cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                    await CloseAsync(false, cts.Token);
                    break;
                case "GoMenu":
                    break;
            }
            // This runs after the switch, so for the closing cases it is logged once CloseAsync
            // returns; other parameters are only logged.
            System.Diagnostics.Trace.WriteLine($"NavigateCommand = {param}");
   
        }, (arg) =>
        {
            // Every argument, including null, yields true, so the command is always executable.
            switch(arg)
            {
                case "ExitPELTAVIABook":
                    return true;
            }
            return true;
        });

        MDXContentItemCommand = new Microsoft.Maui.Controls.Command<object>(async (param) =>
        {
            switch(param)
            {
                case string val when val is string:
                    switch (val)
                    {
                        case "Selected":
                          
                            break;

                    }

                    break;
            }
         
            // A null parameter is traced with an empty type name, after the switch
            // has already done nothing.
            System.Diagnostics.Trace.WriteLine($"MDXContentItemCommand = {param?.GetType()}");
       
        }, (arg) =>
        {
            // Both the string branch and the default branch end in true, so every argument is
            // executable.
            switch (arg)
            {
                case string str:
                    switch (str)
                    {
                        case "VoiceRecoginition":
                           
                            
                            
                            break;
                    }
                    break;
                    default:
                    return true;
            }
            return true;
        });

        BindingContext = this;

        // The token is the runtime class name, so only messages sent with that token reach this
        // recipient. Each handled message is traced on the main thread.
        WeakReferenceMessenger.Default.Register<MessageData, string>(this, this.GetType().Name, (r, m) =>
        {

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                Trace.WriteLine(this.GetType().Name + " = " + m.Command);
                switch (m.Command)
                {

                    case "ExperienceCPR":
               

                        break;

                }

            });

        });

        (NavigateCommand as Command).ChangeCanExecute();

    }

    void Popup_Opened(object sender, CommunityToolkit.Maui.Core.PopupOpenedEventArgs e)
    {

        Dispatcher.Dispatch(async () =>
        {

        });

    }
    void Popup_Closed(object sender, CommunityToolkit.Maui.Core.PopupClosedEventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {

           
            
        });

    }

}
