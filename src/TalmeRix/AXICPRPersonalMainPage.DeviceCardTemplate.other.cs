// Out of the build (README.md, TalmeRix.csproj): the constructor of AXICPRPersonalMainPage.DeviceCardTemplate.xaml.cs, another
// version of the one AXICPRPersonalMainPage.xaml.cs builds; its view model (ViewModels.PersonalInformationViewModel)
// exists nowhere. Moved here unchanged.
using System.Diagnostics;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;

namespace TalmeRix;

public partial class AXICPRPersonalMainPage : ContentPage
{
	public AXICPRPersonalMainPage()
	{
		InitializeComponent();
		// This must come before SetNavigation and the checks below, which read the view model back
		// through BindingContext.
		BindingContext = new ViewModels.PersonalInformationViewModel();
		((ViewModels.PersonalInformationViewModel)this.BindingContext).SetNavigation(Navigation);

		// Ensure the PersonalInformation object and its properties are not null
		if (((ViewModels.PersonalInformationViewModel)BindingContext).Person != null)
		{
			// Debug.WriteLine is compiled only into DEBUG builds, so these lines log nothing in
			// release.
			Debug.WriteLine($"Name: {((ViewModels.PersonalInformationViewModel)BindingContext).Person.Name}");
			Debug.WriteLine($"Organization: {((ViewModels.PersonalInformationViewModel)BindingContext).Person.Organization}");
			Debug.WriteLine($"Address: {((ViewModels.PersonalInformationViewModel)BindingContext).Person.Address}");
			Debug.WriteLine($"Phone Number: {((ViewModels.PersonalInformationViewModel)BindingContext).Person.Phone}");
			Debug.WriteLine($"Email: {((ViewModels.PersonalInformationViewModel)BindingContext).Person.Email}");
		}
		else
		{
			Debug.WriteLine("Person is null");
		}
	}
}
