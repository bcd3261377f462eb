using MELVOTIX;
using Xamarin.Forms;
using Xunit;

namespace MELVOTIX.Tests
{
	public class LocalizationTests
	{
		[Fact]
		public void SetLanguageChangesTextsBoundToTheLocResource()
		{
			var label = new Label();
			label.SetBinding(Label.TextProperty, new Binding("[ok]", source: Localization.Instance));

			Localization.Instance.SetLanguage("en", false);
			Assert.Equal("OK", label.Text);

			Localization.Instance.SetLanguage("ar", false);
			Assert.Equal("موافق", label.Text);
			Assert.Equal("موافق", Localization.Instance["ok"]);
		}

		[Fact]
		public void UnknownKeyFallsBackToTheKeyItself()
		{
			Localization.Instance.SetLanguage("en", false);
			Assert.Equal("no_such_key_here", Localization.Instance["no_such_key_here"]);
		}
	}
}
