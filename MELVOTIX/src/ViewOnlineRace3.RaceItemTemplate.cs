/*
 * Builds the item template for the race list on ViewOnlineRace3: each row is a ViewCell holding a
 * grid, with a cached pigeon image on one side and a right-to-left grid of six labels on the
 * other. All text, sizes and colours come from bindings to the row's item, so the template keeps
 * no state of its own. A tap anywhere on the row raises itemClick_Tapped, with the item's "rotbe"
 * value as the command parameter.
 */
using System;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELVOTIX
{
	public partial class ViewOnlineRace3 : ContentPage
	{
		private DataTemplate CreateRaceItemTemplate()
		{
			// The factory delegate runs once for each cell the list creates, so every row gets its
			// own recognizer, grids and labels, and only the handler is shared.
			return new DataTemplate(() =>
			{
				var itemClick = new TapGestureRecognizer { StyleId = "itemClick" };
				// The parameter is bound rather than set, so each tap carries the value of the row
				// it belongs to.
				itemClick.SetBinding(TapGestureRecognizer.CommandParameterProperty, "rotbe");
				itemClick.Tapped += itemClick_Tapped;

				var rowGrid = new Grid
				{
					Padding = new Thickness(0),
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Auto },
						new ColumnDefinition { Width = GridLength.Star }
					},
					RowDefinitions =
					{
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto }
					}
				};
				rowGrid.SetBinding(VisualElement.BackgroundColorProperty, "rowcolor");
				// The recognizer is attached to the outer grid, so it covers both the image and
				// the detail area.
				rowGrid.GestureRecognizers.Add(itemClick);

				// Both placeholders use the same local file, so the row shows that picture while
				// loading and again if all three retries, 500 ms apart, fail.
				var pigeonImage = new CachedImage
				{
					CacheType = CacheType.Memory,
					CacheDuration = TimeSpan.FromDays(7),
					LoadingPlaceholder = ImageSource.FromFile("xpigeon.png"),
					ErrorPlaceholder = ImageSource.FromFile("xpigeon.png"),
					DownsampleToViewSize = true,
					FadeAnimationEnabled = false,
					LoadingDelay = 50,
					BitmapOptimizations = true,
					RetryCount = 3,
					RetryDelay = 500,
					Aspect = Aspect.AspectFit
				};
				pigeonImage.SetBinding(CachedImage.SourceProperty, "pigeonimg");
				pigeonImage.SetBinding(VisualElement.HeightRequestProperty, "height1");
				// Width and height share "height1", which keeps the image square, and the Auto
				// first column takes that width.
				pigeonImage.SetBinding(VisualElement.WidthRequestProperty, "height1");
				rowGrid.Children.Add(pigeonImage);

				// RightToLeft mirrors the columns, so column 0 is drawn on the right and column 1
				// on the left.
				var detailGrid = new Grid
				{
					FlowDirection = FlowDirection.RightToLeft,
					RowSpacing = 0,
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Star }
					},
					RowDefinitions =
					{
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto }
					}
				};
				// Column 1 is the Star column, so the details fill whatever width the image
				// leaves.
				Grid.SetColumn(detailGrid, 1);

				var userNameLabel = new Label { MaxLines = 1, TextColor = Color.DarkBlue, FontFamily = "yekan" };
				userNameLabel.SetBinding(Label.TextProperty, "e_username");
				userNameLabel.SetBinding(Label.FontSizeProperty, "fontsize");
				Grid.SetRow(userNameLabel, 0);
				Grid.SetColumn(userNameLabel, 1);
				detailGrid.Children.Add(userNameLabel);

				var pigeonNameLabel = new Label { MaxLines = 1, TextColor = Color.DarkBlue, FontFamily = "yekan" };
				pigeonNameLabel.SetBinding(Label.TextProperty, "e_pigeonname");
				pigeonNameLabel.SetBinding(Label.FontSizeProperty, "fontsize");
				Grid.SetRow(pigeonNameLabel, 0);
				Grid.SetColumn(pigeonNameLabel, 0);
				detailGrid.Children.Add(pigeonNameLabel);

				var timeRaceLabel = new Label { MaxLines = 1, TextColor = Color.Gray, FontFamily = "yekan" };
				timeRaceLabel.SetBinding(Label.TextProperty, "e_timerace");
				timeRaceLabel.SetBinding(Label.FontSizeProperty, "fontsize");
				Grid.SetRow(timeRaceLabel, 1);
				Grid.SetColumn(timeRaceLabel, 1);
				detailGrid.Children.Add(timeRaceLabel);

				var pelakLabel = new Label
				{
					MaxLines = 1,
					HorizontalTextAlignment = TextAlignment.Center,
					FlowDirection = FlowDirection.LeftToRight,
					FontFamily = "yekan"
				};
				pelakLabel.SetBinding(Label.TextProperty, "e_pelak");
				pelakLabel.SetBinding(VisualElement.BackgroundColorProperty, "pelakcolor");
				pelakLabel.SetBinding(Label.FontSizeProperty, "fontsize");
				pelakLabel.SetBinding(Label.TextColorProperty, "pelakcolor2");
				Grid.SetRow(pelakLabel, 1);
				Grid.SetColumn(pelakLabel, 0);
				detailGrid.Children.Add(pelakLabel);

				var speedLabel = new Label { MaxLines = 1, TextColor = Color.Gray, FontFamily = "yekan" };
				speedLabel.SetBinding(Label.TextProperty, "e_speed");
				speedLabel.SetBinding(Label.FontSizeProperty, "fontsize");
				Grid.SetRow(speedLabel, 2);
				Grid.SetColumn(speedLabel, 1);
				detailGrid.Children.Add(speedLabel);

				var pigeonLabel = new Label { MaxLines = 1, TextColor = Color.DarkBlue, FontFamily = "yekan" };
				pigeonLabel.SetBinding(Label.TextProperty, "e_pigeon");
				pigeonLabel.SetBinding(Label.FontSizeProperty, "fontsize");
				Grid.SetRow(pigeonLabel, 2);
				Grid.SetColumn(pigeonLabel, 0);
				detailGrid.Children.Add(pigeonLabel);

				rowGrid.Children.Add(detailGrid);

				// The grid is wrapped in a ViewCell because a list template must produce a cell,
				// not a bare view.
				return new ViewCell { View = rowGrid };
			});
		}
	}
}
