/*
 * Lets code without a MonoBehaviour start and stop coroutines through static methods that forward
 * to the delegates captured in Awake, so an instance must have woken before any call, and the
 * latest Awake wins. CustomCoroutine starts at construction, passes its routine's yields on to
 * Unity and stops at the first yield whose runtime type is exactly T, keeping it in ReturnVal.
 */
using UnityEngine;
using System.Collections;
using System;

public class CoroutineStarter : MonoBehaviour
{

	public class CustomCoroutine<T>
	{
		public T ReturnVal { get; private set; }

		public Coroutine Coroutine { get; private set; }

		public CustomCoroutine(IEnumerator routine)
		{
			Coroutine = _startDelegate(InternalRoutine(routine));
		}

		private IEnumerator InternalRoutine(IEnumerator routine)
		{
			while (true)
			{
				if (!routine.MoveNext())
					yield break;

				var yielded = routine.Current;

				// The comparison is on the exact type, so a subclass of T is passed on to Unity
				// rather than captured.
				if (yielded != null && yielded.GetType() == typeof(T))
				{
					ReturnVal = (T)yielded;
					yield break;
				}
				else
					yield return routine.Current;
			}
		}
	}

	private static Func<IEnumerator, Coroutine> _startDelegate;
	private static Action<IEnumerator> _stopDelegate1;
	private static Action<Coroutine> _stopDelegate2;

	void Awake()
	{
		_startDelegate = base.StartCoroutine;
		_stopDelegate1 = base.StopCoroutine;
		_stopDelegate2 = base.StopCoroutine;
	}

	public static Coroutine StartCoroutine(IEnumerator routine)
	{
		return _startDelegate(routine);
	}

	public static void StopCoroutine(IEnumerator routine)
	{
		_stopDelegate1(routine);
	}

	public static void StopCoroutine(Coroutine routine)
	{
		_stopDelegate2(routine);
	}

	public static CustomCoroutine<T> StartCoroutine<T>(IEnumerator routine)
	{
		var coroutine = new CustomCoroutine<T>(routine);

		return coroutine;
	}
}
