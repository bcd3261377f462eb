/*
 * Refreshes the online session page's status and elapsed-time labels: one method flips the state
 * label's color, the other builds a localized elapsed-time string on a background task and writes
 * it to the time label on the main thread.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using CachedImage = FFImageLoading.Forms.CachedImage;

using Xamarin.Essentials;
using MELVOTIX.Models;

namespace MELVOTIX
{
	public partial class ViewOnlineMajma : ContentPage
	{
		private void ToggleStateColor()
		{
			if (lblVaziatR.TextColor == Color.Green)
			{
				lblVaziatR.TextColor = Color.DarkBlue;
			}
			else
			{
				lblVaziatR.TextColor = Color.Green;
			}
		}
		private async Task UpdateZaman()
		{
			string s = "";
			// The string is filled inside the task and read only after the await finishes.
			await Task.Run(() =>
			{
				s = Localization.Instance["usd_time"] + " ";
				DateTime e = DateTime.Now;
				try
				{
					e = DateTime.Parse(App.selectedmajma4online.startdate + " " + App.selectedmajma4online.starttime);
				}
				catch
				{
					// An unparseable start date falls back to now, so the elapsed time shows as
					// zero seconds.
					e = DateTime.Now;
				}
				TimeSpan x = DateTime.Now - e;
				if (MyClass.vbStartsWith(App.Mobile, "07"))
				{
					// Only for mobile numbers starting with "07", the current time is shifted by
					// App.defiqtime minutes before subtracting.
					x = DateTime.Now.AddMinutes(App.defiqtime) - e;
				}
				// The largest nonzero unit picks the format; 1 day 2:03:04 gives "1day 02hour
				// 03min 04sec" with localized units.
				if (x.Days > 0)
				{
					s += string.Format("{0}{1} {2:D2}{3} {4:D2}{5} {6:D2}{7}", x.Days, Localization.Instance["day"], x.Hours, Localization.Instance["hour"], x.Minutes, Localization.Instance["min"], x.Seconds, Localization.Instance["sec"]);
				}
				else if (x.Days < 1 && x.Hours > 0)
				{
					s += string.Format("{0:D2}{1} {2:D2}{3} {4:D2}{5}", x.Hours, Localization.Instance["hour"], x.Minutes, Localization.Instance["min"], x.Seconds, Localization.Instance["sec"]);
				}
				else if (x.Days < 1 && x.Hours < 1 && x.Minutes > 0)
				{
					s += string.Format("{0:D2}{1} {2:D2}{3}", x.Minutes, Localization.Instance["min"], x.Seconds, Localization.Instance["sec"]);
				}
				else
				{
					s += string.Format("{0:D2}{1}", x.Seconds, Localization.Instance["sec"]);
				}
			});
			Device.BeginInvokeOnMainThread(() =>
			{
				// Skips the update when nothing beyond the prefix was added.
				if (MyClass.vbLength(s) > 0 && s != Localization.Instance["usd_time"] + " ")
				{
					lblZaman.Text = s;
				}
			});
		}
	}
}
