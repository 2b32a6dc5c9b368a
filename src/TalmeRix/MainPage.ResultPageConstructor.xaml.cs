namespace TalmeRix;



/// <summary>
/// CPR 결과 상세 분석 페이지
/// </summary>
public partial class CPRResultFullAanalyticPage : ContentPage
{

    /// <summary>
    /// XAML bindings like Index and CPRExtDataltems resolve against this page's BindingContext.
    /// </summary>
    public CPRResultFullAanalyticPage()
    {
        InitializeComponent();
    }
}
