#pragma warning disable 1591

namespace TalmeRix {
	
	
	/// <summary>
	///  Designer class which holds resource IDs.
	/// </summary>
	public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant {
	}
}
#pragma warning restore 1591
