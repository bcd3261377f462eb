// Stand-in for Xamarin.Forms.Xaml: markup extension interfaces and the parser of "{Type arg, Name=value}" attribute values.
using System;
using System.Collections.Generic;
using System.Text;

namespace Xamarin.Forms.Xaml
{
	public interface IMarkupExtension
	{
		object ProvideValue(IServiceProvider serviceProvider);
	}

	public interface IMarkupExtension<out T> : IMarkupExtension
	{
		new T ProvideValue(IServiceProvider serviceProvider);
	}

	public interface IProvideValueTarget
	{
		object TargetObject { get; }
		object TargetProperty { get; }
	}

	sealed class XamlServiceProvider : IServiceProvider, IProvideValueTarget
	{
		public XamlServiceProvider(object targetObject, object targetProperty)
		{
			TargetObject = targetObject;
			TargetProperty = targetProperty;
		}

		public object TargetObject { get; }
		public object TargetProperty { get; }

		public object GetService(Type serviceType) => serviceType == typeof(IProvideValueTarget) ? this : null;
	}

	sealed class MarkupNode
	{
		public string TypeName;
		public readonly List<MarkupValue> Positional = new List<MarkupValue>();
		public readonly List<KeyValuePair<string, MarkupValue>> Named = new List<KeyValuePair<string, MarkupValue>>();

		public MarkupValue Find(string name, int position = -1)
		{
			foreach (var pair in Named)
				if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
					return pair.Value;
			return position >= 0 && position < Positional.Count ? Positional[position] : null;
		}
	}

	sealed class MarkupValue
	{
		public string Text;
		public MarkupNode Node;
	}

	static class MarkupParser
	{
		public static bool IsMarkup(string value) => value != null && value.StartsWith("{") && !value.StartsWith("{}");

		public static MarkupNode Parse(string text)
		{
			int position = 0;
			MarkupNode node = ParseNode(text, ref position);
			SkipSpaces(text, ref position);
			if (position != text.Length)
				throw new FormatException($"Unexpected text after markup extension in \"{text}\"");
			return node;
		}

		static MarkupNode ParseNode(string text, ref int position)
		{
			Expect(text, ref position, '{');
			SkipSpaces(text, ref position);
			int start = position;
			while (position < text.Length && !char.IsWhiteSpace(text[position]) && text[position] != ',' && text[position] != '}')
				position++;
			var node = new MarkupNode { TypeName = text.Substring(start, position - start) };
			if (node.TypeName.Length == 0)
				throw new FormatException($"Missing markup extension name in \"{text}\"");
			while (true)
			{
				SkipSpaces(text, ref position);
				if (position >= text.Length)
					throw new FormatException($"Unterminated markup extension in \"{text}\"");
				if (text[position] == '}')
				{
					position++;
					return node;
				}
				if (text[position] == ',')
				{
					position++;
					continue;
				}
				string name = TryReadName(text, ref position);
				MarkupValue value = ReadValue(text, ref position);
				if (name == null)
					node.Positional.Add(value);
				else
					node.Named.Add(new KeyValuePair<string, MarkupValue>(name, value));
			}
		}

		static string TryReadName(string text, ref int position)
		{
			int scan = position;
			while (scan < text.Length && (char.IsLetterOrDigit(text[scan]) || text[scan] == '_' || text[scan] == '.' || text[scan] == ':'))
				scan++;
			int end = scan;
			SkipSpaces(text, ref scan);
			if (end == position || scan >= text.Length || text[scan] != '=')
				return null;
			string name = text.Substring(position, end - position);
			position = scan + 1;
			return name;
		}

		static MarkupValue ReadValue(string text, ref int position)
		{
			SkipSpaces(text, ref position);
			if (position < text.Length && text[position] == '{' && !(position + 1 < text.Length && text[position + 1] == '}'))
				return new MarkupValue { Node = ParseNode(text, ref position) };
			var builder = new StringBuilder();
			if (position < text.Length && (text[position] == '\'' || text[position] == '"'))
			{
				char quote = text[position++];
				while (position < text.Length && text[position] != quote)
				{
					if (text[position] == '\\' && position + 1 < text.Length)
						position++;
					builder.Append(text[position++]);
				}
				Expect(text, ref position, quote);
				return new MarkupValue { Text = builder.ToString() };
			}
			int depth = 0;
			while (position < text.Length && (depth > 0 || (text[position] != ',' && text[position] != '}')))
			{
				if (text[position] == '\\' && position + 1 < text.Length)
					position++;
				else if (text[position] == '{')
					depth++;
				else if (text[position] == '}')
					depth--;
				builder.Append(text[position++]);
			}
			return new MarkupValue { Text = builder.ToString().Trim() };
		}

		static void SkipSpaces(string text, ref int position)
		{
			while (position < text.Length && char.IsWhiteSpace(text[position]))
				position++;
		}

		static void Expect(string text, ref int position, char expected)
		{
			if (position >= text.Length || text[position] != expected)
				throw new FormatException($"Expected '{expected}' at {position} in \"{text}\"");
			position++;
		}
	}
}
