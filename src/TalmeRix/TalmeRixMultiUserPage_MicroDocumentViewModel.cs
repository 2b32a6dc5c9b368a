/*
 * Holds display values for one micro-document entry, with images, access details and an item
 * command. The setters raise no PropertyChanged, so values set after binding are not shown. An
 * entry starts active with HasQNCode true, an eight-zero MicroCode, and four-zero QNCodeH and
 * QNCodeL until real values are assigned.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace TalmeRix;

public partial class TalmeRixMultiUserPage : ContentPage
{
    public class MicroDocumentViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool IsActive { get; set; } = true;

        public string MicroCode { get; set; } = "00000000";
        public string QNCodeH { get; set; } = "0000";
        public string QNCodeL { get; set; } = "0000";

        public bool HasQNCode { get; set; } = true;
 
      
        public MicroDocumentViewModel()
        {



        }


        public string Guid { get; set; }
        public string TitleText { get; set; }

        public string TimeStamp { get; set; }
        public string AbstractText { get; set; }

        public string AuthorInfo { get; set; }


        public ImageSource CoverImage { get; set; }

        public string Date { get; set; }

        public string DataSize { get; set; }

        public string MicroDocumentGuid { get; set; }

        public ImageSource UserTImage { get; set; }

        public ImageSource MarkImage { get; set; }
        public string CollabUserInfo { get; set; }


        public string AccessLevel { get; set; }

        public string Permission { get; set; }


        public ICommand MDXContentItemCommand { get; set; }

    }
}
