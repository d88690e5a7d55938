using System.Collections;
using UnityEngine;

namespace ObleNia.ResourceSystem.Loading
{
    public interface IResourceTaskAsyncLoader
    {
        /// <summary>
        /// Subscription calls come in a pair. Call UnSubscibeEvents when done, so that no handlers
        /// stay attached.
        /// </summary>
        void SubscibeEvents();
        void UnSubscibeEvents();

        void StartScenesLoading(int scenesCount);

        void BeginSceneLoading();

        void FinishSceneLoading();

        bool HasAsyncLoading();
        IEnumerator LoadSceneResources();

        void ExecuteAsyncLoading(ScenesManagerHelperBegin helper);

        //для вычисления общего результата, поскольку в реальности есть 2 асинхронные операции, 
        //разница в количестве ресурсов, а также группа с асинхронной загрузкой - это не только сцена, 
        //но и UI, который является общим для всех сцен.
        float GetLoadingProgress(AsyncOperation async);
    }
}
