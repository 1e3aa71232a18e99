/*
 * Process stages numbered 0 to 2, from device registration to images.
 */
namespace NormeTix.LocalModels
{
    public enum ProcessStatus
    {
        RegisteringDevice = 0,
        GeneratingDataBase = 1,
        GeneratingImages = 2
    }
}
