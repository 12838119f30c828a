/*
 * Names the three navigation layouts: share only, rental only, or tabs. The enum has no access
 * modifier, so it is internal to its assembly.
 */
namespace Core.Presentation.Environments
{
    enum NavigationOptions
    {
        ShareOlny,
        RentalOnly,
        Tabs
    }
}
