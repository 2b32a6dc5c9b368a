#pragma warning disable 1591
namespace Syncfusion.Maui.PdfToImageConverter {
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Android.Resource.Designer", "16.0.0.0")]
	public class Resource : _Microsoft.Android.Resource.Designer.Resource {
		public Resource()
		{
		}
	}
}
#pragma warning restore 1591
