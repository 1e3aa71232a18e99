/*
 * Holds a progress value and its maximum, which defaults to 100.
 */
namespace NormeTix.Services
{
    public class SwitchAppProgress
    {
        public int CurrentProgress { get; set; }
        public int MaxProgress { get; set; } = 100;
    }
}
