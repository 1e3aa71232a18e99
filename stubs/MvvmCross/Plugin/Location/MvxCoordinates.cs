// Stand-in for MvvmCross's location coordinates.
namespace MvvmCross.Plugin.Location
{
    public class MvxCoordinates
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
        public double? Heading { get; set; }
        public double? Speed { get; set; }
    }
}
