// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Cell and ViewCell.
using System.Collections.Generic;

namespace Xamarin.Forms
{
	public abstract class Cell : Element
	{
	}

	[ContentProperty(nameof(View))]
	public class ViewCell : Cell
	{
		View view;

		public View View
		{
			get => view;
			set
			{
				if (ReferenceEquals(view, value))
					return;
				Release(view);
				view = value;
				Adopt(view);
				OnPropertyChanged(nameof(View));
			}
		}

		internal override IEnumerable<Element> ChildrenForTree => new Element[] { view };
	}
}
