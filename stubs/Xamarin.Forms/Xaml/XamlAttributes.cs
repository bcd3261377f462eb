// Stand-in for Xamarin.Forms.Xaml: the attributes and exception of the XAML layer.
using System;
using System.Xml;

namespace Xamarin.Forms.Xaml
{
	[Flags]
	public enum XamlCompilationOptions
	{
		Compile = 1 << 1
	}

	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
	public sealed class XamlCompilationAttribute : Attribute
	{
		public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
		{
			XamlCompilationOptions = xamlCompilationOptions;
		}

		public XamlCompilationOptions XamlCompilationOptions { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class XamlFilePathAttribute : Attribute
	{
		public XamlFilePathAttribute(string filePath = "")
		{
			FilePath = filePath;
		}

		public string FilePath { get; }
	}

	public class XamlParseException : Exception
	{
		public XamlParseException(string message, IXmlLineInfo lineInfo = null, Exception innerException = null)
			: base(lineInfo != null && lineInfo.HasLineInfo() ? $"Position {lineInfo.LineNumber}:{lineInfo.LinePosition}. {message}" : message, innerException)
		{
			XmlInfo = lineInfo;
		}

		public IXmlLineInfo XmlInfo { get; }
	}
}
