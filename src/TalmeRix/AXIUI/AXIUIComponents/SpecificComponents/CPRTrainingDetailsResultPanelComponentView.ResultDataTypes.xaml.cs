/*
 * Nested data types for the results panel: a plain sample record with time fields and a height,
 * and a result entry whose kind and level notify listeners only when Update is called.
 */
using Azure.Search.Documents.Models;
using Syncfusion.Maui.Charts;
using Microsoft.Maui.Controls;
using System.ComponentModel;

namespace TalmeRix.AXIUI.AXIUIComponents.SpecificComponents;

public partial class CPRTrainingDetailsResultPanelComponentView : ContentView
{
    public class CPRData
    {
        public int TimeTag {  get; set; }

        public int Timestamp { get; set; }

        public string Time { get; set; }

        public double Height { get; set; }
    }

    public class CPRResultData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The Kind and Level setters raise no notification, so callers set both and then call
        /// Update to raise PropertyChanged for each.
        /// </summary>
        public void Update()
        {
            OnPropertyChanged(nameof(Kind));
            OnPropertyChanged(nameof(Level));
        }

        public string Kind { get; set; }

        public double Level { get; set; }
    }
}
