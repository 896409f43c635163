// Test stand-in for WPF's System.Windows.Thickness and ThicknessConverter (see
// PresentationFramework.csproj): a margin of four edges, read from "l,t,r,b" text.
using System.ComponentModel;
using System.Globalization;

namespace System.Windows
{
    /// <summary>
    /// Equality compares all four edges, so a parsed margin can be checked against an expected one
    /// with == or Assert.Equal.
    /// </summary>
    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);
        public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);
        public override bool Equals(object other) => other is Thickness t && (t.Left, t.Top, t.Right, t.Bottom) == (Left, Top, Right, Bottom);
        public override int GetHashCode() => (Left, Top, Right, Bottom).GetHashCode();
    }

    public class ThicknessConverter : TypeConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // "10,20,0,0" splits into four doubles read with the given culture, giving Left 10,
            // Top 20, Right 0 and Bottom 0. ConvertFromInvariantString, as
            // UtilService.ConvertToThickness calls it, arrives here with the invariant culture.
            // Text with fewer than four parts makes the indexing throw.
            double[] edges = Array.ConvertAll(((string)value).Split(','), edge => double.Parse(edge, culture));
            return new Thickness(edges[0], edges[1], edges[2], edges[3]);
        }
    }
}
