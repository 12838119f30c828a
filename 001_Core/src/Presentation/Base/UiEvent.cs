namespace Core.Presentation.Base
{
    /// <summary>
    /// Base of every event a view sends to its presenter.
    /// </summary>
    public abstract class UiEvent
    {
    }
}
