#pragma warning disable 1591

namespace Xam.Prisalor.DatePicker.Forms
{
	// Aapt automatically generated file (do not change)

	public partial class Resource
	{

		public partial class Style
		{

			/// <summary>
			/// Private constructor stops anything from creating instances of this class.
			/// </summary>
			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
