// Stand-in for the x:Name scopes of Xamarin.Forms (Xamarin.Forms.Internals.NameScope) and for
// Xamarin.Forms.NameScopeExtensions.FindByName, which the generated InitializeComponent calls.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms.Xaml
{
	// A name scope belongs to the root of a loaded .xaml and to each root created by a DataTemplate.
	internal static class NameScopes
	{
		static readonly ConditionalWeakTable<object, Dictionary<string, object>> scopes =
			new ConditionalWeakTable<object, Dictionary<string, object>>();

		internal static void Attach(object owner, Dictionary<string, object> scope)
		{
			scopes.AddOrUpdate(owner, scope);
		}

		internal static Dictionary<string, object> Get(object owner)
		{
			Dictionary<string, object> scope;
			return scopes.TryGetValue(owner, out scope) ? scope : null;
		}
	}
}

namespace Xamarin.Forms
{
	public static class NameScopeExtensions
	{
		// The element named name in the name scope of element (or of its nearest parent that has one); null if absent.
		public static T FindByName<T>(this Element element, string name)
		{
			for (var e = element; e != null; e = e.Parent)
			{
				var scope = Xaml.NameScopes.Get(e);
				if (scope == null)
					continue;
				object found;
				return scope.TryGetValue(name, out found) ? (T)found : default(T);
			}
			return default(T);
		}
	}
}
