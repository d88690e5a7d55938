/*
 * Resource manager contract: resources are looked up by string key and loaded or unloaded for a
 * recipient object, with force and logging flags.
 */
using System.Collections;
using System.Collections.Generic;
using ObleNia.ResourceSystem.Loading;
using UnityEngine;
using UnityEngine.Events;
using ObleNia.ResourceSystem.Events;
    
namespace ObleNia.ResourceSystem
{
    /// <summary>
    /// The out modifier lets a manager of a derived resource type be used wherever a manager of a
    /// base resource type is expected.
    /// </summary>
    public interface IResManager<out T> where T: IResource
    {
        T GetResource(string key);

        bool HasResource(string key, object recipient);

        bool LoadResource(string key, object recipient, bool forceLoad = false, bool showLog = true);

        IEnumerator LoadResourceAsync(string key, object recipient, bool forceLoad = false, bool showLog = true);

        bool UnLoadResource(string key, object recipient, bool force=false, bool showLog = true);

        bool UnLoadAllResources(object recipient, bool force = false, bool showLog=true);

        ICollection<string> GetKeys();

        ICollection<string> GetLoadedKeys();

        IResourceManagerEvents Events { get; }
    }
}
