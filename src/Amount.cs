/*
 * Four settings from Off to High, backed by the integers 0 to 3.
 */
namespace MenuOverhaul
{
    public enum Amount
    {
        Off = 0,
        Low = 1,
        Medium = 2,
        High = 3,
    }
}
