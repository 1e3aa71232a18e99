// Stand-in for Xamarin.Essentials: a display's width and density.
namespace Xamarin.Essentials
{
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double density)
        {
            Width = width;
            Density = density;
        }

        public double Width { get; }
        public double Density { get; }
    }
}
