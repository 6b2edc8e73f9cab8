// Part of the Xamarin.Forms stand-in: value types (Color, Thickness, LayoutOptions, GridLength, Keyboard, enums, Easing).
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public struct Color
    {
        readonly bool isDefault;

        public Color(double r, double g, double b, double a)
        {
            R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a);
            isDefault = false;
        }

        public Color(double r, double g, double b) : this(r, g, b, 1) { }

        Color(bool isDefault)
        {
            R = G = B = A = -1;
            this.isDefault = isDefault;
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        static double Clamp(double v) { return Math.Min(1, Math.Max(0, v)); }

        public static Color FromRgb(int r, int g, int b) { return new Color(r / 255d, g / 255d, b / 255d); }
        public static Color FromRgba(int r, int g, int b, int a) { return new Color(r / 255d, g / 255d, b / 255d, a / 255d); }

        // "#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB".
        public static Color FromHex(string hex)
        {
            hex = (hex ?? "").Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
            {
                string full = "";
                foreach (char c in hex)
                    full += new string(c, 2);
                hex = full;
            }
            if (hex.Length == 6)
                hex = "FF" + hex;
            if (hex.Length != 8)
                return Default;
            uint v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return FromRgba((int)(v >> 16 & 0xFF), (int)(v >> 8 & 0xFF), (int)(v & 0xFF), (int)(v >> 24));
        }

        public string ToHex()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", (int)(A * 255), (int)(R * 255), (int)(G * 255), (int)(B * 255));
        }

        public override string ToString()
        {
            return isDefault ? "Default" : ToHex();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Color)) return false;
            var o = (Color)obj;
            return o.isDefault == isDefault && o.R == R && o.G == G && o.B == B && o.A == A;
        }
        public override int GetHashCode() { return HashCode.Combine(isDefault, R, G, B, A); }

        public static readonly Color Default = new Color(true);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
    }

    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public enum LayoutAlignment { Start, Center, Fill }

    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

        public static implicit operator GridLength(double absoluteValue) { return new GridLength(absoluteValue); }

        public override string ToString()
        {
            return GridUnitType == GridUnitType.Auto ? "Auto" : GridUnitType == GridUnitType.Star ? Value + "*" : Value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class Keyboard
    {
        readonly string name;
        Keyboard(string name) { this.name = name; }

        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");

        public override string ToString() { return name; }
    }

    public enum NamedSize { Micro, Medium, Large }

    public enum StackOrientation { Vertical, Horizontal }

    public enum Aspect { AspectFit, Fill }

    public class Easing
    {
        /// <summary>
        /// The function is stored but nothing here applies it, because this stub has no Ease
        /// method; in Xamarin.Forms, Ease runs this function on a progress value.
        /// </summary>
        readonly Func<double, double> function;
        Easing(Func<double, double> easingFunc) { function = easingFunc; }

        public static readonly Easing Linear = new Easing(x => x);
    }
}
