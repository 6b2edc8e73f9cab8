// Stand-in for Xamarin.Forms.Xaml.XamlParseException: a .xaml that cannot be loaded (unknown element,
// property, handler or value), with the resource name and the position in the file.
using System;

namespace Xamarin.Forms.Xaml
{
	public class XamlParseException : Exception
	{
		public XamlParseException(string message) : base(message)
		{
		}

		public XamlParseException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
