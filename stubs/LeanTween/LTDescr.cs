// Stand-in for the LTDescr tween descriptor of the LeanTween tweening library: one running tween,
// with the setters the game chains on it. Only the members the game calls.
using System;
using UnityEngine;

public class LTDescr
{
	internal readonly GameObject target;
	internal readonly float time;
	internal float delay;
	internal float passed;
	internal bool started;
	internal bool paused;
	internal bool active = true;
	internal bool forward = true;
	internal LeanTweenType easeType = LeanTweenType.linear;
	internal Action onComplete;
	internal Action onStart;
	// Reads the starting values of the target when the tween starts, after its delay.
	internal Action begin;
	// Sets the target for an eased fraction of the way, 0 at the start and 1 at the end.
	internal Action<float> apply;

	internal LTDescr(int id, GameObject target, float time)
	{
		this.id = id;
		this.target = target;
		this.time = time;
	}

	public int id { get; private set; }

	public LeanTweenType loopType { get; private set; }

	// Legs still to play: 0 when the tween plays once, -1 for endless loops. A ping-pong counts
	// each way as a leg.
	public int loopCount { get; private set; }

	public LTDescr setOnComplete(Action onComplete)
	{
		this.onComplete = onComplete;
		return this;
	}

	// Called once, when the delay is over.
	public LTDescr setOnStart(Action onStart)
	{
		this.onStart = onStart;
		return this;
	}

	public LTDescr setDelay(float delay)
	{
		this.delay = delay;
		return this;
	}

	public LTDescr setEase(LeanTweenType easeType)
	{
		this.easeType = easeType;
		return this;
	}

	// Back and forth; endless unless a count was set before.
	public LTDescr setLoopPingPong()
	{
		loopType = LeanTweenType.pingPong;
		if (loopCount == 0)
			loopCount = -1;
		return this;
	}

	// Back and forth, loops times there and back (-1: endless).
	public LTDescr setLoopPingPong(int loops)
	{
		loopType = LeanTweenType.pingPong;
		loopCount = loops == -1 ? -1 : loops * 2;
		return this;
	}

	// The tween plays loops times (-1: endless); a ping-pong stays one.
	public LTDescr setLoopCount(int loops)
	{
		if (loopType == LeanTweenType.once)
			loopType = LeanTweenType.clamp;
		loopCount = loops;
		return this;
	}

	public LTDescr setRepeat(int loops)
	{
		return setLoopCount(loops);
	}

	public LTDescr setLoopClamp(int loops)
	{
		return setLoopCount(loops);
	}

	public void pause()
	{
		paused = true;
	}

	public void resume()
	{
		paused = false;
	}

	// Advances the tween by deltaTime; true when it has ended.
	internal bool Advance(float deltaTime)
	{
		if (paused)
			return false;
		if (!started)
		{
			delay -= deltaTime;
			if (delay > 0)
				return false;
			started = true;
			if (begin != null)
				begin();
			if (onStart != null)
				onStart();
			deltaTime = -delay;
		}

		passed += deltaTime;
		var ratio = time > 0 ? Mathf.Min(passed / time, 1f) : 1f;
		apply(Ease(easeType, forward ? ratio : 1f - ratio));
		if (ratio < 1f)
			return false;

		if (loopCount > 0)
			loopCount--;
		if (loopCount == 0)
			return true;
		passed = time > 0 ? passed - time : 0;
		if (loopType == LeanTweenType.pingPong)
			forward = !forward;
		return false;
	}

	private static float Ease(LeanTweenType type, float t)
	{
		switch (type)
		{
			case LeanTweenType.easeInCubic:
				return t * t * t;
			case LeanTweenType.easeOutCubic:
				return 1f - Mathf.Pow(1f - t, 3f);
			case LeanTweenType.easeInOutCubic:
				return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
			case LeanTweenType.easeOutQuad:
				return 1f - (1f - t) * (1f - t);
			case LeanTweenType.easeInOutQuad:
				return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
			case LeanTweenType.easeOutSine:
				return Mathf.Sin(t * Mathf.PI / 2f);
			case LeanTweenType.easeOutCirc:
				return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
			case LeanTweenType.easeOutBounce:
				const float n = 7.5625f, d = 2.75f;
				if (t < 1f / d)
					return n * t * t;
				if (t < 2f / d)
					return n * (t -= 1.5f / d) * t + 0.75f;
				if (t < 2.5f / d)
					return n * (t -= 2.25f / d) * t + 0.9375f;
				return n * (t -= 2.625f / d) * t + 0.984375f;
			default:
				return t;
		}
	}
}
