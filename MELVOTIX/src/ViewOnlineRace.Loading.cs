/*
 * Fetches the live ranking of pigeons for the selected online race and the race's details, and
 * turns them into display rows and labels on this page. LoadResult posts a "getdataonline" request
 * for one page of up to 100 rows and decorates each returned row with layout values, a ring
 * colour, a medal, fallback images and translated colour names. It binds the rows to clv1 and
 * caches the response only when it is the first page. LoadCacheResult runs the same decoration
 * over that cached first-page response, and it is the only method here that assigns MyDataRace,
 * which LoadResult compares against to skip rebinding an unchanged response. LoadInfo posts
 * "raceinfo", fills the header labels and the App map fields, and caches that reply too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELVOTIX.Models;
using Xamarin.Essentials;

namespace MELVOTIX {
	public partial class ViewOnlineRace : ContentPage
	{
		/// <summary>
		/// Does its work inside Task.Run, so every UI change is queued with
		/// Device.BeginInvokeOnMainThread, while pigeonCounter, raceonline and RefreshAgain are
		/// written directly from the background thread.
		/// </summary>
		private async Task LoadResult()
		{
			// The tab index is saved before the background work starts, so the list is bound later
			// only if the user has not switched tabs in the meantime.
			int ssLocalTab = LocalTab;
			await Task.Run(async () => {
				if (LocalTab != 0)
				{
					return;
				}
					// The sttab1 view is shown only while nothing has been counted yet, so a
					// refresh of an already filled list does not bring it back.
					Device.BeginInvokeOnMainThread(()=> {
						if (pigeonCounter == 0)
						{
							sttab1.IsVisible = true;
						}
					});



				Req ReqData = new Req();
				ReqData.req = "getdataonline";
				ReqData.v0 = App.selectedrace4online.id.ToString() ;


					// This key must match the one LoadCacheResult reads. For example, race id 57
					// gives "getdataonline57" followed by App.SelectedYear.
					string ssReqKey = ReqData.req + ReqData.v0 + App.SelectedYear ;

					int ssTemp = 0;
					bool ssFisrtPage = true;

				try
				{
					if (pikPage.Items.Count > 0)
					{
						// The picker items are the localized word for "page", a space and a
						// number. For example, the item for page 3 parses to 3, which asks for
						// rows 200 through 299.
						if (int.TryParse(pikPage.SelectedItem.ToString().Replace(Localization.Instance["page"] + " ", ""), out ssTemp))
						{
                            Console.WriteLine("SelectIndex1");
                            ssFisrtPage = false;

							ssTemp = (ssTemp - 1) * 100;
							ReqData.v1 = ssTemp.ToString();
							ssTemp = ssTemp + 99;
							ReqData.v2 = ssTemp.ToString() ;
							// Page 1 produces the range 0 to 99, so choosing it explicitly still
							// counts as the first page for caching.
							if (ReqData.v1 == "0" && ReqData.v2 == "99" )
							{
								ssFisrtPage = true;
							}
						}
						else
						{ Console.WriteLine("SelectIndex2");
							// An item that does not parse, an empty picker and a thrown exception
							// (for example a null SelectedItem) all fall back to the first page.
							ReqData.v1 = "0";
							ReqData.v2 = "99";
							ssFisrtPage = true;
								}
					}
					else
					{ Console.WriteLine("SelectIndex3");
						ReqData.v1 = "0";
						ReqData.v2 = "99";
							ssFisrtPage = true;
							}
				}catch
					{ Console.WriteLine("SelectIndex4");
						ReqData.v1 = "0";
							ReqData.v2 = "99";
							ssFisrtPage = true;
						}

					// v3 sends the count already known. After a forced refresh it sends 0, so the
					// server is not told about any earlier count.
					if (RefreshAgain)
					{
						ReqData.v3 = "0";
					}
					else
					{
				 ReqData.v3 = pigeonCounter.ToString();
					}

						Console.WriteLine("LastCount = " + ReqData.v3);
				   
				  string Result = await MyClass.SendRequestPostAsync(ReqData);

					// A "true,zero" reply resets the counter, empties the list and deletes the
					// cached response. The delete call is not awaited.
					if (MyClass.vbStartsWith(Result, "true,zero"))
					{
						Device.BeginInvokeOnMainThread(() => {
							pigeonCounter = 0;
							lblPBack.Text = Localization.Instance["pig_rec_0"];
							clv1.ItemsSource = null;
							App.Database.DeleteTextAsync(ssReqKey);
						});

					}
					else if (MyClass.vbStartsWith(Result, "true,repeat"))

				{
						Console.WriteLine("#########Repeated = " + pigeonCounter.ToString());

						// A "true,repeat" reply clears the list and the cache only while nothing
						// has been counted. Otherwise the rows already shown stay as they are.
						Device.BeginInvokeOnMainThread(() => {
							if (pigeonCounter == 0)
							{
								lblPBack.Text = Localization.Instance["pig_rec_0"];
								clv1.ItemsSource = null;
								App.Database.DeleteTextAsync(ssReqKey);
							}
						});

				}
				else
				if (!MyClass.vbStartsWith(Result, App.ErrorOfSendRequest))
					{

					// Any other reply that does not start with App.ErrorOfSendRequest is read as a
					// JSON array of rows. A parse failure lands in the catch below and only logs
					// the message.
					try
						{
							raceonline = JsonSerializer.Deserialize<List<OnlineRacePigeonType>>(Result);

							if (raceonline.Count > 0)
						{
								// The sound plays only for races whose vaziat is 1, and only when
								// at least one row came back.
								if (App.selectedrace4online.vaziat == 1) { MyClass.PlaySound(); }


								// The total count is read from the first row, because every row
								// carries the same okcounter.
								pigeonCounter = raceonline[0].okcounter;
							Console.WriteLine("*******pigeonCounter = " + pigeonCounter.ToString());
							Device.BeginInvokeOnMainThread(() => {
									lblPBack.Text = Localization.Instance["count"] + " " + pigeonCounter.ToString() + " " + Localization.Instance["pigeon_of"] + " " + App.selectedrace4online.pigeoncount.ToString() + " " + Localization.Instance["n_of_png"];
								});

								string lang = Preferences.Get("language", "fa");
								// Each row gets a copy of the page's current layout fields so the
								// item template can bind to them per row.
								for (int i = 0; i < raceonline.Count; i++)
							{
								raceonline[i].usertell = MyClass.MaskLast5(raceonline[i].usertell);
								raceonline[i].pspacing = pspacing;
								raceonline[i].pelakpadding = pelakpadding;
								raceonline[i].fontsize = fontsize;
								raceonline[i].frameedge = frameedge;
								raceonline[i].framemargin = framemargin;
								raceonline[i].textmargin = textmargin;
								raceonline[i].textmargin2 = textmargin2;
								raceonline[i].col2padding = col2padding;
								raceonline[i].height1 = height1;
								raceonline[i].col1 = col1;
								raceonline[i].col2 = col2;
								raceonline[i].col3 = col3;
								// rotbe restarts at 1 for every returned list, whatever the
								// requested start offset v1 was.
								raceonline[i].rotbe = (i+1).ToString();
									// Colour names are tested in this order with Contains, so the
									// first name found in the string wins. An empty or unmatched
									// name gets the neutral grey #aaaaaa.
									if (MyClass.vbLength(raceonline[i].ringcolor) > 0)
									{
										if (raceonline[i].ringcolor.Contains("قرمز"))
										{
											raceonline[i].pelakcolor = "#ff7373";
										}
										else
											if (raceonline[i].ringcolor.Contains("سبز"))
										{
											raceonline[i].pelakcolor = "#73b973";
										}
										else
											if (raceonline[i].ringcolor.Contains("آبی") || raceonline[i].ringcolor.Contains("ابی"))
										{
											raceonline[i].pelakcolor = "#7373ff";
										}
										else
											if (raceonline[i].ringcolor.Contains("زرد"))
										{
											raceonline[i].pelakcolor = "#ffff73";
										}
										else
											if (raceonline[i].ringcolor.Contains("سفید"))
										{
											raceonline[i].pelakcolor = "#ffffff";
										}
										else
											if (raceonline[i].ringcolor.Contains("مشکی"))
										{
											raceonline[i].pelakcolor = "#444444";
										}
										else
											if (raceonline[i].ringcolor.Contains("صورتی"))
										{
											raceonline[i].pelakcolor = "#ffdfe5";
										}
										else
											if (raceonline[i].ringcolor.Contains("طوسی"))
										{
											raceonline[i].pelakcolor = "#888888";
										}
										else
											if (raceonline[i].ringcolor.Contains("نارنجی"))
										{
											raceonline[i].pelakcolor = "#ffc966";
										}
										else
											if (raceonline[i].ringcolor.Contains("بنفش"))
										{
											raceonline[i].pelakcolor = "#b973b9";
										}
										else
											if (raceonline[i].ringcolor.Contains("قهوه ای"))
										{
											raceonline[i].pelakcolor = "#6f4a32";
										}
											else
												if (raceonline[i].ringcolor.Contains("طلایی"))
											{
												raceonline[i].pelakcolor = "#ab9311";
											}
											else
										{
											raceonline[i].pelakcolor = "#aaaaaa";
										}
									}
									else
									{
										raceonline[i].pelakcolor = "#aaaaaa";
									}


									// The medal is chosen from the server's zero-based index,
									// before it is incremented. Indexes 0, 1 and 2 get the gold,
									// silver and bronze medal emoji, and all others get none.
									if (raceonline[i].index == 0)
									{
										raceonline[i].srotbe = "🥇";
									}
										else
											if (raceonline[i].index == 1)
									{
										raceonline[i].srotbe = "🥈";
									}
									else
												if (raceonline[i].index == 2)
									{
										raceonline[i].srotbe = "🥉";
									}
									else
									{
										raceonline[i].srotbe = "";
									}
									// After the medal is chosen the index becomes one-based for
									// display. For example, a server index of 4 shows as 5.
									raceonline[i].index++;

									// Any image path that does not contain ".jpg" in any letter
									// case, including ".jpeg" and ".png", is replaced with the
									// bundled placeholder image.
									if (string.IsNullOrEmpty(raceonline[i].userimg))
									{
										raceonline[i].userimg = "xprofile.png";
									}
									else
										if (!raceonline[i].userimg.ToLower().Contains(".jpg"))

									{
										raceonline[i].userimg = "xprofile.png";
									}

									if (string.IsNullOrEmpty(raceonline[i].pigeonimg))
									{
										raceonline[i].pigeonimg = "xpigeon.png";
									}
									else
										if (!raceonline[i].pigeonimg.ToLower().Contains(".jpg"))

									{
										raceonline[i].pigeonimg = "xpigeon.png";
									}


									// For Arabic and English, the Persian name is looked up in one
									// list and the name at the same position in the parallel list
									// is used. Persian, the default when no language is stored,
									// and any other language keep the raw names.
									if (lang == "ar")
									{
										try
										{
											// IndexOf needs an exact match, while the colour
											// choice above only needs Contains. So a ring can
											// still be coloured and yet show "..." as its name. A
											// position missing from the target list throws and
											// also gives "...".
											int s1 = App.ListRangePelakFA.IndexOf(raceonline[i].ringcolor);
											if(s1== -1)
											{
												raceonline[i].ringcolor = "...";
											}
											else
											{
												raceonline[i].ringcolor = App.ListRangePelakAR[s1];
											}
											

										}
										catch
										{
											raceonline[i].ringcolor = "...";
										}
										try
										{
											int s2 = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
											if (s2 == -1)
											{
												raceonline[i].pigeoncolor = "...";
											}
											else
											{
												raceonline[i].pigeoncolor = App.ListRangAR[s2];
											}
											
										}
										catch
										{
											raceonline[i].pigeoncolor = "...";

										}


									}
									else
										if (lang == "en")
									{
										try
										{
											int s1 = App.ListRangePelakFA.IndexOf(raceonline[i].ringcolor);
											if ( s1== -1)
											{
												raceonline[i].ringcolor = "...";
											}
											else
											{
												raceonline[i].ringcolor = App.ListRangePelakEN[s1];
											}
											
										}
										catch
										{
											raceonline[i].ringcolor = "...";
										}
										try
										{
											int s2 = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
											if (s2 == -1)
											{
												raceonline[i].pigeoncolor = "...";
											}
											else
											{
												raceonline[i].pigeoncolor = App.ListRangEN[s2];
											}
											
										}
										catch
										{
											raceonline[i].pigeoncolor = "...";

										}

									}



								}

									try
									{
										// The page picker is rebuilt when it has no selection, has
										// no items, or cannot cover the count. For example, 3
										// pages hold 300 rows, and 300 < 345 triggers a rebuild.
										if (pikPage.SelectedIndex<0 || pikPage.Items.Count==0 || pikPage.Items.Count * 100 < pigeonCounter)
										{ 
											Console.Write("LastSelectedIndex=");
										Console.WriteLine(pikPage.SelectedIndex);
											int ssSelectedIndex = pikPage.SelectedIndex;
											if (ssSelectedIndex < 0) { ssSelectedIndex = 0; }
											// IsUserSelected stays false until the queued
											// main-thread work has rebuilt the picker and restored
											// the previous index. The catch sets it back to true
											// if the check itself throws.
											IsUserSelected = false;
											Device.BeginInvokeOnMainThread(() => {
												MakeIndex(pigeonCounter);
												pikPage.SelectedIndex = ssSelectedIndex;
												IsUserSelected = true;
											});
										}
									}
									catch
									{
										IsUserSelected = true;
								    }

							


									// A forced refresh is cleared only after a non-empty list has
									// been processed, so an empty or failed reply keeps the next
									// request sending 0.
									RefreshAgain = false;

									// If this response is identical to the content last read from
									// the cache, the list is neither rebound nor written back to
									// the cache.
									bool IsSameResult = false ;
									if (MyDataRace != null )
									{
										if (MyDataRace.Content==Result)
										{
											IsSameResult = true ;
										}
									}

									if (!IsSameResult)
									{


										Device.BeginInvokeOnMainThread(() => {
											if (ssLocalTab == LocalTab)
											{
												clv1.ItemsSource = raceonline.ToList();
											}
											try
											{
												// The scroll call is started without being awaited.
												// The empty catch only covers a synchronous throw.
												xpart_view.ScrollToAsync(0, 0, false);

											}
											catch { }
										});
                                        // Only a non-empty first page is cached, because
                                        // LoadCacheResult always shows the cached response as page
                                        // one.
                                        if (raceonline.Count > 0 && ssFisrtPage)
                                        {
											await App.Database.SaveOrUpdateTextAsync(ssReqKey, Result);
										}



										

									}
									
}
						else
						{
							// An empty array changes only the label, and only when nothing has
							// been counted. Rows already bound stay in the list.
							Device.BeginInvokeOnMainThread(() => {
								if (pigeonCounter == 0)
								{
									lblPBack.Text = Localization.Instance["pig_rec_0"];
								}
							});
						}

					}
						catch (Exception e)
					{
						Console.WriteLine("LoadResult() Error: " + e.Message);
					}

						// The up/down control is shown only on tab 0, for a race whose vaziat is
						// above 0, and when the count exceeds one page of 100 rows.
						Device.BeginInvokeOnMainThread(() => {
							if (LocalTab == 0 && App.selectedrace4online.vaziat > 0)
							{
								if (pigeonCounter > 100)
								{
									slUpDown.IsVisible = true;
								}
								else
								{
									slUpDown.IsVisible = false;
								}
							}
							else
							{
								slUpDown.IsVisible = false;
							}
						});

					}
					else
					{
						// A reply starting with App.ErrorOfSendRequest resets the counter, so the
						// next request sends v3 as 0.
						pigeonCounter = 0;
						Device.BeginInvokeOnMainThread(() => {
							slUpDown.IsVisible = false;
						});
						
					}

					// This runs after every branch except the early return for other tabs.
					Device.BeginInvokeOnMainThread(() => {
						sttab1.IsVisible = false;
					});


				

			});
		}

		/// <summary>
		/// Applies the same row decoration as LoadResult, but the rows come from the stored
		/// first-page response instead of the network. ItsCached records whether usable content was
		/// found.
		/// </summary>
		private async Task LoadCacheResult()
		{
			int ssLocalTab = LocalTab;
			await Task.Run(async () => {


				Device.BeginInvokeOnMainThread(() => {
					if (pigeonCounter == 0)
					{
						sttab1.IsVisible = true;
					}
				});

				Req ReqData = new Req();
				ReqData.req = "getdataonline";
				ReqData.v0 = App.selectedrace4online.id.ToString();

				// This is the key LoadResult writes under, so the cached entry is always the last
				// non-empty first page saved for this race and year.
				string ssReqKey = ReqData.req + ReqData.v0 + App.SelectedYear;

				if (RefreshAgain)
				{
					ReqData.v3 = "0";
				}
				else
				{
			ReqData.v3 = pigeonCounter.ToString();
				}

				Console.WriteLine("LastCount = " + ReqData.v3);

				string Result = "";
				// MyDataRace keeps this entry so that a later LoadResult can tell whether the
				// network response is unchanged.
				MyDataRace = await App.Database.GetTextByIdAsync(ssReqKey);

				if (MyDataRace != null)
                {
					ItsCached = true;
					Result = MyDataRace.Content;
					// An entry with empty content counts as no cache, and the method returns
					// before any UI change other than sttab1.
					if (MyClass.vbLength(Result)==0)
                    {
						ItsCached = false;
						return;
                    }

					// Unlike LoadResult, the cached "zero" and "repeat" replies only set the
					// label. They do not clear the list or delete the entry.
					if (MyClass.vbStartsWith(Result, "true,zero"))
					{
						Device.BeginInvokeOnMainThread(() => {
							if (pigeonCounter == 0)
							{
								lblPBack.Text = Localization.Instance["pig_rec_0"];
							}
						});

					}
					else if (MyClass.vbStartsWith(Result, "true,repeat"))

					{
						Console.WriteLine("#########Repeated = " + pigeonCounter.ToString());

						Device.BeginInvokeOnMainThread(() => {
							if (pigeonCounter == 0)
							{
								lblPBack.Text = Localization.Instance["pig_rec_0"];
							}
						});

					}
					else
				if (!MyClass.vbStartsWith(Result, App.ErrorOfSendRequest))
					{

						try
						{
							// The decoration below repeats LoadResult step for step. A change to
							// one usually needs the same change in the other, or cached and live
							// rows will look different.
							raceonline = JsonSerializer.Deserialize<List<OnlineRacePigeonType>>(Result);

							if (raceonline.Count > 0)
							{
								pigeonCounter = raceonline[0].okcounter;
								Console.WriteLine("*******pigeonCounter = " + pigeonCounter.ToString());
								Device.BeginInvokeOnMainThread(() => {
									lblPBack.Text = Localization.Instance["count"] + " " + pigeonCounter.ToString() + " " + Localization.Instance["pigeon_of"] + " " + App.selectedrace4online.pigeoncount.ToString() + " " + Localization.Instance["n_of_png"];
								});

								string lang = Preferences.Get("language", "fa");
								for (int i = 0; i < raceonline.Count; i++)
								{
									raceonline[i].usertell = MyClass.MaskLast5(raceonline[i].usertell);
									raceonline[i].pspacing = pspacing;
									raceonline[i].pelakpadding = pelakpadding;
									raceonline[i].fontsize = fontsize;
									raceonline[i].frameedge = frameedge;
									raceonline[i].framemargin = framemargin;
									raceonline[i].textmargin = textmargin;
									raceonline[i].textmargin2 = textmargin2;
									raceonline[i].col2padding = col2padding;
									raceonline[i].height1 = height1;
									raceonline[i].col1 = col1;
									raceonline[i].col2 = col2;
									raceonline[i].col3 = col3;
									raceonline[i].rotbe = (i + 1).ToString();
									if (MyClass.vbLength(raceonline[i].ringcolor) > 0)
									{
										if (raceonline[i].ringcolor.Contains("قرمز"))
										{
											raceonline[i].pelakcolor = "#ff7373";
										}
										else
											if (raceonline[i].ringcolor.Contains("سبز"))
										{
											raceonline[i].pelakcolor = "#73b973";
										}
										else
											if (raceonline[i].ringcolor.Contains("آبی") || raceonline[i].ringcolor.Contains("ابی"))
										{
											raceonline[i].pelakcolor = "#7373ff";
										}
										else
											if (raceonline[i].ringcolor.Contains("زرد"))
										{
											raceonline[i].pelakcolor = "#ffff73";
										}
										else
											if (raceonline[i].ringcolor.Contains("سفید"))
										{
											raceonline[i].pelakcolor = "#ffffff";
										}
										else
											if (raceonline[i].ringcolor.Contains("مشکی"))
										{
											raceonline[i].pelakcolor = "#444444";
										}
										else
											if (raceonline[i].ringcolor.Contains("صورتی"))
										{
											raceonline[i].pelakcolor = "#ffdfe5";
										}
										else
											if (raceonline[i].ringcolor.Contains("طوسی"))
										{
											raceonline[i].pelakcolor = "#888888";
										}
										else
											if (raceonline[i].ringcolor.Contains("نارنجی"))
										{
											raceonline[i].pelakcolor = "#ffc966";
										}
										else
											if (raceonline[i].ringcolor.Contains("بنفش"))
										{
											raceonline[i].pelakcolor = "#b973b9";
										}
										else
											if (raceonline[i].ringcolor.Contains("قهوه ای"))
										{
											raceonline[i].pelakcolor = "#6f4a32";
										}
										else
												if (raceonline[i].ringcolor.Contains("طلایی"))
										{
											raceonline[i].pelakcolor = "#ab9311";
										}
										else
										{
											raceonline[i].pelakcolor = "#aaaaaa";
										}
									}
									else
									{
										raceonline[i].pelakcolor = "#aaaaaa";
									}


									if (raceonline[i].index == 0)
									{
										raceonline[i].srotbe = "🥇";
									}
									else
											if (raceonline[i].index == 1)
									{
										raceonline[i].srotbe = "🥈";
									}
									else
												if (raceonline[i].index == 2)
									{
										raceonline[i].srotbe = "🥉";
									}
									else
									{
										raceonline[i].srotbe = "";
									}
									raceonline[i].index++;

									if (string.IsNullOrEmpty(raceonline[i].userimg))
									{
										raceonline[i].userimg = "xprofile.png";
									}
									else
										if (!raceonline[i].userimg.ToLower().Contains(".jpg"))

									{
										raceonline[i].userimg = "xprofile.png";
									}

									if (string.IsNullOrEmpty(raceonline[i].pigeonimg))
									{
										raceonline[i].pigeonimg = "xpigeon.png";
									}
									else
										if (!raceonline[i].pigeonimg.ToLower().Contains(".jpg"))

									{
										raceonline[i].pigeonimg = "xpigeon.png";
									}


									if (lang == "ar")
									{
										try
										{
											int s1 = App.ListRangePelakFA.IndexOf(raceonline[i].ringcolor);
											if (s1 == -1)
											{
												raceonline[i].ringcolor = "...";
											}
											else
											{
												raceonline[i].ringcolor = App.ListRangePelakAR[s1];
											}


										}
										catch
										{
											raceonline[i].ringcolor = "...";
										}
										try
										{
											int s2 = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
											if (s2 == -1)
											{
												raceonline[i].pigeoncolor = "...";
											}
											else
											{
												raceonline[i].pigeoncolor = App.ListRangAR[s2];
											}

										}
										catch
										{
											raceonline[i].pigeoncolor = "...";

										}


									}
									else
										if (lang == "en")
									{
										try
										{
											int s1 = App.ListRangePelakFA.IndexOf(raceonline[i].ringcolor);
											if (s1 == -1)
											{
												raceonline[i].ringcolor = "...";
											}
											else
											{
												raceonline[i].ringcolor = App.ListRangePelakEN[s1];
											}

										}
										catch
										{
											raceonline[i].ringcolor = "...";
										}
										try
										{
											int s2 = App.ListRangFA.IndexOf(raceonline[i].pigeoncolor);
											if (s2 == -1)
											{
												raceonline[i].pigeoncolor = "...";
											}
											else
											{
												raceonline[i].pigeoncolor = App.ListRangEN[s2];
											}

										}
										catch
										{
											raceonline[i].pigeoncolor = "...";

										}

									}


								}

								try
								{
									if (pikPage.SelectedIndex < 0 || pikPage.Items.Count == 0 || pikPage.Items.Count * 100 < pigeonCounter)
									{
										Console.Write("LastSelectedIndex=");
										Console.WriteLine(pikPage.SelectedIndex);
										int ssSelectedIndex = pikPage.SelectedIndex;
										if (ssSelectedIndex < 0) { ssSelectedIndex = 0; }
										IsUserSelected = false;
										Device.BeginInvokeOnMainThread(() => {
											MakeIndex(pigeonCounter);
											pikPage.SelectedIndex = ssSelectedIndex;
											IsUserSelected = true;
										});
									}
								}
								catch
								{
									IsUserSelected = true;
								}



								RefreshAgain = false;

								// There is no same-result check here, so the cached rows are
								// always bound while the user is still on the tab where the load
								// started.
								Device.BeginInvokeOnMainThread(() => {
									if (ssLocalTab == LocalTab)
									{
										clv1.ItemsSource = raceonline.ToList();
									}
									try
									{
										xpart_view.ScrollToAsync(0, 0, false);

									}
									catch { }
								});

								Console.WriteLine("███████████████████████████████████");

							}
							else
							{
								Device.BeginInvokeOnMainThread(() => {
									if (pigeonCounter == 0)
									{
										lblPBack.Text = Localization.Instance["pig_rec_0"];
									}
								});
							}

						}
						catch (Exception e)
						{
							Console.WriteLine("LoadResult() Error: " + e.Message);
						}

						Device.BeginInvokeOnMainThread(() => {
							if (LocalTab == 0 && App.selectedrace4online.vaziat > 0)
							{
								if (pigeonCounter > 100)
								{
									slUpDown.IsVisible = true;
								}
								else
								{
									slUpDown.IsVisible = false;
								}
							}
							else
							{
								slUpDown.IsVisible = false;
							}
						});

					}
					else
					{
						pigeonCounter = 0;
						Device.BeginInvokeOnMainThread(() => {
							slUpDown.IsVisible = false;
						});
					}
				}
				else
				{ ItsCached = false; return; }
					
				


					Device.BeginInvokeOnMainThread(() => {
						sttab1.IsVisible = false;
					});
			});
		}


		/// <summary>
		/// Runs on the caller's thread, with no Task.Run, and sets labels directly, so it has to be
		/// called from the UI thread. It always returns 0.
		/// </summary>
		private async Task<int> LoadInfo()
		{
				// The sttab2 view is hidden again at once when earlier info content exists or a
				// successful load already happened, so it shows only on a first load with nothing
				// to display.
				sttab2.IsVisible = true;
			if (MyDataInfo != null)
			{
				if (MyClass.vbLength(MyDataInfo.Content) > 0)
					{
						sttab2.IsVisible = false;
					}
			}
			
			if (MyDataInfoBOOL)
			{
				sttab2.IsVisible = false;
			}

					Req ReqData = new Req();
					ReqData.req = "raceinfo";
					ReqData.v0 = App.selectedrace4online.id.ToString();

					string ssReqKey = ReqData.req + ReqData.v0 + App.SelectedYear;

					// The cache key uses the same pattern as the race rows, but with "raceinfo",
					// so the two entries never collide.
					string Result = await MyClass.SendRequestPostAsync(ReqData);
				
					if (!MyClass.vbStartsWith(Result, App.ErrorOfSendRequest))
											  {
						try
						{
							raceinfo = JsonSerializer.Deserialize<List<RaceInfoType>>(Result);

							bool IsSameResult = false;
							// An identical reply skips the label updates, the App map fields and
							// the cache write. Only MyDataInfoBOOL and MyDataInfo decide what was
							// already shown.
							if (MyDataInfo != null)
							{
								if (MyDataInfo.Content == Result)
								{
									IsSameResult = true;
								}
							}

							if (!IsSameResult)
							{
								if (raceinfo.Count > 0)
								{
					 // Only the first element of the reply is used. An empty array leaves every
					 // label unchanged and nothing is cached.
					 imgLogo.Source = raceinfo[0].clublogo;
									lblState.Text = App.stateracelist_statename;
									lblClub.Text = raceinfo[0].clubname;
									lblRace.Text =  raceinfo[0].onvanmosabeghe;
									lblFrom.Text =  raceinfo[0].mabda;
									lblTo.Text = raceinfo[0].maghsad;
									lblCount.Text = raceinfo[0].usercount.ToString() + Localization.Instance["user"]+"  ,  "+ raceinfo[0].pcount.ToString()+" "+Localization.Instance["pigeon1"];
									lblDistance.Text = raceinfo[0].kilometr+" "+Localization.Instance["km"];

									// The start and end names, start coordinates and GPS data are
									// stored in static App fields so that other pages can read
									// them without a new request.
									App.onlinemap_from = raceinfo[0].mabda;
									App.onlinemap_to = raceinfo[0].maghsad;
									App.onlinemap_lat1 = raceinfo[0].racingstartlat;
									App.onlinemap_lng1 = raceinfo[0].racingstartlng;
									App.onlinemap_allgps = raceinfo[0].allgps;
									// vaziat 0, 1 and 2 select the not-started, running and ended
									// texts. Any other value shows "...".
									if (raceinfo[0].vaziat == 0)
									{
										lblVaziatR.Text = Localization.Instance["unstarted_race"];
									}
										else
											if (raceinfo[0].vaziat == 1)
									{
										lblVaziatR.Text = Localization.Instance["race_is_runing"];
									}
									else
										if (raceinfo[0].vaziat == 2)
									{
										lblVaziatR.Text = Localization.Instance["end_ed_race"];
									}
									else
									{
										lblVaziatR.Text = "...";
									}

										App.onlinemap_km = raceinfo[0].kilometr + " " + Localization.Instance["km"];

										// The reply is cached, and the flag set only after the
										// await keeps sttab2 hidden on later calls.
										await App.Database.SaveOrUpdateTextAsync(ssReqKey, Result);
										MyDataInfoBOOL = true;

										
									}
								}
				
						}
						catch (Exception e)
						{
							Console.WriteLine(e.Message);
						}


					}
					// Reached after success, after a parse error and after an error reply alike,
					// so sttab2 never stays visible once the request has finished.
					sttab2.IsVisible = false;
			
			return 0;
		}




	}
}
