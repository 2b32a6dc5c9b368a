namespace TalmeRix;

public partial class TestModeCuratorPage : ContentPage
{
}
