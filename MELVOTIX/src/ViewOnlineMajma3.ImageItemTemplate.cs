/*
 * Builds a row template that shows a cached image, with its source, height and width bound to the
 * item's ImageUrl, ImageHeight and ImageWidth properties.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using System.Net.Http;
using FFImageLoading.Forms;

namespace MELVOTIX
{
    public partial class ViewOnlineMajma3 : ContentPage
    {
        private DataTemplate CreateImageItemTemplate()
        {
            // The lambda runs once for each row created, so no two rows share a CachedImage
            // instance.
            return new DataTemplate(() =>
            {
                var image = new CachedImage
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    DownsampleToViewSize = true,
                    CacheDuration = TimeSpan.FromDays(7)
                };
                image.SetBinding(CachedImage.SourceProperty, "ImageUrl");
                image.SetBinding(VisualElement.HeightRequestProperty, "ImageHeight");
                image.SetBinding(VisualElement.WidthRequestProperty, "ImageWidth");
                return image;
            });
        }
    }
}
