/*
 * Runs and tracks hint highlights on scene items. Each hinted item gets a particle effect and, for
 * sprite items, a ping-pong highlight followed by a fade, all registered with the scene's
 * animation handler. A HintData per item records the particle, the ids of animations still live,
 * and how many natural completions remain. OnHintAnimComplete is the single exit: once nothing is
 * live or the count reaches zero, it removes the item, resets its highlight, destroys the particle
 * and calls the caller's callback.
 */
using System;
using System.Collections.Generic;
using ObleNia;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace Game.Scene
{
	public class HintsManager : IHintsManager
	{
		private readonly LocationScene _sceneInstance;

		public HintsManager(LocationScene instance)
		{
			_sceneInstance = instance;
		}

		private class HintData
		{
			public GartevikParticle particleSystem;
			public List<int> animCounter;
			public Action<int, bool> completeAction;
			/// <summary>
			/// Natural completions still needed before the hint ends: 1 for a particle alone, or 3
			/// for the particle, ping-pong and fade.
			/// </summary>
			public int counter;
		}

		private readonly Dictionary<ISceneItem, HintData> _hints = new Dictionary<ISceneItem, HintData>();
		private readonly HashSet<int> _hintsIds = new HashSet<int>();

		/// <summary>
		/// This is a live view of the dictionary keys, so it changes as hints start and end.
		/// </summary>
		public ICollection<ISceneItem> HintedItems
		{
			get { return _hints.Keys; }
		}

		public ICollection<int> HintedItemsIds
		{
			get { return _hintsIds; }
		}

		public void CreateHintAnimation(int itemId, Action<int, bool> onComplete = null, string layerCamera = "")
		{
			CreateHintAnimation((ISceneItem)_sceneInstance.SceneItemsCollection.Get(itemId), onComplete, layerCamera);
		}

		public void CreateHintAnimation(ISceneItem item, Action<int, bool> onComplete = null, string layerCamera = "")
		{
			if (_hints.ContainsKey(item))
			{
				Debug.LogErrorFormat("CreateHintAnimation: Hint animation for item '{0}' already created!", item.Name);
				// A second request for the same item starts nothing but still reports completion,
				// marked as forced, to the new caller.
				if (onComplete != null)
				{
					onComplete(item.Id, true);
				}
				return;
			}

			var hData = new HintData
			{
				//draw into item id camera
				particleSystem = _sceneInstance.ParticlesGroup.CreateParticle("ho_hint", _sceneInstance.transform, layerCamera, false),
				animCounter = new List<int>(3),
				completeAction = onComplete,
			};
			hData.particleSystem.transform.position = item.CenterPosition;

			var itemFinal = item;
			var animItemId = _sceneInstance.AnimationHandler.RegisterEx(hData.particleSystem, (animId, forced) => OnHintAnimComplete(itemFinal, animId, forced), true);
			hData.animCounter.Add(animItemId);

			var sprite = item as SceneItemSprite;
			if (sprite == null)
			{
				hData.counter = 1;
			}
			else
			{
				hData.counter = 3;
				var spriteFinal = sprite;
				var anim = LeanTween.value(item.GameObject, value =>
				{
					spriteFinal.HighlightIntensity = value;
				}, 1f, 0f, 0.8f).setLoopPingPong(2);
				var animId = _sceneInstance.AnimationHandler.RegisterEx(anim, (animId2, forced) =>
				{
					// The follow-up fade runs only after natural completion; a cancelled ping-pong
					// ends without it. It is tracked before the ping-pong is counted off, so a
					// particle that finished first does not end the hint under it.
					if (!forced)
					{
						anim = LeanTween.value(item.GameObject, value =>
						{
							spriteFinal.HighlightIntensity = value;
						}, 1f, 0f, 0.8f);
						var fadeAnimId = _sceneInstance.AnimationHandler.RegisterEx(anim, (animId3, forced3) => OnHintAnimComplete(item, animId3, forced3));
						hData.animCounter.Add(fadeAnimId);
					}

					OnHintAnimComplete(item, animId2, forced);
				});
				hData.animCounter.Add(animId);
			}

			//add
			_hints.Add(item, hData);
			_hintsIds.Add(item.Id);
		}

		public void CancelHintAnimation(int itemId)
		{
			CancelHintAnimation((ISceneItem)_sceneInstance.SceneItemsCollection.Get(itemId));
		}

		public void CancelHintAnimation(ISceneItem item)
		{
			// The item must currently be hinted, because the dictionary indexer throws otherwise;
			// GameLocation.OnClick checks HintedItems first.
			var animIds = _hints[item].animCounter;
			// Iterating from the end keeps the remaining indices valid if a cancel callback
			// removes its id from this same list.
			for (var i = animIds.Count - 1; i >= 0; i--)
			{
				var id = animIds[i];
				if (_sceneInstance.AnimationHandler.IsAnimationExists(id))
				{
					_sceneInstance.AnimationHandler.Cancel(id);
				}
			}
		}

		private void OnHintAnimComplete(ISceneItem item, int animId, bool forced)
		{
			var hintData = _hints[item];
			hintData.animCounter.Remove(animId);

			if (!forced)
			{
				hintData.counter--;
			}

			// Forced endings do not decrement counter, so a cancelled hint ends once its id list
			// is empty. For a sprite: the particle ends (counter 2), the ping-pong ends and adds
			// the fade (counter 1), then the fade ends (counter 0) and the hint finishes.
			if (hintData.animCounter.Count == 0 || hintData.counter == 0)
			{
				_hints.Remove(item);
				_hintsIds.Remove(item.Id);

				var sprite = item as SceneItemSprite;
				if (sprite != null)
				{
					sprite.HighlightIntensity = 0;
				}

				_sceneInstance.ParticlesGroup.DestroyParticle(hintData.particleSystem, true);

				if (hintData.completeAction != null)
				{
					hintData.completeAction(item.Id, forced);
				}
			}
		}
	}
}
