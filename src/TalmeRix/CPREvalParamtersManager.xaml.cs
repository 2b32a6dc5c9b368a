/*
 * A MAUI page edits a bound CPREvalParamters object, stores it as "{machineId}.PARAM.JSON" in app
 * data and uploads that file to a cloud container. On appearing it reads MachineID from local
 * storage, then loads the existing file or writes and uploads defaults. NavigateCommand's "Save"
 * path confirms, stamps, writes and uploads; "ExitPage" pops the modal. An empty or missing id
 * skips file work.
 */
using Microsoft.Maui.Controls.PlatformConfiguration;
using DravaRen;
using DravaRen.Data;
using DravaRen.Helpers;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using TalmeRix.CloudServices;

namespace TalmeRix;

public partial class CPREvalParamtersManager : ContentPage
{
    /// <summary>
    /// Container name passed to every upload on this page.
    /// </summary>
    const string axicprdatacontainer = "axicprdatacontainer";
	/// <summary>
	/// Lazy builds one shared page on first access to Instance; the public constructor can still
	/// create separate pages.
	/// </summary>
	static readonly Lazy<CPREvalParamtersManager> instanceHolder = new (() => new CPREvalParamtersManager());
	public static CPREvalParamtersManager Instance => instanceHolder.Value;

    public string ShareUrl { get; set; } = "http://www.shareportal.example";

    public CPREvalParamtersManager()
	{
		InitializeComponent();
        InitPage();
	}

    public string? MicroCodeLink { get; set; }
    public System.Windows.Input.ICommand NavigateCommand { get; set; }

    public System.Windows.Input.ICommand MDXContentItemCommand { get; set; }

    
    /// <summary>
    /// The page is its own binding context, so XAML bindings resolve against NavigateCommand and
    /// CurrentCPREvalParamters.
    /// </summary>
    private  void InitPage()
    {
        this.NavigateCommand = new Command<string>(async (param) =>
        {
            switch (param)
            {

                case "Save":
                    { try
                        {
                            // DisplayAlert returns true only for the accept button, so declining
                            // leaves the file untouched.
                            bool respoinse = await DisplayAlert("확인", "현재설정으로 저장할까요?", "예", "아니요");
                            if (respoinse)
                            {
                                // A missing or non-string value becomes null through the as-cast,
                                // which the next check treats as no id.
                                string machineId = LocalStorageController.Instance.GetCommonDataItem().Properties.Get("MachineID") as string;

                                if (!string.IsNullOrEmpty(machineId))
                                {
                                    string filepath = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, $"{machineId}.PARAM.JSON");
                                    // Id and UTC time are stamped before writing, so the local
                                    // file and the uploaded copy carry both.
                                    CurrentCPREvalParamters.Guid = machineId;
                                    CurrentCPREvalParamters.Date = DateTime.UtcNow;
                                    DataController.SaveDataObject(filepath, CurrentCPREvalParamters);
                                    bool result = await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(filepath, $"{machineId}.PARAM.JSON", axicprdatacontainer);
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures in confirming, saving or uploading are only traced and are
                            // not shown to the user.
                            Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                        }

                    }
                    break;
                 
                case "ExitPage":
                    {
                        await Navigation.PopModalAsync();
                    }
                    break;
                   
            }

            // Runs for every parameter, including ones that match no case.
            Trace.WriteLine(string.Format("NavigateCommand = {0}", param));

        }, (arg) =>
        {
            // Always returns true, so the command is never disabled.
            bool result = true;
            return result;
        });

        // Created before BindingContext is set, so bindings start with a non-null object;
        // OnAppearing may replace it.
        this.CurrentCPREvalParamters = new CPREvalParamters();
        BindingContext = this;
        (this.NavigateCommand as Command).ChangeCanExecute();
    }

    public CPREvalParamters CurrentCPREvalParamters { get; set; }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Work is queued onto the main thread, and its exceptions are caught inside the lambda.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {

                string machineId = LocalStorageController.Instance.GetCommonDataItem().Properties.Get("MachineID") as string;

                if (!string.IsNullOrEmpty(machineId))
                {
                    string filepath = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, $"{machineId}.PARAM.JSON");
                    // No file yet for this machine, so the defaults are saved and uploaded.
                    if(!File.Exists(filepath))
                    {
                        CurrentCPREvalParamters.Guid = machineId;
                        CurrentCPREvalParamters.Date = DateTime.UtcNow;
                        DataController.SaveDataObject(filepath, CurrentCPREvalParamters);
                        bool result = await AICPRCloudServiceManagerV2.Instance.UploadFileToContainerAsync(filepath, $"{machineId}.PARAM.JSON", axicprdatacontainer);
                        if(result)
                        {
                           // The notification is raised only when the upload succeeds.
                           this.OnPropertyChanged(nameof(CurrentCPREvalParamters));
                        }
                    }
                    else
                    {
                        // This replaces the whole object, so bindings see the loaded values only
                        // after the change notification below.
                        CurrentCPREvalParamters = DataController.LoadDataObject<CPREvalParamters>(filepath);
                        this.OnPropertyChanged(nameof(CurrentCPREvalParamters));
                    }
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
            }
        });
    }
}
