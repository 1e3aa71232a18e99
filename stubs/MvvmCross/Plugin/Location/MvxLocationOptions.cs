// Stand-in for MvvmCross's location options and their accuracy choice.
namespace MvvmCross.Plugin.Location
{
    public enum MvxLocationAccuracy
    {
        Fine,
        Coarse
    }

    public class MvxLocationOptions
    {
        public MvxLocationAccuracy Accuracy { get; set; }
        public int MovementThresholdInM { get; set; }
    }
}
