/*
 * Shows the first N painting fragments and gives each one a copy of the "Painting" material from
 * Resources. The copy samples the full painting texture, so each fragment shows its own piece of
 * the picture. BuildFragmentsCache orders the fragments by their numeric GameObject names.
 */
using System.Collections.Generic;
using ObleNia.ResourceSystem;
using ObleNia.UI;
using UnityEngine;

namespace Game.Paintings
{
	public static class PaintingHelper
	{
		public static void ApplyShaderOnFragments(IGraphSpriteResource resource, GartevikImage[] fragments, int foundedFragmentsCount)
		{
			Sprite completeSprite = resource.LoadedSprite.sprite;
			var sourceTextureRect = completeSprite.rect;
			var sourceTexture = completeSprite.texture;
			Vector2 pos = Vector2.zero;

			var shaderMaterial = Resources.Load<Material>("Painting");
			for (int i = 0, count = fragments.Length; i < count; ++i)
			{
				fragments[i].gameObject.SetActive(i < foundedFragmentsCount);
				if (i >= foundedFragmentsCount)
					continue;

				var newFragmentMaterial = fragments[i].material;
				// Without the material, the visible fragments keep their current materials.
				if (shaderMaterial != null)
				{
					var material = new Material(shaderMaterial);

					fragments[i].MaterialExtension.Apply(material);

					// Carries over a separate alpha texture when the fragment's current material
					// uses one.
					if (newFragmentMaterial.IsKeywordEnabled("SEPARATE_ALPHA_ENABLED"))
					{
						var tex = newFragmentMaterial.GetTexture("_AlphaTex");
						material.EnableKeyword("SEPARATE_ALPHA_ENABLED");
						material.SetTexture("_AlphaTex", tex);
					}

					var rect = fragments[i].LoadedSprite.sprite.rect;
					material.SetVector("_MainTexRect", new Vector4(rect.x, rect.y, rect.width, rect.height));
					material.SetTexture("_ImageTex", sourceTexture);
					material.SetVector("_ImageTexRect", new Vector4(sourceTextureRect.x, sourceTextureRect.y, sourceTextureRect.width, sourceTextureRect.height));

					if (i == 0)
						pos = fragments[i].rectTransform.anchoredPosition;

					// The offset is measured from fragment 0, divided by the source rect size and
					// scaled by pixels per unit; for example, 100 across a 1000-wide rect at 100
					// pixels per unit gives 10.
					var offset = fragments[i].rectTransform.anchoredPosition - pos;
					offset.x = offset.x / sourceTextureRect.size.x;
					offset.y = offset.y / sourceTextureRect.size.y;
					offset *= completeSprite.pixelsPerUnit;
					material.SetVector("_OffsetImage", new Vector4(offset.x, offset.y, 0, 0));
				}
			}
		}

		public static GartevikImage[] BuildFragmentsCache(IList<GartevikImage> paintingFragments)
		{
			var fragmentsCache = new GartevikImage[paintingFragments.Count];
			foreach (var img in paintingFragments)
			{
				// Names must run from "1" to Count. A fragment named "3" goes to slot 2, and any
				// other name throws.
				var index = int.Parse(img.name);
				fragmentsCache[index - 1] = img;
			}

			return fragmentsCache;
		}
	}
}
