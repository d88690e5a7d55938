/*
 * Achievement with read-only id and text and a settable integer progress.
 */
using System;

namespace ObleNia.GameCenter
{
    public interface IAchievement
    {
        string Id { get; }
        string Title { get; }
        string Description { get; }
        int Progress { get; set; }
    }
}
