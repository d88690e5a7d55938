/*
 * A sliding-block lock puzzle that builds draggable figures from a character map, moves them with
 * the pointer under cell-based collision, and opens the lock when a target region is clear.
 * InitBricks parses objectsMap into LockObject instances and mapRoute into _routeMap. OnDragBegin
 * selects a figure, after which _onUpdate calls MoveBlocks every frame, and MoveBlocks uses
 * MapObjCorrection to clamp the pointer delta against Block cells and the other figures. On
 * release SkipSelection snaps the figure to the grid and runs CheckWinState, which calls HideLock
 * to fade the puzzle sprites and notify Lua once the region is free.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Game.Scene;
using ObleNia;
using ObleNia.InputSystem;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using ObleNia.Types;
using UnityEngine;
using Game;


namespace MiniGames
{
	public class BriefcaseLock : GameLocation
	{
		private enum PuzzleState
		{
			InProgress,
			Completed,
		}

		/// <summary>
		/// Row-major grid whose cell (x, y) is stored at index x + y * Width, with y = 0 as the
		/// bottom row; for a width of 4, cell (1, 2) lands at index 9.
		/// </summary>
		private class MapData
		{
			private readonly MapStates[] _mapValues;

			public MapData(int width
				, int height
				, MapStates initState = MapStates.Block)
			{
				Width = width;
				Height = height;

				_mapValues = new MapStates[width * height];
				for (int i = 0; i < _mapValues.Length; ++i)
				{
					_mapValues[i] = initState;
				}
			}

			public void Write(int x, int y, MapStates val)
			{
				var index = x + y * Width;
				// Only the upper end of the index is checked, so an x past Width wraps onto the
				// next row instead of being rejected.
				if (index < _mapValues.Length)
				{
					_mapValues[index] = val;
				}
				else
				{
					Debug.LogErrorFormat("Can't write to map by position {0} x {1}", x, y);
				}
			}

			public MapStates Read(int x, int y)
			{
				var index = x + y * Width;
				if (index < _mapValues.Length)
				{
					return _mapValues[x + y * Width];
				}

				Debug.LogErrorFormat("Can't read from map by position {0} x {1}", x, y);
				return MapStates.Block;
			}

			public MapStates Read(Point pos)
			{
				return Read(pos.x, pos.y);
			}

			public MapStates this[int index]
			{
				get { return _mapValues[index]; }
				set { _mapValues[index] = value; }
			}

			public int Width
			{
				get;
				private set;
			}

			public int Height
			{
				get;
				private set;
			}


			/// <summary>
			/// Rows are emitted from Height - 1 down to 0 so the text shows the top row first,
			/// matching how mapRoute is written; values with no case print as '#'.
			/// </summary>
			public override string ToString()
			{
				var sb = new StringBuilder();

				Func<int, int, char> convertFunc = delegate(int x, int y)
				{
					var val = Read(x, y);

					switch (val)
					{
						default:
							return '#';
						case MapStates.Cross:
							return '+';
						case MapStates.Horiz:
							return '-';
						case MapStates.Vert:
							return '|';
					}
				};

				for (int j = Height - 1; j >= 0; --j)
				{
					for (int i = 0; i < Width; ++i)
					{
						sb.Append(convertFunc(i, j));
					}
					sb.AppendLine();
				}
				return sb.ToString();
			}
		}

		private class LockObject
		{
			public char Id { get; set; }
			public ISceneItem Item { get; set; }
			public Vector2 Size { get; set; }
			/// <summary>
			/// List of x,y positions for map cells when object is exists
			/// </summary>
			public List<Point> BodyCoords { get; set; }
			public Point MapPosition { get; set; }
			public Point MapSize { get; set; }

			public override string ToString()
			{
				return string.Format("Figure {0}", Char.ToUpper(Id));
			}

			/// <summary>
			/// The anchor is the first Id character found scanning from the top text row, converted
			/// to y-up coordinates by invertY, and every matching character becomes an offset from
			/// it. For rows {"aa", "a."} the anchor is (0, 1) and the offsets are (0,0), (1,0),
			/// (0,-1). Returns false when the map is null or Id is absent.
			/// </summary>
			public bool FindObjectPartsOnMap(string[] map)
			{
				if (map == null)
				{
					return false;
				}

				Func<int, int> invertY = delegate(int y) { return map.Length - y - 1; };
				var emptyPoint = new Point(int.MinValue
					, int.MinValue);

				Func<Point> findFunc = delegate()
				{
					for (int i = 0; i < map.Length; ++i)
					{
						var index = map[i].IndexOf(Id);
						if (index != -1)
						{
							return new Point(index
								, invertY(i));
						}
					}
					return emptyPoint;
				};

				MapPosition = findFunc();
				if (MapPosition == emptyPoint)
				{
					Debug.LogErrorFormat("Can't find object '{0}' in map"
						, Id);
					return false;
				}

				BodyCoords = new List<Point>();

				for (int i = 0; i < map.Length; ++i)
				{
					var row = map[i];

					for (int c = 0; c < row.Length; ++c)
					{
						if (row[c] == Id)
						{
							BodyCoords.Add(
								new Point(c - MapPosition.x
										, invertY(i) - MapPosition.y));
						}
					}
				}

				return BodyCoords.Count > 0;
			}

			/// <summary>
			/// Compacting object body coordinates
			/// </summary>
			public void CalculateObjectSize()
			{
				if (BodyCoords == null)
				{
					return;
				}

				var minPos = new Point();
				foreach (var item in BodyCoords)
				{
					minPos.x = Mathf.Min(minPos.x
						, item.x);
					minPos.y = Mathf.Min(minPos.y
						, item.y);
				}

				if (minPos.x != 0
					|| minPos.y != 0)
				{
					// shift start position
					MapPosition += minPos;

					// shift body coordinates
					for (int i = 0; i < BodyCoords.Count; ++i)
					{
						BodyCoords[i] -= minPos;
					}
				}

				// find a size of our figure
				var xMax = 0;
				var yMax = 0;

				foreach (var item in BodyCoords)
				{
					xMax = Mathf.Max(xMax
						, Mathf.Abs(item.x) + 1);
					yMax = Mathf.Max(yMax
						, Mathf.Abs(item.y) + 1);
				}

				MapSize = new Point(xMax, yMax);
			}

			/// <summary>
			/// Setup scene coordinates and scene size by map position and cell sizes
			/// </summary>
			public void SetupSceneCoordinates(Vector2 mapSceneCoordinates
				, Vector2 cellSize)
			{
				// With mapScene (100, 50), cell (64, 64) and MapPosition (2, 1) the item is placed
				// at (228, 114).
				Item.Position = new Vector2(mapSceneCoordinates.x + MapPosition.x * cellSize.x
					, mapSceneCoordinates.y + MapPosition.y * cellSize.y);
				Size = new Vector2(MapSize.x * cellSize.x
					, MapSize.y * cellSize.y);
			}

			/// <summary>
			/// Marks each body cell as Block on the given map so that collision checks and the win
			/// test treat the cell as occupied.
			/// </summary>
			public void PlaceToMap(MapData map)
			{
				foreach (var item in BodyCoords)
				{
					map.Write(item.x + MapPosition.x
						, item.y + MapPosition.y
						, MapStates.Block);
				}
			}
		}

		/// <summary>
		/// During play only Block is treated as occupied; CreateMapForCalculations turns Vert,
		/// Horiz and Cross all into Cross.
		/// </summary>
		private enum MapStates
		{
			Block = 0
			, Vert = 1
			, Horiz = 2
			, Cross = 4
		};

		/// <summary>
		/// MoveReset stands for "no previous move". MapObjCorrection never produces it, so it
		/// differs from any computed state.
		/// </summary>
		private enum MoveStates
		{
			MoveUp
			, MoveDown
			, MoveLeft
			, MoveRight
			, MoveNone
			, MoveReset
		};

		#region Public props

		public Vector2 mapPosition;
		public Vector2 blockSize;

		/// <summary>
		/// Text grid in which each character listed in figures marks the cells of that figure; the
		/// top text row is the top of the board.
		/// </summary>
		[TextArea]
		public string objectsMap;

		/// <summary>
		/// Route grid written with '#', '+', '|' and '-'; the last text row becomes map row 0.
		/// </summary>
		[TextArea]
		public string mapRoute;

		public string figures;
		/// <summary>
		/// Sprites faded out and deactivated by HideLock.
		/// </summary>
		public List<SceneItemSprite> puzzleObjects;
		#endregion

		private List<LockObject> _lockObjects;
		private MapData _routeMap;
		/// <summary>
		/// Non-null only while a figure is being dragged; _onUpdate and OnDragBegin both branch on
		/// it.
		/// </summary>
		private LockObject _selectedObject;
		private IInputManager _inputManager;
		/// <summary>
		/// Pointer position of the previous processed frame, used as the baseline for the per-frame
		/// drag delta.
		/// </summary>
		private Vector2 _pointerLastPosition;
		private MoveStates _lastBlockMoveX;
		private MoveStates _lastBlockMoveY;
		private PuzzleState _puzzleState;
		private SoundStopper _soundStopper;


		#region Overrided functions

		protected override void _onInit()
		{
			base._onInit();
		
			_inputManager = ObleNia.InputSystem.InputManager.Instance;
			_soundStopper = new SoundStopper(this, "drag");
			
			InitBricks();
		}

		/// <summary>
		/// Rebuilds every figure and the route map from the serialized strings and sets the state
		/// back to InProgress.
		/// </summary>
		protected override void _resetState()
		{
			base._resetState();

			InitBricks();
		}

		protected override void _solve()
		{
			// Snapping a figure that is still held may itself complete the puzzle through
			// CheckWinState. The state check that follows keeps HideLock from running a second
			// time.
			SkipSelection();

			if (_puzzleState == PuzzleState.InProgress)
			{
				HideLock();
			}
		}

		protected override void OnDragBegin(ISceneItem item)
		{
			// Drags are ignored once the lock is open or while another figure is already held.
			if (_puzzleState != PuzzleState.InProgress
				|| _selectedObject != null)
			{
				return;
			}

			var sel = _lockObjects.Find(x => x.Item == item);
			if (sel != null)
			{
				_selectedObject = sel;
				_pointerLastPosition = _inputManager.PointerPosition;

				SoundPlay("drag_b");
			}
		}

		protected override void OnDragEnd(ISceneItem item)
		{
			SkipSelection();
		}

		protected override void _onUpdate()
		{
			_soundStopper.Update(Time.deltaTime);

			// The base update is skipped while a figure is dragged, so MoveBlocks alone handles
			// that frame.
			if (_selectedObject != null)
			{
				MoveBlocks();
			}
			else
			{
				base._onUpdate();
			}
		}

		#endregion

		#region Helpers

		private void InitBricks()
		{
			_puzzleState = PuzzleState.InProgress;
			_lastBlockMoveX = MoveStates.MoveReset;
			_lastBlockMoveY = MoveStates.MoveReset;

			// Items missing from the scene and figures absent from objectsMap are skipped, so
			// _lockObjects can hold fewer entries than figures has characters.
			_lockObjects = new List<LockObject>(figures.Length);
			var mapRows = objectsMap.Split(new[] { '\r', '\n' }
				, StringSplitOptions.RemoveEmptyEntries);

			foreach (var id in figures)
			{
				var itemName = "tile_" + id;

				var gameItem = GetItem(itemName);
				if (gameItem == null)
				{
					Debug.LogErrorFormat("Can't find scene item by name '{0}'"
						, itemName);
					continue;
				}

				var lockObj = new LockObject
				{					
					Id = id,
					Item = gameItem
				};

				if (!lockObj.FindObjectPartsOnMap(mapRows))
				{
					continue;
				}

				lockObj.CalculateObjectSize();
				lockObj.SetupSceneCoordinates(mapPosition
					, blockSize);

				_lockObjects.Add(lockObj);
			}

			var routeRows = mapRoute.Split(new[] { '\r', '\n' }
				, StringSplitOptions.RemoveEmptyEntries);
			// The width comes from the first row, and every row is read up to that length.
			var height = routeRows.Length;
			var width = routeRows[0].Length;

			Func<char, MapStates> convertFunc =
				delegate(char sym)
				{
					switch (sym)
					{
						// Unknown characters are logged and treated as Block.
						default:
							Debug.LogErrorFormat("Can't map route element '{0}'"
								, sym);
							return MapStates.Block;
						case '#':
							return MapStates.Block;
						case '+':
							return MapStates.Cross;
						case '|':
							return MapStates.Vert;
						case '-':
							return MapStates.Horiz;
					}
				};
			_routeMap = new MapData(width
				, height
				, MapStates.Block);
			for (int rowIndex = 0; rowIndex < height; ++rowIndex)
			{
				for (int elementIndex = 0; elementIndex < width; ++elementIndex)
				{
					// Rows are read in reverse so that the last text line becomes y = 0, in line
					// with the y-up layout from FindObjectPartsOnMap.
					_routeMap.Write(elementIndex
						, rowIndex
						, convertFunc(routeRows[height - rowIndex - 1][elementIndex]));
				}
			}
		}

		private void SkipSelection()
		{
			if (_selectedObject == null)
			{
				return;
			}

			// placing item to a correct position
			var pos = _selectedObject.Item.Position;
			// Rounds the figure to the nearest cell origin. With map x 100, cell 64 and pos.x 200,
			// (200-100)/64 + 0.5 = 2.06, which floors to 2 and gives x 228.
			var correctedPosition = new Vector2(Mathf.Floor((pos.x - mapPosition.x) / blockSize.x + .5f) * blockSize.x + mapPosition.x
				, Mathf.Floor((pos.y - mapPosition.y) / blockSize.y + .5f) * blockSize.y + mapPosition.y);

			_selectedObject.Item.Position = correctedPosition;
			_selectedObject.MapPosition = new Point((int)((_selectedObject.Item.Position.x - mapPosition.x) / blockSize.x)
			                                      , (int)((_selectedObject.Item.Position.y - mapPosition.y) / blockSize.y));

			// The move history is cleared so the next drag starts fresh.
			_lastBlockMoveY = MoveStates.MoveReset;
			_lastBlockMoveX = MoveStates.MoveReset;
			_selectedObject = null;

			_soundStopper.Stop();
			SoundPlay("drag_e");

			// checking whether the puzzle is solved
			CheckWinState();
		}

		/// <summary>
		/// Builds a board with every figure placed as Block and requires cells x 0..1, y 3..5 to
		/// stay Cross. Any Block there, whether from the route or from a figure, ends the check
		/// without opening the lock.
		/// </summary>
		private void CheckWinState()
		{
			var mapForCalculations = CreateMapForCalculations();
			_lockObjects.ForEach(delegate(LockObject item)
			{
				item.PlaceToMap(mapForCalculations);
			});

			for (int rowIndex = 0; rowIndex < 3; ++rowIndex)
			{
				for (int i = 0; i < 2; ++i)
				{
					var item = mapForCalculations.Read(i, 3 + rowIndex);
					if (item != MapStates.Cross)
					{
						return;
					}
				}
			}

			HideLock();
		}

		private void HideLock()
		{
			// The state is set first so that OnDragBegin and _solve ignore the lock from here on.
			_puzzleState = PuzzleState.Completed;

			IAnimationRegistrar<LTDescr, int> registrar = AnimationHandler;
			puzzleObjects.ForEach(delegate(SceneItemSprite item)
			                      {
									// Tweens each sprite's alpha from its current value to 0 over
									// 0.3 seconds and deactivates the sprite in the completion
									// callback, with the tween registered through
									// AnimationHandler.
									registrar.RegisterEx(LeanTween.value(item.GameObject
											, delegate(float alpha)
												{
													item.Alpha = alpha;
												}
											, item.Alpha
											, 0.0f
											, 0.3f)
										, delegate(int id, bool forced)
											{
												item.Active = false;
											});
			                      });

			LuaHelper.CallFunction("extern_OnPuzzleSolved");
		}

		/// <summary>
		/// Returns a fresh board each call, Block where the route is Block and Cross everywhere
		/// else, so placing figures on it never changes _routeMap.
		/// </summary>
		private MapData CreateMapForCalculations()
		{
			var data = new MapData(_routeMap.Width
				, _routeMap.Height
				, MapStates.Cross);

			for (int i = 0, cnt = _routeMap.Width * _routeMap.Height; i < cnt; ++i)
			{
				if (_routeMap[i] == MapStates.Block)
				{
					data[i] = MapStates.Block;
				}
			}

			return data;
		}

		private void MoveBlocks()
		{
			var point = _inputManager.PointerPosition;
			// A pointer outside the board is ignored without updating _pointerLastPosition, so the
			// next delta is measured from the last position inside the board.
			if (point.x < mapPosition.x
				|| point.y < mapPosition.y
				|| point.x > mapPosition.x + _routeMap.Width * blockSize.x
				|| point.y > mapPosition.y + _routeMap.Height * blockSize.y)
			{
				return;
			}

			// The delta is truncated to whole pixels, and MapObjCorrection works on integer pixel
			// positions.
			var pos = new Point((int)(point.x - _pointerLastPosition.x)
				, (int)(point.y - _pointerLastPosition.y));

			MoveStates stateX;
			MoveStates stateY;

			MapObjCorrection(out stateX
				, out stateY
				, ref pos);

			// The last-move fields are only ever set to MoveReset, so in the code shown the move
			// is applied whenever either axis is non-None after correction.
			if ((stateY != MoveStates.MoveNone
				|| stateX != MoveStates.MoveNone)
				&& (_lastBlockMoveX != stateX
				|| _lastBlockMoveY != stateY))
			{
				_selectedObject.Item.Position += new Vector2(pos.x
					, pos.y);

				_lastBlockMoveX = MoveStates.MoveReset;
				_lastBlockMoveY = MoveStates.MoveReset;
			}
			

			// The drag sound runs only on frames with non-zero movement.
			if (pos.x == 0
				&& pos.y == 0)
			{
				_soundStopper.Stop();
			}
			else
			{
				_soundStopper.Start();
			}
			_pointerLastPosition = point;
		}

		/// <summary>
		/// Converts the pointer delta into a direction per axis, then shrinks the delta so that the
		/// selected figure does not enter Block cells or cells held by the other figures. The route
		/// map is rebuilt here with every figure except the selected one. Positions are integer
		/// pixels relative to the board origin, and posModX/posModY are the offset inside the
		/// current cell.
		/// </summary>
		private void MapObjCorrection(out MoveStates stateX
			, out MoveStates stateY
			, ref Point deltaPosition)
		{
			#region Prepare Data
			if (deltaPosition.x < 0)
			{
				stateX = MoveStates.MoveLeft;
			}
			else if (deltaPosition.x > 0)
			{
				stateX = MoveStates.MoveRight;
			}
			else
			{
				stateX = MoveStates.MoveNone;
			}

			if (deltaPosition.y < 0)
			{
				stateY = MoveStates.MoveDown;
			}
			else if (deltaPosition.y > 0)
			{
				stateY = MoveStates.MoveUp;
			}
			else
			{
				stateY = MoveStates.MoveNone;
			}

			if ((stateX == MoveStates.MoveNone)
				&& (stateY == MoveStates.MoveNone))
			{
				return;
			}

			var cellWidth = (int)blockSize.x;
			var cellHeight = (int)blockSize.y;

			var map = CreateMapForCalculations();
			for (int i = 0, cnt = _lockObjects.Count; i < cnt; ++i)
			{
				var item = _lockObjects[i];
				if (item.Id != _selectedObject.Id)
				{
					item.PlaceToMap(map);
				}
			}

			// objects start position
			var position = new Point((int)(_selectedObject.Item.Position.x - mapPosition.x)
				, (int)(_selectedObject.Item.Position.y - mapPosition.y));

			var objMapPosition = new Point(position.x / cellWidth 
				, position.y / cellHeight);
			var posModX = position.x - objMapPosition.x * cellWidth;
			var posModY = position.y - objMapPosition.y * cellHeight;

			// These start at the board size and are reduced per body cell by CheckXyDirection to
			// the count of free cells ahead in the move direction.
			var maxMoveX = _routeMap.Width;
			var maxMoveY = _routeMap.Height;

			#region Horizonal and Vertical adjustments
			foreach (var item in _selectedObject.BodyCoords)
			{
				#region Horizontal adjustments
				if (stateX != MoveStates.MoveNone)
				{
					CheckXyDirection(ref maxMoveX
						, stateX
						, position
						, item
						, map);

					var maxPixelValue = maxMoveX * cellWidth;

					if (stateX == MoveStates.MoveLeft)
					{
						// When the move crosses the current cell's left edge, correctedPixelValue
						// is the overshoot. With cell 64, posModX 10 and delta -20 the overshoot
						// is -10, and if no cells are free the delta becomes -10, stopping the
						// figure at the edge.
						if ((deltaPosition.x + posModX) < 0)
						{
							var correctedPixelValue = deltaPosition.x + posModX;
							if (maxPixelValue + correctedPixelValue < 0)
							{
								deltaPosition.x -= correctedPixelValue;
							}
						}
					}
					else if (stateX == MoveStates.MoveRight)
					{
						// tmpVal is the number of pixels to the next cell boundary, or 0 when the
						// figure is aligned. With posModX 10 it is 54, and a delta of 60 with no
						// free cells is cut to 54.
						var tmpVal = posModX != 0
							? cellWidth - posModX
							: 0;

						if (deltaPosition.x > tmpVal)
						{
							var correctedPixelValue = deltaPosition.x - tmpVal;
							if (correctedPixelValue > maxPixelValue)
							{
								deltaPosition.x = tmpVal;
							}
						}
					}
				}
				#endregion //Horizontal adjustments

				#region Vertical adjustments
				if (stateY != MoveStates.MoveNone)
				{
					CheckXyDirection(ref maxMoveY
						, stateY
						, position
						, item
						, map);

					var maxPixelValue = maxMoveY * cellHeight;

					// Same clamping as the horizontal case, applied to y, with down and up in
					// place of left and right.
					if (stateY == MoveStates.MoveDown)
					{
						if ((deltaPosition.y + posModY) < 0)
						{
							var correctedPixelValue = deltaPosition.y + posModY;
							if (maxPixelValue + correctedPixelValue < 0)
							{
								deltaPosition.y -= correctedPixelValue;
							}
						}
					}
					else if (stateY == MoveStates.MoveUp)
					{
						var tmpVal = posModY != 0
							? cellHeight - posModY
							: 0;

						if (deltaPosition.y > tmpVal)
						{
							var correctedPixelValue = deltaPosition.y - tmpVal;
							if (correctedPixelValue > maxPixelValue)
							{
								deltaPosition.y = tmpVal;
							}
						}
					}
				}

				#endregion // Vertical adjustments

				// The states are recomputed because clamping can reduce an axis to zero.
				if (deltaPosition.x == 0)
				{
					stateX = MoveStates.MoveNone;
				}
				else if (deltaPosition.x < 0)
				{
					stateX = MoveStates.MoveLeft;
				}
				else if (deltaPosition.x > 0)
				{
					stateX = MoveStates.MoveRight;
				}

				if (deltaPosition.y == 0)
				{
					stateY = MoveStates.MoveNone;
				}
				else if (deltaPosition.y < 0)
				{
					stateY = MoveStates.MoveDown;
				}
				else if (deltaPosition.y > 0)
				{
					stateY = MoveStates.MoveUp;
				}

				// The rectangle overlap pass below runs only for moves with both axes non-zero.
				if (stateX == MoveStates.MoveNone
					|| stateY == MoveStates.MoveNone)
				{
					continue;
				}

				// checked rect visualy shifted (with committed mode)
				var visualObject = new Rect(position.x + deltaPosition.x + item.x * cellWidth
					, position.y + deltaPosition.y + item.y * cellHeight
					, cellWidth
					, cellHeight);

				var mapItemRect = new Rect(0.0f
					, 0.0f
					, cellWidth
					, cellHeight);
				for (int mapCoordY = 0; mapCoordY < map.Height; ++mapCoordY)
				{
					for (int mapCoordX = 0; mapCoordX < map.Width; ++mapCoordX)
					{
						// only blocked cells restrict the movement
						if (map.Read(mapCoordX, mapCoordY) != MapStates.Block)
						{
							continue;
						}

						mapItemRect.x = mapCoordX * cellWidth;
						mapItemRect.y = mapCoordY * cellHeight;

						// The x overlap is handled first. The height case is reached only when the
						// intersection width, truncated to int, is zero.
						if (mapItemRect.Overlaps(visualObject))
						{
							// intersects a blocked cell: adjust by the overlapping pixels
							var intersectRect = CalculateRectIntersection(mapItemRect
								, visualObject);

							var intersectWidthPx = (int)intersectRect.width;
							if (intersectWidthPx > 0)
							{
								switch (stateX)
								{
									case MoveStates.MoveLeft:
										deltaPosition.x += intersectWidthPx;
										break;
									case MoveStates.MoveRight:
										deltaPosition.x -= intersectWidthPx;
										break;
								}

								// The test rectangle is updated so that later Block cells are
								// checked against the adjusted position.
								visualObject.x = position.x + deltaPosition.x + item.x * cellWidth;
								continue;
							}

							var intersectHeightPx = (int)intersectRect.height;
							if (intersectHeightPx > 0)
							{
								switch (stateY)
								{
									case MoveStates.MoveUp:
										deltaPosition.y += intersectHeightPx;
										break;
									case MoveStates.MoveDown:
										deltaPosition.y -= intersectHeightPx;
										break;
								}

								visualObject.y = position.y + deltaPosition.y + item.y * cellHeight;
							}
						}
					}
				}
			}
			#endregion
			#endregion
		}

		/// <summary>
		/// Returns the overlap of two rectangles, or an empty Rect when they are apart. Rectangles
		/// that only touch give a zero width or height. (0,0,64,64) and (50,10,64,64) give
		/// (50,10,14,54).
		/// </summary>
		private static Rect CalculateRectIntersection(Rect src
			, Rect rect)
		{
			var xMin = Mathf.Max(src.x
				, rect.x);
			var xMax = Mathf.Min(src.x + src.width
				, rect.x + rect.width);
			var yMin = Mathf.Max(src.y
				, rect.y);
			var yMax = Mathf.Min(src.y + src.height
				, rect.y + rect.height);

			if (xMax - xMin < 0
				|| yMax - yMin < 0)
			{
				return new Rect();
			}

			return new Rect(xMin
				, yMin
				, xMax - xMin
				, yMax - yMin);
		}

		/// <summary>
		/// Samples the four corners of the body cell's current pixel square, with block set to cell
		/// - 1 so the far corner stays inside the square. Each corner on a cell that is not Block
		/// is stepped in the move direction, counting free cells until a Block cell or the board
		/// edge, and maxX is lowered to the smallest count. When aligned, all four corners fall in
		/// one cell, which is then added up to four times without changing the minimum.
		/// </summary>
		private void CheckXyDirection(ref int maxX
			, MoveStates stateX
			, Point scrPos
			, Point p
			, MapData map)
		{
			var cellWidth = (int)blockSize.x;
			var cellHeight = (int)blockSize.y;

			var block = new Point(cellWidth - 1
				, cellHeight - 1);

			var readStartPoint = new Point(scrPos.x + p.x * cellWidth
				, scrPos.y + p.y * cellHeight);

			var closedSectors = new List<Point>(4);

			var point = new Point(readStartPoint.x / cellWidth
				, readStartPoint.y / cellHeight);
			if (map.Read(point) != MapStates.Block)
			{
				closedSectors.Add(point);
			}

			point = new Point((readStartPoint.x + block.x) / cellWidth
				, readStartPoint.y / cellHeight);
			if (map.Read(point) != MapStates.Block)
			{
				closedSectors.Add(point);
			}

			point = new Point((readStartPoint.x + block.x) / cellWidth
				, (readStartPoint.y + block.y) / cellHeight);
			if (map.Read(point) != MapStates.Block)
			{
				closedSectors.Add(point);
			}

			point = new Point(readStartPoint.x / cellWidth
				, (readStartPoint.y + block.y) / cellHeight);
			if (map.Read(point) != MapStates.Block)
			{
				closedSectors.Add(point);
			}

			// With every corner on a Block cell, no movement along this axis is allowed.
			if (closedSectors.Count == 0)
			{
				maxX = 0;
				return;
			}

			foreach (var offset in closedSectors)
			{
				// Starting at -1 makes the count equal the number of free steps. A corner in cell
				// (2,3) moving left, with (1,3) free and (0,3) Block, yields 1, and a corner in
				// the last column moving right yields 0.
				var movesCount = -1;

				var newPos = offset;
				do
				{
					++movesCount;

					switch (stateX)
					{
						case MoveStates.MoveLeft:
							--newPos.x;
							break;
						case MoveStates.MoveRight:
							++newPos.x;
							break;
						case MoveStates.MoveDown:
							--newPos.y;
							break;
						case MoveStates.MoveUp:
							++newPos.y;
							break;
					}

					// vertical/horizontal move has passed
					if (newPos.x < 0
						|| newPos.x >= map.Width
						|| newPos.y < 0
						|| newPos.y >= map.Height)
					{
						break;
					}
				}
				while (map.Read(newPos) != MapStates.Block);

				maxX = Mathf.Min(maxX
					, movesCount);
			}
		}
		#endregion // Helpers
	}
}
