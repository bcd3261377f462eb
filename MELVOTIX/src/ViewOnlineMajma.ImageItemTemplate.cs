/*
 * Builds a data template that renders each bound item as a cached image, taking its source and
 * size from the item's own properties.
 */
namespace MELVOTIX
{
    using System;
    using FFImageLoading.Forms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    public partial class ViewOnlineMajma : ContentPage
    {
        private DataTemplate CreateImageItemTemplate()
        {
            // The factory runs for each item created, so no image view is shared between items.
            return new DataTemplate(() =>
            {
                var image = new CachedImage();
                image.SetBinding(CachedImage.SourceProperty, "ImageUrl");
                image.Margin = new Thickness(0, 10, 0, 10);
                image.SetBinding(VisualElement.HeightRequestProperty, "ImageHeight");
                image.SetBinding(VisualElement.WidthRequestProperty, "ImageWidth");
                // Decodes at the bound view size rather than at full resolution.
                image.DownsampleToViewSize = true;
                image.CacheDuration = TimeSpan.FromDays(7);
                return image;
            });
        }
    }
}
