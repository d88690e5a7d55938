using UnityEngine;
using System;
using System.Collections.Generic;

using ObleNia;

/// <summary>
/// Отложенные события
/// </summary>
public sealed class EventScheduler : MonoBehaviour
{
	public static EventScheduler Instance
    {
        get;
        private set;
    }



	/// <summary>
	/// The name and time of the earliest active event, kept so Update only has to compare against
	/// one time per frame.
	/// </summary>
	private string 			_nearestEventName;
	private DateTime		_nearestEventDt;
	/// <summary>
	/// False when no active event remains; Update then skips all work, periodic ticks included.
	/// </summary>
	private bool 			_flagWork;

	private readonly Dictionary<string , EventInternal> _events = 
		new Dictionary<string , EventInternal> ( 32 );
	private struct EventData
	{
		public DateTime dateTime;
		public int seconds;
		public bool repeat;
		public bool active;
	}
	#region Public API
	//	Внутренний тип события
	/// <summary>
	/// Event.
	/// </summary>
	public abstract class Event
	{
        /// <summary>
        /// Name.
        /// </summary>
		public string Name{ get ; protected set; }

		protected event Action<TimeSpan> TimePeriodListeners;

		protected readonly List<string> fHandlers = new List<string>();

		/// <summary>
		/// Runs in parallel with fHandlers: index i holds how many finish calls the handler at
		/// index i has not yet acknowledged.
		/// </summary>
		protected readonly List<int> callCounts = new List<int>();

        /// <summary>
        /// Adds the on finish listener.
        /// </summary>
        /// <param name="handlerName">Handler name.</param>
		public void AddOnFinishListener( string handlerName )
		{
			if (fHandlers.Contains (handlerName)) 
			{
				Debug.LogError ( TextUtils.FArgs ( "EventScheduler: Event already contains the handler with name '{0}'" , handlerName ) );
				return;
			}

			fHandlers.Add (handlerName);
			callCounts.Add ( 0 );

			DataAccess.Instance.EventSchedulerAddHandler ( Name , handlerName );
		}

        /// <summary>
        /// Removes the on finish listener.
        /// </summary>
        /// <param name="handlerName">Handler name.</param>
		public void RemoveOnFinishListener( string handlerName )
		{
			int idx = fHandlers.IndexOf (handlerName);
			// The handler name is not checked first; a name that is not present gives index -1
			// here.
			fHandlers.RemoveAt (idx);
			callCounts.RemoveAt (idx);

			DataAccess.Instance.EventSchedulerRemoveHandler ( handlerName );
		}

        /// <summary>
        /// Adds the on time period listener.
        /// </summary>
        /// <param name="handler">Handler.</param>
		public void AddOnTimePeriodListener( Action<TimeSpan> handler )
		{
			TimePeriodListeners += handler;
		}

        /// <summary>
        /// Removes the time period listener.
        /// </summary>
        /// <param name="handler">Handler.</param>
		public void RemoveTimePeriodListener( Action<TimeSpan> handler )
		{
			TimePeriodListeners -= handler;
		}

        /// <summary>
        /// Gets the remains.
        /// </summary>
        /// <returns>The remains.</returns>
		public abstract TimeSpan GetTimeRemains();

        /// <summary>
        /// Starts the periodic event.
        /// ВАЖНО: Точность гарантируется до миллисекунд
        /// </summary>
        /// <param name="ms">Ms.</param>
		public abstract void StartPeriodicEvent( int ms );

        /// <summary>
        /// Stops the periodic event.
        /// </summary>
		public abstract void StopPeriodicEvent();

        /// <summary>
        /// Determines whether this instance is periodic.
        /// </summary>
        /// <returns><c>true</c> if this instance is periodic; otherwise, <c>false</c>.</returns>
		public abstract bool IsPeriodicEvent();

        /// <summary>
        /// Determines whether this instance is active.
        /// </summary>
        /// <returns><c>true</c> if this instance is active; otherwise, <c>false</c>.</returns>
		public abstract bool IsActive();

        /// <summary>
        /// Gets the and reset handler calls count.
        /// </summary>
        /// <returns>The and reset handler calls count.</returns>
        /// <param name="handlerName">Handler name.</param>
        public int GetAndResetHandlerCallsCount(string handlerName)
        {
            int index = fHandlers.IndexOf(handlerName);
            if(index < 0)
            {
                Debug.LogError(TextUtils.FArgs("EventScheduler: OnFinish handler with name '{0}' is not exists!", 
                    handlerName));
                return 0;
            }

            int result = callCounts[index];
            callCounts[index] = 0;

            DataAccess.Instance.EventSchedulerUpdateHandler(fHandlers[index], 0);
            
            return result;
        }

		protected void InvokeTimePeriodListeners( TimeSpan t )
		{
			// Nothing is raised while no periodic listener is attached.
			if (TimePeriodListeners != null)
				TimePeriodListeners ( t );
		}
	}//	Event

	private class EventInternal : Event
	{
		public EventData eventData;

		//	время периодического события в милисекундах
		private int _sInterval = 0;

		//	время следующего периодического события
		private DateTime _nTime;

		public void SetName( string eName )
		{
			Name = eName;
		}

		public override bool IsPeriodicEvent ()
		{
			return _sInterval > 0;
		}

		public override bool IsActive ()
		{
			return eventData.active;
		}

		public override TimeSpan GetTimeRemains()
		{
			return eventData.dateTime.Subtract( DateTime.UtcNow );
		}

		public override void StartPeriodicEvent( int ms )
		{
			_sInterval = ms;
			_nTime = DateTime.UtcNow;

			//	проматываем периодичность до ближайшего уже произошедшего тика
			_nTime = _nTime.AddMilliseconds ( (long)eventData.dateTime.Subtract ( DateTime.UtcNow ).TotalMilliseconds % ms );
		}

		public override void StopPeriodicEvent()
		{
			_sInterval = 0;
		}

		public void Update()
		{
			//	периодичность должна быть задана, и событие должно быть активным
			if (_sInterval <= 0 || !eventData.active)
				return;

			DateTime crntDt = DateTime.UtcNow;

			if (crntDt < _nTime)
				return;

			InvokeTimePeriodListeners ( eventData.dateTime.Subtract ( crntDt ) );
			// The next tick time is advanced by one period from the previous tick time, not from
			// now, so a late frame fires one tick per Update until it catches up.
			_nTime = _nTime.AddMilliseconds ( _sInterval );
		}

		public void AddFinishHandler( string hName , int count )
		{			
			fHandlers.Add ( hName );
			callCounts.Add ( count );
		}

		public void InvokeFinishHandlers( int skippedCallsCount )
		{
			for( int i = fHandlers.Count - 1;
				i >= 0;
				--i )
			{
				int currentValue = callCounts[i];

				// Each handler is passed its pending count plus this trigger and any skipped
				// repeats; a true return clears the count, false keeps it (plus one) for the next
				// call.
				currentValue += skippedCallsCount;

				bool hr = HandlersHolder.Instance.CallAction ( 
								fHandlers[i] , 
								currentValue + 1 );

				if (hr)
					currentValue = 0;
				else
					currentValue++;

				callCounts[i] = currentValue;

                // The new count is saved at once so unacknowledged calls survive a restart.
                DataAccess.Instance.EventSchedulerUpdateHandler(fHandlers[i], currentValue);
			}
		}

		public void ResetCallCounters()
		{
			for (int i = callCounts.Count - 1; i >= 0; --i)
				callCounts [i] = 0;
		}

		public void ResetPeriodicalTimer()
		{
			_nTime = DateTime.UtcNow.AddMilliseconds (_sInterval);
		}

	}//	EventInternal
	#endregion

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		if (DarkConsole.Instance != null)
			DarkConsole.Instance.RegisterCommands(this);
	}

    /// <summary>
    /// Загружает запланированные событиях из БД
    /// </summary>
    public void LoadSavedData()
    {
        _events.Clear();

        Dictionary<string, List<object>> evts = DataAccess.Instance.EventSchedulerGetEvents();

        for (int i = evts["name"].Count - 1;
            i >= 0;
            --i)
        {
            EventInternal eInt = new EventInternal();

            string eName = (string)evts["name"][i];

            eInt.SetName(eName);
            // The stored value is a Ticks count as written by StartEvent; the DateTime is built
            // with an unspecified kind but compared with UtcNow.
            eInt.eventData.dateTime = new DateTime((long)evts["time_long"][i]);
            eInt.eventData.seconds = (int)evts["seconds"][i];
            eInt.eventData.repeat = Convert.ToBoolean(evts["repeat"][i]);
            eInt.eventData.active = Convert.ToBoolean(evts["active"][i]);

            //	получаем колбеки
            Dictionary<string, List<object>> hdlrs = 
                DataAccess.Instance.EventSchedulerGetHandlers(eName);

            for (int j = hdlrs["name"].Count - 1;
                j >= 0;
                --j)
            {
                eInt.AddFinishHandler((string)hdlrs["name"][j],
                    (int)hdlrs["calls"][j]);
            }

            _events.Add(eName, eInt);
        }

        SetNearestEvent ();
        //	гарантированно запускаем обновление (если, например, проматывали время назад по debug-команде)
        Update ();
    }

    /// <summary>
    /// Gets the event.
    /// </summary>
    /// <returns>The event.</returns>
    /// <param name="eventName">Event name.</param>
	public Event GetEvent( string eventName )
	{
		EventInternal eInt;

		return _events.TryGetValue ( eventName , out eInt ) ? ( Event )eInt : null;
	}

    /// <summary>
    /// Gets the or add event.
    /// </summary>
    /// <returns>The or add event.</returns>
    /// <param name="eventName">Event name.</param>
    /// <param name="onFinishHandlerName">On finish handler name.</param>
    /// <param name="seconds">Time.</param>
    /// <param name="repeat">If set to <c>true</c> repeat.</param>
	public Event GetOrAddEvent( string eventName ,
		string onFinishHandlerName ,
		int seconds = 0 ,
		bool repeat = false )
	{
		EventInternal eInt;

		if (_events.TryGetValue (eventName, out eInt))
			return eInt;

		Event evt = AddEvent ( eventName , seconds , repeat );

		// A newly created event always gets this handler; an existing one is returned as it is,
		// without adding it.
		evt.AddOnFinishListener ( onFinishHandlerName );

		return evt;
	}

    /// <summary>
    /// Adds the event.
    /// </summary>
    /// <returns>The event.</returns>
    /// <param name="eventName">Event name.</param>
    /// <param name="seconds">Time.</param>
    /// <param name="repeat">If set to <c>true</c> repeat.</param>
	public Event AddEvent( string eventName ,
		int seconds = 0 ,
		bool repeat = false )
	{
		if (_events.ContainsKey (eventName)) 
		{
			Debug.LogError ( TextUtils.FArgs ( "EventScheduler: Event with name '{0}' already exists!" , eventName ) );
			return null;
		}

		EventInternal eInt = new EventInternal ();

		eInt.SetName ( eventName );
		eInt.eventData.seconds = seconds;
		eInt.eventData.repeat = repeat;
		// An event with no duration is saved as inactive and waits until StartEvent gives it a
		// time.
		eInt.eventData.active = seconds > 0;

		_events.Add ( eventName , eInt );

        DataAccess.Instance.EventSchedulerAddEvent(eventName, seconds, repeat, eInt.eventData.active);

		if( seconds > 0 )
			StartEvent ( eventName , seconds );

		return eInt;
	}

    /// <summary>
    /// Starts the event.
    /// </summary>
    /// <param name="eventName">Event name.</param>
    /// <param name="seconds">Seconds.</param>
	public void StartEvent( string eventName , int seconds = 0 )
	{
		EventInternal eInt;

		if ( !_events.TryGetValue ( eventName , out eInt ) )
		{
			Debug.LogError ( TextUtils.FArgs ( "EventScheduler: There is no event with name '{0}'" , eventName ) );
			return;
		}

		if (seconds > 0)
			eInt.eventData.seconds = seconds;
		else if (eInt.eventData.seconds <= 0) 
		{
			Debug.LogError ( "EventScheduler: Time (seconds) must be setted!" );
			return;
		}

		eInt.eventData.dateTime = DateTime.UtcNow.AddSeconds ( eInt.eventData.seconds );
		eInt.eventData.active = true;

        DataAccess.Instance.EventSchedulerStartEvent(eventName, eInt.eventData.dateTime.Ticks, eInt.eventData.seconds);

		// A new event becomes the nearest only when it comes earlier; a restart of the current
		// nearest event rescans all events.
		if (!_flagWork) 
		{
			_flagWork = true;
			_nearestEventDt = eInt.eventData.dateTime;
			_nearestEventName = eventName;
		}
		else
		{
			if( eventName == _nearestEventName )
				SetNearestEvent ();
			else if( eInt.eventData.dateTime < _nearestEventDt )
			{
				_nearestEventDt = eInt.eventData.dateTime;
				_nearestEventName = eventName;
			}			
		}

		// A restart drops any finish calls still pending from the previous run.
		eInt.ResetCallCounters ();

		eInt.ResetPeriodicalTimer ();
	}

    /// <summary>
    /// Stops the event.
    /// </summary>
    /// <param name="eventName">Event name.</param>
	public void StopEvent( string eventName )
	{
		EventInternal eInt;

		if ( !_events.TryGetValue ( eventName , out eInt ) )
		{
			Debug.LogError ( TextUtils.FArgs ( "EventScheduler: There is no event with name '{0}'" , eventName ) );
			return;
		}

		if( !eInt.eventData.active )
			return;

        DataAccess.Instance.EventSchedulerDeactivateEvent(eventName);

		eInt.eventData.active = false;

		// Only a change to the tracked nearest event needs the rescan; others do not affect it.
		if (_nearestEventName == eventName)
			SetNearestEvent ();
	}

    /// <summary>
    /// Deletes the event.
    /// </summary>
    /// <param name="eventName">Event name.</param>
	public void DeleteEvent( string eventName )
	{
		if( !_events.ContainsKey ( eventName ) )
		{
			Debug.LogError ( TextUtils.FArgs ( "EventScheduler: Attempt to delete not existing event '{0}'" , eventName ) );
			return;
		}

        DataAccess.Instance.EventSchedulerDeleteEvent(eventName);

		_events.Remove ( eventName );

		if (eventName == _nearestEventName)
			SetNearestEvent ();
	}

    /// <summary>
    /// Gets the events list.
    /// </summary>
    /// <returns>The events list.</returns>
	public IList<Event> GetEventsList()
	{
		return _events.Values.ToList<Event , EventInternal>();
	}

	private void Update()
	{
		if (!_flagWork)
			return;

		foreach (KeyValuePair<string , EventInternal> kvp in _events)
			kvp.Value.Update ();

		//	цикл нужен на случай, если в game logic value = 0, а вызов Update задержался относительно nearestEventDt
		//	while может повиснуть если дата не сбрасывается, но тогла и вечно записывающиеся колбеки - лучшие кандидаты
		while (DateTime.UtcNow >= _nearestEventDt) 
		{
			EventData evntData = _events[_nearestEventName].eventData;

			TimeSpan skpdTime = evntData.dateTime.Subtract ( DateTime.UtcNow ).Negate ();
			//	здесь может храниться гигантские числа, но это не столь страшно, т.к. преобразуются они в приемлемые 
			//	значения
			int skippedCallsCount = 0;

			if ( evntData.repeat ) 
			{
				// Repeats missed since the due time are folded into one handler call: 25 s late
				// with a 10 s period gives 2 skipped, and the next time moves 30 s on, 5 s ahead
				// of now.
				skippedCallsCount = (int)skpdTime.TotalSeconds / evntData.seconds;

				evntData.dateTime = evntData.dateTime.AddSeconds ( evntData.seconds * ( skippedCallsCount + 1 ) );
				_events[_nearestEventName].eventData = evntData;

                DataAccess.Instance.EventSchedulerStartEvent(_nearestEventName, evntData.dateTime.Ticks, evntData.seconds);
			}

			//	так как здесь вызываются колбеки - будь осторожен с событиями при их изменении
			string bufName = _nearestEventName;
			_events[_nearestEventName].InvokeFinishHandlers ( skippedCallsCount );

			//	проверяем что nearestEvent не изменилось
			if( bufName == _nearestEventName )
			{
				if (!evntData.repeat && _events[_nearestEventName].eventData.dateTime == evntData.dateTime) 
				{
                    DataAccess.Instance.EventSchedulerDeactivateEvent(_nearestEventName);

					evntData.active = false;
					// EventData is a struct, so the change has to be written back into the event
					// for it to take effect.
					_events[_nearestEventName].eventData = evntData;
				}

				//	и продолжаем выполнять задачи
				SetNearestEvent ();
			}

			//	завершаем цикл явно
			if (!_flagWork)
				break;
		}
	}

	private void SetNearestEvent()
	{
		//  ----------------------------------------------
		//	пока предположим, что событий не осталось
		_flagWork = false;
		_nearestEventName = string.Empty;
		//  ----------------------------------------------

		//	ищем ближайшее событие
		_nearestEventDt = DateTime.MaxValue;

		foreach (KeyValuePair<string , EventInternal> kvp in _events) 
		{
			//	если event не работает (завершен / не активен) - пропускаем его
			if (!kvp.Value.eventData.active)
				continue;

			if( kvp.Value.eventData.dateTime < _nearestEventDt )
			{
				_nearestEventDt = kvp.Value.eventData.dateTime;
				_nearestEventName = kvp.Key;
				_flagWork = true;
			}
		}
	}

	[DCHandler("tf", "Add specified time in seconds to all events in the EventScheduler")]
	private void TimeForward( int time )
	{
		// TicksPerSecond is a long, so the product does not overflow an int for time past about
		// 214 s.
		TimeSpan t = new TimeSpan( time * TimeSpan.TicksPerSecond );

		foreach (KeyValuePair<string, EventInternal> kvp in _events) 
		{
            if (!kvp.Value.IsActive())
                continue;

            // Moving due times earlier has the same effect as the clock moving forward; the new
            // times are not written to the database.
            kvp.Value.eventData.dateTime = kvp.Value.eventData.dateTime.Subtract(t);
            if (kvp.Key == _nearestEventName)
                _nearestEventDt = _nearestEventDt.Subtract(t);
        }
	}
}
