/*
 * Maps each tab to the resource id of its view.
 */
namespace QuaroLix.Droid.Base
{
    public enum Tabs
    {
        Rental = Resource.Id.tab_map_rental,
        Share = Resource.Id.tab_map_share,
        ProfileLogin = Resource.Id.tab_profile_login
    }
}
