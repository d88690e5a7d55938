/*
 * A UI Text that takes its font by name from the font resource manager and draws non-dynamic fonts
 * itself, scaled by scaleFactor and optionally by an automatic fit factor. ApplyFont loads the
 * font when the component is dirty, from OnEnable or Update. ApplyAutoScale runs on each
 * dirty-vertices callback and picks a scale that fits the unwrapped text into the rect.
 * OnPopulateMesh lays the text out at the unscaled size and scales the vertices afterwards. When
 * widthAlignment is set, the text is instead split into lines and words that are spread over the
 * full width.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ObleNia.ResourceSystem;
using UnityEngine;
using UnityEngine.UI;

namespace ObleNia.UI
{
	[AddComponentMenu("UI/Gartevik/GartevikText")]
	public class GartevikText : Text
	{
		[SerializeField, HideInInspector] protected string fontName;
		public bool widthAlignment;
		public float scaleFactor;
		public bool autoScale;
		public float minAutoScale;
		public float maxAutoScale;

		private readonly UIVertex[] _tempVerts = new UIVertex[4];
		private bool _isDirty = true;
		/// <summary>
		/// Fit factor found by ApplyAutoScale; it is 1 whenever autoscaling is off or cannot run.
		/// </summary>
		private float _selectedAutoScale = 1f;

		private TextAnchor Aligment
		{
			get
			{
				TextAnchor aligment = alignment;

				// Justified text is placed from the left edge, so centre and right anchors are
				// turned into left ones of the same row; any other anchor stays as it is.
				if (widthAlignment == false) return aligment;

				switch (aligment)
				{
					case TextAnchor.UpperCenter:
					case TextAnchor.UpperRight:
						aligment = TextAnchor.UpperLeft;
						break;

					case TextAnchor.MiddleCenter:
					case TextAnchor.MiddleRight:
						aligment = TextAnchor.MiddleLeft;
						break;

					case TextAnchor.LowerCenter:
					case TextAnchor.LowerRight:
						aligment = TextAnchor.LowerLeft;
						break;
				}

				return aligment;
			}
		}

		public string FontName
		{
			get { return fontName; }
			set
			{
				fontName = value;
				ApplyFont();
			}
		}

		public override string text
		{
			get { return base.text; }
			set
			{
				base.text = value;
			}
		}

		protected override void Awake()
		{
			base.Awake();

			// Hooked into the dirty-vertices callback, so the fit factor is worked out again
			// before each new mesh.
			m_OnDirtyVertsCallback += ApplyAutoScale;
		}


		public override float preferredWidth
		{
			// Layout sizes are scaled by the same factor as the mesh, so layout groups reserve the
			// space the scaled text really takes.
			get { return base.preferredWidth*CustomScale; }
		}

		public override float preferredHeight
		{
			get
			{
				// The width is divided by the scale before the text is generated, so lines wrap as
				// they will in OnPopulateMesh, and the height is then scaled back up.
				TextGenerationSettings settings = GetGenerationSettings(
					new Vector2(GetPixelAdjustedRect().size.x/CustomScale, 0.0f));
				return cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, settings)/pixelsPerUnit*CustomScale;
			}
		}

		public void ApplyFont(bool showLog = true)
		{
			if (string.IsNullOrEmpty(FontName))
			{
				_isDirty = false;
				return;
			}

			IResManager<IFontResource> fontManager = ResManagerProvider.Get<IFontResource>();
			// Without logging, the resource is requested only when HasResource reports that it
			// exists.
			IFontResource resource = showLog
				? fontManager.GetResource(FontName)
				: (fontManager.HasResource(FontName, null) ? fontManager.GetResource(FontName) : null);
			if (resource != null)
			{
				// The font's size is divided by the profile's Ppu; for example a size of 64 with a
				// Ppu of 2 gives fontSize 32. The material is cleared so the new font's default
				// material is used.
				fontSize = (int) (resource.Font.fontSize/AppGlobal.GraphResProfile.Ppu);
				material = null;
				font = resource.Font;
			}
			else
				font = null;
			// Cleared after a miss as well, so a missing font is not looked up again every frame;
			// font stays null and nothing is drawn.
			_isDirty = false;
		}

		public void SetDirty()
		{
			_isDirty = true;
		}

		protected void Update()
		{
			if (_isDirty)
			{
				ApplyFont();
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (_isDirty == false) return;

			ApplyFont();
		}

		private float CustomScale
		{
			// For example, with scaleFactor 2 and a fit factor of 0.5 this gives 1.
			get { return autoScale ? scaleFactor*_selectedAutoScale : scaleFactor; }
		}

		protected override void OnPopulateMesh(VertexHelper toFill)
		{
			if (font == null) return;

			if (font != null && font.dynamic)
			{
				// Dynamic fonts take Text's own rendering, so custom scaling and justification
				// apply only to non-dynamic fonts.
				base.OnPopulateMesh(toFill);
				return;
			}

			toFill.Clear();

			float customScale = CustomScale;
			// A zero or NaN scale leaves the mesh empty, because the division below would have no
			// meaning.
			if (HasValidScaleFactor(customScale) == false) return;

			// We don't care if we the font Texture changes while we are doing our Update.
			// The end result of cachedTextGenerator will be valid for this instance.
			m_DisableFontTextureRebuiltCallback = true;

			// pivot and anchor -> position mesh
			float scaleFactor = 1.0f/pixelsPerUnit*customScale;
			// The text is laid out in a rect divided by the scale, and the vertices are multiplied
			// back by it, so the text fills the real rect at its scaled size.
			Vector2 size = rectTransform.rect.size/customScale;

			TextGenerationSettings settings = GetGenerationSettings(size);
			settings.textAnchor = Aligment;

			Rect pivotedRect = rectTransform.rect;
			Vector2 textAnchorPivot = GetTextAnchorPivot(settings.textAnchor);
			Vector2 min = new Vector2(Mathf.Lerp(pivotedRect.xMin, pivotedRect.xMax, textAnchorPivot.x),
				Mathf.Lerp(pivotedRect.yMin, pivotedRect.yMax, textAnchorPivot.y));
			// The offset between the anchor point and its pixel-snapped position; it is added to
			// every vertex.
			Vector2 max = PixelAdjustPoint(min) - min;

			if (widthAlignment)
			{
				// Justification works on wrapped lines, so overflowing lines would give nothing to
				// spread.
				settings.horizontalOverflow = HorizontalWrapMode.Wrap;
			}

			cachedTextGenerator.Populate(text, settings);
			BuildVertexes(scaleFactor, max, toFill);

			m_DisableFontTextureRebuiltCallback = false;
		}

		private List<Line> FormatLinesByWidth(float maxWidth, float ppu)
		{
			// Relies on the generator having just been populated by OnPopulateMesh, since line and
			// character indices are read from it.
			TextGenerator generator = cachedTextGenerator;

			Int32 linesCount = generator.lines.Count;
			IList<UICharInfo> characters = generator.characters;
			bool canBeEmpty = true;

			List<Line> result = new List<Line>(linesCount);

			string pureText = GetTextWithoutTags();

			for (Int32 lineI = 0; lineI < linesCount; lineI++)
			{
				UILineInfo currentLine = generator.lines[lineI];
				Int32 charCount = (lineI + 1 < linesCount ? generator.lines[lineI + 1].startCharIdx
					: Mathf.Min(text.Length, generator.characterCount)) - currentLine.startCharIdx;

				float lineTotalWidth = 0f;
				Int32 charIndex = 0;
				Word word = null;

				float cachedDeltaX = 0;

				Line line = new Line
				{
					ParagraphBegin = canBeEmpty,
					Words = new List<Word>()
				};
				for (; charIndex < charCount; charIndex++)
				{
					char character = text[currentLine.startCharIdx + charIndex];

					if (character == '\n')
					{
						canBeEmpty = true;
						line.ParagraphEnd = true;

						break;
					}

					// Widths are multiplied by the vertex scale, so they are in the same units as
					// maxWidth.
					var charWidth = characters[currentLine.startCharIdx + charIndex].charWidth * ppu;

					if (character == '\r') continue;

					// GetTextWithoutTags replaces tags with '\0'
					if (((Int32)charWidth == 0) && pureText[currentLine.startCharIdx + charIndex] == '\0') continue;

					if (word == null)
					{
						// Leading spaces start a word only at the start of a paragraph, so
						// paragraph indentation is kept.
						if (IsWhitespace(character) == false || canBeEmpty)
						{
							word = new Word {Index = charIndex, DeltaX = cachedDeltaX};
						}
					}

					if (IsWhitespace(character))
					{
						if (canBeEmpty == false)
						{
							if (word != null && IsWhitespace(text[currentLine.startCharIdx + charIndex - 1]) == false)
								AddWordToLine(charIndex, line, ref word, currentLine, text);
							// Each space inside a line moves later words left by its width; the
							// even gap added in BuildVertexes takes its place.
							cachedDeltaX -= charWidth;
						}
					}
					else canBeEmpty = false;

					if (IsWhitespace(character) == false || canBeEmpty)
					{
						// Only glyphs, plus spaces at a paragraph start, count toward the filled
						// width.
						lineTotalWidth += charWidth;
					}
				}

				if (word != null) AddWordToLine(charIndex, line, ref word, currentLine, text);

				if (lineI == linesCount - 1) line.ParagraphEnd = true;

				// Both halves reduce to a line that does not end a paragraph: only such lines with
				// two or more words are justified. For example, maxWidth 300, glyph width 240 and
				// 4 words give gaps of 20.
				if (line.Words.Count > 1
				    && ((line.ParagraphBegin && !line.ParagraphEnd) || (!line.ParagraphBegin && !line.ParagraphEnd)))
				{
					line.SpaceWidth = (maxWidth - lineTotalWidth)/(line.Words.Count - 1);
				}
				else
				{
					// Lines that are not justified keep their natural spacing, so the shift for
					// removed spaces is undone.
					for (int i = 0; i < line.Words.Count; i++) line.Words[i].DeltaX = 0;
				}

				result.Add(line);
			}

			return result;
		}

		private static bool IsWhitespace(char s)
		{
			return s == ' ';
		}

		private static void AddWordToLine(Int32 charIndex, Line line, ref Word word, UILineInfo lineInfo,
			String text)
		{
			word.Len = charIndex - word.Index;
			// Until here Index is counted from the start of the line; it becomes an index into the
			// whole text, and so into the vertex list.
			word.Index += lineInfo.startCharIdx;
			line.Words.Add(word);
			word = null;
		}

		private void BuildVertexes(float scaleF, Vector2 deltaPosition, VertexHelper vh)
		{
			IList<UIVertex> verts = cachedTextGenerator.verts;

			if (!widthAlignment)
			{
				// The last four generated vertices are not copied into the mesh.
				int vCount = verts.Count - 4;
				if (deltaPosition != Vector2.zero)
				{
					for (int i = 0; i < vCount; i++)
					{
						// Vertices come in groups of four per character; each full group is sent
						// as one quad.
						int index = i & 3;
						_tempVerts[index] = verts[i];
						_tempVerts[index].position *= scaleF;
						_tempVerts[index].position.x += deltaPosition.x;
						_tempVerts[index].position.y += deltaPosition.y;
						if (index == 3)
							vh.AddUIVertexQuad(_tempVerts);
					}
				}
				else
				{
					for (int i = 0; i < vCount; i++)
					{
						int index = i & 3;
						_tempVerts[index] = verts[i];
						_tempVerts[index].position *= scaleF;
						if (index == 3)
							vh.AddUIVertexQuad(_tempVerts);
					}
				}
				return;
			}

			List<Line> lines = FormatLinesByWidth(rectTransform.rect.size.x, scaleF);
			for (int l = 0; l < lines.Count; l++)
			{
				float dx = 0;

				Line line = lines[l];
				for (int w = 0; w < line.Words.Count; w++)
				{
					Word word = line.Words[w];

					// Four vertices per character, so a word's quads run from Index*4 to
					// (Index+Len)*4.
					for (int i = word.Index*4, i1 = (word.Index + word.Len)*4; i < i1; i++)
					{
						int index = i & 3;
						_tempVerts[index] = verts[i];
						_tempVerts[index].position *= scaleF;
						_tempVerts[index].position.x += deltaPosition.x + dx + word.DeltaX;
						_tempVerts[index].position.y += deltaPosition.y;
						if (index == 3)
							vh.AddUIVertexQuad(_tempVerts);
					}

					// The word's own DeltaX removes its preceding spaces, and dx adds one even gap
					// for each word already placed.
					dx += (line.SpaceWidth);
				}
			}
		}

		private static readonly Regex TextTagsRegex =
			new Regex("(<color=\"#[A-Fa-f0-9]{6}\">|<\\/color>)",
				RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

		private string GetTextWithoutTags()
		{
			return supportRichText
				? TextTagsRegex.Replace(text, match => new String('\0', match.Length))
				: text;
		}


		private void ApplyAutoScale()
		{
			if (resizeTextForBestFit == true || autoScale == false || HasValidScaleFactor(scaleFactor) == false ||
			    font == null)
			{
				// Best fit, disabled autoscaling, an unusable scale or no font all drop back to a
				// factor of 1.
				_selectedAutoScale = 1f;
				return;
			}

			if (minAutoScale > maxAutoScale)
			{
				Debug.LogErrorFormat(
					"GartevikText: Incorrect autoscale parameters \"minAutoScale\" and \"maxAutoScale\".");
				// Leaves the previous fit factor in place.
				return;
			}

			TextGenerationSettings settings2 = GetGenerationSettings(Vector2.zero);

			settings2.textAnchor = Aligment;
			// The text is generated unwrapped and unclipped so its natural size can be measured.
			settings2.horizontalOverflow = HorizontalWrapMode.Overflow;
			settings2.verticalOverflow = VerticalWrapMode.Overflow;
			settings2.updateBounds = true;

			cachedTextGeneratorForLayout.Populate(text, settings2);
			Vector2 textSize = cachedTextGeneratorForLayout.rectExtents.size * scaleFactor;

			Vector2 selectedSize = rectTransform.rect.size;
			// For example, a 200x50 rect, unscaled text measuring 400x50 and pixelsPerUnit 1 give
			// min(0.5, 1) = 0.5; with limits 0.3 to 1 this stays 0.5.
			float newScale = Mathf.Min(selectedSize.x/textSize.x, selectedSize.y/textSize.y) * pixelsPerUnit;
			_selectedAutoScale = Mathf.Clamp(newScale, minAutoScale, maxAutoScale);
		}

		private bool HasValidScaleFactor(float scale)
		{
			// False for zero and for NaN, since NaN fails both comparisons.
			return scale < 0f || scale > 0f;
		}

		private class Line
		{
			public List<Word> Words { get; set; }

			public float SpaceWidth { get; set; }

			public bool ParagraphBegin { get; set; }

			public bool ParagraphEnd { get; set; }
		}

		private class Word
		{
			public Int32 Index { set; get; }

			public Int32 Len { set; get; }

			public float DeltaX { set; get; }
		}
	}
}
