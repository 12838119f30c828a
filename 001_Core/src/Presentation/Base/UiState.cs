namespace Core.Presentation.Base
{
    /// <summary>
    /// Base of every state a presenter sends to its view.
    /// </summary>
    public abstract class UiState
    {
        /// <summary>
        /// Casts to a known subclass; throws when the state is of another type.
        /// </summary>
        public T As<T>() where T : UiState
        {
            return (T)this;
        }
    }
}
