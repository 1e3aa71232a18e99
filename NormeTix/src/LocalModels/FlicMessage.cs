/*
 * Messenger message for a Flic button event. The sender goes to the MvvmCross base, and
 * FlicMessageType says which scan, connection, verification or click stage occurred, or that Flic
 * or Bluetooth is unavailable.
 */
using MvvmCross.Plugin.Messenger;

namespace NormeTix.LocalModels
{
    public class FlicMessage : MvxMessage
    {
        public FlicMessage(object sender) : base(sender)
        {
        }

        public MessageType FlicMessageType { get; set; }

        public enum MessageType
        {
            ButtonScanDiscovered,
            ButtonScanConnected,
            ButtonScanVerified,
            ButtonScanVerificationFailed,
            ButtonScanFinished,
            ButtonConnected,
            ButtonFailedToConnect,
            ButtonIsReady,
            ButtonDisconnectedWithError,
            FlicNotSupported,
            BluetoothOff,
            ButtonClicked
        }
    }
}
