namespace Core.Presentation.Base
{
    /// <summary>
    /// Marker for the screens a presenter drives.
    /// </summary>
    public interface IView
    {
    }
}
