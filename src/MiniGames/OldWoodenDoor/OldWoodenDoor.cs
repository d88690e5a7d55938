/*
 * Runs a ring-rotation puzzle in which each ring carries one number per angular section. The
 * player drags a ring by its mask polygon, and on release the ring eases to the nearest section
 * boundary. When that tween ends, the ring's section offset is stored in _state.
 * CheckCompletedRows then sums, for every section, the number each ring shows there, compares the
 * sum with Rows.Checksum and highlights the matching sections. Once all sections match, the rings
 * spin down, the numbers fade, the door sprite fades in and a Lua function is called. Pointer
 * input only acts after StartMinigame sets _setupAllRings.
 */
using System.Collections.Generic;
using ObleNia;
using ObleNia.Scene.SceneItems;
using ObleNia.Audio;
using ObleNia.InputSystem;
using Game.Scene;
using UnityEngine;


namespace MiniGames.OldWoodenDoor {

[RequireComponent(typeof(Rows))]
public class OldWoodenDoor : GameLocation {
	/// <summary>
	/// Degrees per second used by RotateTweak to time a snap; a 40 degree snap lasts 40 / 45, about
	/// 0.89 s.
	/// </summary>
	[HideInInspector] public float              speedRotateTweak = 45.0f;
	/// <summary>
	/// Added to half the ring's width in Initialize to set the radius the numbers sit at; a
	/// negative value pulls them inward.
	/// </summary>
	[HideInInspector] public float              digitRadiusOffset = -23.0f;
	[HideInInspector] public float              doorOpenTime = 0.5f;
	[HideInInspector] public float              winRotationTime = 4.5f;
	[HideInInspector] public float              winRotationAngle = 1000.0f;
	[HideInInspector] public float              winRotationDelayPerRing = 0.1f;
	/// <summary>
	/// Distance from the ring center below which a drag releases the ring in _onUpdate; it is
	/// compared squared.
	/// </summary>
	[HideInInspector] public float              deadZoneRadius = 20.0f;
	[HideInInspector] public SceneItemSprite    door;
	/// <summary>
	/// rings[i] is the rotating sprite and masks[i] the item whose polygon Id is hit-tested;
	/// Initialize pairs them by index.
	/// </summary>
	[HideInInspector] public SceneItemSprite[]  rings = new SceneItemSprite[6];
	[HideInInspector] public SceneItemSprite[]  masks = new SceneItemSprite[6];
	[HideInInspector] public Digit[]            digits = new Digit[10];
					     public Color           activeRingColor;
					     public float           ringColorChangeTime;

	private PolygonsController							_polygonsController;
	/// <summary>
	/// Maps mask Id to ring sprite, because touch hit-testing returns mask Ids.
	/// </summary>
	private Dictionary<int, SceneItemSprite>	_rings;
	private static readonly Vector2	            Center = new Vector2(0.5f, 0.5f);
	private Rows									_rows;
	/// <summary>
	/// One Value per ring and section, stored section-major at section * NumRings + ringIndex, the
	/// same layout Rows uses.
	/// </summary>
	private Value[]									_values;
	/// <summary>
	/// Scratch list of _values indices for the section being checked; each entry is reset to -1
	/// after use.
	/// </summary>
	private int[]									_indices;
	private Vector2									_capturePosition;
	private Vector2									_captureCenter;
	private ISceneItem								_captureItem;
	private float									_captureOrigin;
	private float									_captureAngle;
	private bool									_captureRing;
	private Vector2									_lastPos;
	private bool									_isWin;
	/// <summary>
	/// Ring Id to the AnimationHandler group name of its running snap tween, so a new snap can
	/// cancel the old one.
	/// </summary>
	private Dictionary<int, string>					_tweak; 
	/// <summary>
	/// Per ring sprite Id, NumSections minus the ring's section offset, in the range
	/// 1..NumSections; CheckCompletedRows adds a section index to it and takes the result modulo
	/// NumSections.
	/// </summary>
	private Dictionary<int, int>					_state;
	private float									_sectionAngle;
	private float									_sectionHalf;
	private float									_rotationTimer;
	private bool									_setupAllRings;
	private ITrack									_trackRotate;
	private ITrack									_winRotation;

	public float CaptureAngle {
		get { return _captureAngle; }
		// Adds the drag angle to the angle the ring had when grabbed, then wraps the result into
		// 0..360; for example, an origin of 350 plus a 30 degree drag gives 20.
		private set {
			_captureAngle = _captureOrigin + value;
			while (_captureAngle > 360.0f)
				_captureAngle -= 360.0f;
			while (_captureAngle < 0.0f)
				_captureAngle += 360.0f;
		}
	}

	protected override void _onInit() {
		base._onInit();
		_polygonsController = GetComponent<PolygonsController>();
		InitPuzzle();
	}

	protected override void _resetState() {
		base._resetState();
		ResetPuzzle();
	}

	private void InitPuzzle() {
		_rows = GetComponent<Rows>();
		// Shuffle must run before Initialize, because Initialize reads numbers through the Rows
		// indexer, which serves shuffled values.
		_rows.Shuffle();

		_tweak = new Dictionary<int, string>();
		_state = new Dictionary<int, int>();

		Initialize();
		CheckCompletedRows();

		_setupAllRings = false;
		_trackRotate = GetSound( "ring_rotate" );
		_winRotation = GetSound( "rings_win_rotation" );
	}

	/// <summary>
	/// Re-randomizes each ring's offset the same way Initialize does, hides all numbers and stops
	/// the win sound; it does not re-run CheckCompletedRows.
	/// </summary>
	private void ResetPuzzle() {
		door.Active = false;
		_setupAllRings = false;

		_captureItem = null;
		_captureRing = false;
		_isWin = false;
		// last counts non-null rings, so only the first NumRings present rings are randomized, in
		// the same order Initialize uses.
		for (int i = 0, last = 0;i < rings.Length && last < _rows.NumRings;++i) {
			var ring = rings[i];
			if (ring == null) continue;

			var state = Random.Range(0, _rows.NumSections);
			// With 6 sections, state 2 turns the ring to 120 degrees and stores 6 - 2 = 4.
			var angle = state * _sectionAngle;
			_state[ring.Id] = _rows.NumSections - state;
			ring.SetAngleSelf(Center, angle % 360.0f);

			++last;
		}

		for (var i = 0; i < _values.Length; ++i)
			_values[i].ResetData();

		for (var i = 0; i < digits.Length; ++i)
			digits[i].gameObject.SetActive(false);

		if (_winRotation.IsPlaying)
			_winRotation.Stop();
	}

	/// <summary>
	/// Fades every number in over one second and activates each mask by Id before enabling input;
	/// ActivatePuzzle must already have given the Values their AnimationHandler.
	/// </summary>
	public void StartMinigame() {
		for (var i = 0; i < _values.Length; i++)
			_values[i].Show(1.0f);

		foreach (var m in _rings)
			SetItemActive(m.Key, true);

		_setupAllRings = true;
	}

	protected override void _onActivate() {
		base._onActivate();
		InputManager.Events.OnPointerDownEvent.AddListener(OnPointerDownHandler);
		InputManager.Events.OnPointerUpEvent.AddListener(OnPointerUpHandler);
		ActivatePuzzle();
	}

	/// <summary>
	/// Value.Show and Value.Hide register their tweens through this handler, so this call has to
	/// come before StartMinigame and the win sequence.
	/// </summary>
	private void ActivatePuzzle() {
		for (int i = 0; i < _values.Length; i++)
			_values[i].SetAnimationHandler(AnimationHandler);
	}

	protected override void _onDeactivate() {
		InputManager.Events.OnPointerDownEvent.RemoveListener(OnPointerDownHandler);
		InputManager.Events.OnPointerUpEvent.RemoveListener(OnPointerUpHandler);
		base._onDeactivate();
	}

	private void OnPointerDownHandler(Vector2 position) {
		if (!_setupAllRings) {
			return;
		}
		// The touched polygon Id is a mask Id; the matching _rings entry gives the ring to grab.
		var polygonItemId = _polygonsController.CalcTouchedItem(position);
		foreach (var m in _rings) {
			var key = m.Key;
			if (polygonItemId != key)
				continue;

			var ring = m.Value;

			// Cancelling the ring's group first stops an earlier color tween on the same ring from
			// running alongside the new one.
			if (AnimationHandler.IsGroupExists(ring))
				AnimationHandler.CancelGroup(ring);
			
			var newColorTween = LeanTween.value(
				ring.GameObject,
				(x) => ring.Color = x,
				ring.Color,
				activeRingColor,
				ringColorChangeTime);
			
			AnimationHandler.RegisterEx(newColorTween, ring);

			SoundPlay( "ring_grab" );

			// Capture state read by _onUpdate: the pointer and the ring center at grab time, the
			// ring angle as origin, and the drag angle reset to zero.
			_capturePosition = position;
			_captureCenter = ring.CenterPosition;
			_captureItem = ring;
			_captureOrigin = ring.Angle;
			_captureAngle = 0.0f;
			_captureRing = true;
			_lastPos = position;

			break;
		}
	}

	private void OnPointerUpHandler( Vector2 position ) {
		if (!_setupAllRings) {
			return;
		}
		if ( !_captureRing || _captureItem == null )
			return;

		var ring = (SceneItemSprite)_captureItem;
		if (AnimationHandler.IsGroupExists(ring))
			AnimationHandler.CancelGroup(ring);
		
		var releaseColorTween = LeanTween.value(
			ring.GameObject,
			(x) => ring.Color = x,
			ring.Color,
			Color.white,
			ringColorChangeTime);
		
		AnimationHandler.RegisterEx(releaseColorTween, ring);

		SoundPlay( "ring_fix" );

		// Snaps to the nearer section boundary. With 60 degree sections and an angle of 100,
		// angleTarget is 60 and the remainder 40 exceeds 30, so the ring goes to 120; at 80 it
		// would go back to 60.
		var angle		= _captureItem.Angle;
		var angleTarget	= Mathf.FloorToInt( angle / _sectionAngle ) * _sectionAngle;
		var to			= Mathf.Abs( angle - angleTarget ) > _sectionHalf ? angleTarget + _sectionAngle : angleTarget;

		PlayRotateTweak( _captureItem, angle, to );
		_captureItem	= null;
		_captureAngle	= 0.0f;
		_captureRing 	= false;
	}

	/// <summary>
	/// Turns the grabbed ring by the signed angle between the grab direction and the current
	/// pointer direction, both measured from the ring center.
	/// </summary>
	protected override void _onUpdate() {
		base._onUpdate();
		if ( !_captureRing )
			return;

		var oldAngle	= CaptureAngle;
		var ctr			= InputManager.Instance.PointerPosition;
		var prevPosDir	= ctr - _captureCenter;
		// Dragging too close to the center ends the grab through the normal release path, snap
		// included.
		if ( prevPosDir.sqrMagnitude < deadZoneRadius * deadZoneRadius ) {
			OnPointerUpHandler( ctr );
			return;
		}
		
		var origPosDir	= _capturePosition - _captureCenter;
		// The sign of the cross product's z component gives the turn direction, positive for
		// counter-clockwise, which turns Vector2.Angle's unsigned 0..180 into a signed angle.
		var sign		= Mathf.Sign( Vector3.Dot( Vector3.forward, Vector3.Cross( origPosDir, prevPosDir ) ) );
		CaptureAngle	= Vector2.Angle( origPosDir, prevPosDir ) * sign;

		_captureItem.SetAngleSelf( Center, CaptureAngle );

		var delta = CaptureAngle - oldAngle;
		// The rotate sound starts only when the angle changed and the pointer moved since the last
		// frame.
		if ( Mathf.Abs( delta ) <= Mathf.Epsilon )
			return;

		if ( ( _lastPos - ctr ).sqrMagnitude > 0.0f && !_trackRotate.IsPlaying )
			_trackRotate.Play();

		_lastPos = ctr;
	}

	/// <summary>
	/// Instantiates one Digit prefab per decimal character of value under parent and centers the
	/// row; the lookup by character minus '0' needs a non-negative value.
	/// </summary>
	private void AddDigits( Transform parent, int value ) {
		var		s		= value.ToString();
		var		count	= s.Length;
		var		inst	= new Transform[count];
		var		siz		= new Vector3[count];
		float	width	= 0.0f;

		for ( var i = 0; i < count; ++i ) {
			var		digit	= digits[s[i] - '0'];
			var		vec		= Vector3.zero;
			var		tr		= (GameObject)Instantiate( digit.gameObject );

			// vec.z holds the digit's advance width, while x and y hold the sprite's pixel size.
			vec.z	= digit.width;
			width	+= digit.width; 

			var spr		= tr.GetComponent<SpriteRenderer>();
			if ( spr.sprite != null ) {
				var rct		= spr.sprite.rect;
				vec.x	= rct.width;
				vec.y	= rct.height;
			}

			var trans		= tr.GetComponent<Transform>();
				trans.SetParent( parent, false );
			inst[i]			= trans;
			siz[i]			= vec;
		}

		// Each digit sits at the running offset, shifted left by half of how much its sprite is
		// wider than its advance. Two digits of width 10 get running offsets of -10 and 0 before
		// that shift.
		var offset = -width * 0.5f;

		for ( var i = 0; i < count; ++i ) {
			var t	= inst[i];
			var v	= siz[i];
			var x	= offset - ( v.x - v.z ) * 0.5f;
			var p	= new Vector3( x, -v.y * 0.5f, 0.0f );

			t.localPosition	= p;
			t.SetAsLastSibling();
			offset += v.z;
		}
	}

	/// <summary>
	/// Pairs masks with rings, builds one Value of digits per ring and section, gives each ring a
	/// random starting section, and hides everything until StartMinigame.
	/// </summary>
	private void Initialize() {
		door.Active			= false;
		var numRings		= Mathf.Min( rings.Length, masks.Length );
		_rings				= new Dictionary<int, SceneItemSprite>( numRings );

		for ( var i = 0; i < numRings; ++i ) {
			var	ring	= masks[i];
			var	data	= rings[i];

			if ( ring != null && data != null )
				_rings.Add( ring.Id, data );

			if (ring != null) ring.Active = false;
		}

		_sectionAngle	= 360.0f / _rows.NumSections;
		_sectionHalf	= _sectionAngle * 0.5f;
		_values			= new Value[_rows.NumRings * _rows.NumSections];
		_indices		= new int[_rows.NumRings];

		// The pixels per unit of the first ring's loaded sprite enlarge the number radius by 20
		// per unit above 1; the value falls back to 1 when rings[0] is null.
		var ppu = (rings[0] != null) ? rings[0].GetComponent<GartevikSprite>().GetLoadedSprite.sprite.pixelsPerUnit : 1.0f;
		for ( int iMask = 0, iRows = 0; iMask < rings.Length && iRows < _rows.NumRings; ++iMask ) {
			var	ring	= rings[iMask];
			if (ring == null) continue;
			var		rt		= ring.GetComponent<Transform>();
			var		size	= ring.Size * 0.5f;
			var		offset	= new Vector2( size.x + digitRadiusOffset + 20.0f * ( ppu - 1.0f ), 0.0f );

			for ( var j = 0; j < _rows.NumSections; ++j ) {
				var angle				= _sectionAngle * j;
				// Numbers sit on a circle of radius offset.x around size (half the ring's size) at
				// the section's angle, and each is rotated by angle - 90 degrees.
				var pos					= size + Vector2Rotate( offset, angle );
				var go					= new GameObject( "value" );
				var trans				= go.GetComponent<Transform>();
					trans.SetParent( rt, false );
					trans.localPosition	= pos;
					trans.localRotation	= Quaternion.AngleAxis( angle - 90.0f, Vector3.forward );
				AddDigits( trans, _rows[iRows, j] );
				// Value gathers its SpriteRenderers in Awake, so the digits are created before the
				// component is added.
				var value 				= go.AddComponent<Value>();
				_values[j * _rows.NumRings + iRows]	= value;
			}

			var state	= Random.Range( 0, _rows.NumSections );
			var stateAngle	= state * _sectionAngle;
			_state[ring.Id]	= _rows.NumSections - state;
			ring.SetAngleSelf( Center, stateAngle % 360.0f );

			++iRows;
		}
		
		for ( var i = 0; i < _values.Length; ++i )
			_values[i].ResetData();

		for ( var i = 0; i < digits.Length; ++i )
			digits[i].gameObject.SetActive( false );
	}

	/// <summary>
	/// For each section i, ring r shows the number at section (_state + i) mod NumSections. With 6
	/// sections and a _state of 4, section 3 reads index 1. Sections summing to Checksum are
	/// highlighted and the others unhighlighted; all sections matching starts the win, and any
	/// match plays row_done.
	/// </summary>
	private void CheckCompletedRows() {
		bool isAnyDone	= false;
		int numDone		= 0;
		for ( var i = 0; i < _rows.NumSections; ++i ) {
			var sum = 0;

			for ( int j = 0, ringIndex = 0; j < rings.Length && ringIndex < _rows.NumRings; ++j ) {
				var ring = rings[j];
				if (ring == null) continue;
				var k = ( _state[ring.Id] + i ) % _rows.NumSections;
				_indices[ringIndex]	= k * _rows.NumRings + ringIndex;
				var value	= _rows[ringIndex, k];
				sum			+= value;
				++ringIndex;
			}

			var isDone = sum == _rows.Checksum;

			for ( var j = 0; j < _rows.NumRings; ++j ) {
				_values[_indices[j]].Highlight	= isDone;
				_indices[j]						= -1;
			}

			if ( !isDone )
				continue;

			isAnyDone = true;
			numDone++;
		}

		if ( numDone == _rows.NumSections )
			StartWinRotation();
		else if ( isAnyDone )
			SoundPlay( "row_done" );
	}

	/// <summary>
	/// Cancels any snap tween still running for this ring before starting a new one, so _tweak
	/// holds at most one entry per ring.
	/// </summary>
	private void PlayRotateTweak( ISceneItem item, float from, float to ) {
		string prevTweakName;
		if (_tweak.TryGetValue(item.Id, out prevTweakName)) {
			if (!string.IsNullOrEmpty(prevTweakName) && AnimationHandler.IsGroupExists(prevTweakName))
				AnimationHandler.CancelGroup(prevTweakName);
			_tweak.Remove( item.Id );
		}
		_tweak.Add( item.Id, RotateTweak( item, from, to ) );
	}

	private string RotateTweak( ISceneItem item, float from, float to ) {
		ISceneItem		rotator = item;
		var	duration	= Mathf.Abs( from - to ) / speedRotateTweak;
		var tween = LeanTween.value( item.GameObject, a => {
			rotator.SetAngleSelf( Center, a );

			if (!_trackRotate.IsPlaying)
				_trackRotate.Play();
		}, from, to, duration); 

		var groupName = "Rotate" + item.Id;

		AnimationHandler.RegisterEx(tween, groupName,
			(group, f) => {
				rotator.SetAngleSelf(Center, to);

				to = rotator.Angle % 360.0f;
				if (to < 0.0f)
					to += 360.0f;
				_state[item.Id] = _rows.NumSections - Mathf.FloorToInt(to / _sectionAngle + 0.5f) % _rows.NumSections;
				_tweak.Remove(item.Id);
				if (_trackRotate.IsPlaying)
					_trackRotate.Stop();
				SoundPlay("ring_fix");
				CheckCompletedRows();
			});

		return groupName;
	}

	/// <summary>
	/// Runs once per win, since _isWin blocks repeats from _solve as well. It disables the masks,
	/// cancels every pending snap, drops the grab, highlights all numbers and fades them out over
	/// winRotationTime, then starts the spin.
	/// </summary>
	private void StartWinRotation() {
		if ( _isWin )
			return;

		_isWin = true;

		for(int i=0; i < masks.Length; i++) {
			var mask = masks[i];
			if (mask != null) mask.Disabled = true;
		}

		// Enumerates a copy, which keeps the loop valid even if cancelling a group alters _tweak.
		foreach ( var m in new List<KeyValuePair<int, string>>( _tweak ) ) {
			if (!string.IsNullOrEmpty(m.Value) && AnimationHandler.IsGroupExists(m.Value))
				AnimationHandler.CancelGroup(m.Value);
		}

		_tweak.Clear();

		_captureRing = false;
		_captureItem = null;

		_winRotation.Play();

		for ( var i = 0; i < _values.Length; ++i ) {
			_values[i].Highlight = true;
		}

		for ( var i = 0; i < _values.Length; ++i ) {
			_values[i].Hide( winRotationTime );
		}

		WinRotation();
	}
	
	protected void WinPuzzle() {
		LuaHelper.CallFunction("extern_OnPuzzleSolved");
	}
	
	protected override void _solve() {
		StartWinRotation();
	}

	/// <summary>
	/// A timer tween drives _rotationTimer from 0 to winRotationTime, while an endless tween acts
	/// only as a per-frame tick that recomputes each ring's angle from that timer and the angles
	/// captured at the start. WinFadeDoor later pushes the timer on to winRotationTime +
	/// doorOpenTime.
	/// </summary>
	private void WinRotation() {
		var data = new Dictionary<SceneItemSprite, float>( _rings.Count );
		foreach ( var m in _rings )
			data.Add( m.Value, m.Value.Angle );

		var time = winRotationTime + doorOpenTime;
		_rotationTimer = 0.0f;

		var winTweak = LeanTween.value( gameObject, t => _rotationTimer = t, 0.0f, winRotationTime, winRotationTime );
		// The callback returns early when its flag is true; otherwise it pins the timer at
		// winRotationTime and starts the door fade.
		AnimationHandler.RegisterEx(winTweak, "WinRotation", (group, f) => {
			if (f)
				return;

			_rotationTimer = winRotationTime;
			WinFadeDoor();
		});

		var runRotationTween = LeanTween.value( gameObject, x => {
			var i = 0;
			foreach ( var m in data ) {
				// Progress p = clamp01((timer - delay * (i - 1)) / time) turns the ring back by
				// winRotationAngle * (1 - sin((1 - p) * 90°)). With the defaults at timer 4.5,
				// ring 1 has p 0.9 and sin 9° ≈ 0.156, so it has turned about 844 degrees; ring 0
				// runs 0.1 s ahead.
				var angle = m.Value - winRotationAngle * ( 1.0f - Mathf.Sin( Mathf.Deg2Rad * ( 1.0f - Mathf.Clamp01( ( _rotationTimer - winRotationDelayPerRing * ( i - 1 ) ) / time ) ) * 90.0f) );
				m.Key.SetAngleSelf( Center, angle % 360.0f );
				++i;
			}
		}, 0.0f, 359.0f, 1.0f );
		
		runRotationTween.setLoopCount(-1);
		AnimationHandler.RegisterEx(runRotationTween, "WinRotationLoop");
	}

	/// <summary>
	/// Fades the door sprite in over doorOpenTime while advancing the spin timer to its end. On
	/// completion it stops the endless spin tween and reports the solve to Lua through WinPuzzle.
	/// </summary>
	private void WinFadeDoor() {
		SoundPlay( "door_open" );
		door.Alpha	= 0.0f;
		door.Active	= true;

		var doorTween = LeanTween.value( gameObject, alpha => { door.Alpha = Mathf.Clamp01( alpha ); _rotationTimer = winRotationTime + doorOpenTime * Mathf.Clamp01( alpha ); }, 0.0f, 1.0f, doorOpenTime );
		AnimationHandler.RegisterEx(doorTween, "WinRotation", (group, f) => {
			if (AnimationHandler.IsGroupExists("WinRotationLoop"))
				AnimationHandler.CancelGroup("WinRotationLoop");
			WinPuzzle();
		});
	}

	/// <summary>
	/// Rotates v counter-clockwise by deg degrees with the standard 2D rotation matrix.
	/// </summary>
	private static Vector2 Vector2Rotate( Vector2 v, float deg ) {
		var sin = Mathf.Sin( deg * Mathf.Deg2Rad );
		var cos = Mathf.Cos( deg * Mathf.Deg2Rad );

		var tx = v.x;
		var ty = v.y;
		v.x = cos * tx - sin * ty;
		v.y = sin * tx + cos * ty;
		return v;
	}
}

}
