using Azure.Data.Tables;
using System.ComponentModel.DataAnnotations;

namespace TalmeRix
{
    /// <summary>
    /// Settings bag for scoring CPR practice. Only members with a Display attribute carry editor
    /// labels; the Underflow, Overflow and Weight members have none, and the three weights also
    /// carry a Range check.
    /// </summary>
    public class CPREvalParamters
    {
        /// <summary>
        /// Plain string, not System.Guid, so an empty or malformed value is kept as given rather
        /// than rejected.
        /// </summary>
        public string Guid { get; set; }
        /// <summary>
        /// Stored as given; no format is checked here.
        /// </summary>
        public string MicroCode { get; set; }
        /// <summary>
        /// Nullable, so a record with no date stays distinguishable from DateTime.MinValue.
        /// </summary>
        public DateTime? Date { get; set; }

        //가슴압박 가중치 평가
        [Range(1, 100, ErrorMessage = "가슴압박가중치는  0에서 100범위에서 설정가능합니다.")]
        [Display(ShortName = "가슴압박가중치", Prompt = "가슴압박가중치수를 입력하세요", GroupName = "평가가중치")]
        public double CCWeigh { get; set; } = 100;

        //인공호흡 가중치 평가
        [Range(1, 100, ErrorMessage = "인공호흡가중치가중치는  0에서 100범위에서 설정가능합니다.")]
        [Display(ShortName = "인공호흡가중치", Prompt = "인공호흡가중치를 입력하세요", GroupName = "평가가중치")]
        public double ARWeigh { get; set; } = 100;

        //HOT 가중치 평가
        [Range(1, 100, ErrorMessage = "HOT 가중치가중치는  0에서 100범위에서 설정가능합니다.")]
        [Display(ShortName = "HOT 가중치", Prompt = "HOT 가중치를 입력하세요", GroupName = "평가가중치")]
        public double HOTWeigh { get; set; } = 100;

        //압박 깊이 평가 활성화
        [Display(ShortName = "압박깊이점수활성화", Prompt = "압박깊이를 평가지표로 사용합니다.", GroupName = "평가활성화")]
        public bool EnableCCDepth { get; set; } = true;

        //압박 이완 평가 활성화
        [Display(ShortName = "이완점수활성화", Prompt = "이완를 평가지표로 사용합니다.", GroupName = "평가활성화")]
        public bool EnableCCRelax { get; set; } = true;
        //압박 자세 평가 활성화
        [Display(ShortName = "자세점수활성화", Prompt = "압박자세를 평가지표로 사용합니다.", GroupName = "평가활성화")]
        public bool EnableCCPosture { get; set; } = true;

        //압박 속도 평가 활성화
        [Display(ShortName = "압박속도활성화", Prompt = "압박속도를 평가지표로 사용합니다.", GroupName = "평가활성화")]
        public bool EnableCCSpeed { get; set; } = true;
        //심폐소생술 정상 압박 기준점
        public double NormalCCDepthUnderflow { get; set; } = 30;
        //심폐소생술 정상 압박 기준점(Underflow)의 가중치
        public double NormalCCDepthUnderflowWeight { get; set; } = 0.05;

        //심폐소생술 정상 압박 깊이 최소
        [Display(ShortName = "정상가슴압박 최소", Prompt = "정상휴부압박 최소 깊이를 입력하세요", GroupName = "평가범위")]
        public double NormalCCDepthMin { get; set; } = 50;
        //심폐소생술 정상 압박 깊이 최대
        [Display(ShortName = "정상가슴압박 최대", Prompt = "정상휴부압박 최대 깊이를 입력하세요", GroupName = "평가범위")]
        public double NormalCCDepthMax { get; set; } = 60;
        //심폐소생술 정상 압박 기준점 (Overflow)
        public double NormalCCDepthOverflow { get; set; } = 70;
        //심폐소생술 정상 압박 기준점(Overflow) 가중치
        public double NormalCCDepthOverflowWeight { get; set; } = 0.1;


        //심페소생술 정상 압박점수 이완 기준
        //정상 압박이완 최대
        [Display(ShortName = "정상가슴압박이완 최대", Prompt = "정상가슴압박이완 최대 깊이를 입력하세요", GroupName = "평가범위")]
        public double NormalCCRelaxMax { get; set; } = 5;
        //정상 압박이완 기준점 Underflow
        public double NormalCCRelaxUnderflow { get; set; } = 25;
        //정상 압박이완 기준점(Underflow)의 가중치
        public double NormalCCRelaxUndewWeight { get; set; } = 0.05;
        //심폐소생술 정상 압박이완 최소
        [Display(ShortName = "정상가슴압박이완 최소", Prompt = "정상가슴압박이완 최소 깊이를 입력하세요", GroupName = "평가범위")]
        public double NormalCCRelaxhMin { get; set; } = 0;
        //심폐소생술 정상 압박이완 자세 가중치
        public double NormalCCPostureWeight { get; set; } = 0.2;

        //심페소생술 정상 압박 회수 Underflow
        public int NormalCPMUnderflow { get; set; } = 60;
        //심페소생술 정상 압박회수(Underflow) 가중치
        public double NormalCPMUnderflowWeight { get; set; } = 0.25;
        //심폐소생술 분당 정상 압박 회수 정상 압박 최소횟수
        [Display(ShortName = "정상분당가슴압박수 최소", Prompt = "정상분당가슴압박수 최소횟수를 입력하세요", GroupName = "평가범위")]
        public int NormalCPMMMin { get; set; } = 100;
        //심폐소생술 분당 정상 압박 회수 정상 압박 최대횟수
        [Display(ShortName = "정상분당가슴압박수 최대", Prompt = "정상분당가슴압박수 최대횟수를 입력하세요", GroupName = "평가범위")]
        public int NormalCPMMax { get; set; } = 120;
        //심폐소생술 분당 정상 압박 회수 기준점(Overflow)
        public int NormalCPMOverflow { get; set; } = 140;
        //심페소생술 정상 압박점수 정상 압박회수 기준(Overflow) 가중치
        public double NormalCPMOverflowWeight { get; set; } = 0.6;

        //심페소생술 정상 압박비율 정상 압박이완 기준 Underflow
        public int NormalCCFUnderflow { get; set; } = 55;
        //심페소생술 정상 압박비율(Underflow) 가중치
        public double NormalCCFUnderflowWeight { get; set; } = 0.04;
        //심폐소생술 정상 압박비율 정상 압박이완 기준 최소비율
        [Display(ShortName = "정상가슴압박비율 최소(%)", Prompt = "흉부압박비율 최소비율를 입력하세요", GroupName = "평가범위")]
        public int NormalCCFMin { get; set; } = 55;
        //심폐소생술 정상 압박비율 정상 압박이완 기준 최대비율
        [Display(ShortName = "정상가슴압박비율 최대(%)", Prompt = "흉부압박비율 최대비율를 입력하세요", GroupName = "평가범위")]
        public int NormalCCFMax { get; set; } = 79;
        //심폐소생술 정상 압박비율 정상 압박 비율 완료 Overflow
        public int NormalCCFComplete { get; set; } = 80;
    }
}
