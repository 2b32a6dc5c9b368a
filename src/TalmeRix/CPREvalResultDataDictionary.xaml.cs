/*
 * Builds a MAUI resource dictionary from its XAML markup.
 */
using Microsoft.Maui.Controls;


namespace TalmeRix
{

	public partial class CPREvalResultDataDictionary : ResourceDictionary
	{
		public CPREvalResultDataDictionary()
		{
			// Loads the markup's resources into this dictionary.
			InitializeComponent();
			
		}

		
	}
}
