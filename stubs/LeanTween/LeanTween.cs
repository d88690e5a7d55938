// Stand-in for the LeanTween tweening library: tweens are run by a hidden behaviour that
// LeanTween adds on first use, each frame advancing every running tween by Time.deltaTime.
// Only the members the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class LeanTween
{
	private static readonly List<LTDescr> Running = new List<LTDescr>();
	private static int _lastId;
	private static LeanTweenRunner _runner;

	// Tweens the value from..to over time seconds, passing each step to onUpdate.
	public static LTDescr value(GameObject gameObject, Action<float> onUpdate, float from, float to, float time)
	{
		var descr = Add(gameObject, time);
		descr.apply = t => onUpdate(from + (to - from) * t);
		return descr;
	}

	public static LTDescr value(GameObject gameObject, Action<Vector2> onUpdate, Vector2 from, Vector2 to, float time)
	{
		var descr = Add(gameObject, time);
		descr.apply = t => onUpdate(Lerp(from, to, t));
		return descr;
	}

	public static LTDescr value(GameObject gameObject, Action<Color> onUpdate, Color from, Color to, float time)
	{
		var descr = Add(gameObject, time);
		descr.apply = t => onUpdate(new Color(
			from.r + (to.r - from.r) * t,
			from.g + (to.g - from.g) * t,
			from.b + (to.b - from.b) * t,
			from.a + (to.a - from.a) * t));
		return descr;
	}

	// A tween that sets nothing: it only takes its time.
	public static LTDescr value(GameObject gameObject, float from, float to, float time)
	{
		var descr = Add(gameObject, time);
		descr.apply = t => { };
		return descr;
	}

	// Fades the sprites and UI graphics of the object and its children.
	public static LTDescr alpha(GameObject gameObject, float to, float time)
	{
		var descr = Add(gameObject, time);
		SpriteRenderer[] sprites = null;
		Graphic[] graphics = null;
		var from = 1f;
		descr.begin = () =>
		{
			sprites = gameObject.GetComponentsInChildren<SpriteRenderer>();
			graphics = gameObject.GetComponentsInChildren<Graphic>();
			if (sprites.Length > 0)
				from = sprites[0].color.a;
			else if (graphics.Length > 0)
				from = graphics[0].color.a;
		};
		descr.apply = t =>
		{
			var a = from + (to - from) * t;
			foreach (var sprite in sprites)
			{
				var color = sprite.color;
				color.a = a;
				sprite.color = color;
			}
			foreach (var graphic in graphics)
			{
				var color = graphic.color;
				color.a = a;
				graphic.color = color;
			}
		};
		return descr;
	}

	public static LTDescr alpha(RectTransform rectTransform, float to, float time)
	{
		return alpha(rectTransform.gameObject, to, time);
	}

	public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
	{
		var descr = Add(canvasGroup.gameObject, time);
		var from = 0f;
		descr.begin = () => from = canvasGroup.alpha;
		descr.apply = t => canvasGroup.alpha = from + (to - from) * t;
		return descr;
	}

	// Moves the object's world position, keeping its z.
	public static LTDescr move(GameObject gameObject, Vector2 to, float time)
	{
		var transform = gameObject.transform;
		var descr = Add(gameObject, time);
		var from = Vector3.zero;
		descr.begin = () => from = transform.position;
		descr.apply = t => transform.position = Lerp(from, new Vector3(to.x, to.y, from.z), t);
		return descr;
	}

	// Moves the anchored position.
	public static LTDescr move(RectTransform rectTransform, Vector3 to, float time)
	{
		var descr = Add(rectTransform.gameObject, time);
		var from = Vector2.zero;
		descr.begin = () => from = rectTransform.anchoredPosition;
		descr.apply = t => rectTransform.anchoredPosition = Lerp(from, new Vector2(to.x, to.y), t);
		return descr;
	}

	public static LTDescr moveX(GameObject gameObject, float to, float time)
	{
		var transform = gameObject.transform;
		var descr = Add(gameObject, time);
		var from = 0f;
		descr.begin = () => from = transform.position.x;
		descr.apply = t =>
		{
			var position = transform.position;
			position.x = from + (to - from) * t;
			transform.position = position;
		};
		return descr;
	}

	public static LTDescr moveY(GameObject gameObject, float to, float time)
	{
		var transform = gameObject.transform;
		var descr = Add(gameObject, time);
		var from = 0f;
		descr.begin = () => from = transform.position.y;
		descr.apply = t =>
		{
			var position = transform.position;
			position.y = from + (to - from) * t;
			transform.position = position;
		};
		return descr;
	}

	// Moves the anchored position's y.
	public static LTDescr moveY(RectTransform rectTransform, float to, float time)
	{
		var descr = Add(rectTransform.gameObject, time);
		var from = 0f;
		descr.begin = () => from = rectTransform.anchoredPosition.y;
		descr.apply = t =>
		{
			var position = rectTransform.anchoredPosition;
			position.y = from + (to - from) * t;
			rectTransform.anchoredPosition = position;
		};
		return descr;
	}

	public static LTDescr scale(RectTransform rectTransform, Vector3 to, float time)
	{
		var descr = Add(rectTransform.gameObject, time);
		var from = Vector3.one;
		descr.begin = () => from = rectTransform.localScale;
		descr.apply = t => rectTransform.localScale = Lerp(from, to, t);
		return descr;
	}

	// Turns the object by angle degrees about z.
	public static LTDescr rotate(RectTransform rectTransform, float angle, float time)
	{
		var descr = Add(rectTransform.gameObject, time);
		var turned = 0f;
		descr.begin = () => turned = 0f;
		descr.apply = t =>
		{
			rectTransform.Rotate(new Vector3(0, 0, 1), angle * t - turned);
			turned = angle * t;
		};
		return descr;
	}

	public static void cancel(int id)
	{
		cancel(id, false);
	}

	// Stops the tween where it is; callOnComplete runs its completion callback as if it had ended.
	// An id that runs no more is ignored.
	public static void cancel(int id, bool callOnComplete)
	{
		var descr = Running.Find(d => d.id == id);
		if (descr == null)
			return;
		Remove(descr);
		if (callOnComplete && descr.onComplete != null)
			descr.onComplete();
	}

	private static LTDescr Add(GameObject gameObject, float time)
	{
		if (_runner == null)
		{
			var host = new GameObject("LeanTween");
			UnityEngine.Object.DontDestroyOnLoad(host);
			_runner = host.AddComponent<LeanTweenRunner>();
		}
		var descr = new LTDescr(++_lastId, gameObject, time);
		Running.Add(descr);
		return descr;
	}

	private static void Remove(LTDescr descr)
	{
		descr.active = false;
		Running.Remove(descr);
	}

	// One frame: every tween that was running when the frame began moves on. A tween whose object
	// was destroyed is dropped without its callback.
	internal static void Update(float deltaTime)
	{
		foreach (var descr in Running.ToArray())
		{
			if (!descr.active)
				continue;
			if (descr.target == null)
			{
				Remove(descr);
				continue;
			}
			if (descr.Advance(deltaTime))
			{
				Remove(descr);
				if (descr.onComplete != null)
					descr.onComplete();
			}
		}
	}

	private static Vector2 Lerp(Vector2 from, Vector2 to, float t)
	{
		return new Vector2(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t);
	}

	private static Vector3 Lerp(Vector3 from, Vector3 to, float t)
	{
		return new Vector3(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t, from.z + (to.z - from.z) * t);
	}
}

// The hidden behaviour that drives the tweens on the engine's frames.
internal class LeanTweenRunner : MonoBehaviour
{
	private void Update()
	{
		LeanTween.Update(Time.deltaTime);
	}
}
