// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Element (the logical tree) and NavigableElement.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
	public abstract class Element : BindableObject
	{
		static readonly Element[] NoChildren = new Element[0];
		Element parent;

		public Element Parent
		{
			get => parent;
			set
			{
				if (ReferenceEquals(parent, value))
					return;
				OnPropertyChanging(nameof(Parent));
				parent = value;
				SetInheritedBindingContext(this, parent?.BindingContext);
				OnParentSet();
				OnPropertyChanged(nameof(Parent));
			}
		}

		public string StyleId { get; set; }
		public string AutomationId { get; set; }
		public string ClassId { get; set; }

		public IReadOnlyList<Element> LogicalChildren => ChildrenForTree.Where(c => c != null).ToList();

		internal virtual IEnumerable<Element> ChildrenForTree => NoChildren;

		protected virtual void OnParentSet()
		{
		}

		protected override void OnBindingContextChanged()
		{
			foreach (var child in ChildrenForTree.ToList())
				if (child != null)
					SetInheritedBindingContext(child, BindingContext);
			base.OnBindingContextChanged();
		}

		internal void Adopt(Element child)
		{
			if (child != null)
				child.Parent = this;
		}

		internal void Release(Element child)
		{
			if (child != null && ReferenceEquals(child.Parent, this))
				child.Parent = null;
		}

		internal void Reparent(Element oldChild, Element newChild)
		{
			Release(oldChild);
			Adopt(newChild);
		}
	}

	public class NavigableElement : Element
	{
		public INavigation Navigation => PageStack.Navigation;
	}
}
