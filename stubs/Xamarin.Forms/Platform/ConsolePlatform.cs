// Stand-in for the phone's screen and touch: shows the page on top as text and turns typed commands into taps, typing, picks, alerts and waits on the UI loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform
{
	public sealed class ConsolePlatform
	{
		sealed class WaitingAlert
		{
			public DisplayedAlert Alert;
			public TaskCompletionSource<bool> Answer;
		}

		sealed class DeviceCommand
		{
			public string Usage;
			public Func<string, string> Run;
		}

		sealed class LoadedSource
		{
			public WebViewSource Source;
		}

		public static readonly TimeSpan SettleTimeout = TimeSpan.FromSeconds(15);

		readonly object outputGate = new object();
		readonly TextWriter output;
		readonly StringBuilder transcript = new StringBuilder();
		readonly List<WaitingAlert> alerts = new List<WaitingAlert>();
		readonly Queue<string> javaScriptAnswers = new Queue<string>();
		readonly Dictionary<string, DeviceCommand> deviceCommands = new Dictionary<string, DeviceCommand>(StringComparer.OrdinalIgnoreCase);
		readonly ConditionalWeakTable<WebView, LoadedSource> webViews = new ConditionalWeakTable<WebView, LoadedSource>();
		StringBuilder commandOutput;
		bool executing;
		bool screenDue;
		bool quitRequested;

		public ConsolePlatform(TextWriter output = null)
		{
			this.output = output ?? TextWriter.Null;
			PlatformServices.DisplayAlert = ShowAlert;
			PlatformServices.EvaluateJavaScript = EvaluateJavaScript;
			PlatformServices.OpenUri = uri => Notice("[open] " + uri);
			PlatformServices.PageChanged = OnPageChanged;
			PlatformServices.ClearAlerts();
			if (Current != null)
				UiLoop.UnhandledException -= Current.OnUnhandledException;
			UiLoop.UnhandledException += OnUnhandledException;
			Current = this;
		}

		public static ConsolePlatform Current { get; private set; }

		public bool WebPagesLoad { get; set; } = true;

		public bool HasQuit => quitRequested;

		public IReadOnlyList<DisplayedAlert> WaitingAlerts
		{
			get
			{
				lock (alerts)
					return alerts.Select(a => a.Alert).ToArray();
			}
		}

		public string Transcript
		{
			get
			{
				lock (outputGate)
					return transcript.ToString();
			}
		}

		public void AddCommand(string name, string usage, Func<string, string> run) =>
			deviceCommands[name] = new DeviceCommand { Usage = usage, Run = run };

		public void Notice(string line)
		{
			lock (outputGate)
			{
				output.WriteLine(line);
				output.Flush();
				transcript.AppendLine(line);
				commandOutput?.AppendLine(line);
			}
		}

		public string Screen(bool showHidden = false)
		{
			TrackWebViews();
			return ConsoleScreen.Render(PlatformServices.TopPage, WaitingAlerts, showHidden);
		}

		public void OnLoop(Action action)
		{
			if (UiLoop.IsOnLoopThread)
			{
				action();
				return;
			}
			if (UiLoop.IsRunning)
			{
				UiLoop.InvokeAsync(action).GetAwaiter().GetResult();
				return;
			}
			bool done = false;
			Exception failure = null;
			UiLoop.Post(() =>
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					failure = e;
				}
				done = true;
			});
			UiLoop.RunUntil(() => done, Timeout.InfiniteTimeSpan);
			if (failure != null)
				throw failure;
		}

		public string Execute(string command)
		{
			string result = null;
			OnLoop(() => result = ExecuteOnLoop(command));
			return result;
		}

		public bool WaitFor(string text, TimeSpan timeout) => WaitFor(() => Screen().Contains(text), timeout);

		public bool WaitFor(Func<bool> condition, TimeSpan timeout)
		{
			bool met = false;
			OnLoop(() => met = UiLoop.RunUntil(condition, timeout));
			return met;
		}

		public void Settle(TimeSpan timeout)
		{
			OnLoop(() =>
			{
				TrackWebViews();
				UiLoop.RunUntil(IsSettled, timeout);
				UiLoop.RunUntil(() => false, TimeSpan.FromMilliseconds(30));
				UiLoop.RunUntil(IsSettled, timeout);
			});
		}

		public int Run(TextReader input)
		{
			using (var stop = new CancellationTokenSource())
			{
				var reader = new Thread(() =>
				{
					try
					{
						string line;
						while (!quitRequested && (line = input.ReadLine()) != null)
							Execute(line);
					}
					catch (Exception e)
					{
						Notice("[error] " + e.Message);
					}
					UiLoop.Post(stop.Cancel);
				})
				{ IsBackground = true, Name = "console input" };
				UiLoop.Post(() =>
				{
					Settle(SettleTimeout);
					Print(Screen());
					reader.Start();
				});
				UiLoop.Run(stop.Token);
			}
			return 0;
		}

		string ExecuteOnLoop(string command)
		{
			var buffer = new StringBuilder();
			lock (outputGate)
				commandOutput = buffer;
			executing = true;
			try
			{
				command = (command ?? "").Trim();
				Print("> " + command);
				if (command.Length == 0 || command.StartsWith("#", StringComparison.Ordinal))
					return buffer.ToString();
				string verb = command.Split(' ')[0].ToLowerInvariant();
				string rest = command.Substring(verb.Length).Trim();
				bool showScreen = true;
				bool showHidden = false;
				string reply;
				try
				{
					switch (verb)
					{
						case "quit":
						case "exit":
							quitRequested = true;
							showScreen = false;
							reply = null;
							break;
						case "help":
							showScreen = false;
							reply = Help();
							break;
						case "show":
							showHidden = rest.Equals("all", StringComparison.OrdinalIgnoreCase);
							reply = null;
							break;
						case "wait":
							reply = Wait(rest);
							break;
						case "alert":
							reply = AnswerAlert(rest);
							break;
						case "js":
							lock (javaScriptAnswers)
								javaScriptAnswers.Enqueue(rest);
							reply = "the next JavaScript call answers " + ConsoleScreen.OneLine(rest);
							break;
						case "web":
							WebPagesLoad = !rest.Equals("fail", StringComparison.OrdinalIgnoreCase);
							reply = WebPagesLoad ? "web pages load" : "web pages fail to load";
							break;
						case "back":
							reply = Back();
							break;
						default:
							if (deviceCommands.TryGetValue(verb, out DeviceCommand device))
								reply = device.Run(rest);
							else if (IsPageCommand(verb))
								reply = alerts.Count > 0 ? "an alert waits: answer it first (alert yes|no|ok)" : PageCommand(verb, rest);
							else
								reply = "unknown command: " + verb + " (help lists the commands)";
							break;
					}
				}
				catch (Exception e)
				{
					reply = "error: " + e.Message;
				}
				if (!string.IsNullOrEmpty(reply))
					Print(reply);
				if (showScreen)
				{
					Settle(SettleTimeout);
					Print(Screen(showHidden));
				}
				return buffer.ToString();
			}
			finally
			{
				executing = false;
				screenDue = false;
				lock (outputGate)
					commandOutput = null;
			}
		}

		static bool IsPageCommand(string verb) =>
			verb == "tap" || verb == "type" || verb == "enter" || verb == "pick" || verb == "check" || verb == "date" || verb == "refresh";

		string PageCommand(string verb, string rest)
		{
			switch (verb)
			{
				case "tap":
					return Tap(rest);
				case "type":
					return Type(rest);
				case "enter":
					return Enter(rest);
				case "pick":
					return Pick(rest);
				case "check":
					return Check(rest);
				case "date":
					return Date(rest);
				default:
					return Refresh(rest);
			}
		}

		string Tap(string target)
		{
			var found = Find(target, e => e is Button || e is ImageButton || e is TapGestureRecognizer || (e is View v && ConsoleScreen.HasTap(v)));
			if (found.Element == null)
				return found.Problem;
			if (!ConsoleScreen.IsEnabled(found.Element))
				return Describe(found.Element) + " is disabled";
			switch (found.Element)
			{
				case TapGestureRecognizer recognizer:
					recognizer.SendTapped(recognizer.Parent as View);
					return null;
				case Button button:
					button.SendPressed();
					button.SendReleased();
					button.SendClicked();
					return null;
				case ImageButton imageButton:
					imageButton.SendClicked();
					return null;
				case CheckBox checkBox:
					checkBox.IsChecked = !checkBox.IsChecked;
					return null;
			}
			var start = found.Row ?? found.Element;
			var candidates = new[] { start }.Concat(found.Row != null ? ConsoleScreen.Descendants(found.Row, false) : Ancestors(found.Element));
			foreach (var candidate in candidates)
			{
				if (candidate is Button rowButton)
				{
					rowButton.SendClicked();
					return null;
				}
				if (candidate is ImageButton rowImageButton)
				{
					rowImageButton.SendClicked();
					return null;
				}
				if (candidate is View view && ConsoleScreen.HasTap(view))
				{
					foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
						recognizer.SendTapped(view);
					return null;
				}
			}
			if (found.Row != null && found.List is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
			{
				selectable.SelectedItem = found.Row.BindingContext;
				return null;
			}
			if (found.Element is VisualElement focusable && focusable.Focus())
				return null;
			return "nothing to tap at " + Describe(found.Element);
		}

		string Type(string rest)
		{
			SplitTarget(rest, out string target, out string text);
			var found = Find(target, e => e is InputView);
			if (found.Element == null)
				return found.Problem;
			if (!(found.Element is InputView input))
				return Describe(found.Element) + " takes no typing";
			if (!ConsoleScreen.IsEnabled(input) || input.IsReadOnly)
				return Describe(input) + " is read-only";
			input.Focus();
			input.SendTyped(text);
			input.Unfocus();
			return null;
		}

		string Enter(string target)
		{
			var found = Find(target, e => e is Entry || e is Editor);
			if (found.Element == null)
				return found.Problem;
			if (found.Element is Entry entry)
				entry.SendCompleted();
			else if (found.Element is Editor editor)
				editor.SendCompleted();
			else
				return Describe(found.Element) + " is not an entry";
			return null;
		}

		string Pick(string rest)
		{
			SplitTarget(rest, out string target, out string choice);
			var found = Find(target, e => e is Picker);
			if (found.Element == null)
				return found.Problem;
			if (!(found.Element is Picker picker))
				return Describe(found.Element) + " is not a picker";
			int index;
			if (!int.TryParse(choice, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number) || number < 1 || number > picker.Items.Count)
			{
				index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i?.Trim(), choice, StringComparison.OrdinalIgnoreCase))
					?? picker.Items.FirstOrDefault(i => i != null && i.IndexOf(choice, StringComparison.OrdinalIgnoreCase) >= 0));
				if (index < 0)
					return "no item " + choice + " in " + Describe(picker);
			}
			else
				index = number - 1;
			picker.Focus();
			picker.SelectedIndex = index;
			picker.Unfocus();
			return null;
		}

		string Check(string rest)
		{
			SplitTarget(rest, out string target, out string state);
			var found = Find(target, e => e is CheckBox);
			if (found.Element == null)
				return found.Problem;
			if (!(found.Element is CheckBox checkBox))
				return Describe(found.Element) + " is not a check box";
			if (!ConsoleScreen.IsEnabled(checkBox))
				return Describe(checkBox) + " is disabled";
			checkBox.IsChecked = state.Length == 0 ? !checkBox.IsChecked : state.Equals("on", StringComparison.OrdinalIgnoreCase);
			return null;
		}

		string Date(string rest)
		{
			SplitTarget(rest, out string target, out string value);
			var found = Find(target, e => e is DatePicker);
			if (found.Element == null)
				return found.Problem;
			if (!(found.Element is DatePicker picker))
				return Describe(found.Element) + " is not a date picker";
			if (!DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
				return "date " + target + " yyyy-mm-dd";
			picker.Focus();
			picker.Date = date;
			picker.Unfocus();
			return null;
		}

		string Refresh(string target)
		{
			Element element;
			if (target.Length == 0)
			{
				element = ConsoleScreen.Descendants(PlatformServices.TopPage, false).OfType<RefreshView>().FirstOrDefault();
				if (element == null)
					return "nothing to pull on this page";
			}
			else
			{
				var found = Find(target, e => e is RefreshView);
				if (found.Element == null)
					return found.Problem;
				element = Ancestors(found.Element).Prepend(found.Element).OfType<RefreshView>().FirstOrDefault();
				if (element == null)
					return Describe(found.Element) + " cannot be pulled to refresh";
			}
			var refreshView = (RefreshView)element;
			if (refreshView.IsRefreshing)
				return "already refreshing";
			refreshView.IsRefreshing = true;
			return null;
		}

		string Back()
		{
			lock (alerts)
				if (alerts.Count > 0)
					return AnswerAlert("no");
			var page = PlatformServices.TopPage;
			if (page == null)
				return "no page";
			if (!page.SendBackButtonPressed())
				return "back: nothing left to go back to (the app would close)";
			return null;
		}

		string Wait(string rest)
		{
			if (!double.TryParse(rest.Length == 0 ? "1" : rest, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds) || seconds < 0)
				return "wait <seconds>";
			UiLoop.RunUntil(() => false, TimeSpan.FromSeconds(seconds));
			return null;
		}

		string AnswerAlert(string answer)
		{
			WaitingAlert waiting;
			lock (alerts)
			{
				if (alerts.Count == 0)
					return "no alert is waiting";
				waiting = alerts[0];
			}
			var alert = waiting.Alert;
			answer = answer.Trim();
			bool result;
			if (answer.Equals("yes", StringComparison.OrdinalIgnoreCase) || (alert.Accept != null && answer.Equals(alert.Accept.Trim(), StringComparison.OrdinalIgnoreCase)))
				result = alert.Accept != null;
			else if (answer.Equals("no", StringComparison.OrdinalIgnoreCase) || answer.Equals("cancel", StringComparison.OrdinalIgnoreCase) || answer.Equals(alert.Cancel?.Trim() ?? "", StringComparison.OrdinalIgnoreCase))
				result = false;
			else if (answer.Equals("ok", StringComparison.OrdinalIgnoreCase) || answer.Length == 0)
				result = alert.Accept != null;
			else
				return "answer with yes, no or ok";
			lock (alerts)
				alerts.Remove(waiting);
			waiting.Answer.TrySetResult(result);
			return null;
		}

		Task<bool> ShowAlert(Page page, string title, string message, string accept, string cancel)
		{
			var waiting = new WaitingAlert
			{
				Alert = new DisplayedAlert(page, title, message, accept, cancel),
				Answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously),
			};
			lock (alerts)
				alerts.Add(waiting);
			Notice("[alert] " + ConsoleScreen.Describe(waiting.Alert));
			return waiting.Answer.Task;
		}

		Task<string> EvaluateJavaScript(WebView webView, string script)
		{
			string answer = null;
			lock (javaScriptAnswers)
				if (javaScriptAnswers.Count > 0)
					answer = javaScriptAnswers.Dequeue();
			string shortScript = ConsoleScreen.OneLine(script);
			if (shortScript.Length > 80)
				shortScript = shortScript.Substring(0, 80) + "…";
			Notice("[js] " + shortScript + " -> " + (answer ?? "(no answer)"));
			return Task.FromResult(answer);
		}

		void OnPageChanged(Page page)
		{
			TrackWebViews();
			if (executing || screenDue)
				return;
			screenDue = true;
			UiLoop.StartTimer(TimeSpan.FromMilliseconds(300), () =>
			{
				if (screenDue && !executing)
				{
					screenDue = false;
					Print(Screen());
				}
				return false;
			});
		}

		void OnUnhandledException(Exception e) => Notice("[error] " + e.GetType().Name + ": " + e.Message);

		void TrackWebViews()
		{
			var page = PlatformServices.TopPage;
			if (page == null)
				return;
			foreach (var webView in ConsoleScreen.AllElements(page).OfType<WebView>())
			{
				if (webViews.TryGetValue(webView, out LoadedSource loaded))
					continue;
				loaded = new LoadedSource();
				webViews.Add(webView, loaded);
				webView.PropertyChanged += (sender, e) =>
				{
					if (e.PropertyName == WebView.SourceProperty.PropertyName)
						UiLoop.Post(() => Load(webView, loaded));
				};
				UiLoop.Post(() => Load(webView, loaded));
			}
		}

		void Load(WebView webView, LoadedSource loaded)
		{
			var source = webView.Source;
			if (source == null || ReferenceEquals(source, loaded.Source))
				return;
			loaded.Source = source;
			string url = (source as UrlWebViewSource)?.Url ?? (source as HtmlWebViewSource)?.BaseUrl;
			var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
			webView.SendNavigating(navigating);
			if (navigating.Cancel)
				return;
			var result = source is UrlWebViewSource && !WebPagesLoad ? WebNavigationResult.Failure : WebNavigationResult.Success;
			webView.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
		}

		bool IsSettled()
		{
			int waiting;
			lock (alerts)
				waiting = alerts.Count;
			return waiting == 0 ? UiLoop.IsIdle : UiLoop.PendingOperations <= waiting;
		}

		void Print(string text)
		{
			lock (outputGate)
			{
				text = text.EndsWith(Environment.NewLine, StringComparison.Ordinal) ? text : text + Environment.NewLine;
				output.Write(text);
				output.Flush();
				transcript.Append(text);
				commandOutput?.Append(text);
			}
		}

		struct Found
		{
			public Element Element;
			public View Row;
			public Element List;
			public string Problem;
		}

		Found Find(string target, Func<Element, bool> preferred)
		{
			var page = PlatformServices.TopPage;
			if (page == null)
				return new Found { Problem = "no page" };
			if (target.Length == 0)
				return new Found { Problem = "name what to use (a name, a text or row N of a list)" };
			var parts = target.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length >= 2 && parts[0].Equals("row", StringComparison.OrdinalIgnoreCase) && int.TryParse(parts[1], out int number))
				return FindRow(page, number, parts.Length >= 4 && parts[2].Equals("of", StringComparison.OrdinalIgnoreCase) ? string.Join(" ", parts.Skip(3)) : null);
			var inRow = Regex.Match(target, @"^(.+?) in row (\d+)(?: of (.+))?$", RegexOptions.IgnoreCase);
			if (inRow.Success)
			{
				var cell = FindRow(page, int.Parse(inRow.Groups[2].Value, CultureInfo.InvariantCulture), inRow.Groups[3].Success ? inRow.Groups[3].Value : null);
				if (cell.Row == null)
					return cell;
				var inside = ConsoleScreen.Descendants(cell.Row, false).Prepend(cell.Row)
					.SelectMany(e => e is View view ? view.GestureRecognizers.Cast<Element>().Prepend(e) : new[] { e }).ToList();
				var hit = Match(inside, inRow.Groups[1].Value, preferred);
				return hit == null ? new Found { Problem = "nothing called " + inRow.Groups[1].Value + " in row " + inRow.Groups[2].Value } : new Found { Element = hit, List = cell.List };
			}
			var shown = ConsoleScreen.AllElements(page).Where(e => ConsoleScreen.IsShown(e is GestureRecognizer ? e.Parent : e)).ToList();
			var match = Match(shown, target, preferred);
			if (match == null)
			{
				var hidden = ConsoleScreen.AllElements(page).FirstOrDefault(e => ConsoleScreen.Name(e) == target);
				return new Found { Problem = hidden != null ? target + " is not shown now" : "nothing called " + target + " on this page" };
			}
			var row = Ancestors(match).Prepend(match).OfType<View>().FirstOrDefault(v => v.Parent != null && ConsoleScreen.IsList(v.Parent) && ConsoleScreen.Rows(v.Parent).Contains(v));
			return new Found { Element = match, List = row?.Parent };
		}

		static Found FindRow(Page page, int number, string listName)
		{
			var list = ConsoleScreen.AllElements(page).FirstOrDefault(e => ConsoleScreen.IsList(e) && (listName == null || ConsoleScreen.Name(e) == listName) && ConsoleScreen.IsShown(e));
			if (list == null)
				return new Found { Problem = "no list " + listName + " on this page" };
			var rows = ConsoleScreen.Rows(list);
			if (number < 1 || number > rows.Count)
				return new Found { Problem = "the list has " + rows.Count + " rows" };
			return new Found { Element = rows[number - 1], Row = rows[number - 1], List = list };
		}

		static Element Match(List<Element> shown, string target, Func<Element, bool> preferred) =>
			Best(shown.Where(e => ConsoleScreen.Name(e) == target), preferred)
				?? Best(shown.Where(e => string.Equals(ConsoleScreen.Text(e)?.Trim(), target, StringComparison.OrdinalIgnoreCase)), preferred)
				?? Best(shown.Where(e => ConsoleScreen.Text(e)?.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0), preferred);

		static Element Best(IEnumerable<Element> candidates, Func<Element, bool> preferred)
		{
			var list = candidates.ToList();
			return list.FirstOrDefault(preferred) ?? list.FirstOrDefault();
		}

		static IEnumerable<Element> Ancestors(Element element)
		{
			for (var current = element.Parent; current != null && !(current is Page); current = current.Parent)
				yield return current;
		}

		static void SplitTarget(string rest, out string target, out string value)
		{
			int space = rest.IndexOf(' ');
			target = space < 0 ? rest : rest.Substring(0, space);
			value = space < 0 ? "" : rest.Substring(space + 1).Trim();
		}

		static string Describe(Element element)
		{
			var name = ConsoleScreen.Name(element);
			return element.GetType().Name + (name == null ? "" : " " + name);
		}

		string Help()
		{
			var lines = new List<string>
			{
				"tap <name|text|row N [of list]>   click a button, tap an element (or its nearest ancestor with a tap) or a list row",
				"tap <name|text> in row N [of list]  the same, inside that row of the list",
				"type <name> <text>                type into an entry or editor; enter <name> completes it",
				"pick <name> <number|text>         choose a picker item (numbers as shown, from 1)",
				"check <name> [on|off]             tick or untick a check box",
				"date <name> yyyy-mm-dd            set a date picker",
				"refresh [name]                    pull to refresh",
				"back                              the hardware back button",
				"alert yes|no|ok                   answer the alert on screen",
				"wait <seconds>                    let timers and requests run",
				"js <answer>                       the answer to the next JavaScript call",
				"web ok|fail                       whether web pages load",
				"show [all]                        the page on top (all: with hidden elements)",
				"quit",
			};
			lines.AddRange(deviceCommands.Values.Select(c => c.Usage));
			return string.Join(Environment.NewLine, lines);
		}
	}
}
