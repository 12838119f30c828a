/*
 * Declares an empty UI state, told apart only by its type.
 */
namespace Core.Presentation.LivePrice.States
{
    using Base;

    public sealed class HideLivePrice : UiState
    {
    }
}
