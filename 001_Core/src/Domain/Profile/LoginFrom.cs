/*
 * Lists the screens a login can be started from: the rental map, the share map, the profile or the
 * login screen.
 */
namespace Core.Domain.Profile
{
    public enum LoginFrom
    {
        MapRental,
        MapShare,
        Profile,
        Login,
    }
}
