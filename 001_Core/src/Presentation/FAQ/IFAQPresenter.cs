namespace Core.Presentation.FAQ
{
    /// <summary>
    /// The FAQ screen's presenter; it loads the questions when its view attaches and takes no
    /// other calls.
    /// </summary>
    public interface IFAQPresenter
    {
    }
}
