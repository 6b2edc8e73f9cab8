// Stand-in for the run-time XAML reader of Xamarin.Forms.Xaml: builds the element tree of a .xaml onto
// its root object (elements, attribute values, property elements, content properties, attached
// properties, DataTemplates, {Binding}, x:Name and event handlers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
	internal class XamlLoader
	{
		internal const string FormsNs = "http://xamarin.com/schemas/2014/forms";
		internal const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";

		const BindingFlags InstanceMembers = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;

		readonly string file;
		readonly object root;
		readonly Assembly localAssembly;

		public XamlLoader(string file, object root, Assembly localAssembly)
		{
			this.file = file;
			this.root = root;
			this.localAssembly = localAssembly;
		}

		public void Load(XElement element)
		{
			var type = ResolveType(element.Name, element);
			if (!type.IsInstanceOfType(root))
				throw Error(element, root.GetType().FullName + " is not a " + type.FullName);
			var scope = new Dictionary<string, object>();
			NameScopes.Attach(root, scope);
			Apply(root, element, scope);
		}

		object Create(XElement element, Dictionary<string, object> scope)
		{
			var type = ResolveType(element.Name, element);
			if (type == typeof(DataTemplate))
				return CreateTemplate(element);
			if (type.GetConstructor(Type.EmptyTypes) == null)
				throw Error(element, "Type " + type.FullName + " has no public parameterless constructor");
			var created = Activator.CreateInstance(type);
			Apply(created, element, scope);
			return created;
		}

		// The content of a DataTemplate is built anew, with its own name scope, for each item.
		DataTemplate CreateTemplate(XElement element)
		{
			var content = element.Elements().ToList();
			if (content.Count != 1)
				throw Error(element, "A DataTemplate must hold exactly one element");
			var child = content[0];
			return new DataTemplate(() =>
			{
				var scope = new Dictionary<string, object>();
				var created = Create(child, scope);
				NameScopes.Attach(created, scope);
				return created;
			});
		}

		void Apply(object target, XElement element, Dictionary<string, object> scope)
		{
			foreach (var attribute in element.Attributes())
			{
				if (attribute.IsNamespaceDeclaration)
					continue;
				var ns = attribute.Name.NamespaceName;
				// Of the x: attributes only x:Name is acted on here, and x:Key and the rest are
				// passed over. Xamarin.Forms instead uses x:Key to key the entries of a
				// ResourceDictionary.
				if (ns == XNs)
				{
					if (attribute.Name.LocalName == "Name")
					{
						if (scope.ContainsKey(attribute.Value))
							throw Error(element, "x:Name \"" + attribute.Value + "\" is used twice");
						scope[attribute.Value] = target;
					}
					continue;
				}
				if (ns != "" && ns != FormsNs && !ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
					continue; // design-time and markup-compatibility attributes
				var name = attribute.Name.LocalName;
				var dot = name.IndexOf('.');
				if (dot > 0)
				{
					var owner = ResolveType((ns == "" ? element.GetDefaultNamespace() : attribute.Name.Namespace) + name.Substring(0, dot), element);
					SetAttached(target, owner, name.Substring(dot + 1), attribute.Value, element);
				}
				else
					SetMember(target, name, attribute.Value, element);
			}

			var content = new List<object>();
			var text = new StringBuilder();
			foreach (var node in element.Nodes())
			{
				var child = node as XElement;
				if (child == null)
				{
					var textNode = node as XText;
					if (textNode != null)
						text.Append(textNode.Value);
					continue;
				}
				var dot = child.Name.LocalName.IndexOf('.');
				if (dot > 0)
					ApplyPropertyElement(target, child, dot, scope);
				else
					content.Add(Create(child, scope));
			}
			if (content.Count == 0 && text.ToString().Trim().Length == 0)
				return;

			var contentProperty = ContentPropertyName(target.GetType());
			if (contentProperty == null)
				throw Error(element, target.GetType().FullName + " has no [ContentProperty] to take child elements or text");
			if (content.Count == 0)
				SetMember(target, contentProperty, text.ToString().Trim(), element);
			else
				SetElements(target, contentProperty, content, element);
		}

		// <Owner.Property>…</Owner.Property>
		void ApplyPropertyElement(object target, XElement propertyElement, int dot, Dictionary<string, object> scope)
		{
			var local = propertyElement.Name.LocalName;
			var owner = ResolveType(propertyElement.Name.Namespace + local.Substring(0, dot), propertyElement);
			var name = local.Substring(dot + 1);
			var values = propertyElement.Elements().Select(e => Create(e, scope)).ToList();
			if (!owner.IsInstanceOfType(target))
			{
				if (values.Count != 1)
					throw Error(propertyElement, "Attached property " + local + " takes exactly one element");
				SetAttachedObject(target, owner, name, values[0], propertyElement);
				return;
			}
			if (values.Count == 0)
				SetMember(target, name, propertyElement.Value.Trim(), propertyElement);
			else
				SetElements(target, name, values, propertyElement);
		}

		// Child elements of a property: added to it if it is a collection, else the property is set to the one child.
		void SetElements(object target, string name, List<object> values, XElement element)
		{
			var property = FindProperty(target.GetType(), name);
			if (property == null)
				throw Error(element, "No property " + name + " on " + target.GetType().FullName);
			var current = property.GetGetMethod() != null ? property.GetValue(target) : null;
			var add = CollectionAdd(current);
			var settable = property.GetSetMethod() != null && values.Count == 1 && property.PropertyType.IsInstanceOfType(values[0]);
			if (add != null && !settable)
			{
				foreach (var value in values)
					add(value);
				return;
			}
			if (values.Count != 1)
				throw Error(element, "Property " + name + " of " + target.GetType().FullName + " takes only one element");
			if (!settable)
				throw Error(element, "Cannot set property " + name + " of " + target.GetType().FullName + " to a " + values[0].GetType().FullName);
			property.SetValue(target, values[0]);
		}

		static Action<object> CollectionAdd(object collection)
		{
			if (collection == null || collection is string)
				return null;
			var list = collection as IList;
			if (list != null)
				return item => list.Add(item);
			var generic = collection.GetType().GetInterfaces()
				.FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));
			if (generic == null)
				return null;
			var addMethod = generic.GetMethod("Add");
			return item => addMethod.Invoke(collection, new[] { item });
		}

		// Attribute Name="value": an event, a {Binding}, or a property value converted from the string.
		void SetMember(object target, string name, string value, XElement element)
		{
			var type = target.GetType();
			var eventInfo = type.GetEvent(name);
			if (eventInfo != null)
			{
				WireEvent(target, eventInfo, value, element);
				return;
			}
			if (IsMarkup(value))
			{
				var bindable = FindBindableProperty(type, name);
				if (bindable == null)
					throw Error(element, "No bindable property " + name + "Property on " + type.FullName + " for " + value);
				Bind(target, bindable, value, element);
				return;
			}
			value = Unescape(value);
			var property = FindProperty(type, name);
			if (property != null && property.GetSetMethod() != null)
			{
				property.SetValue(target, Convert(value, property.PropertyType, target, name, element));
				return;
			}
			var field = FindBindableProperty(type, name);
			if (property == null || field == null || !(target is BindableObject))
				throw Error(element, "No property, bindable property or event " + name + " on " + type.FullName);
			((BindableObject)target).SetValue(field, Convert(value, property.PropertyType, target, name, element));
		}

		// Attribute Owner.Name="value": the owner's static SetName(target, value).
		void SetAttached(object target, Type owner, string name, string value, XElement element)
		{
			if (IsMarkup(value))
			{
				var bindable = FindBindableProperty(owner, name);
				if (bindable == null)
					throw Error(element, "No attached bindable property " + name + "Property on " + owner.FullName);
				Bind(target, bindable, value, element);
				return;
			}
			var setter = AttachedSetter(owner, name, element);
			var parameterType = setter.GetParameters()[1].ParameterType;
			setter.Invoke(null, new[] { target, Convert(Unescape(value), parameterType, target, name, element) });
		}

		void SetAttachedObject(object target, Type owner, string name, object value, XElement element)
		{
			var setter = AttachedSetter(owner, name, element);
			if (!setter.GetParameters()[1].ParameterType.IsInstanceOfType(value))
				throw Error(element, "Cannot set attached property " + owner.Name + "." + name + " to a " + value.GetType().FullName);
			setter.Invoke(null, new[] { target, value });
		}

		MethodInfo AttachedSetter(Type owner, string name, XElement element)
		{
			var setter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
				.FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2);
			if (setter == null)
				throw Error(element, "No attached property " + owner.FullName + "." + name + " (static Set" + name + ")");
			return setter;
		}

		// Handler="Method": the method of the root object of the .xaml (private ones too).
		void WireEvent(object target, EventInfo eventInfo, string methodName, XElement element)
		{
			for (var type = root.GetType(); type != null; type = type.BaseType)
			{
				var methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == methodName);
				foreach (var method in methods)
				{
					var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, root, method, false);
					if (handler != null)
					{
						eventInfo.AddEventHandler(target, handler);
						return;
					}
				}
			}
			throw Error(element, "No method " + methodName + " on " + root.GetType().FullName + " that can handle event " + eventInfo.Name + " (" + eventInfo.EventHandlerType + ")");
		}

		static bool IsMarkup(string value)
		{
			return value.StartsWith("{", StringComparison.Ordinal) && !value.StartsWith("{}", StringComparison.Ordinal);
		}

		static string Unescape(string value)
		{
			return value.StartsWith("{}", StringComparison.Ordinal) ? value.Substring(2) : value;
		}

		// {Binding path} / {Binding Path=x, StringFormat='{0:d}', Mode=TwoWay}
		void Bind(object target, BindableProperty property, string markup, XElement element)
		{
			var body = markup.Trim();
			if (!body.EndsWith("}", StringComparison.Ordinal))
				throw Error(element, "Markup extension not closed: " + markup);
			body = body.Substring(1, body.Length - 2).Trim();
			var space = 0;
			while (space < body.Length && !char.IsWhiteSpace(body[space]))
				space++;
			var extension = body.Substring(0, space);
			// Only {Binding} is accepted here, and the stub throws on any other markup extension.
			// Xamarin.Forms also reads others, such as {StaticResource}, {DynamicResource},
			// {x:Static} and {TemplateBinding}.
			if (extension != "Binding")
				throw Error(element, "Markup extension {" + extension + "} is not supported");
			if (!(target is BindableObject))
				throw Error(element, target.GetType().FullName + " is not a BindableObject: cannot bind " + markup);

			string path = null;
			var named = new List<KeyValuePair<string, string>>();
			foreach (var part in SplitArguments(body.Substring(space), element))
			{
				var eq = part.IndexOf('=');
				var quote = part.IndexOfAny(new[] { '\'', '"', '{' });
				if (eq < 0 || (quote >= 0 && quote < eq))
				{
					if (path != null)
						throw Error(element, "Two binding paths in " + markup);
					path = Unquote(part);
					continue;
				}
				var key = part.Substring(0, eq).Trim();
				var raw = part.Substring(eq + 1).Trim();
				// A markup extension nested in a binding argument throws here. Xamarin.Forms
				// accepts forms such as Converter={StaticResource name} inside a {Binding}.
				if (IsMarkup(raw))
					throw Error(element, "Markup extension " + raw + " is not supported in " + markup);
				var value = Unquote(raw);
				if (key == "Path")
					path = value;
				else
					named.Add(new KeyValuePair<string, string>(key, value));
			}

			var binding = new Binding(path ?? ".");
			foreach (var pair in named)
			{
				var bindingProperty = FindProperty(typeof(Binding), pair.Key);
				if (bindingProperty == null || bindingProperty.GetSetMethod() == null)
					throw Error(element, "Binding has no property " + pair.Key + " (in " + markup + ")");
				bindingProperty.SetValue(binding, Convert(pair.Value, bindingProperty.PropertyType, binding, pair.Key, element));
			}
			((BindableObject)target).SetBinding(property, binding);
		}

		IEnumerable<string> SplitArguments(string arguments, XElement element)
		{
			var part = new StringBuilder();
			char quote = '\0';
			var depth = 0;
			foreach (var c in arguments)
			{
				if (quote != '\0')
				{
					if (c == quote)
						quote = '\0';
				}
				else if (c == '\'' || c == '"')
					quote = c;
				else if (c == '{')
					depth++;
				else if (c == '}')
					depth--;
				else if (c == ',' && depth == 0)
				{
					yield return part.ToString().Trim();
					part.Clear();
					continue;
				}
				part.Append(c);
			}
			if (quote != '\0' || depth != 0)
				throw Error(element, "Unbalanced quotes or braces in markup extension: " + arguments);
			if (part.ToString().Trim().Length > 0)
				yield return part.ToString().Trim();
		}

		static string Unquote(string value)
		{
			value = value.Trim();
			if (value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0])
				return value.Substring(1, value.Length - 2);
			return value;
		}

		// An attribute string as a value of the property type.
		object Convert(string value, Type type, object target, string name, XElement element)
		{
			try
			{
				var converted = ConvertValue(value, type, target);
				if (converted != null)
					return converted;
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
			{
				throw Error(element, "Cannot convert \"" + value + "\" to " + type.FullName + " for " + name, e);
			}
			throw Error(element, "Cannot convert \"" + value + "\" to " + type.FullName + " for " + name);
		}

		/// <summary>
		/// Conversion here follows a fixed list of types, then named static members, then an
		/// implicit operator from string. Xamarin.Forms picks the TypeConverter named by a
		/// [TypeConverter] attribute on the property or its type, so a type or property that relies
		/// on such an attribute is not converted the same way.
		/// </summary>
		static object ConvertValue(string value, Type type, object target)
		{
			if (type == typeof(string) || type == typeof(object))
				return value;
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type.IsEnum)
				return Enum.Parse(type, value, true);
			if (type == typeof(double))
			{
				double number;
				NamedSize namedSize;
				// A NamedSize name such as Large is accepted here for any double property that
				// does not parse as a number. Xamarin.Forms accepts such names only where a
				// FontSizeConverter is attached, as on FontSize properties.
				if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
					&& Enum.TryParse(value, true, out namedSize))
					return Device.GetNamedSize(namedSize, target.GetType());
			}
			if (type.IsPrimitive || type == typeof(decimal))
				return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			if (type == typeof(DateTime))
				return DateTime.Parse(value, CultureInfo.InvariantCulture);
			if (type == typeof(TimeSpan))
				return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
			if (type == typeof(Color) && value.Trim().StartsWith("#", StringComparison.Ordinal))
				return Color.FromHex(value.Trim());
			if (type == typeof(Thickness))
			{
				var parts = value.Split(',').Select(p => double.Parse(p, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
				if (parts.Length == 1)
					return new Thickness(parts[0]);
				if (parts.Length == 2)
					return new Thickness(parts[0], parts[1]);
				if (parts.Length == 4)
					return new Thickness(parts[0], parts[1], parts[2], parts[3]);
				throw new FormatException("A Thickness has 1, 2 or 4 numbers");
			}
			if (type == typeof(GridLength))
			{
				var text = value.Trim();
				if (string.Equals(text, "Auto", StringComparison.OrdinalIgnoreCase))
					return GridLength.Auto;
				if (text.EndsWith("*", StringComparison.Ordinal))
				{
					var factor = text.Length == 1 ? 1 : double.Parse(text.Substring(0, text.Length - 1), NumberStyles.Float, CultureInfo.InvariantCulture);
					return new GridLength(factor, GridUnitType.Star);
				}
				return new GridLength(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture), GridUnitType.Absolute);
			}
			// Every string becomes a file source here. The ImageSourceConverter of Xamarin.Forms
			// makes a UriImageSource from an absolute non-file URI, such as an http address, and a
			// file source otherwise.
			if (type == typeof(ImageSource))
				return ImageSource.FromFile(value);

			// Named values: Color.Red, LayoutOptions.CenterAndExpand, Keyboard.Numeric, …
			var member = type.GetMember(value.Trim(), MemberTypes.Field | MemberTypes.Property, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
				.FirstOrDefault(m => type.IsAssignableFrom(m is FieldInfo ? ((FieldInfo)m).FieldType : ((PropertyInfo)m).PropertyType));
			if (member != null)
				return member is FieldInfo ? ((FieldInfo)member).GetValue(null) : ((PropertyInfo)member).GetValue(null);

			// Implicit conversions from string, such as WebViewSource from a url.
			var implicitOperator = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
				.FirstOrDefault(m => m.Name == "op_Implicit" && type.IsAssignableFrom(m.ReturnType)
					&& m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(string));
			if (implicitOperator != null)
				return implicitOperator.Invoke(null, new object[] { value });
			return null;
		}

		static PropertyInfo FindProperty(Type type, string name)
		{
			for (; type != null; type = type.BaseType)
			{
				var property = type.GetProperty(name, InstanceMembers);
				if (property != null)
					return property;
			}
			return null;
		}

		static BindableProperty FindBindableProperty(Type type, string name)
		{
			var field = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
			return field == null ? null : field.GetValue(null) as BindableProperty;
		}

		static string ContentPropertyName(Type type)
		{
			var attribute = (ContentPropertyAttribute)type.GetCustomAttributes(typeof(ContentPropertyAttribute), true).FirstOrDefault();
			return attribute == null ? null : attribute.Name;
		}

		// Element names: the Xamarin.Forms namespace, or clr-namespace:Namespace[;assembly=Assembly].
		Type ResolveType(XName name, XElement element)
		{
			var ns = name.NamespaceName;
			Type type = null;
			if (ns == FormsNs)
				type = typeof(Element).Assembly.GetType("Xamarin.Forms." + name.LocalName);
			else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
			{
				string clrNamespace = null, assemblyName = null;
				foreach (var part in ns.Split(';'))
				{
					var pair = part.Split(new[] { ':', '=' }, 2);
					if (pair.Length != 2)
						continue;
					if (pair[0].Trim() == "clr-namespace")
						clrNamespace = pair[1].Trim();
					else if (pair[0].Trim() == "assembly")
						assemblyName = pair[1].Trim();
				}
				var fullName = clrNamespace + "." + name.LocalName;
				if (assemblyName != null)
				{
					var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName)
						?? Assembly.Load(new AssemblyName(assemblyName));
					type = assembly.GetType(fullName);
				}
				else
					type = localAssembly.GetType(fullName)
						?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
			}
			if (type == null)
				throw Error(element, "Type " + name.LocalName + " not found in xmlns " + ns);
			return type;
		}

		XamlParseException Error(XElement element, string message, Exception inner = null)
		{
			var info = (IXmlLineInfo)element;
			var position = info.HasLineInfo() ? "(" + info.LineNumber + "," + info.LinePosition + ")" : "";
			// The position is only folded into the message text here, as file(line,column). The
			// XamlParseException of Xamarin.Forms also takes the IXmlLineInfo itself and exposes
			// it through its XmlInfo property.
			return new XamlParseException(file + position + ": " + message, inner);
		}
	}
}
