/*
 * Maps a tab index to a Tabs value. 0 is Rental, 1 is Share, and every other index, negatives
 * included, is ProfileLogin.
 */
using Core.Domain.Tabs;
namespace Core.Extensions
{
    public static class TabExtensions
    {

        public static Tabs ToTab(this int tabIndex)
        {
            switch (tabIndex)
            {
                case 0:
                    return Tabs.Rental;
                case 1:
                    return Tabs.Share;
                default:
                    return Tabs.ProfileLogin;
            }
        }
    }
}
