/*
 * Combines three registration styles that all return int ids: untyped objects, LeanTween LTDescr
 * descriptors and IAnimationEntity instances. It adds pause, resume and cancel by id, by grouping
 * object or for everything.
 */
using UnityEngine;

namespace ObleNia
{
    public interface IAnimationHandler : IAnimationRegistrarLua<int>, IAnimationRegistrar<LTDescr, int>, IAnimationRegistrarEx<IAnimationEntity, int>
    {
        void Cancel(int id);

        void CancelAll();

        void CancelGroup(object obj);

        bool IsGroupExists(object groupingObj);

        bool IsAnimationExists(int id);

        void Pause(int id);

        void PauseAll();

        void PauseGroup(object obj);

        void Resume(int id);

        void ResumeAll();

        void ResumeGroup(object obj);

        void RegisterAll<TRegObject>(Component root) where TRegObject: IAnimationHandlerRegistar;
    }
}
