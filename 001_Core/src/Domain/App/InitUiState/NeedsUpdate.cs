using Core.Presentation.Base;

namespace Core.Domain.App.InitUiState
{
    /// <summary>
    /// The installed app is older than the published one; the view offers the store.
    /// </summary>
    public class NeedsUpdate : UiState
    {
    }
}
