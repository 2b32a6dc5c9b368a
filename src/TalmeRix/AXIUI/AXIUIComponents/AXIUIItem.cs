using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using System.ComponentModel;
using System.Windows.Input;

namespace TalmeRix.AXIUI.AXIUIComponents
{
    /// <summary>
    /// Every setter raises PropertyChanged with its own property name, so a bound view refreshes
    /// whenever a value is assigned, even when the new value equals the old one.
    /// </summary>
    public class AXIUIItem : INotifyPropertyChanged
    {

        /// <summary>
        /// This field and the other public fields can be written directly, which changes the value
        /// without raising PropertyChanged, so bound views keep showing the old value.
        /// </summary>
        public ContentView _blockContent;
        private ICommand _command;
        private AXIUICommandParam _commandParam;
        private ImageSource _coverImage;
        public string _titleText;
        private string _descriptionText;
        public Shadow _currentShadow;


        /// <summary>
        /// Gets or sets the BlockContent to display for the Presenting Layout Slot
        /// </summary>
        public ContentView BlockContent
        {
            get
            {
                return _blockContent;
            }
            set
            {
                _blockContent = value;
                this.OnPropertyChanged("BlockContent");
            }
        }

        /// <summary>
        /// Gets or sets the Command to execute when the button is clicked
        /// </summary>
        public ICommand Command
        {
            get
            {
                return _command;
            }
            set
            {
                _command = value;
                this.OnPropertyChanged("Command");
            }
        }

        /// <summary>
        /// Gets or sets the parameter for the Command
        /// </summary>
        public AXIUICommandParam CommandParam
        {
            get
            {
                return _commandParam;
            }
            set
            {
                _commandParam = value;
                this.OnPropertyChanged("CommandParam");
            }
        }

        /// <summary>
        /// Gets or sets the cover image to display for a shelf item
        /// </summary>
        public ImageSource CoverImage
        {
            get
            {
                return _coverImage;
            }
            set
            {
                _coverImage = value;
                this.OnPropertyChanged("CoverImage");
            }
        }

        /// <summary>
        /// Gets or sets the TitleText to display for Bubble View
        /// </summary>

        public string TitleText
        {
            get
            {
                return _titleText;
            }
            set
            {
                _titleText = value;
                this.OnPropertyChanged("TitleText");
            }
        }

        /// <summary>
        /// Gets or sets the DescriptionText to display for Bubble View
        /// </summary>
        public string DescriptionText
        {
            get
            {
                return _descriptionText;
            }
            set
            {
                _descriptionText = value;
                this.OnPropertyChanged("DescriptionText");
            }
        }

        /// <summary>
        /// Gets or sets the Shadow object of an Item
        /// </summary>

        public Shadow CurrentShadow
        {
            get
            {
                return _currentShadow;
            }
            set
            {
                _currentShadow = value;
                this.OnPropertyChanged("CurrentShadow");
            }

        }

        /// <summary>
        /// Gets or sets the Microcode string
        /// </summary>

        public string _microCode = "00000000";


        /// <summary>
        /// Returns the field's initial code until a value is assigned, and the setter stores null
        /// or a string of any length without checks.
        /// </summary>
        public string MicroCode
        {
            get
            {
                return _microCode;
            }
            set
            {
                _microCode = value;
                this.OnPropertyChanged("MicroCode");
            }

        }

        /// <summary>
        /// Gets or sets the Microcode QRCode url
        /// </summary>
        public string _microQRCode = "http://www.demo-shelf.example";


        /// <summary>
        /// Returns the field's initial link until set, and the setter stores any string unchecked.
        /// </summary>
        public string MicroQRCode
        {
            get
            {
                return _microQRCode;
            }
            set
            {
                _microQRCode = value;
                this.OnPropertyChanged("MicroQRCode");
            }

        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name passed must match the property name exactly, or bindings listening for that
        /// property do not refresh.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

    }

}
