/*
 * None is int.MaxValue, numerically above Critical at 5; the other levels run from 1 to 5.
 */
namespace NormeTix.Services
{
    public enum LogLevel
    {
        None = int.MaxValue,
        Verbose = 1,
        Debug = 2,
        Info = 3,
        Important = 4,
        Critical = 5
    }
}
