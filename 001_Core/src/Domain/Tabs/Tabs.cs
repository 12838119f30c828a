/*
 * Names the three top-level tabs: Rental, Share and the profile/login tab.
 */
namespace Core.Domain.Tabs
{
    public enum Tabs
    {
        Rental,
        Share,
        ProfileLogin
    }
}
