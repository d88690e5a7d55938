/*
 * Keeps animations in a repository under integer ids, so callers can pause, resume or cancel them
 * one at a time, by grouping object, or all at once, and reports completion through a stored
 * delegate. Registration comes in three forms: LeanTween's LTDescr, IAnimationEntity, and an
 * object-typed Lua entry that dispatches on runtime type. All three go through SaveInRepository,
 * which assigns the id and wires the completion callback. Animations that share a grouping object
 * share one MultipleEventsHandler, whose callback is bound to the group's first entry.
 */
using System;
using System.Collections.Generic;
using ObleNia.AnimationHandlerInternal;
using UnityEngine;

namespace ObleNia
{
   public class AnimationHandler : IAnimationHandler, IAnimationRegistrarLua<int>, IAnimationRegistrar<LTDescr, int>, IAnimationRegistrarEx<IAnimationEntity, int>
   {
      private readonly IAnimationEntityRepository<int> _repository;
      /// <summary>
      /// The id given to the next registration; SaveInRepository returns it and then increments it,
      /// and CancelAll resets it to 0, so ids start over after a full cancel.
      /// </summary>
      private int _id;

      /// <summary>
      /// Built lazily by LuaRegistrationWrapper; it maps an exact runtime type to the registration
      /// call for that type, and only LTDescr is mapped.
      /// </summary>
      private Dictionary<Type, Func<object, object, Delegate, int>> _luaCallMapper;

      public AnimationHandler(IAnimationEntityRepository<int> repository)
      {
         _repository = repository;
      }

#region IAnimationRegistrarLua implementation

      /// <summary>
      /// The Lua entry points return the new id, or -1 when the object is null or of a type that
      /// cannot be registered.
      /// </summary>
      public int Register(object regObj, Action<object, object> onComplete = null, bool unregisterOnComplete = true)
      {
         return LuaRegistrationWrapper(regObj, null, onComplete, unregisterOnComplete);
      }

      public int Register(object regObj, object groupingObj, Action<object, object> onComplete = null, bool unregisterOnComplete = true)
      {
         return LuaRegistrationWrapper(regObj, groupingObj, onComplete, unregisterOnComplete);
      }

#endregion

#region IAnimationRegistrar

      /// <summary>
      /// LTDescr registrations take no unregisterOnComplete flag; OnComplete uses whatever
      /// UnregisterOnComplete the LeanTweenAnimation wrapper reports.
      /// </summary>
      public int RegisterEx(LTDescr regObj, Action<int, bool> onComplete = null)
      {
         return _register(regObj, null, onComplete);
      }

      public int RegisterEx<TGroup>(LTDescr regObj, TGroup groupingObj, Action<TGroup, bool> onComplete = null) where TGroup : class
      {
         return _register(regObj, groupingObj, onComplete);
      }

#endregion

#region IAnimationRegistrarEx implementation

      public int RegisterEx(IAnimationEntity regObj, Action<int, bool> onComplete = null, bool unregisterOnComplete = true)
      {
         return _register(regObj, null, onComplete, unregisterOnComplete);
      }

      public int RegisterEx<TGroup>(IAnimationEntity regObj, TGroup groupingObj, Action<TGroup, bool> onComplete = null, bool unregisterOnComplete = true) where TGroup : class
      {
         return _register(regObj, groupingObj, onComplete, unregisterOnComplete);
      }

#endregion

      public bool IsAnimationExists(int id)
      {
         return _repository.IsExist(id);
      }

      /// <summary>
      /// Unknown ids are ignored silently, as they are in Resume.
      /// </summary>
      public void Pause(int id)
      {
         var anim = _repository.Get(id);
         if (anim != null)
         {
            anim.Pause();
         }
      }

      public void PauseGroup(object obj)
      {
         var group = _repository.GetGroup(obj);
         if (group == null)
         {
            return;
         }

         foreach (var id in group)
         {
            Pause(id);
         }
      }

      public void PauseAll()
      {
         foreach (var data in _repository.GetAll())
         {
            data.Pause();
         }
      }

      public void Resume(int id)
      {
         var anim = _repository.Get(id);
         if (anim != null)
         {
            anim.Resume();
         }
      }

      public void ResumeGroup(object obj)
      {
         var group = _repository.GetGroup(obj);
         if (group == null)
         {
            return;
         }

         foreach (var id in group)
         {
            Resume(id);
         }
      }

      /// <summary>
      /// Passing true to GetComponentsInChildren includes inactive children, so disabled registrars
      /// also receive this handler.
      /// </summary>
      public void RegisterAll<TRegObject>(Component root) where TRegObject : IAnimationHandlerRegistar
      {
         var registrars = root.GetComponentsInChildren<TRegObject>(true);
         foreach (var r in registrars)
         {
            r.Register(this);
         }
      }

      public void ResumeAll()
      {
         foreach (var data in _repository.GetAll())
         {
            data.Resume();
         }
      }

      /// <summary>
      /// Cancelling one member of a group that still has other members only removes it from the
      /// group, passes true to its Cancel and fires no delegate. Cancelling an ungrouped animation
      /// or a group's last member also removes the group and fires the delegate with forced set to
      /// true. Example: group g holds ids 0 and 1; Cancel(0) leaves g as [1] without any callback,
      /// then Cancel(1) removes g and calls the delegate.
      /// </summary>
      public void Cancel(int id)
      {
         var anim = _repository.Get(id);
         if (anim == null)
         {
            return;
         }

         bool isNeedForceCompleteCall = true;

         if (anim.GroupingObject != null)
         {
            var group = _repository.GetGroup(anim.GroupingObject);
            if (group.Count > 1)
            {
               isNeedForceCompleteCall = false;
               group.Remove(id);
            }
            else
            {
               _repository.RemoveGroup(anim.GroupingObject);
            }
         }

         _repository.Remove(id);

         anim.Cancel(!isNeedForceCompleteCall);
         if (isNeedForceCompleteCall)
         {
            CallDelegate(anim, true);
         }

         // Done after the delegate call, so the removed entry no longer holds a callback that
         // leads to OnComplete.
         anim.OnComplete = null;
      }

      public void CancelGroup(object obj)
      {
         var group = _repository.GetGroup(obj);
         if (group == null)
         {
            return;
         }

         // The first member is fetched before the loop because the group's shared handler is bound
         // to its data; after every member is cancelled with false and removed, the delegate runs
         // once through it with forced true.
         var firstId = group.First.Value;
         var anim = _repository.Get(firstId);
         foreach (var id in group)
         {
            _repository.Get(id).Cancel(false);
            _repository.Remove(id);
         }

         _repository.RemoveGroup(obj);
         CallDelegate(anim, true);
      }

      public void CancelAll()
      {
         // Keys are copied into lists first because CancelGroup and Cancel remove repository
         // entries while these loops run. Groups go first, so the later key snapshot holds only
         // ungrouped animations.
         var groups = new List<object>(_repository.GetGroupKeys());
         for (int i = groups.Count - 1; i >= 0; --i)
         {
            CancelGroup(groups[i]);
         }

         var anims = new List<int>(_repository.GetKeys());
         for (int i = anims.Count - 1; i >= 0; --i)
         {
            Cancel(anims[i]);
         }

         // Clear drops anything left over, and _id restarts at 0, so new registrations reuse low
         // ids.
         _repository.Clear();
         _id = 0;
      }

      public bool IsGroupExists(object groupingObj)
      {
         return _repository.IsGroupExist(groupingObj);
      }

      private int _register(LTDescr obj, object groupingObj, Delegate onComplete)
      {
         if (!ValidateRegistrationParameters(obj))
         {
            return -1;
         }

         LeanTweenAnimation data = new LeanTweenAnimation(_id, obj);
         data.GroupingObject = groupingObj;
         data.AnimDelegate = onComplete;
         return SaveInRepository(data);
      }

      private int _register(IAnimationEntity obj, object groupingObj, Delegate onComplete, bool unregisterOnComplete)
      {
         if (!ValidateRegistrationParameters(obj))
         {
            return -1;
         }

         var data = new SceneAnimation(_id, obj, unregisterOnComplete);
         data.GroupingObject = groupingObj;
         data.AnimDelegate = onComplete;
         return SaveInRepository(data);
      }

      /// <summary>
      /// A null registration object is logged, and every Register overload then returns -1.
      /// </summary>
      private static bool ValidateRegistrationParameters(object obj)
      {
         if (obj == null)
         {
            Debug.LogErrorFormat("AnimationHandler: Object for registration is null!");
            return false;
         }

         return true;
      }

      private int SaveInRepository(IAnimationData<int> data)
      {
         // Any existing OnComplete is overwritten below; the warning only reports it.
         if (data.OnComplete != null)
         {
            Debug.LogWarningFormat("AnimationHandler: The animation object already has a handler OnComplete! The handler will be replaced.");
         }

         _repository.Add(_id, data);

         if (data.GroupingObject == null)
         {
            // An ungrouped entry routes its completion straight to OnComplete with its own data.
            data.OnComplete = () => OnComplete(data);
         }
         else
         {
            LinkedList<int> group;
            // The first registration for a grouping object creates the group and its shared
            // MultipleEventsHandler, whose callback is bound to this first entry's data; later
            // members find the group and skip this block.
            if (!_repository.TryGetGroup(data.GroupingObject, out group))
            {
               data.EventsHandler = new MultipleEventsHandler(() => OnComplete(data));
               group = new LinkedList<int>();
               _repository.AddGroup(data.GroupingObject, group);
            }

            group.AddLast(_id);
            // Later members take the handler from the group's first id, so all members share one,
            // and AddEvent gives each member its own OnComplete. Example: registering ids 0 and 1
            // under g gives group [0, 1], and both hold the handler created for id 0, whose
            // callback runs OnComplete with id 0's data.
            data.EventsHandler = data.EventsHandler ?? _repository.Get(group.First.Value).EventsHandler;
            var eventsHandler = data.EventsHandler;
            data.OnComplete = eventsHandler.AddEvent(null);
         }

         // Returns the id just stored, then advances the counter for the next registration.
         return _id++;
      }

      private void CallDelegate(IAnimationData<int> data, bool forced)
      {
         if (data.AnimDelegate == null)
         {
            return;
         }

         // An ungrouped delegate is either Action<int, bool> from RegisterEx or Action<object,
         // object> from the Lua overloads, so the typed form is tried first.
         if (data.GroupingObject == null)
         {
            Action<int, bool> a1 = data.AnimDelegate as Action<int, bool>;
            if (a1 != null)
            {
               a1(data.Id, forced);
            }
            else
            {
               ((Action<object, object>)data.AnimDelegate)(data.Id, forced);
            }
         }
         else
         {
            // A grouped delegate is Action<TGroup, bool> with TGroup unknown here, so it is
            // invoked late-bound with the grouping object instead of the id.
            data.AnimDelegate.DynamicInvoke(data.GroupingObject, forced);
         }
      }

      private void OnComplete(IAnimationData<int> data)
      {
         // With UnregisterOnComplete set, a grouped completion clears and removes every member and
         // then the group. Without it, entries stay registered and can still be paused, resumed or
         // cancelled. In either case the delegate then fires with forced false.
         if (data.UnregisterOnComplete)
         {
            if (data.GroupingObject != null)
            {
               foreach (var id in _repository.GetGroup(data.GroupingObject))
               {
                  var anim = _repository.Get(id);
                  anim.OnComplete = null;
                  _repository.Remove(id);
               }

               _repository.RemoveGroup(data.GroupingObject);
            }
            else
            {
               _repository.Remove(data.Id);
               data.OnComplete = null;
            }
         }

         CallDelegate(data, false);
      }

      private int LuaRegistrationWrapper(object obj, object groupingObj, Delegate onComplete, bool unregisterOnComplete)
      {
         if (!ValidateRegistrationParameters(obj))
         {
            return -1;
         }

         // IAnimationEntity objects bypass the type map. Any other object must match a mapped type
         // exactly, since the lookup uses GetType and not assignability.
         var obj1 = obj as IAnimationEntity;
         if (obj1 != null)
         {
            return _register(obj1, groupingObj, onComplete, unregisterOnComplete);
         }

         if (_luaCallMapper == null)
         {
            _luaCallMapper = new Dictionary<Type, Func<object, object, Delegate, int>>()
            {
               { typeof(LTDescr), (regObj, groupObj, completeAction) => _register(((LTDescr)regObj), groupObj, completeAction) }
            };
         }

         Func<object, object, Delegate, int> caller;
         if (!_luaCallMapper.TryGetValue(obj.GetType(), out caller))
         {
            Debug.LogErrorFormat("AnimationHandler: Can't register object type named \"{0}\"!", obj.GetType().FullName);
            return -1;
         }

         return caller(obj, groupingObj, onComplete);
      }
   }
}
