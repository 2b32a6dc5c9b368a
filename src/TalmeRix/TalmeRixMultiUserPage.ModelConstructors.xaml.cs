/*
 * Gives the multi-user page two constructors, one of which accepts a page model.
 */
namespace TalmeRix;

public partial class TalmeRixMultiUserPage : ContentPage
{
	public TalmeRixMultiUserPage()
	{
	
	}
	
	public TalmeRixMultiUserPage(TalmeRixMultiUserPageModel model)
	{
		
	}
}
