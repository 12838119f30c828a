/*
 * Sealed UiState with no members; being this type is the whole state.
 */
namespace Core.Presentation.Base.States
{
    public sealed class NoInternet : UiState
    {
    }
}
