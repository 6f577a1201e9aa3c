/*
 * Declares three frame kinds: Search, MyApps and CategoryApps.
 */
namespace Dallevia
{
    public enum ApplicationsFrameType
    {
        Search,
        MyApps,
        CategoryApps
    }
}
