/*
 * Panel item that receives an integer id and a parent transform when initialized.
 */
using UnityEngine;

namespace ObleNia.TaskSystem
{
    public interface IPanelItem
    {
        int Id { get; }
        bool Active { get; set; }
        void Initialize(int id, Transform parent);
    }
}
