// Test stand-in for WPF's System.Windows.Thickness (see PresentationFramework.csproj).
namespace System.Windows
{
    public struct Thickness
    {
        public double Left, Top, Right, Bottom;
    }
}
