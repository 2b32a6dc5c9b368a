/*
 * Holds display values for one book entry: its guids, kind, title, abstract, cover and user
 * images, and the command invoked for it. The setters raise no PropertyChanged, so only values
 * present at binding time are shown. MicroQRCode starts with a fixed default address until
 * assigned.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TalmeRix;

public partial class TalmeRixMultiUserPage : ContentPage
{

    public class PELTAVIABookViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public string MicroQRCode { get; set; } = "http://www.docshelf.example";

        public PELTAVIABookViewModel()
        {



        }

        public System.Windows.Input.ICommand MDXContentItemCommand { get;  set; }

        public string Guid { get; set; }

        public string PELTAVIABookGuid { get; set; }

        public string TitleText { get; set; }

        public string TimeStamp { get; set; }

        public string AbstractText { get; set; }

        public ImageSource CoverImage { get; set; }
        public ImageSource UserTImage { get; set; }
        public string User { get; set; }
        public string MicroDocumentGuid { get; set; }

        public string PELTAVIABookKind { get; set; }
        public string MicroCode { get;set;}
   


    }
}
