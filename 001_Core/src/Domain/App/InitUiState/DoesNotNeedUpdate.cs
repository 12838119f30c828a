using Core.Presentation.Base;

namespace Core.Domain.App.InitUiState
{
    /// <summary>
    /// The installed app is up to date.
    /// </summary>
    public class DoesNotNeedUpdate : UiState
    {
    }
}
