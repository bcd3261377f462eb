// Stand-in for the phone's screen: the page on top written as text, and the lookup of what a typed command points at.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform
{
	public static class ConsoleScreen
	{
		const int MaxRowText = 160;
		const int MaxHtml = 160;
		static readonly Dictionary<Type, FieldInfo[]> pageFields = new Dictionary<Type, FieldInfo[]>();

		public static string Render(Page page, IEnumerable<DisplayedAlert> waitingAlerts, bool showHidden = false)
		{
			var text = new StringBuilder();
			foreach (var alert in waitingAlerts ?? Enumerable.Empty<DisplayedAlert>())
				text.AppendLine("!! ALERT " + Describe(alert));
			if (page == null)
				return text.AppendLine("=== (no page) ===").ToString();
			var stack = PlatformServices.NavigationStack.Concat(PlatformServices.ModalStack).Select(p => p.GetType().Name);
			text.Append("=== ").Append(page.GetType().Name);
			if (!string.IsNullOrEmpty(page.Title))
				text.Append(" \"").Append(OneLine(page.Title)).Append('"');
			text.Append(" ===  [").Append(string.Join(" > ", stack)).AppendLine("]");
			foreach (var child in Children(page))
				Write(text, child, 1, showHidden);
			return text.ToString();
		}

		public static string Describe(DisplayedAlert alert)
		{
			var buttons = alert.Accept == null ? "ok: " + alert.Cancel : "yes: " + alert.Accept + " / no: " + alert.Cancel;
			return "[" + OneLine(alert.Title) + "] " + OneLine(alert.Message) + "  (" + buttons + ")";
		}

		static void Write(StringBuilder text, Element element, int depth, bool showHidden)
		{
			bool hidden = element is VisualElement visual && !visual.IsVisible;
			if (hidden && !showHidden)
				return;
			if (element is GestureRecognizer)
				return;
			string line = Line(element);
			if (line != null)
			{
				text.Append(' ', depth * 2).Append(line);
				if (hidden)
					text.Append(" (hidden)");
				text.AppendLine();
			}
			int inner = line != null ? depth + 1 : depth;
			if (IsList(element))
			{
				WriteList(text, element, inner, showHidden);
				return;
			}
			if (IsLeaf(element))
				return;
			foreach (var child in Children(element))
				Write(text, child, inner, showHidden);
		}

		static void WriteList(StringBuilder text, Element list, int depth, bool showHidden)
		{
			if (list is StructuredItemsView structured && structured.Header is Element header)
				Write(text, header, depth, showHidden);
			var rows = Rows(list);
			int number = 0;
			foreach (var row in rows)
			{
				number++;
				bool hidden = !row.IsVisible;
				if (hidden && !showHidden)
					continue;
				text.Append(' ', depth * 2).Append(number.ToString(CultureInfo.InvariantCulture)).Append(". ").Append(RowText(row));
				var background = Descendants(row, false).Prepend(row).OfType<Layout>().Select(layout => Background(layout, true)).FirstOrDefault(colour => colour != null);
				if (background != null)
					text.Append(' ').Append(background);
				if (HasTapTarget(row))
					text.Append(" (tap)");
				if (hidden)
					text.Append(" (hidden)");
				text.AppendLine();
			}
			if (rows.Count == 0 && list is ItemsView itemsView && itemsView.EmptyView != null)
			{
				if (itemsView.EmptyView is Element empty)
					Write(text, empty, depth, showHidden);
				else
					text.Append(' ', depth * 2).AppendLine("(empty) " + OneLine(itemsView.EmptyView.ToString()));
			}
			if (list is StructuredItemsView withFooter && withFooter.Footer is Element footer)
				Write(text, footer, depth, showHidden);
		}

		static string Line(Element element)
		{
			string name = Name(element);
			string type = element.GetType().Name;
			string tail = Markers(element);
			switch (element)
			{
				case Label label:
					return name == null && string.IsNullOrWhiteSpace(label.Text) && tail.Length == 0 ? null : Join(type, name, Quote(label.Text)) + tail;
				case Button button:
					return Join(type, name, Quote(button.Text)) + tail;
				case ImageButton imageButton:
					return Join(type, name, SourceText(imageButton.Source)) + tail;
				case InputView input:
					var placeholder = string.IsNullOrEmpty(input.Placeholder) ? null : "placeholder " + Quote(input.Placeholder);
					return Join(type, name, Quote(input.Text), placeholder) + tail;
				case Picker picker:
					var items = picker.Items.Select((item, index) => (index + 1).ToString(CultureInfo.InvariantCulture) + ") " + OneLine(item)).Take(30);
					return Join(type, name, string.IsNullOrEmpty(picker.Title) ? null : Quote(picker.Title), "= " + Quote(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : ""),
						"{" + string.Join(" | ", items) + (picker.Items.Count > 30 ? " | …" : "") + "}") + tail;
				case CheckBox checkBox:
					return Join(type, name, checkBox.IsChecked ? "[x]" : "[ ]") + tail;
				case DatePicker datePicker:
					return Join(type, name, datePicker.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)) + tail;
				case ActivityIndicator indicator:
					return indicator.IsRunning ? Join(type, name, "(running)") + tail : null;
				case WebView webView:
					return Join(type, name, WebSourceText(webView.Source)) + tail;
				case RefreshView refreshView:
					return name == null && !refreshView.IsRefreshing ? null : Join(type, name, refreshView.IsRefreshing ? "(refreshing)" : null) + tail;
				case ItemsView itemsView:
					return Join(type, name, "(" + Rows(itemsView).Count.ToString(CultureInfo.InvariantCulture) + " rows)") + tail;
				case Image image:
					return name != null || HasTap(image) ? Join(type, name, SourceText(image.Source)) + tail : null;
				case Layout<View> layout when BindableLayout.GetItemsSource(layout) != null:
					return Join(type, name, "(" + layout.Children.Count.ToString(CultureInfo.InvariantCulture) + " rows)") + tail;
				case View view:
					return name != null || HasTap(view) ? Join(type, name) + tail : null;
				default:
					return null;
			}
		}

		static string Markers(Element element)
		{
			var marks = new List<string>();
			if (element is View view && HasTap(view))
				marks.Add("(tap)");
			if (element is VisualElement visual && !visual.IsEnabled)
				marks.Add("(disabled)");
			var background = Background(element, false);
			if (background != null)
				marks.Add(background);
			return marks.Count == 0 ? "" : " " + string.Join(" ", marks);
		}

		static string Background(Element element, bool row)
		{
			if (!(element is VisualElement visual) || !(row || element is Button || element is Frame || (element is View view && HasTap(view))))
				return null;
			var colour = visual.BackgroundColor;
			if (colour.IsDefault || colour.A <= 0)
				return null;
			return "[bg #" + ColourByte(colour.R) + ColourByte(colour.G) + ColourByte(colour.B) + "]";
		}

		static string ColourByte(double part) => ((int)Math.Round(part * 255)).ToString("X2", CultureInfo.InvariantCulture);

		static string Join(params string[] parts) => string.Join(" ", parts.Where(p => !string.IsNullOrEmpty(p)));

		static string Quote(string text) => "\"" + OneLine(text) + "\"";

		internal static string OneLine(string text) =>
			(text ?? "").Replace("\r\n", "\n").Replace("\r", "\n").Trim('\n').Replace("\n", " ⏎ ");

		static string SourceText(ImageSource source)
		{
			switch (source)
			{
				case FileImageSource file:
					return file.File;
				case UriImageSource uri:
					return uri.Uri?.ToString();
				case null:
					return null;
				default:
					return source.GetType().Name;
			}
		}

		static string WebSourceText(WebViewSource source)
		{
			switch (source)
			{
				case UrlWebViewSource url:
					return "url: " + url.Url;
				case HtmlWebViewSource html:
					var shown = HtmlText(html.Html);
					return "html: " + (shown.Length > MaxHtml ? shown.Substring(0, MaxHtml) + "…" : shown);
				default:
					return "(no page)";
			}
		}

		static string HtmlText(string html)
		{
			var body = Regex.Replace(html ?? "", "<head[^>]*>.*?</head>|<script[^>]*>.*?</script>|<style[^>]*>.*?</style>|<!--.*?-->", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			body = Regex.Replace(body, "</?(p|div|h[1-6]|li|ul|ol|br|tr|table)[^>]*>", " · ", RegexOptions.IgnoreCase);
			body = WebUtility.HtmlDecode(Regex.Replace(body, "<[^>]*>", " "));
			body = Regex.Replace(body, @"\s+", " ");
			return Regex.Replace(body, @"( ?· ?)+", " · ").Trim(' ', '·');
		}

		public static string RowText(View row)
		{
			var parts = new List<string>();
			var images = new List<string>();
			foreach (var element in Descendants(row, false))
			{
				switch (element)
				{
					case Label label when !string.IsNullOrWhiteSpace(label.Text):
						parts.Add(Join(OneLine(label.Text), Background(label, false)));
						break;
					case Button button:
						parts.Add(Join("[" + OneLine(button.Text) + "]", Background(button, false)));
						break;
					case InputView input:
						parts.Add("<" + OneLine(string.IsNullOrEmpty(input.Text) ? input.Placeholder : input.Text) + ">");
						break;
					case CheckBox checkBox:
						parts.Add(checkBox.IsChecked ? "[x]" : "[ ]");
						break;
					case Image image when image.Source != null:
						images.Add(SourceText(image.Source));
						break;
				}
			}
			var text = string.Join(" · ", parts.Count > 0 ? parts : images);
			return text.Length > MaxRowText ? text.Substring(0, MaxRowText) + "…" : text;
		}

		public static string Name(Element element)
		{
			if (!string.IsNullOrEmpty(element.StyleId))
				return element.StyleId;
			var page = element.Parent;
			while (page != null && !(page is Page))
				page = page.Parent;
			return page == null ? null : FieldsOf(page.GetType()).FirstOrDefault(field => ReferenceEquals(field.GetValue(page), element))?.Name;
		}

		static FieldInfo[] FieldsOf(Type pageType)
		{
			lock (pageFields)
			{
				if (!pageFields.TryGetValue(pageType, out FieldInfo[] fields))
				{
					var found = new List<FieldInfo>();
					for (var type = pageType; type != null && type.Assembly != typeof(Page).Assembly; type = type.BaseType)
						found.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
							.Where(field => typeof(Element).IsAssignableFrom(field.FieldType) && !field.Name.Contains("<")));
					pageFields[pageType] = fields = found.ToArray();
				}
				return fields;
			}
		}

		public static string Text(Element element)
		{
			switch (element)
			{
				case Label label:
					return label.Text;
				case Button button:
					return button.Text;
				case InputView input:
					return string.IsNullOrEmpty(input.Text) ? input.Placeholder : input.Text;
				case Picker picker:
					return picker.Title;
				default:
					return null;
			}
		}

		public static bool IsList(Element element) =>
			element is ItemsView || (element is Layout<View> layout && BindableLayout.GetItemsSource(layout) != null);

		static bool IsLeaf(Element element) =>
			element is Label || element is Button || element is InputView || element is Picker || element is WebView || element is ImageButton;

		public static IReadOnlyList<View> Rows(Element list)
		{
			if (list is ItemsView itemsView)
				return itemsView.Rows;
			if (list is Layout<View> layout)
				return layout.Children.ToList();
			return new View[0];
		}

		public static IEnumerable<Element> Children(Element element)
		{
			if (element is ItemsView itemsView)
			{
				var extra = new List<Element>();
				if (itemsView is StructuredItemsView structured)
					extra.AddRange(new[] { structured.Header as Element, structured.Footer as Element });
				extra.Add(itemsView.EmptyView as Element);
				return itemsView.Rows.Cast<Element>().Concat(extra.Where(e => e != null));
			}
			return element.LogicalChildren.Where(child => !(child is GestureRecognizer));
		}

		public static IEnumerable<Element> Descendants(Element root, bool includeHidden)
		{
			foreach (var child in Children(root))
			{
				if (!includeHidden && child is VisualElement visual && !visual.IsVisible)
					continue;
				yield return child;
				foreach (var below in Descendants(child, includeHidden))
					yield return below;
			}
		}

		public static bool HasTap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

		public static bool HasTapTarget(View row) =>
			HasTap(row) || row is Button || row is ImageButton || Descendants(row, false).Any(e => e is Button || e is ImageButton || (e is View v && HasTap(v)));

		public static bool IsShown(Element element)
		{
			for (var current = element; current != null && !(current is Page); current = current.Parent)
				if (current is VisualElement visual && !visual.IsVisible)
					return false;
			return true;
		}

		public static bool IsEnabled(Element element)
		{
			for (var current = element; current != null && !(current is Page); current = current.Parent)
				if (current is VisualElement visual && !visual.IsEnabled)
					return false;
			return true;
		}

		public static IEnumerable<Element> AllElements(Element root)
		{
			foreach (var child in root.LogicalChildren)
			{
				yield return child;
				foreach (var below in AllElements(child))
					yield return below;
			}
		}
	}
}
