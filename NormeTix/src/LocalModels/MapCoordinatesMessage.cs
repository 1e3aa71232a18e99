/*
 * Messenger message that publishes MvvmCross location coordinates, with the sender passed to the
 * base.
 */
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;

namespace NormeTix.LocalModels
{
    public class MapCoordinatesMessage : MvxMessage
    {
        public MapCoordinatesMessage(object sender) : base(sender)
        {
        }

        public MvxCoordinates Coordinates { get; set; }
    }
}
