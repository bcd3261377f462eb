namespace MELVOTIX
{
    using System;
    using FFImageLoading.Forms;
    using MELVOTIX.Models;
    using Xamarin.Forms;

    public partial class ClubRaceList : ContentPage
    {
        private sealed partial class fq
        {
            /// <summary>
            /// Template loader for tab 0; fr and fs do the same for tabs 1 and 2.
            /// </summary>
            internal ClubRaceList root;
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                return root.CreateRaceItem(0);
            }
        }

        private sealed partial class fr
        {
            internal ClubRaceList root;
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                return root.CreateRaceItem(1);
            }
        }

        private sealed partial class fs
        {
            internal ClubRaceList root;
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                return root.CreateRaceItem(2);
            }
        }

        /// <summary>
        /// Builds one race row for the given tab. Values bind to the row's item through its
        /// BindingContext. Tab 0 adds the TimerText row, tab 2 adds end date and time, and tab 1
        /// adds neither.
        /// </summary>
        private View CreateRaceItem(int iiTab)
        {
            // The ResourceDictionary indexer throws if "Loc" is not registered.
            object loc = Application.Current.Resources["Loc"];

            var raceitemrun = new TapGestureRecognizer();
            // The item's id travels as CommandParameter, which is how raceitemrun_Tapped knows
            // which race was tapped.
            raceitemrun.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
            // Each created row gets its own recognizer and its own handler subscription.
            raceitemrun.Tapped += raceitemrun_Tapped;

            // The logo is cached for 7 days and decoded at view size, not full resolution.
            var logo = new CachedImage
            {
                DownsampleToViewSize = true,
                CacheDuration = TimeSpan.FromDays(7),
                BackgroundColor = Color.White,
                WidthRequest = imgsize,
                HeightRequest = imgsize,
                Aspect = Aspect.AspectFill
            };
            logo.SetBinding(CachedImage.SourceProperty, "imagefilename");
            var logoFrame = new Frame
            {
                BorderColor = Color.DarkBlue,
                Padding = new Thickness(1),
                CornerRadius = MyClass.DSW(2),
                Margin = new Thickness(MyClass.DSW(1)),
                VerticalOptions = LayoutOptions.Start,
                Content = logo
            };

            var text = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand };
            text.Children.Add(RaceText("namebashga", clubsize, Color.DarkBlue, true));
            text.Children.Add(RaceText("onvanmosabeghe", clubsize, Color.Black, true));
            text.Children.Add(RaceRow(RaceText("pigeoncount", infosize, Color.Red, true), RaceCaption(loc, "[pigeon1]", Color.Red)));
            text.Children.Add(RaceRow(RaceCaption(loc, "[distance]", Color.Blue), RaceText("kilometr", infosize, Color.Blue, true), RaceCaption(loc, "[fly_km]", Color.Blue)));
            text.Children.Add(RaceRow(RaceCaption(loc, "[frees]", Color.Green), RaceText("startdate", infosize, Color.Green, true), RaceText("starttime", infosize, Color.Green, true)));
            if (iiTab == 0)
            {
                text.Children.Add(RaceRow(RaceCaption(loc, "[usd_time]", Color.Red), RaceText("TimerText", infosize, Color.Red, true)));
            }
            else if (iiTab == 2)
            {
                text.Children.Add(RaceRow(RaceCaption(loc, "[end_time]", Color.Red), RaceText("enddate", infosize, Color.Red, true), RaceText("endtime", infosize, Color.Red, true)));
            }

            var item = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
            item.GestureRecognizers.Add(raceitemrun);
            item.Children.Add(logoFrame);
            item.Children.Add(text);

            var row = new StackLayout { Spacing = 0 };
            row.Children.Add(item);
            // A 1-unit light gray separator, with 5 units of space above and below.
            row.Children.Add(new BoxView { Margin = new Thickness(0, 5, 0, 5), HeightRequest = 1, BackgroundColor = Color.LightGray });
            return row;
        }

        /// <summary>
        /// Single-line label bound to a property path on the row item.
        /// </summary>
        private static Label RaceText(string path, double size, Color color, bool bold)
        {
            var label = new Label
            {
                FontFamily = "yekan",
                FontSize = size,
                TextColor = color,
                MaxLines = 1,
                FontAttributes = bold ? FontAttributes.Bold : FontAttributes.None
            };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        /// <summary>
        /// The explicit source makes the caption bind to the localization object, not the row item.
        /// Keys use indexer paths such as "[pigeon1]".
        /// </summary>
        private Label RaceCaption(object loc, string key, Color color)
        {
            var label = new Label { FontFamily = "yekan", FontSize = infosize, TextColor = color, MaxLines = 1 };
            label.SetBinding(Label.TextProperty, new Binding(key, source: loc));
            return label;
        }

        /// <summary>
        /// Views are added in argument order, 4 units apart.
        /// </summary>
        private static StackLayout RaceRow(params View[] views)
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 4 };
            foreach (var view in views)
            {
                row.Children.Add(view);
            }
            return row;
        }
    }
}
