/*
 * Input source polled through Update, exposing the current event and a reset.
 */
namespace ObleNia.InputSystem
{
    public interface IInputProvider
    {
        void Update();

        ICurrentInputEvent CurrentEvent { get; }
        void Reset();
    }
}
