namespace TalmeRix;

public partial class TalmeRixMultiUserPage : ContentPage
{
}
