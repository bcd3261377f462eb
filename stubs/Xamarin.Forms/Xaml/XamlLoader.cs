// Stand-in for Xamarin.Forms.Xaml: runtime XAML loader (LoadFromXaml builds the tree of an embedded .xaml into its x:Class instance).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
	public static class Extensions
	{
		static readonly Dictionary<Assembly, Dictionary<string, string>> xamlByClass = new Dictionary<Assembly, Dictionary<string, string>>();

		public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
		{
			string xaml = FindXaml(callingType);
			if (xaml == null)
				throw new XamlParseException($"No embedded .xaml resource of {callingType.Assembly.GetName().Name} has x:Class=\"{callingType.FullName}\"");
			new XamlLoader(view, callingType.Assembly).Load(XDocument.Parse(xaml, LoadOptions.SetLineInfo).Root);
			return view;
		}

		static string FindXaml(Type callingType)
		{
			Dictionary<string, string> byClass;
			lock (xamlByClass)
			{
				if (!xamlByClass.TryGetValue(callingType.Assembly, out byClass))
					xamlByClass[callingType.Assembly] = byClass = ScanResources(callingType.Assembly);
			}
			return byClass.TryGetValue(callingType.FullName, out string xaml) ? xaml : null;
		}

		static Dictionary<string, string> ScanResources(Assembly assembly)
		{
			var byClass = new Dictionary<string, string>();
			foreach (string resource in assembly.GetManifestResourceNames())
			{
				if (!resource.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
					continue;
				string xaml;
				using (var reader = new StreamReader(assembly.GetManifestResourceStream(resource)))
					xaml = reader.ReadToEnd();
				string className = ReadClassName(xaml);
				if (className != null && !byClass.ContainsKey(className))
					byClass.Add(className, xaml);
			}
			return byClass;
		}

		static string ReadClassName(string xaml)
		{
			using (var reader = XmlReader.Create(new StringReader(xaml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
			{
				while (reader.Read())
					if (reader.NodeType == XmlNodeType.Element)
						return reader.GetAttribute("Class", XamlLoader.XamlNamespace);
			}
			return null;
		}
	}

	sealed class XamlLoader
	{
		internal const string FormsNamespace = "http://xamarin.com/schemas/2014/forms";
		internal const string XamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";
		const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly XName NameDirective = XName.Get("Name", XamlNamespace);
		static readonly XName KeyDirective = XName.Get("Key", XamlNamespace);
		static readonly XName ArgumentsDirective = XName.Get("Arguments", XamlNamespace);
		static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

		readonly object root;
		readonly Assembly localAssembly;
		readonly Dictionary<XElement, object> created = new Dictionary<XElement, object>();

		sealed class Context
		{
			public Context(INameScope scope, List<object> chain)
			{
				Scope = scope;
				Chain = chain;
			}

			public readonly INameScope Scope;
			public readonly List<object> Chain;
		}

		public XamlLoader(object root, Assembly localAssembly)
		{
			this.root = root;
			this.localAssembly = localAssembly;
		}

		public void Load(XElement element)
		{
			Type declared = ResolveType(element.Name, element);
			if (!declared.IsInstanceOfType(root))
				throw new XamlParseException($"{root.GetType().FullName} is not a {declared.FullName}", element);
			INameScope scope = null;
			if (root is BindableObject bindable)
			{
				scope = NameScope.GetNameScope(bindable);
				if (scope == null)
					NameScope.SetNameScope(bindable, scope = new NameScope());
			}
			var context = new Context(scope ?? new NameScope(), new List<object>());
			CreateNamedObjects(element, context);
			Populate(root, element, context, null);
		}

		void CreateNamedObjects(XElement rootElement, Context context)
		{
			var pending = new Stack<XElement>(rootElement.Elements());
			while (pending.Count > 0)
			{
				XElement element = pending.Pop();
				if (element.Name.NamespaceName == XamlNamespace)
					continue;
				Type type = IsPropertyElement(element) ? null : ResolveType(element.Name, element);
				if (type != null && typeof(DataTemplate).IsAssignableFrom(type))
					continue;
				foreach (XElement child in element.Elements())
					pending.Push(child);
				string name = (string)element.Attribute(NameDirective);
				if (name == null || type == null || element.Element(ArgumentsDirective) != null || !(type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null))
					continue;
				object instance = Activator.CreateInstance(type);
				created.Add(element, instance);
				Register(instance, name, context);
				for (Type declaring = root.GetType(); declaring != null; declaring = declaring.BaseType)
				{
					FieldInfo field = declaring.GetField(name, InstanceMembers);
					if (field != null && field.IsDefined(typeof(System.CodeDom.Compiler.GeneratedCodeAttribute), false) && field.FieldType.IsInstanceOfType(instance))
					{
						field.SetValue(root, instance);
						break;
					}
				}
			}
		}

		static void Register(object instance, string name, Context context)
		{
			context.Scope.RegisterName(name, instance);
			if (instance is Element named && string.IsNullOrEmpty(named.StyleId))
				named.StyleId = name;
		}

		object Create(XElement element, Context context)
		{
			Type type = ResolveType(element.Name, element);
			if (typeof(DataTemplate).IsAssignableFrom(type))
				return CreateDataTemplate(type, element, context);
			string text = element.HasElements ? null : element.Value.Trim();
			if (!string.IsNullOrEmpty(text) && GetContentPropertyName(type) == null)
				return ConvertValue(text, type, null, element);
			var consumed = new HashSet<string>();
			object instance;
			XElement arguments = element.Element(ArgumentsDirective);
			if (created.TryGetValue(element, out instance))
				consumed.Add("x:Name");
			else if (arguments != null)
				instance = Construct(type, arguments.Elements().Select(argument => Create(argument, context)).ToArray(), element);
			else
				instance = CreateFromAttributes(type, element, context, consumed);
			Populate(instance, element, context, consumed);
			if (instance is IMarkupExtension extension)
				return extension.ProvideValue(new XamlServiceProvider(context.Chain.LastOrDefault(), null));
			return instance;
		}

		DataTemplate CreateDataTemplate(Type type, XElement element, Context context)
		{
			var template = (DataTemplate)Activator.CreateInstance(type);
			XElement body = element.Elements().FirstOrDefault(child => child.Name.NamespaceName != XamlNamespace && !IsPropertyElement(child));
			var chain = new List<object>(context.Chain);
			if (body != null)
				template.LoadTemplate = () =>
				{
					var scope = new NameScope();
					object content = Create(body, new Context(scope, new List<object>(chain)));
					if (content is BindableObject bindable)
						NameScope.SetNameScope(bindable, scope);
					return content;
				};
			return template;
		}

		object CreateFromAttributes(Type type, XElement element, Context context, HashSet<string> consumed)
		{
			if (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null)
				return Activator.CreateInstance(type);
			var attributes = element.Attributes().Where(attribute => !attribute.IsNamespaceDeclaration && attribute.Name.Namespace == XNamespace.None).ToList();
			ConstructorInfo best = null;
			int bestMatches = -1;
			foreach (ConstructorInfo constructor in type.GetConstructors())
			{
				ParameterInfo[] parameters = constructor.GetParameters();
				int matches = parameters.Count(parameter => FindAttribute(attributes, parameter.Name) != null);
				if (parameters.All(parameter => parameter.IsOptional || FindAttribute(attributes, parameter.Name) != null) && matches > bestMatches)
				{
					best = constructor;
					bestMatches = matches;
				}
			}
			if (best == null)
				throw new XamlParseException($"No constructor of {type.FullName} can be called from the attributes given", element);
			object[] values = best.GetParameters().Select(parameter =>
			{
				XAttribute attribute = FindAttribute(attributes, parameter.Name);
				if (attribute == null)
					return parameter.DefaultValue is DBNull ? null : parameter.DefaultValue;
				consumed.Add(attribute.Name.LocalName);
				return ConvertValue(EvaluateValue(attribute.Value, element, context, null, null), parameter.ParameterType, null, element);
			}).ToArray();
			return best.Invoke(values);
		}

		static XAttribute FindAttribute(List<XAttribute> attributes, string name) =>
			attributes.FirstOrDefault(attribute => string.Equals(attribute.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));

		object Construct(Type type, object[] arguments, XElement element)
		{
			foreach (ConstructorInfo constructor in type.GetConstructors().Where(constructor => constructor.GetParameters().Length == arguments.Length))
			{
				try
				{
					object[] values = constructor.GetParameters().Select((parameter, index) => ConvertValue(arguments[index], parameter.ParameterType, null, element)).ToArray();
					return constructor.Invoke(values);
				}
				catch (XamlParseException)
				{
				}
			}
			if (type.GetConstructor(Type.EmptyTypes) != null)
			{
				object instance = Activator.CreateInstance(type);
				foreach (object argument in arguments)
				{
					PropertyInfo property = argument == null ? null : type.GetProperties().FirstOrDefault(candidate => candidate.CanWrite && candidate.PropertyType == argument.GetType());
					if (property == null)
						throw new XamlParseException($"No constructor of {type.FullName} takes the x:Arguments given", element);
					property.SetValue(instance, argument);
				}
				return instance;
			}
			throw new XamlParseException($"No constructor of {type.FullName} takes {arguments.Length} x:Arguments", element);
		}

		void Populate(object instance, XElement element, Context context, HashSet<string> consumed)
		{
			context.Chain.Add(instance);
			try
			{
				string name = (string)element.Attribute(NameDirective);
				if (name != null && (consumed == null || !consumed.Contains("x:Name")))
					Register(instance, name, context);
				foreach (XAttribute attribute in element.Attributes())
				{
					if (attribute.IsNamespaceDeclaration || attribute.Name.NamespaceName == XamlNamespace || (consumed != null && consumed.Contains(attribute.Name.LocalName))
						|| (attribute.Name.Namespace != XNamespace.None && !IsPropertyElement(attribute.Name.LocalName)))
						continue;
					Guard(attribute, () => ApplyAttribute(instance, element, attribute, context));
				}
				var content = new List<XElement>();
				foreach (XElement child in element.Elements())
				{
					if (child.Name.NamespaceName == XamlNamespace)
						continue;
					if (IsPropertyElement(child))
						ApplyPropertyElement(instance, child, context);
					else
						content.Add(child);
				}
				if (content.Count > 0)
					ApplyContent(instance, element, content.Select(child => new KeyValuePair<XElement, object>(child, Create(child, context))).ToList());
				else if (!element.HasElements && element.Value.Trim().Length > 0)
					ApplyContent(instance, element, new List<KeyValuePair<XElement, object>> { new KeyValuePair<XElement, object>(element, element.Value.Trim()) });
			}
			finally
			{
				context.Chain.RemoveAt(context.Chain.Count - 1);
			}
		}

		static bool IsPropertyElement(XElement element) => IsPropertyElement(element.Name.LocalName);

		static bool IsPropertyElement(string localName) => localName.Contains(".");

		static void Guard(IXmlLineInfo lineInfo, Action action)
		{
			try
			{
				action();
			}
			catch (XamlParseException)
			{
				throw;
			}
			catch (Exception exception)
			{
				Exception inner = exception is TargetInvocationException invocation && invocation.InnerException != null ? invocation.InnerException : exception;
				throw new XamlParseException(inner.Message, lineInfo, inner);
			}
		}

		void ApplyAttribute(object instance, XElement element, XAttribute attribute, Context context)
		{
			string name = attribute.Name.LocalName;
			int dot = name.IndexOf('.');
			if (dot > 0)
			{
				XNamespace ownerNamespace = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
				Type owner = ResolveType(ownerNamespace + name.Substring(0, dot), element);
				name = name.Substring(dot + 1);
				if (!owner.IsInstanceOfType(instance))
				{
					SetAttached(instance, owner, name, EvaluateValue(attribute.Value, element, context, instance, FindBindableProperty(owner, name)), element);
					return;
				}
			}
			EventInfo eventInfo = FindEvent(instance.GetType(), name);
			if (eventInfo != null)
			{
				ConnectEvent(instance, eventInfo, attribute.Value.Trim(), element);
				return;
			}
			object target = (object)FindBindableProperty(instance.GetType(), name) ?? FindProperty(instance.GetType(), name);
			SetProperty(instance, name, EvaluateValue(attribute.Value, element, context, instance, target), element);
		}

		void ApplyPropertyElement(object instance, XElement propertyElement, Context context)
		{
			string name = propertyElement.Name.LocalName;
			int dot = name.IndexOf('.');
			Type owner = ResolveType(propertyElement.Name.Namespace + name.Substring(0, dot), propertyElement);
			name = name.Substring(dot + 1);
			var values = propertyElement.Elements().Where(child => child.Name.NamespaceName != XamlNamespace)
				.Select(child => new KeyValuePair<XElement, object>(child, Create(child, context))).ToList();
			if (values.Count == 0)
			{
				string text = propertyElement.Value.Trim();
				if (text.Length == 0)
					return;
				values.Add(new KeyValuePair<XElement, object>(propertyElement, text));
			}
			Guard(propertyElement, () =>
			{
				if (owner.IsInstanceOfType(instance))
					SetOrAdd(instance, name, values, propertyElement);
				else if (values.Count == 1)
					SetAttached(instance, owner, name, values[0].Value, propertyElement);
				else
					throw new XamlParseException($"Attached property {owner.Name}.{name} takes one value", propertyElement);
			});
		}

		void ApplyContent(object instance, XElement element, List<KeyValuePair<XElement, object>> values)
		{
			string contentProperty = GetContentPropertyName(instance.GetType());
			Guard(element, () =>
			{
				if (contentProperty != null)
					SetOrAdd(instance, contentProperty, values, element);
				else
					foreach (var value in values)
						AddToCollection(instance, value.Key, value.Value);
			});
		}

		static string GetContentPropertyName(Type type)
		{
			for (Type current = type; current != null; current = current.BaseType)
			{
				var attribute = current.GetCustomAttributes(typeof(ContentPropertyAttribute), false).OfType<ContentPropertyAttribute>().FirstOrDefault();
				if (attribute != null)
					return attribute.Name;
			}
			return null;
		}

		void SetOrAdd(object instance, string name, List<KeyValuePair<XElement, object>> values, XElement element)
		{
			Type type = instance.GetType();
			BindableProperty bindableProperty = FindBindableProperty(type, name);
			PropertyInfo property = FindProperty(type, name);
			Type propertyType = bindableProperty?.ReturnType ?? property?.PropertyType;
			if (propertyType == null)
				throw new XamlParseException($"No property {name} on {type.FullName}", element);
			bool writable = bindableProperty != null || property?.GetSetMethod() != null;
			object first = values[0].Value;
			if (values.Count == 1 && writable && (first == null || first is string || first is BindingBase || propertyType.IsInstanceOfType(first)))
			{
				SetProperty(instance, name, first, element);
				return;
			}
			object collection = bindableProperty != null && instance is BindableObject bindable ? bindable.GetValue(bindableProperty) : property?.GetValue(instance);
			if (collection == null)
				throw new XamlParseException($"Property {name} of {type.FullName} cannot take {values.Count} value(s) of type {first?.GetType().Name}", element);
			foreach (var value in values)
				AddToCollection(collection, value.Key, value.Value);
		}

		static void AddToCollection(object collection, XElement element, object value)
		{
			string key = (string)element.Attribute(KeyDirective);
			if (key != null)
			{
				if (collection is IDictionary<string, object> dictionary)
					dictionary[key] = value;
				else if (collection is IDictionary legacyDictionary)
					legacyDictionary[key] = value;
				else
					throw new XamlParseException($"x:Key given for an item of {collection.GetType().FullName}, which is not a dictionary", element);
				return;
			}
			if (collection is IList list)
			{
				list.Add(value);
				return;
			}
			MethodInfo add = collection.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
				.Concat(collection.GetType().GetInterfaces().SelectMany(contract => contract.GetMethods()))
				.FirstOrDefault(method => method.Name == "Add" && method.GetParameters().Length == 1 && (value == null || method.GetParameters()[0].ParameterType.IsInstanceOfType(value)));
			if (add == null)
				throw new XamlParseException($"Cannot add a {value?.GetType().Name ?? "null"} to {collection.GetType().FullName}", element);
			add.Invoke(collection, new[] { value });
		}

		void SetProperty(object instance, string name, object value, XElement element)
		{
			Type type = instance.GetType();
			BindableProperty bindableProperty = FindBindableProperty(type, name);
			PropertyInfo property = FindProperty(type, name);
			if (value is BindingBase binding)
			{
				if (bindableProperty == null || !(instance is BindableObject target))
					throw new XamlParseException($"{name} of {type.FullName} is not a bindable property", element);
				target.SetBinding(bindableProperty, binding);
			}
			else if (bindableProperty != null && instance is BindableObject bindable)
				bindable.SetValue(bindableProperty, ConvertValue(value, bindableProperty.ReturnType, property, element));
			else if (property != null && property.GetSetMethod() != null)
				property.SetValue(instance, ConvertValue(value, property.PropertyType, property, element));
			else
				throw new XamlParseException($"No settable property {name} on {type.FullName}", element);
		}

		void SetAttached(object instance, Type owner, string name, object value, XElement element)
		{
			BindableProperty bindableProperty = FindBindableProperty(owner, name);
			MethodInfo setter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
				.FirstOrDefault(method => method.Name == "Set" + name && method.GetParameters().Length == 2 && method.GetParameters()[0].ParameterType.IsInstanceOfType(instance));
			if (bindableProperty != null && instance is BindableObject bindable)
			{
				if (value is BindingBase binding)
					bindable.SetBinding(bindableProperty, binding);
				else
					bindable.SetValue(bindableProperty, ConvertValue(value, bindableProperty.ReturnType, null, element));
			}
			else if (setter != null)
				setter.Invoke(null, new[] { instance, ConvertValue(value, setter.GetParameters()[1].ParameterType, null, element) });
			else
				throw new XamlParseException($"No attached property {owner.Name}.{name} for {instance.GetType().Name}", element);
		}

		void ConnectEvent(object instance, EventInfo eventInfo, string handlerName, XElement element)
		{
			int parameterCount = eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters().Length;
			MethodInfo method = null;
			for (Type type = root.GetType(); type != null && method == null; type = type.BaseType)
				method = type.GetMethods(InstanceMembers | BindingFlags.Static)
					.FirstOrDefault(candidate => candidate.Name == handlerName && candidate.GetParameters().Length == parameterCount);
			if (method == null)
				throw new XamlParseException($"No method {handlerName} on {root.GetType().FullName} to handle {eventInfo.Name}", element);
			Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, method.IsStatic ? null : root, method, false);
			if (handler == null)
				throw new XamlParseException($"{handlerName} does not match the signature of {eventInfo.Name} ({eventInfo.EventHandlerType.Name})", element);
			eventInfo.AddEventHandler(instance, handler);
		}

		static EventInfo FindEvent(Type type, string name)
		{
			for (Type current = type; current != null; current = current.BaseType)
			{
				EventInfo eventInfo = current.GetEvent(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (eventInfo != null)
					return eventInfo;
			}
			return type.GetInterfaces().Select(contract => contract.GetEvent(name)).FirstOrDefault(eventInfo => eventInfo != null);
		}

		static PropertyInfo FindProperty(Type type, string name)
		{
			for (Type current = type; current != null; current = current.BaseType)
			{
				PropertyInfo property = current.GetProperties(InstanceMembers).FirstOrDefault(candidate => candidate.Name == name && candidate.GetIndexParameters().Length == 0);
				if (property != null && (property.GetGetMethod(true)?.IsPublic == true || property.GetSetMethod(true)?.IsPublic == true))
					return property;
			}
			return null;
		}

		static BindableProperty FindBindableProperty(Type type, string name)
		{
			for (Type current = type; current != null; current = current.BaseType)
			{
				FieldInfo field = current.GetField(name + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly);
				if (field != null && field.GetValue(null) is BindableProperty bindableProperty)
					return bindableProperty;
			}
			return null;
		}

		object EvaluateValue(string text, XElement element, Context context, object targetObject, object targetProperty)
		{
			if (text.StartsWith("{}"))
				return text.Substring(2);
			if (!MarkupParser.IsMarkup(text))
				return text;
			MarkupNode node;
			try
			{
				node = MarkupParser.Parse(text);
			}
			catch (FormatException exception)
			{
				throw new XamlParseException(exception.Message, element, exception);
			}
			return EvaluateMarkup(node, element, context, targetObject, targetProperty);
		}

		object EvaluateArgument(MarkupValue value, XElement element, Context context, object targetObject, object targetProperty) =>
			value == null ? null : value.Node != null ? EvaluateMarkup(value.Node, element, context, targetObject, targetProperty) : value.Text;

		object EvaluateMarkup(MarkupNode node, XElement element, Context context, object targetObject, object targetProperty)
		{
			int colon = node.TypeName.IndexOf(':');
			XNamespace xmlNamespace = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(node.TypeName.Substring(0, colon));
			if (xmlNamespace == null)
				throw new XamlParseException($"Undeclared prefix in {{{node.TypeName}}}", element);
			string name = node.TypeName.Substring(colon + 1);
			if (xmlNamespace.NamespaceName == FormsNamespace)
			{
				switch (name)
				{
					case "Binding":
					case "BindingExtension":
						return CreateBinding(node, element, context);
					case "StaticResource":
					case "StaticResourceExtension":
					case "DynamicResource":
					case "DynamicResourceExtension":
						string key = (string)EvaluateArgument(node.Find("Key", 0), element, context, null, null);
						if (FindResource(key, context, out object resource))
							return resource;
						if (name.StartsWith("Dynamic"))
							return targetProperty is BindableProperty bindableProperty ? bindableProperty.DefaultValue : null;
						throw new XamlParseException($"StaticResource not found for key {key}", element);
				}
			}
			Type type = TryResolveType(xmlNamespace + name + "Extension") ?? TryResolveType(xmlNamespace + name);
			if (type == null || !typeof(IMarkupExtension).IsAssignableFrom(type))
				throw new XamlParseException($"Unknown markup extension {{{node.TypeName}}}", element);
			object[] positional = node.Positional.Select(value => EvaluateArgument(value, element, context, null, null)).ToArray();
			object extension;
			if (positional.Length > 0 && type.GetConstructors().Any(constructor => constructor.GetParameters().Length == positional.Length))
				extension = Construct(type, positional, element);
			else
			{
				extension = Activator.CreateInstance(type);
				if (positional.Length > 0)
				{
					string propertyName = GetContentPropertyName(type) ?? new[] { "Key", "Text", "Name" }.FirstOrDefault(candidate => FindProperty(type, candidate) != null);
					if (propertyName == null || positional.Length > 1)
						throw new XamlParseException($"{type.Name} takes no positional argument", element);
					SetProperty(extension, propertyName, positional[0], element);
				}
			}
			foreach (var pair in node.Named)
				SetProperty(extension, pair.Key, EvaluateArgument(pair.Value, element, context, null, null), element);
			return ((IMarkupExtension)extension).ProvideValue(new XamlServiceProvider(targetObject, targetProperty));
		}

		Binding CreateBinding(MarkupNode node, XElement element, Context context)
		{
			string path = (string)EvaluateArgument(node.Find("Path", 0), element, context, null, null);
			var binding = new Binding(string.IsNullOrEmpty(path) ? "." : path);
			foreach (var pair in node.Named)
			{
				if (string.Equals(pair.Key, "Path", StringComparison.OrdinalIgnoreCase))
					continue;
				object value = EvaluateArgument(pair.Value, element, context, binding, null);
				if (string.Equals(pair.Key, "StringFormat", StringComparison.OrdinalIgnoreCase) && value is string format && format.StartsWith("{}"))
					value = format.Substring(2);
				SetProperty(binding, pair.Key, value, element);
			}
			return binding;
		}

		bool FindResource(string key, Context context, out object value)
		{
			for (int index = context.Chain.Count - 1; index >= 0; index--)
			{
				object holder = context.Chain[index];
				ResourceDictionary resources = holder as ResourceDictionary ?? (holder as VisualElement)?.ResourcesIfCreated ?? (holder as Application)?.ResourcesIfCreated;
				if (resources != null && resources.TryGetValue(key, out value))
					return true;
			}
			if (root is Element element)
				return ResourceLookup.TryFind(element, key, out value);
			ResourceDictionary applicationResources = Application.Current?.Resources;
			value = null;
			return applicationResources != null && applicationResources.TryGetValue(key, out value);
		}

		static object ConvertValue(object value, Type targetType, MemberInfo member, XElement element)
		{
			if (value == null || targetType.IsInstanceOfType(value))
				return value;
			try
			{
				if (value is string text && member != null)
				{
					object converter = CreateTypeConverter(member);
					if (converter != null)
					{
						MethodInfo convert = converter.GetType().GetMethod("ConvertFromInvariantString", new[] { typeof(string) });
						if (convert != null)
							return convert.Invoke(converter, new object[] { text });
					}
				}
				return ValueConverters.Convert(value, targetType);
			}
			catch (Exception exception)
			{
				Exception inner = exception is TargetInvocationException invocation && invocation.InnerException != null ? invocation.InnerException : exception;
				throw new XamlParseException($"Cannot convert \"{value}\" to {targetType.FullName}: {inner.Message}", element, inner);
			}
		}

		static object CreateTypeConverter(MemberInfo member)
		{
			foreach (object attribute in member.GetCustomAttributes(true))
			{
				if (attribute.GetType().Name != "TypeConverterAttribute")
					continue;
				string converterTypeName = attribute.GetType().GetProperty("ConverterTypeName")?.GetValue(attribute) as string;
				Type converterType = converterTypeName == null ? null : Type.GetType(converterTypeName);
				if (converterType != null)
					return Activator.CreateInstance(converterType);
			}
			return null;
		}

		Type ResolveType(XName name, IXmlLineInfo lineInfo) =>
			TryResolveType(name) ?? throw new XamlParseException($"Type {name.LocalName} not found in xmlns {name.NamespaceName}", lineInfo);

		Type TryResolveType(XName name)
		{
			string cacheKey = localAssembly.FullName + "|" + name;
			lock (typeCache)
			{
				if (typeCache.TryGetValue(cacheKey, out Type cached))
					return cached;
			}
			Type type = null;
			string xmlNamespace = name.NamespaceName;
			if (xmlNamespace == FormsNamespace)
				type = typeof(BindableObject).Assembly.GetType("Xamarin.Forms." + name.LocalName);
			else if (xmlNamespace.StartsWith("clr-namespace:"))
			{
				string clrNamespace = null, assemblyName = null;
				foreach (string part in xmlNamespace.Split(';'))
				{
					int colon = part.IndexOf(':'), equals = part.IndexOf('=');
					if (part.Trim().StartsWith("clr-namespace:"))
						clrNamespace = part.Substring(colon + 1).Trim();
					else if (part.Trim().StartsWith("assembly=") && equals > 0)
						assemblyName = part.Substring(equals + 1).Trim();
				}
				string fullName = string.IsNullOrEmpty(clrNamespace) ? name.LocalName : clrNamespace + "." + name.LocalName;
				IEnumerable<Assembly> assemblies = assemblyName != null
					? new[] { LoadAssembly(assemblyName) }
					: new[] { localAssembly, typeof(BindableObject).Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies());
				type = assemblies.Where(assembly => assembly != null).Select(assembly => assembly.GetType(fullName)).FirstOrDefault(found => found != null);
			}
			else if (xmlNamespace == XamlNamespace)
				type = Type.GetType("System." + name.LocalName);
			lock (typeCache)
				typeCache[cacheKey] = type;
			return type;
		}

		static Assembly LoadAssembly(string name)
		{
			Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(assembly => assembly.GetName().Name == name);
			if (loaded != null)
				return loaded;
			try
			{
				return Assembly.Load(new AssemblyName(name));
			}
			catch (IOException)
			{
				return null;
			}
		}
	}
}
