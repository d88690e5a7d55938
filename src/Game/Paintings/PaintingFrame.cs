/*
 * Shows a painting in a UI frame. An assembled painting shows its finished sprite. Otherwise the
 * found fragments are cut from that sprite and the frame is scaled to a preview height. Awake must
 * run before ApplyPainting, because it measures the "layers" child and orders the fragments.
 */
using System.Collections.Generic;
using ObleNia.ResourceSystem;
using ObleNia.ResourceSystem.Internal;
using ObleNia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Paintings
{
	public class PaintingFrame : MonoBehaviour
	{
		public GartevikImage complete;
		public GartevikImage canvas;
		public List<GartevikImage> fragments;

		private GartevikImage[] _fragmentsCache;

		private Vector2 _layersSize;

		protected void Awake()
		{
			var frameRectTransform = GetComponent<RectTransform>();
			var layersRectTransform = frameRectTransform.Find("layers").GetComponent<RectTransform>();
			// Adding sizeDelta to the rect size gives the layers size used for scaling.
			_layersSize = layersRectTransform.rect.size + layersRectTransform.sizeDelta;
			_fragmentsCache = PaintingHelper.BuildFragmentsCache(fragments);
		}

		public void ApplyPainting(IPainting painting, ICompositeKey completeSprite, Vector2 previewSize)
		{
			gameObject.SetActive(true);
			var complete = painting.Assembled;
			if (complete)
			{
				this.complete.SetSprite(completeSprite.FullKey, null, ResourceType.Sprite);
				this.complete.gameObject.SetActive(true);
				gameObject.transform.localScale = Vector3.one;
			}
			else
			{
				canvas.gameObject.SetActive(true);
				var manager = ResManagerProvider.Get<IGraphSpriteResource>();
				IGraphSpriteResource resource = manager.GetResource(completeSprite.FullKey);
				var foundedFragmentsCount = painting.FoundedFragments;
				PaintingHelper.ApplyShaderOnFragments(resource, _fragmentsCache, foundedFragmentsCount);
				// Scales the frame to the preview height; for example, 300 over a layers height of
				// 600 gives 0.5. The two-argument Vector3 leaves z at zero.
				var sizeRatio = previewSize.y / _layersSize.y;
				gameObject.transform.localScale = new Vector3(sizeRatio, sizeRatio);
				if (foundedFragmentsCount > 0)
				{
					// The newest fragment pulses its highlight from 0 to 0.8 over 0.3 seconds,
					// after a 0.1-second delay, ping-ponging three times.
					var animItem = _fragmentsCache[foundedFragmentsCount - 1];
					float time = 0.3f;
					LeanTween.value(animItem.gameObject, (x) =>
					{
						animItem.HighlightIntensity = x;
					}, 0f, 0.8f, time).setDelay(0.1f).setLoopPingPong(3);
				}
			}
		}
	}
}
