using System;

using UnityEngine;
using System.Threading;
using System.Collections.Generic;

namespace Telvatra
{
	namespace Threading
	{
		[Obsolete("Use TelvatraManager.Instance.QueueActionOnMainThread() instead.")]
		public class MainThreadQueue : MonoBehaviour
		{
			private int queueNum;
			/// <summary>
			/// The queue mutex, must be locked when moving/adding to actions collection. 
			/// </summary>
			private Mutex mutex = new Mutex();
			/// <summary>
			/// Double buffer. Producers add to actions[queueNum] while Update drains the other
			/// queue, so the queue being run is never written to.
			/// </summary>
			private Queue<Action>[] actions = new Queue<Action>[2];
			
			private MainThreadQueue()
				{
				
				}
			
			public static MainThreadQueue Create()
			{
				GameObject go;
				go = new GameObject ("MainThreadQueue");
				
				MainThreadQueue mainThreadQueue = go.AddComponent<MainThreadQueue>();
				// Both queues exist only when built through Create.
				mainThreadQueue.actions[0]= new Queue<Action>();
				mainThreadQueue.actions[1]= new Queue<Action>();
				
				
				// Keeps the queue alive across scene loads.
				DontDestroyOnLoad (go);
				
				return mainThreadQueue;
			}
			
			public void QueueAction(Action action)
			{
				this.mutex.WaitOne ();
				this.actions[this.queueNum].Enqueue (action);
				this.mutex.ReleaseMutex ();
			}
			
			/// <summary>
			/// Update this instance. Actions are invoked in the same order they are queued.  Exceptions are caught and logged but the invoke loop continues, so no exceptions are raised on this thread. 
			/// </summary>
			void Update()
			{
				//Wait for log queue mutex.  There is a mutex on the actions queues so we don't have to wait for those. 
				this.mutex.WaitOne ();
				int copyQueueNum = this.queueNum;
				// Toggles between 0 and 1. Actions queued while this batch runs go to the other
				// queue and run next frame.
				this.queueNum ^= 1;
				this.mutex.ReleaseMutex ();
				
				//The actions queue synchronizes change-over to the other value inside QueueAction(). 
				//Flush the log queue so we may process it. 
				foreach (Action action in this.actions[copyQueueNum])
				{
					try
					{
						action ();
					}
					catch (Exception e)
					{
						Debug.LogException (e);
					}
				}
				
				// Emptied only after the loop, so the queue is empty before it becomes the
				// producers' queue again.
				this.actions[copyQueueNum].Clear ();
			}
		}
	}
}
