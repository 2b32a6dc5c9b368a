/*
 * Builds a view that shows one CPR training result, taking its values from a DataItem chosen by
 * the item's Name. The DataItem constructor fills plain string and int properties from the item's
 * Properties, and only then loads the XAML and sets itself as BindingContext. Because none of
 * these properties raise change notifications, the bindings see only the values present when
 * BindingContext is set. For "LocalCPREvalResult" it may first replace Data with an item read from
 * a JSON file in the app data directory.
 */
namespace TalmeRix;

using System;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using DravaRen.Data;
using Newtonsoft.Json;

public partial class CPRTrainingResultViewModelTemplate : ContentView
{
	public CPRTrainingResultViewModelTemplate()
	{
		InitializeComponent();
		// The XAML binds straight to this control's own properties.
		this.BindingContext = this;
	}

	public string TimestampString { get; set; }
	public string DurationString { get; set; }
	public string MaxCycleCount { get; set; }
	public string MAXARRunCount { get; set; }
	public string MAXCCRunCount { get; set; }
	public string TotalCPRLevel { get; set; }
	public string TotalCCLevel { get; set; }
	public string TotalARLevel { get; set; }
	public string TotalHOTLevel { get; set; }
	public string TotalCCFLevel { get; set; }

	/// <summary>
	/// Any Name other than the two handled cases leaves every display property at its default, but
	/// the view is still built.
	/// </summary>
	public CPRTrainingResultViewModelTemplate(DataItem data)
	{
		try
		{
			this.Data = data;
			switch (data.Name)
			{
				case "LocalCPREvalP400Result":
					try
					{
						// A missing timestamp key falls back to the current UTC time, so a missing
						// end gives a duration measured up to now.
						var endOn = Data.Properties.Get("LastTimeestamp") != null? DateTime.Parse(Data.Properties.Get("LastTimeestamp") as string) : DateTime.UtcNow;
						var startOn = Data.Properties.Get("Timeestamp") != null? DateTime.Parse(Data.Properties.Get("Timeestamp") as string) : DateTime.UtcNow;
						var startOnToLocal = startOn.ToLocalTime();
						TimestampString = startOnToLocal.ToString("yyyy-MM-dd HH:mm:ss"); 
						// The mm\:ss format drops hours; for example, a start of 10:00:00 and an
						// end of 10:01:35 gives "01:35".
						DurationString = (endOn - startOn).ToString("mm\\:ss");
						MaxCycleCount = Data.Properties.Get("MaxCycleCount") as string;
						MAXARRunCount = Data.Properties.Get("MAXARRunCount") as string;
						MAXCCRunCount = Data.Properties.Get("MAXCCRunCount") as string;
						// Math.Round uses banker's rounding by default, so "87.6" gives "88" and
						// "2.5" gives "2". If any key here is missing or fails to parse, the
						// assignments after it are skipped and those properties stay null.
						TotalCPRLevel = Math.Round(double.Parse(Data.Properties.Get("TotalCPRLevel") as string)).ToString();
						TotalCCLevel = Math.Round(double.Parse(Data.Properties.Get("TotalCCLevel") as string)).ToString();
						TotalARLevel = Math.Round(double.Parse(Data.Properties.Get("TotalARLevel") as string)).ToString();
						TotalHOTLevel = Math.Round(double.Parse(Data.Properties.Get("TotalHOTLevel") as string)).ToString();
						TotalCCFLevel = Math.Round(double.Parse(Data.Properties.Get("TotalCCFLevel") as string)).ToString();
					}
					catch (Exception e)
					{

					} 
					break;
				case "LocalCPREvalResult":
					var fileName = data.Properties.Get("FileName") as string;
					if (!string.IsNullOrEmpty(fileName))
					{
						var jsonFilename = Path.Combine(FileSystem.AppDataDirectory,fileName);
						if (File.Exists(jsonFilename))
						{
							var jsonString = File.ReadAllText(jsonFilename);
							// The file's item replaces Data entirely. DateParseHandling.None keeps
							// date-looking values as text for the string casts below.
							this.Data = JsonConvert.DeserializeObject<DataItem>(jsonString
								, new JsonSerializerSettings
								{
									DateParseHandling = DateParseHandling.None
								});
						}
					}	
					// These parses sit outside the inner try. A missing or non-numeric value jumps
					// to the outer catch, which skips the list and TimeStamp.
					CPREvalLevel = int.Parse(Data.Properties.Get("CPREvalLevel") as string);
					CPRDeptLevel = int.Parse(Data.Properties.Get("CPRDeptLevel") as string);
					CPRDeptSucessCount = int.Parse(Data.Properties.Get("CPRDeptSucessCount") as string);
					CPRSpeedLevel = int.Parse(Data.Properties.Get("CPRSpeedLevel") as string);
					CPRSpeedSucessCount = int.Parse(Data.Properties.Get("CPRSpeedSucessCount") as string);
					CPRRelaxLevel = int.Parse(Data.Properties.Get("CPRRelaxLevel") as string);
					CPRRelaSucessCount = int.Parse(Data.Properties.Get("CPRRelaSucessCount") as string);
					CPRPostureLevel = int.Parse(Data.Properties.Get("CPRPostureLevel") as string);
					CPRPostureSucessCount = int.Parse(Data.Properties.Get("CPRPostureSucessCount") as string);

					
					
					// Each entry pairs a label with one of the four sub-levels parsed above.
					CPResultDataList = new ObservableCollection<CPRResultData>

					{
						new CPRResultData{Kind = "깊이", Level = CPRDeptLevel },
						new CPRResultData{Kind = "속도", Level = CPRSpeedLevel },
						new CPRResultData{Kind = "이완", Level =CPRRelaxLevel },
						new CPRResultData{Kind = "자세", Level = CPRPostureLevel },
					};

					try
					{
						var TimeStampToLocal = DateTime.Parse(Data.Properties.Get("LastTimeestamp") as string).ToLocalTime();
						// Combines the local long date and local long time of the last timestamp,
						// joined by " - ".
						TimeStamp = TimeStampToLocal.ToLongDateString() + " - " + DateTime.Parse(Data.Properties.Get("LastTimeestamp") as string).ToLocalTime().ToLongTimeString(); 
					}
					catch (Exception e)
					{

					}
					break;

			}

		}
		catch (Exception ex)
		{
			// Records the class name, the message, any inner message and the stack trace.
			Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
		}
		// Runs after loading so the non-notifying properties are already filled when the bindings
		// first read them.
		InitializeComponent();
		this.BindingContext = this;
	}

	public ObservableCollection<CPRResultData> CPResultDataList { get; set; }
    public string Guid {get;set;}

	public ICommand MDXItemCommand { get; set; }
	public CommandParamData CurrentCommandParamData { get; set; }
	public CommandParamData CurrentLongPressedCommandParamData { get; set; }
	public DataItem Data { get; set; }
	public DataItem ListOnData {get;set;}
	
	public string DeviceID { get; set; }
	public string DeviceName { get; set; }
	public int CPREvalLevel { get; set; }
	public int CPRDeptLevel { get; set; }
	public int CPRDeptSucessCount { get; set; }
	public int CPRSpeedLevel { get; set; }
	public int CPRSpeedSucessCount { get; set; }
	public int CPRRelaxLevel { get; set; }
	public int CPRRelaSucessCount { get; set; }
	public int CPRPostureLevel { get; set; }
	public int CPRPostureSucessCount { get; set; }
	public string TimeStamp { get; set; }
}
