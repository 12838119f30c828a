namespace Core.Presentation.Base
{
    /// <summary>
    /// An event that asks nothing of the presenter.
    /// </summary>
    public class IdleEvent : UiEvent
    {
    }
}
