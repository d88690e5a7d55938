/*
 * Runs scripted test steps in a Unity scene as coroutines. Automation hosts one coroutine that
 * takes a list of Automator objects in order: it calls Enter, waits for the coroutine from Run to
 * finish, then calls Exit before moving on. The wait helpers each start their own coroutine
 * through CoroutineStarter and return a Result whose Value is filled in only when that coroutine
 * ends.
 */
using UnityEngine;
using System.Collections;
using Telvatra.Core;

namespace Telvatra
{

	namespace Test
	{
		public class Automation : MonoBehaviour
		{
			public void RunAutomators(params Automator[] automatorList)
			{
				StartCoroutine(RunAutomatorsService(automatorList));
			}

			private IEnumerator RunAutomatorsService(params Automator[] automatorList)
			{
				foreach (Automator automator in automatorList)
				{
                    automator.Enter();
					// Yielding on the nested coroutine holds this loop until Run completes, so
					// Exit and the next automator's Enter never overlap a running step.
					yield return StartCoroutine(automator.Run());
                    automator.Exit();
				}
			}
		}

		public class Automator
		{
            /// <summary>
            /// Yield on Coroutine before reading Value, because Value keeps its default until the
            /// coroutine finishes.
            /// </summary>
            public class Result<T>
            {
                public Coroutine Coroutine;
                public T Value;
            }

			protected void Accept(string msg = null)
			{

			}

			protected void Fail(string msg = null)
			{
			}

			public void Assert(bool condition, string msg = null)
			{
				if (!condition)
				{
					Fail(msg);
				}
			}


			/// <summary>
			/// Handing back the handle lets Run yield on StartSubroutine(WaitForGameObject(name))
			/// and then read the same Result's Value.
			/// </summary>
			public Coroutine StartSubroutine<T>(Result<T> coroutine)
			{
				return coroutine.Coroutine;
			}

			public Result<bool> WaitForGameObject(string name, long timeoutMS = 60000 /* Default to 60 seconds, 0 is effecitively an 'assert'*/)
			{
                Result<bool> ret = new Result<bool>();
                ret.Coroutine = CoroutineStarter.StartCoroutine(WaitForGameObjectCoroutine(name, timeoutMS, ret));
                return ret;
			}

            private IEnumerator WaitForGameObjectCoroutine(string name, long timeoutMS, Result<bool> result)
            {
                // The deadline uses wall-clock time, not game time. With timeoutMS 0 the deadline
                // has already passed, so the loop never yields and the result comes from the
                // current frame.
                System.DateTime waitUntil = System.DateTime.Now.AddMilliseconds((double)timeoutMS);
                while (GameObject.Find(name) == null && System.DateTime.Now < waitUntil)
                {
                    yield return null;
                }
                result.Value = GameObject.Find(name) != null;
            }
			
			public Result<bool> WaitForGameObjectActive(string name, long timeoutMS = 60000 /* Default to 60 seconds, 0 is effecitively an 'assert'. */)
			{
				Result<bool> ret = new Result<bool>();
				ret.Coroutine = CoroutineStarter.StartCoroutine(WaitForGameObjectActiveCoroutine(name, timeoutMS, ret));
				return ret;
			}
			
			private IEnumerator WaitForGameObjectActiveCoroutine(string name, long timeoutMS, Result<bool> result)
			{
				bool requestedState = true;
				// Both phases share this one deadline, so time spent waiting for the object to
				// appear is taken from the time left for it to become active.
				System.DateTime waitUntil = System.DateTime.Now.AddMilliseconds((double)timeoutMS);
				while (GameObject.Find(name) == null && System.DateTime.Now < waitUntil)
				{
					yield return null;
				}
							
				GameObject go = GameObject.Find (name);			
				if (go != null)
				{
					while (go.activeSelf != requestedState && System.DateTime.Now < waitUntil)
					{
						yield return null;
					}
				}

				result.Value = (go != null) && (go.activeSelf == requestedState);
			}


			/// <summary>
			/// Called before the test enters the state.  Convenient for resetting the scene to a known state. 
			/// </summary>
			public virtual void Enter ()
			{

			}

			/// <summary>
			/// Called after the test has exited the state. 
			/// </summary>
            public virtual void Exit()
            {
            	
            }

			/// <summary>
			/// Run the test. 
			/// </summary>
			public virtual IEnumerator Run()
			{
				// An automator that doesn't override Run finishes at once, so it goes straight
				// from Enter to Exit.
				yield break;
			}
		}
	}
}
