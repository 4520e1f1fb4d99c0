/*
 * Contract for hoverable objects: an interact flag plus enter and exit callbacks.
 */
namespace Landenia
{
    public interface IInteractable
    {
        bool CanInteract { get; }
        void OnHoverEnter();
        void OnHoverExit();
    }
}
