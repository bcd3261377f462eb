/*
 * Builds the row template for a list of results, producing a ViewCell whose controls read every
 * value from the bound item through string property paths such as "e_username", "pigeonimg" and
 * "fontsize". An outer two-column grid puts a square image on the left and a nested grid of eight
 * labels in the remaining width. The nested grid runs right-to-left, so its column 0 is drawn on
 * the right. Tapping anywhere in the row raises itemClick_Tapped with the item's "rotbe" value as
 * the parameter.
 */
using FFImageLoading.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
    public partial class ViewOnlineMajma3 : ContentPage
    {
        /// <summary>
        /// Called to create each cell, so every row gets its own controls and gesture recognizer.
        /// Binding paths are plain strings, so a renamed item property is not caught at compile
        /// time and the control just keeps its default value.
        /// </summary>
        private ViewCell LoadDataTemplate()
        {
            Grid gridmain = new Grid()
            {
                Padding = 0
            };
            // The Auto column takes exactly the image's width, and the Star column gives all
            // remaining width to the label grid.
            gridmain.ColumnDefinitions = new ColumnDefinitionCollection {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto)},
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
            };
            gridmain.RowDefinitions = new RowDefinitionCollection {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)},
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)}
            };
            // Row color comes from the item, so alternating or highlighted rows are decided by the
            // data, not by this template.
            gridmain.SetBinding(Grid.BackgroundColorProperty, "rowcolor");

            // The recognizer sits on the outer grid, so taps on the image or any label reach it.
            // Its CommandParameter reaches the handler through TappedEventArgs.Parameter.
            TapGestureRecognizer itemClick = new TapGestureRecognizer();
            itemClick.SetBinding(TapGestureRecognizer.CommandParameterProperty, "rotbe");
            itemClick.Tapped += itemClick_Tapped;
            gridmain.GestureRecognizers.Add(itemClick);

            // Images are cached in memory only, so the seven-day duration lasts only while the
            // process lives. The same placeholder shows while loading and after a failed load.
            CachedImage cachedImage = new CachedImage()
            {
                CacheType = FFImageLoading.Cache.CacheType.Memory,
                CacheDuration = TimeSpan.FromDays(7),
                LoadingPlaceholder = "xpigeon.png",
                ErrorPlaceholder = "xpigeon.png",
                DownsampleToViewSize = true
            };
            cachedImage.SetBinding(CachedImage.SourceProperty, "pigeonimg");
            // Binding both height and width to "height1" keeps the image square, and AspectFit
            // scales the picture inside that square without cropping.
            cachedImage.SetBinding(CachedImage.HeightRequestProperty, "height1");
            cachedImage.SetBinding(CachedImage.WidthRequestProperty, "height1");

            cachedImage.FadeAnimationEnabled = false;
            // Waits 50 ms before loading and retries a failed load up to 3 times, 500 ms apart, so
            // one image can take about 1.5 s of retry delay before the error placeholder stays.
            cachedImage.LoadingDelay = 50;
            cachedImage.BitmapOptimizations = true;
            cachedImage.RetryCount = 3;
            cachedImage.RetryDelay = 500;
            cachedImage.Aspect = Aspect.AspectFit;

            gridmain.Children.Add(cachedImage);

            // With RightToLeft, column 0 is the right half and column 1 the left half. Both Star
            // columns split the width equally, and RowSpacing 0 packs the four Auto rows tightly.
            Grid grid = new Grid()
            {
                FlowDirection = FlowDirection.RightToLeft,
                RowSpacing = 0,
                ColumnDefinitions = new ColumnDefinitionCollection {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition{ Height= new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition{ Height= new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition{ Height= new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition{ Height= new GridLength(1, GridUnitType.Auto) }
                }
            };
            // Places the label grid in the outer Star column. The image, with no column set, stays
            // in column 0.
            Grid.SetColumn(grid, 1);

            Label eusername = new Label()
            {
                MaxLines = 1,
                TextColor = Color.DarkBlue,
                FontFamily = "yekan"
            };
            Grid.SetRow(eusername, 0);
            Grid.SetColumn(eusername, 1);
            eusername.SetBinding(Label.TextProperty, "e_username");
            // Each label binds its font size to the item, so text size can differ from row to row.
            eusername.SetBinding(Label.FontSizeProperty, "fontsize");
            grid.Children.Add(eusername);

            Label epigeonname = new Label()
            {
                MaxLines = 1,
                TextColor = Color.DarkBlue,
                FontFamily = "yekan"
            };
            Grid.SetRow(epigeonname, 0);
            Grid.SetColumn(epigeonname, 0);
            epigeonname.SetBinding(Label.TextProperty, "e_pigeonname");
            epigeonname.SetBinding(Label.FontSizeProperty, "fontsize");
            grid.Children.Add(epigeonname);

            Label etimerace = new Label()
            {
                MaxLines = 1,
                TextColor = Color.Gray,
                FontFamily = "yekan"
            };
            Grid.SetRow(etimerace, 1);
            Grid.SetColumn(etimerace, 1);
            etimerace.SetBinding(Label.TextProperty, "e_timerace");
            etimerace.SetBinding(Label.FontSizeProperty, "fontsize");
            grid.Children.Add(etimerace);

            Label epelak = new Label()
            {
                MaxLines = 1,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = "yekan"
            };
            Grid.SetRow(epelak, 1);
            Grid.SetColumn(epelak, 0);
            epelak.SetBinding(Label.TextProperty, "e_pelak");
            // The plate label's background and text colors both come from the item, and its text
            // is centered within its half of the row.
            epelak.SetBinding(Label.BackgroundColorProperty, "pelakcolor");
            epelak.SetBinding(Label.FontSizeProperty, "fontsize");
            epelak.SetBinding(Label.TextColorProperty, "pelakcolor2");
            grid.Children.Add(epelak);

            Label espeed = new Label()
            {
                TextColor = Color.Gray,
                MaxLines = 1,
                FontFamily = "yekan"
            };
            Grid.SetRow(espeed, 2);
            Grid.SetColumn(espeed, 1);
            espeed.SetBinding(Label.TextProperty, "e_speed");
            espeed.SetBinding(Label.FontSizeProperty, "fontsize");
            grid.Children.Add(espeed);

            Label clubname = new Label()
            {
                MaxLines = 1,
                TextColor = Color.Blue,
                FontFamily = "yekan"
            };
            // Row 3 pairs the club name on the right with the device on the left, in the same RTL
            // layout as the rows above.
            Grid.SetRow(clubname, 3);
            Grid.SetColumn(clubname, 0);
            clubname.SetBinding(Label.TextProperty, "clubname");
            clubname.SetBinding(Label.FontSizeProperty, "fontsize");
            grid.Children.Add(clubname);

            Label device = new Label()
            {
                MaxLines = 1,
                TextColor = Color.DarkBlue,
                FontFamily = "yekan"
            };
            Grid.SetRow(device, 3);
            Grid.SetColumn(device, 1);
            device.SetBinding(Label.TextProperty, "device");
            device.SetBinding(Label.FontSizeProperty, "fontsize");
            grid.Children.Add(device);

            Label epigeon = new Label()
            {
                MaxLines = 1,
                TextColor = Color.DarkBlue,
                FontFamily = "yekan"
            };
            Grid.SetRow(epigeon, 2);
            Grid.SetColumn(epigeon, 0);
            epigeon.SetBinding(Label.TextProperty, "e_pigeon");
            epigeon.SetBinding(Label.FontSizeProperty, "fontsize");
            grid.Children.Add(epigeon);

            gridmain.Children.Add(grid);

            // The outer grid becomes the cell's only view. Its binding context is the item the
            // list assigns to the cell.
            return new ViewCell
            {
                View = gridmain
            };
        }
    }
}
