/*
 * Task panel with named contents to get, switch to or toggle, show and hide, and item prefabs
 * looked up by name.
 */
namespace ObleNia.TaskSystem
{
    public interface ITaskPanel
    {
        IPanelContent GetContent(string contentName);
        void SwitchToContent(string contentName);
        void SetContentActive(string contentName, bool value);

        void Show();
        void Hide();

        IPanelItem GetItemPrefab(string prefabName);
    }
}
