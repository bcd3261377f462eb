// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): animations, which jump to their end values and complete at once.
using System;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	public class Animation
	{
	}

	public static class ViewExtensions
	{
		static readonly Task<bool> Done = Task.FromResult(false);

		public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
		{
			view.Opacity = opacity;
			return Done;
		}

		public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
		{
			view.TranslationX = x;
			view.TranslationY = y;
			return Done;
		}

		public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null)
		{
			view.Scale = scale;
			return Done;
		}

		public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null)
		{
			view.Rotation = rotation;
			return Done;
		}

		public static Task<bool> RelRotateTo(this VisualElement view, double drotation, uint length = 250, Easing easing = null)
		{
			view.Rotation += drotation;
			return Done;
		}

		public static Task<bool> RelScaleTo(this VisualElement view, double dscale, uint length = 250, Easing easing = null)
		{
			view.Scale += dscale;
			return Done;
		}

		public static void CancelAnimations(this VisualElement view)
		{
		}
	}
}
