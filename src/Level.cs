/*
 * Four steps from Off to High, where Default sits at 2.
 */
namespace MenuOverhaul
{
    public enum Level
    {
        Off = 0,
        Low = 1,
        Default = 2,
        High = 3,
    }
}
