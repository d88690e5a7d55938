/*
 * Tracks references per recipient object with an optional key, reports success as a bool, and
 * keeps a count.
 */
namespace ObleNia.ResourceSystem
{
    public interface IRefCounter
    {
        bool AddReference(object recipient, string key = null);

        bool RemoveReference(object recipient, string key = null);

        bool HasReference(object recipient);

        int Count { get; }

        void SetupLog(string loggerName);
    }
}
