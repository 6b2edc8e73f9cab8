// Stand-in for Xamarin.Forms.Xaml.Extensions (Xamarin.Forms.Xaml.dll): LoadFromXaml, called by the
// InitializeComponent that the XamlG build step (Xamarin.Forms.targets) generates for each .xaml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
	public static class Extensions
	{
		// assembly -> (x:Class -> (resource name, xaml text))
		static readonly Dictionary<Assembly, Dictionary<string, KeyValuePair<string, string>>> resources =
			new Dictionary<Assembly, Dictionary<string, KeyValuePair<string, string>>>();

		public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
		{
			var resource = FindResource(callingType);
			var document = XDocument.Parse(resource.Value, LoadOptions.SetLineInfo);
			new XamlLoader(resource.Key, view, callingType.Assembly).Load(document.Root);
			return view;
		}

		static KeyValuePair<string, string> FindResource(Type callingType)
		{
			var assembly = callingType.Assembly;
			Dictionary<string, KeyValuePair<string, string>> byClass;
			lock (resources)
			{
				if (!resources.TryGetValue(assembly, out byClass))
				{
					byClass = new Dictionary<string, KeyValuePair<string, string>>();
					foreach (var name in assembly.GetManifestResourceNames())
					{
						if (!name.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
							continue;
						string text;
						using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
							text = reader.ReadToEnd();
						var xClass = RootClass(text);
						if (xClass != null && !byClass.ContainsKey(xClass))
							byClass[xClass] = new KeyValuePair<string, string>(name, text);
					}
					resources[assembly] = byClass;
				}
			}
			KeyValuePair<string, string> found;
			if (!byClass.TryGetValue(callingType.FullName, out found))
				throw new XamlParseException("No embedded .xaml resource with x:Class=\"" + callingType.FullName + "\" in assembly " + assembly.GetName().Name);
			return found;
		}

		static string RootClass(string text)
		{
			using (var reader = XmlReader.Create(new StringReader(text)))
			{
				reader.MoveToContent();
				return reader.GetAttribute("Class", XamlLoader.XNs);
			}
		}
	}
}
