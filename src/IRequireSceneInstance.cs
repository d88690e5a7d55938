/*
 * Implemented by objects that must be given a SceneBase through SetSceneInstance.
 */
using UnityEngine;
public interface IRequireSceneInstance
{
    void SetSceneInstance(SceneBase sceneInstance);
}
