/*
 * Holds settings with DataAnnotations range limits and display labels, and reports changes through
 * INotifyPropertyChanged. Setting a property raises no event, so callers assign values and then
 * call Update to notify bound listeners in one batch.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
namespace TalmeRix{
    public class CPREnvData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling member's name when no argument is given, and the
        /// null-conditional invoke does nothing when there are no subscribers.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises events for five properties; CCStandbyInterval, CuratorGroupKey and CuratorKey get
        /// none here.
        /// </summary>
        public void Update()
        {
            OnPropertyChanged(nameof(CycleCount));
            OnPropertyChanged(nameof(CCCount));
            OnPropertyChanged(nameof(ARCount));
            OnPropertyChanged(nameof(BLEModeEnable));
            OnPropertyChanged(nameof(EvalPracticeLevel));
        }

        /// <summary>
        /// Range limits are inclusive and apply only when a DataAnnotations validator runs, so a
        /// direct assignment outside them is not rejected.
        /// </summary>
        [Range(1, 10, ErrorMessage = "평가반복횟수는  1에서 10범위에서 설정가능합니다.")]
        [Display(ShortName = "평가반복횟수", Prompt = "반복횟수를 입력하세요")]
        public int CycleCount { get; set; } = 1;

        [Range(10, 60, ErrorMessage = "가슴압박 반복횟수는  10에서 60범위에서 설정가능합니다.")]
        [Display(ShortName = "흉부압박 반복횟수", Prompt = "흉부압박 반복횟수를 입력하세요")]
        public int CCCount { get; set; } = 30;

        [Range(0, 60, ErrorMessage = "가슴압박 반복시 대기사간은  0초에서 60초범위에서 설정가능합니다.")]
        [Display(ShortName = "흉부압박 반복시 대기사간(초)", Prompt = "흉부압박 반복시 대기사간을 입력하세요")]
        public int CCStandbyInterval { get; set; } = 5;

        /// <summary>
        /// Defaults to 0, the lower bound of its range.
        /// </summary>
        [Range(0, 10, ErrorMessage = "인공호흡 반복횟수는  0에서 10범위에서 설정가능합니다.")]
        [Display(ShortName = "인공호흡 반복횟수", Prompt = "인공호흡 반복횟수를 입력하세요")]
        public int ARCount { get; set; }

        [Display(ShortName = "불루투스 연결허용", Prompt = "불루투스 연결을 허용합니다.")]
        public bool BLEModeEnable { get; set; } = false;

        /// <summary>
        /// Stays null until assigned.
        /// </summary>
        [Display(ShortName = "Curator Group Key", Prompt = "Curator Group Key를 입력하세요")]
        public string CuratorGroupKey { get; set; }

        [Display(ShortName = "Curator Key", Prompt = "Curator Key를 입력하세요")]
        public string CuratorKey { get; set; }


        [Range(50, 100, ErrorMessage = "심폐소생술평가통과점수은  50점이상으로 설정가능합니다.")]
        [Display(ShortName = "심폐소생술평가통과점수", Prompt = "심폐소생술평가통과점수를 입력하세요")]
        public int EvalPracticeLevel { get; set; } = 80;
    }
}
