using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TalmeRix;

// Members the other pieces of this page use and none of them declares (as the sibling pages declare them).
public partial class TalmeRixMainPage
{
    const string axicprdatacontainer = "axicprdatacontainer";
    const string microdocumentblobcontainer = "microdocumentcontainer";

    bool _IsLoaded = false;

    // The CPR events of the running session, in the order they arrived.
    List<CPRSequenceData> _cprseqlist;

    int _videoplayIndex = 0;
    bool _videoeducationcomplete = false;

    IDispatcherTimer _reservationTimer;
    int _reservationtimercount, _maxreservationtimercount;
    DateTime? _startDate, _endDate;

    // The result record of the last completed evaluation.
    public DravaRen.Data.DataItem Data { get; set; }

    public class CPRResultData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Kind { get; set; }
        public double Level { get; set; }
    }
}
