/*
 * Build states with fixed values: Building 0, Success 1, Failed 2.
 */
namespace NormeTix.LocalModels
{
    public enum BuildStatus
    {
        Building = 0,
        Success = 1,
        Failed = 2
    }
}
