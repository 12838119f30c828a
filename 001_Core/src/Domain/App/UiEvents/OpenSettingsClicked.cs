using Core.Presentation.Base;

namespace Core.Domain.App.UiEvents
{
    /// <summary>
    /// The user asked to open the app's system settings, to grant the location permission there.
    /// </summary>
    public class OpenSettingsClicked : UiEvent
    {
    }
}
