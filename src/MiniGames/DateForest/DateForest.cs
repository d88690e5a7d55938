/*
 * Runs a forest-walking puzzle on a wrapping square grid of plots. Each plot shows palms placed at
 * random from hidden template sprites and drawn through a reusable sprite pool. Initialization
 * measures the templates, builds per-row haze materials shared with PalmKnot and allocates the
 * grid; InitPuzzle then picks a phase from task state. Arrow clicks fade the screen, and when the
 * fade peaks GoToForestPlot wraps the target, generates the plot on its first visit, fires
 * scripted events and redraws. Phase 1 fires events at set counts of newly visited plots; phase 2
 * checks moves against a fixed path to the club and allows a limited number of wrong steps.
 */
using System.Collections.Generic;
using Game.Scene;
using ObleNia;
using ObleNia.Audio;
using ObleNia.Chapters;
using ObleNia.ResourceSystem;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using ObleNia.Types;
using UnityEngine;

namespace MiniGames.DateForest
{
    public class DateForest : GameLocation
    {
        public int origTreeCount; //количество пальм
        public int origGroundCount; //количество разновидностей земли
        public int origWalkSoundCount; //количество разновидностей шагов
        public List<SceneItemSprite> origTrunks; //стволы пальм
        public List<SceneItemSprite> origFronds; //листья пальм
        public GameObject parentObjectForPalms; //родительский объект для пальм
        public int initPalmOrderInLayer; //начальный ордер пальм
        public float yHorizon; //линия горизонта
        public float yForeground; //линия ближайших кустиков
        public int northPassWidthRows; //ширина в рядах прохода на север
        public int southPassHalfWidthInPx; //половина ширины в пикселях прохода на юг
        public float density; //плотность леса
        public int rowCount; //количество рядов пальм в одной роще при генерации
        public int countInRow; //количество пальм в ряду при генерации
        public float perspAngle; //угол перспективы
        public float viewDist; //расстояние до глаза
        public int plotLimit; //половина размера сетки плошек
        public int uniqueStepsToFindBanana; //какой шаг приводит к вызову эвента банана
        public int uniqueStepsToFindPokerChip1; //какой шаг приводит к вызову эвента покерной фишки 1
        public int uniqueStepsToGetStressed; //какой шаг приводит к вызову эвента стресса
        public int uniqueStepsToFindMonkeys; //какой шаг приводит к вызову эвента обезьян
        public List<Vector2> pathToClub; //путь к покерному клубу (последовательность шагов)
        public int allowedWrongStepCount; //допустимое количество неверных шагов
        public string mapName; //имя карты
        public Vector2 mapSize; //размер карты
        public Vector2 mapPosStart; //начальная позиция на карте
        public float mapStap; //шаг на карте

        /// <summary>
        /// Offsets are in template pixels and are later multiplied by a row zoom, so a trunk or
        /// frond sprite can be placed by its marker point rather than by its own position.
        /// </summary>
        private struct OrigPalm //данные расположения позиций ствола и листьев относительно корневой позиции
        {
            public Vector2 posRoot; //позиция корня ствола
            public Vector2 posTrunk; //позиция ствола
            public Vector2 posLeaves; //позиция листьев
        }

        /// <summary>
        /// Read with the same index as origTrunks and origFronds, so element k describes template
        /// palm k+1.
        /// </summary>
        private List<OrigPalm> origPalmsData; //данные расположения позиций ствола и листьев относительно корневой позиции
        private List<SceneItemSprite> grounds; //все варианты поверхности
        private SceneItemSprite arrowW, arrowE, arrowN, arrowS; //стрелки переходов
        private SceneItemColorRect fader; //затуханка при шаге
        private List<ITrack> tracks; //звуки шагов
        private List<List<Plot>> plots; //плошки небольших пальмовых рощиц - 2D
        private List<PoolItem> poolItems; //пул спрайтов пальм
        private Point currentPlot; //текущая точка плоскости рощиц
        private Point nextPlot; //следующая точка плоскости рощиц
        private int trunkLastIndex; //случайный ствол пальмы - последний индекс
        private int frondLastIndex; //случайный листвик пальмы - последний индекс
        private List<List<Material>> trunkMaterials; //лист листов материалов стволов по рядам
        private List<List<Material>> frondMaterials; //лист листов материалов листьев по рядам
        private int phase; //фаза сценария
        private int uniqueSteps; //количество уникальных шагов
        private SceneItemSprite mapCurrPoint; //текущая точка на карте
        private List<Point> _pathToClub; //Путь к покерному клубу в виде последовательности шагов
        private int pokerChip2PlotIndex; //плошка для фишки покерной 2
        private int lastVisitedPlotIndex; //индекс последней посещённой плошки пути
        private int currentWrongStepCount; //текущее количество неверных шагов
        private bool pokerChip2Found; //флаг что покерная фишка 2 найдена

        protected override void _onInit()
        {
            base._onInit();

            // Each template palm has a visible trunk sprite, a leaves sprite and three marker
            // items; all five are hidden and only their positions are kept.
            origPalmsData = new List<OrigPalm>(origTreeCount);
            for (var i = 1; i <= origTreeCount; i++)
            {
                var palmItems = new List<ISceneItem>(5)
                {
                    GetItem("palm" + i + "_trunk"),
                    GetItem("palm" + i + "_leaves"),
                    GetItem("@m_palm" + i + "_root"),
                    GetItem("@m_palm" + i + "_trunk"),
                    GetItem("@m_palm" + i + "_leaves")
                };

                foreach (var palmItem in palmItems)
                {
                    palmItem.Hide();
                }

                // posRoot and posTrunk are relative to the trunk sprite position, posLeaves to the
                // leaves sprite position; a trunk at (100,0) with its root marker centred at
                // (140,10) gives posRoot (40,10).
                var data = new OrigPalm
                {
                    posRoot = palmItems[2].CenterPosition - palmItems[0].Position,
                    posTrunk = palmItems[3].CenterPosition - palmItems[0].Position,
                    posLeaves = palmItems[4].CenterPosition - palmItems[1].Position
                };
                origPalmsData.Add(data);
            }

            // grounds[k] is item ground{k+1}; VisualizeCurrentPlot relies on this 1-based
            // numbering when it picks a ground.
            grounds = new List<SceneItemSprite>(origGroundCount);
            for (var i = 1; i <= origGroundCount; i++)
            {
                var item = (SceneItemSprite) GetItem("ground" + i);
                item.Hide();
                grounds.Add(item);
            }

            arrowW = (SceneItemSprite) GetItem("arrow_west");
            arrowE = (SceneItemSprite) GetItem("arrow_east");
            arrowN = (SceneItemSprite) GetItem("arrow_north");
            arrowS = (SceneItemSprite) GetItem("arrow_south");

            mapCurrPoint = (SceneItemSprite)GetItem("map_curr_point");
            mapCurrPoint.Hide();

            fader = (SceneItemColorRect) GetItem(nameof(fader));
            fader.Hide();

            var material =
                AssetBundlesManager.Instance.Load<Material>("Assets/GameData/shaders/AirHaze.mat");
            
            // Without the haze material the per-row tables are not built, and PalmKnot.Init
            // receives null tables.
            if (material != null)
            {
                var propId = Shader.PropertyToID("_RowFactor");

                //создаём материалы с индексом ряда для стволов и листьев
                var tmtCount = origTrunks.Count;
                // For each template a list of rowCount clones is built, where list index j-1
                // serves row j; with rowCount 5 the _RowFactor values are 0.2, 0.4, 0.6, 0.8 and
                // 1.0.
                trunkMaterials = new List<List<Material>>(tmtCount);
                for (var i = 0; i < tmtCount; i++)
                {
                    var loaded = origTrunks[i].GetComponent<GartevikSprite>().GetLoadedSprite;
                    var mats = new List<Material>(rowCount);
                    for (var j = 1; j <= rowCount; j++)
                    {
                        var mat = new Material(material);
                        // The alpha texture is copied only when the template sprite material uses
                        // a separate alpha, so the clone samples the same alpha as the template.
                        if (loaded.spriteMaterial.IsKeywordEnabled("SEPARATE_ALPHA_ENABLED"))
                        {
                            var alphaTexture = loaded.spriteMaterial.GetTexture("_AlphaTex");
                            mat.EnableKeyword("SEPARATE_ALPHA_ENABLED");
                            mat.SetTexture("_AlphaTex", alphaTexture);
                        }

                        var rowIndexFactor = (float) j / rowCount; //чем ближе, тем больше ( 1/1 = 1 )
                        mat.SetFloat(propId, Mathf.Clamp01(rowIndexFactor));
                        mats.Add(mat);
                    }

                    trunkMaterials.Add(mats);
                }

                // Fronds get the same per-row material table as trunks, built from their own
                // templates.
                var fmtCount = origFronds.Count;
                frondMaterials = new List<List<Material>>(fmtCount);
                for (var i = 0; i < fmtCount; i++)
                {
                    var loaded = origFronds[i].GetComponent<GartevikSprite>().GetLoadedSprite;
                    var mats = new List<Material>(rowCount);
                    for (var j = 1; j <= rowCount; j++)
                    {
                        var mat = new Material(material);
                        if (loaded.spriteMaterial.IsKeywordEnabled("SEPARATE_ALPHA_ENABLED"))
                        {
                            var alphaTexture = loaded.spriteMaterial.GetTexture("_AlphaTex");
                            mat.EnableKeyword("SEPARATE_ALPHA_ENABLED");
                            mat.SetTexture("_AlphaTex", alphaTexture);
                        }

                        var rowIndexFactor = (float) j / rowCount; //чем ближе, тем больше ( 1/1 = 1 )
                        mat.SetFloat(propId, Mathf.Clamp01(rowIndexFactor));
                        mats.Add(mat);
                    }

                    frondMaterials.Add(mats);
                }
            }

            // Materials and the pool parent are static, so they must be set here before any plot
            // is generated or drawn.
            PalmKnot.Init(rowCount, trunkMaterials, frondMaterials);

            PoolItem.Init(parentObjectForPalms.transform);

            // The grid holds (2*plotLimit+1) squared cells; plotLimit 3 gives 7x7 cells with
            // indices 0..6, which GoToForestPlot wraps at both ends.
            var n = plotLimit * 2;
            var mnLimit = n + 1;
            plots = new List<List<Plot>>(mnLimit);
            for (var m = 0; m < mnLimit; m++)
            {
                var plotsByRow = new List<Plot>(mnLimit);
                for (var i = 0; i < mnLimit; i++)
                {
                    plotsByRow.Add(new Plot());
                }
                plots.Add(plotsByRow);
            }

            poolItems = new List<PoolItem>();

            // phase stays -1 unless InitPuzzle finds one of the two tasks unlocked.
            phase = -1;

            InitPuzzle();
        }

        /// <summary>
        /// Rebuilds the puzzle from task state, reusing the pooled sprites and the allocated grid.
        /// </summary>
        protected override void _resetState()
        {
            base._resetState();
            InitPuzzle();
        }

        /// <summary>
        /// When neither task is unlocked, no plot is generated or shown and phase is left
        /// unchanged.
        /// </summary>
        private void InitPuzzle()
        {
            SetArrowsVisible(false);

            // -1 means there was no previous pick, so the first tree drawn never triggers the
            // repeat reroll in PlaceRandomTree.
            trunkLastIndex = -1;
            frondLastIndex = -1;

            uniqueSteps = 0;

            tracks = new List<ITrack>(origWalkSoundCount);
            for (var i = 1; i <= origWalkSoundCount; i++)
            {
                tracks.Add(GetSound("walk" + i));
            }

            // Pool sprites are released and every plot is forgotten, so each plot is generated
            // afresh on its next visit.
            ResetPoolItems();

            for (var i = plots.Count - 1; i >= 0; i--)
            {
                for (var j = plots[i].Count - 1; j >= 0; j--)
                {
                    plots[i][j].ResetPlot();
                }
            }

            nextPlot = new Point(0, 0);

            // Phase 1 starts at grid corner (0,0); that first move generates the plot and counts
            // as unique step 1.
            if(ChaptersManager.TaskManager.IsTaskExistAndUnlocked("t11_SearchDateForest")) //поиск рощи
            {
                phase = 1;

                GoToForestPlot(new Point(0, 0));
            }
            else if(ChaptersManager.TaskManager.IsTaskExistAndUnlocked("t11_FindPokerClub")) //поиск покерного клуба
            {
                SceneTools.SetLayerForCamera(mapCurrPoint.GameObject.transform, "_topCamera");

                phase = 2;

                // Editor path points are centred on the grid, so plotLimit is added to get
                // indices; with plotLimit 3, (-1,2) becomes (2,5).
                var n = pathToClub.Count;
                _pathToClub = new List<Point>(n);
                for (var i = 0; i < n; i++)
                {
                    _pathToClub.Add(new Point((int)pathToClub[i].x + plotLimit, (int)pathToClub[i].y + plotLimit));
                }

                // Path plots are generated before the first move so their passes follow the path;
                // the move to path[0] then records lastVisitedPlotIndex as 0.
                GeneratePath();
                GoToForestPlot(_pathToClub[0]);
            }
        }

        protected override void _onFocus()
        {
            base._onFocus();

            // While the scene has focus, starting to drag the map item from the inventory shows
            // the position marker; _onUpdate hides it again once nothing is on the cursor.
            InventoryView.OnDragBeginItemFromInventory = () =>
            {
                if (ItemOnCursor.NameEquals(mapName))
                {
                    mapCurrPoint.Active = true;
                }
            };
        }

        protected override void _onFocusLost()
        {
            base._onFocusLost();

            InventoryView.OnDragBeginItemFromInventory = null;
        }

        protected override bool OnClickItem(ISceneItem item)
        {
            if (base.OnClickItem(item))
            {
                return true;
            }

            // Arrows are matched by name ignoring case; x grows eastward and y northward. The
            // target may fall outside the grid here because GoToForestPlot wraps it after the
            // fade.
            if (string.Equals(item.Name, arrowW.Name, System.StringComparison.OrdinalIgnoreCase))
            {
                GoToForestPlot(new Point(currentPlot.x - 1, currentPlot.y), true);
                return true;
            }

            if (string.Equals(item.Name, arrowE.Name, System.StringComparison.OrdinalIgnoreCase))
            {
                GoToForestPlot(new Point(currentPlot.x + 1, currentPlot.y), true);
                return true;
            }

            if (string.Equals(item.Name, arrowN.Name, System.StringComparison.OrdinalIgnoreCase))
            {
                GoToForestPlot(new Point(currentPlot.x, currentPlot.y + 1), true);
                return true;
            }

            if (string.Equals(item.Name, arrowS.Name, System.StringComparison.OrdinalIgnoreCase))
            {
                GoToForestPlot(new Point(currentPlot.x, currentPlot.y - 1), true);
                return true;
            }

            return false;
        }

        protected override void _onUpdate()
        {
            base._onUpdate();

            // Reads _pathToClub, so it depends on phase 2 having built the path.
            if (mapCurrPoint.Active)
            {
                if (!IsItemOnCursor())
                {
                    mapCurrPoint.Active = false;
                    return;
                }

                var pathStart = _pathToClub[0];

                // The offset is mapPosStart plus (plot minus path start) times mapStap, minus half
                // the marker size, then clamped per axis to [0, mapSize - marker size]; start
                // (100,80), mapStap 20, two plots east and one north with a 10x10 marker give
                // (135,95).
                var movedDelta = mapPosStart
                                 + new Vector2(currentPlot.x - pathStart.x, currentPlot.y - pathStart.y) * mapStap
                                 - mapCurrPoint.Size * 0.5f;

                var maxVal = mapSize - mapCurrPoint.Size;
                if (movedDelta.x < 0)
                {
                    movedDelta.x = 0;
                }

                if (movedDelta.x > maxVal.x)
                {
                    movedDelta.x = maxVal.x;
                }

                if (movedDelta.y < 0)
                {
                    movedDelta.y = 0;
                }

                if (movedDelta.y > maxVal.y)
                {
                    movedDelta.y = maxVal.y;
                }

                // The offset is added to the dragged map item's position, so the marker moves with
                // the cursor.
                mapCurrPoint.Position = GameCursor.ItemOnCursor.Position + movedDelta;
            }
        }

        /// <summary>
        /// Only phase 2 has a solve action. Setting lastVisitedPlotIndex to Count-2 lets the path
        /// check in GoToForestPlot, which scans up to lastVisitedPlotIndex+1, accept the final
        /// plot, so the club event fires.
        /// </summary>
        protected override void _solve()
        {
            if (phase == 2) //поиск покерной в лесу
            {
                var lastIndex = _pathToClub.Count;
                lastVisitedPlotIndex = lastIndex - 2;

                GoToForestPlot(_pathToClub[lastIndex - 1]);
            }
        }

        /// <summary>
        /// Returns the first free sprite cloned from the same template and kind and marks it used;
        /// otherwise it clones a new one. The pool therefore grows to the largest count of each
        /// template that a single plot needed, and the pool size before adding becomes the clone's
        /// name suffix.
        /// </summary>
        private SceneItemSprite GetPoolItem(int number, bool isTrunk)
        {
            var n = poolItems.Count;
            for (int i = 0, imax = n; i < imax; i++)
            {
                var item = poolItems[i];
                if (item.number == number && item.isTrunk == isTrunk && !item.used)
                {
                    item.used = true;
                    return item.item;
                }
            }

            return isTrunk ? CreatePoolItem(origTrunks[number], number, true, n) : CreatePoolItem(origFronds[number], number, false, n);
        }

        /// <summary>
        /// Frees and hides every pooled sprite; it runs before each plot is drawn so that sprites
        /// from the previous plot do not stay on screen.
        /// </summary>
        private void ResetPoolItems()
        {
            for (int i = 0, imax = poolItems.Count; i < imax; i++)
            {
                var item = poolItems[i];
                item.used = false;
                item.item.Active = false;
            }
        }

        /// <summary>
        /// A pooled clone of one trunk or frond template; number is the template index and used
        /// marks it as taken for the plot now shown.
        /// </summary>
        private class PoolItem
        {
            public readonly SceneItemSprite item;
            public readonly int number;
            public readonly bool isTrunk;
            public bool used;

            public PoolItem(SceneItemSprite prefab, int number, bool isTrunk, int n)
            {
                // Relies on Init having set the shared parent transform.
                item = Instantiate(prefab, _parent);
                item.OrderedInit();
                item.name = prefab.name + "_" + n;
                this.number = number;
                this.isTrunk = isTrunk;
                // New clones start used and active; CreatePoolItem hides them until VisualizeKnot
                // places them.
                used = true;
                item.Active = true;
            }

            private static Transform _parent;

            public static void Init(Transform parent)
            {
                _parent = parent;
            }
        }

        private SceneItemSprite CreatePoolItem(SceneItemSprite orig, int number, bool isTrunk, int n)
        {
            var item = new PoolItem(orig, number, isTrunk, n);
            item.item.Active = false;
            poolItems.Add(item);
            return item.item;
        }

        /// <summary>
        /// Marks the plot visited and chooses its passes: p 1 opens north, 2 opens south, 3 opens
        /// both and 0 opens neither. A pass toward an already visited neighbour copies that
        /// neighbour's opposite pass, so both sides of an edge agree.
        /// </summary>
        private void GeneratePlot(Point n, int p = -1) //p - вариант переходов (отрицательный - случайный)
        {
            var plot = plots[n.x][n.y];
            plot.isVisited = true;
            var pass = p < 0 ? Random.Range(0, 4) : p;

            //северный переход
            var plotIndixN = n.y >= plotLimit * 2 ? 0 : n.y + 1;
            // Neighbour indices wrap the same way as GoToForestPlot; with plotLimit 3 the north
            // neighbour of y 6 is y 0.
            var plotN = plots[n.x][plotIndixN];
            if (plotN.isVisited)
            {
                plot.northPass = plotN.southPass;
            }
            else
            {
                plot.northPass = pass == 1 || pass == 3;
            }

            //южный переход
            var plotIndixS = n.y <= 0 ? plotLimit * 2 : n.y - 1;
            var plotS = plots[n.x][plotIndixS];
            if (plotS.isVisited)
            {
                plot.southPass = plotS.northPass;
            }
            else
            {
                plot.southPass = pass == 2 || pass == 3;
            }
            
            // Rows run from 1 (farthest) to rowCount (nearest); columns step by one from
            // countInRow/2 down to -countInRow/2, so countInRow 6 gives j = 3..-3 and countInRow 5
            // gives 2.5..-2.5.
            for (var i = 1; i <= rowCount; i++)
            {
                for (var j = countInRow * 0.5f; j >= -countInRow * 0.5f; j--)
                {
                    var realPos = RotateX(j, i);
                    var correction = origTrunks[0].Size.x * 0.5f;
                    // Positions more than half a template trunk width beyond either screen edge
                    // are skipped.
                    if (realPos.x < -correction || realPos.x > Size.x + correction)
                    {
                        continue;
                    }

                    // Columns with |j| up to northPassWidthRows are left empty to form the north
                    // aisle.
                    if (plot.northPass && Mathf.Abs(j) <= northPassWidthRows)
                    {
                        continue;
                    }

                    // The two farthest rows get trunks only, except for the columns just outside
                    // the aisle when there is a north pass; with northPassWidthRows 1, those are
                    // the columns with |j| above 1 and up to 2.
                    var withoutFrond = i <= 2 && (plot.northPass && Mathf.Abs(j) > northPassWidthRows + 1 || !plot.northPass);
                    plot.palms.Add(PlaceRandomTree(realPos, i, withoutFrond));
                }
            }

            // Foreground bushes are placed every 200 px, shifted by up to 50 px, and skipped
            // inside the south aisle. Each is a frond-only palm with zoom 1 and row rowCount+1,
            // added last so it draws over all rows.
            for (var k = 0; k < Size.x; k += 200)
            {
                var rnd = Random.Range(0, origTreeCount);
                var x = k + Random.Range(0f, 50f);
                if (plot.southPass && Mathf.Abs(x - Size.x * 0.5f) < southPassHalfWidthInPx) continue;
                x = Mathf.Floor(x - origFronds[rnd].Size.x * 0.5f);

                // y subtracts the frond height from yForeground plus up to 30 px, and x centres
                // the sprite on the shifted point; both are floored to whole pixels.
                var y = Mathf.Floor(yForeground + Random.Range(0f, 30f) - origFronds[rnd].Size.y);
                var pk = new PalmKnot(rnd, new Vector2(x, y), 1, rowCount + 1);
                plot.palms.Add(new Palm(null, pk));
            }
        }

        /// <summary>
        /// Projects grid column x and row y to screen: the row is centred on rowCount/2, tilted by
        /// perspAngle and scaled by density/(viewDist + tilt). With rowCount 4, row 4, 30 degrees,
        /// density 1000 and viewDist 9: adjustY 2, zComp 1.732, yComp 1 and zoom 100, so the point
        /// is x*100 + Size.x/2, yHorizon - 173.2.
        /// </summary>
        private Vector2 RotateX(float x, float y)
        {
            var adjustY = y - rowCount * 0.5f;
            var rad = perspAngle * Mathf.Deg2Rad;
            var zComp = adjustY * Mathf.Cos(rad);
            var yComp = adjustY * Mathf.Sin(rad);
            var zoom = density / (viewDist + yComp);
            return new Vector2(x * zoom + Size.x * 0.5f, yHorizon - zComp * zoom);
        }

        /// <summary>
        /// Builds one palm at a projected point: a trunk from a random template and, unless the row
        /// forbids it, a frond from another random template attached at the trunk's top marker.
        /// </summary>
        private Palm PlaceRandomTree(Vector2 pos, int row, bool withoutFrond = false)
        {
            var rFactor = (float) row / rowCount; //1 - closest
            // zoom is 1.1/(rowCount+1-row), clamped to 1; rowCount 5 gives 0.22 for row 1, 0.55
            // for row 4 and 1 for row 5.
            var zoom = Mathf.Clamp01(1f / (rowCount + 1 - row) * 1.1f);

            // Horizontal jitter shrinks toward the nearest row, and vertical jitter grows toward
            // it.
            pos += new Vector2(Random.Range(-15f, 15f) * (1 - rFactor), Random.Range(-10f, 10f) * rFactor);

            //ствол пальмы
            var treeIndex = Random.Range(0, origTreeCount);
            // Template index 1 is swapped for 2 about 70% of the time. One reroll is made when the
            // pick repeats the previous trunk, and the reroll can still repeat it.
            if (treeIndex == 1 && Random.Range(0f, 1f) > 0.3f) treeIndex = 2;

            if (treeIndex == trunkLastIndex) treeIndex = Random.Range(0, origTreeCount);

            trunkLastIndex = treeIndex;

            var posData = origPalmsData[treeIndex];

            // Subtracting the scaled root offset puts the template's root marker on pos; the
            // result is floored to whole pixels.
            var realPos = pos - posData.posRoot * zoom;
            realPos = new Vector2(Mathf.Floor(realPos.x), Mathf.Floor(realPos.y));
            PalmKnot pkTrunk = null;
            // A trunk lying entirely left or right of the screen gets no knot, but the frond is
            // still placed from its computed position.
            if (realPos.x + origTrunks[treeIndex].Size.x * zoom > 0 && realPos.x < Size.x)
            {
                pkTrunk = new PalmKnot(treeIndex, realPos, zoom, row);
            }

            // The nearest row and rows marked frond-less return a trunk only.
            if (row == rowCount)
            {
                return new Palm(pkTrunk, null);
            }

            if (withoutFrond)
            {
                return new Palm(pkTrunk, null);
            }

            //листья

            var p = realPos + (posData.posTrunk * zoom);

            // The frond template is chosen independently of the trunk, with one reroll against the
            // previous frond; its leaves marker is placed on the trunk's top marker, scaled by the
            // same zoom.
            var treeIndex2 = Random.Range(0, origTreeCount);
            if (treeIndex2 == frondLastIndex) treeIndex2 = Random.Range(0, origTreeCount);

            frondLastIndex = treeIndex2;

            var posData2 = origPalmsData[treeIndex2];

            realPos = p - posData2.posLeaves * zoom;

            realPos = new Vector2(Mathf.Floor(realPos.x), Mathf.Floor(realPos.y));

            // A frond knot is made only when it overlaps the screen horizontally, so either knot
            // of the returned Palm may be null.
            PalmKnot pkFrond = null;
            if (realPos.x + origFronds[treeIndex2].Size.x * zoom > 0)
            {
                if (realPos.x < Size.x)
                {
                    pkFrond = new PalmKnot(treeIndex2, realPos, zoom, row);
                }
            }

            return new Palm(pkTrunk, pkFrond);
        }

        /// <summary>
        /// Draws the palms in generation order, far rows first. Each palm takes two sort orders
        /// (trunk, then frond one above it), so nearer palms cover farther ones.
        /// </summary>
        private void VisualizeCurrentPlot(bool showPokerClub = false)
        {
            var displayClub1 = showPokerClub;
            var displayClub2 = showPokerClub;

            var orderOffset = initPalmOrderInLayer;
            var plot = plots[currentPlot.x][currentPlot.y];

            var count = plot.palms.Count;
            for (var i = 0; i < count; i++)
            {
                var palm = plot.palms[i];

                SceneItemSprite ps = null, pl = null;

                if (palm.trunk != null)
                {
                    var visTrunk = true;
                    var trunk = palm.trunk;

                    var row = trunk.row;
                    // For trunks in rows 1 to 4, later palms are scanned from the list end back
                    // toward this one, and the scan stops at the first trunk outside the three
                    // nearest rows. If a near trunk's base centre lies within a quarter of the
                    // half-width difference, this trunk is hidden; half-widths 20 and 60 give a 10
                    // px threshold.
                    if (row <= 4)
                    {
                        var baseVector = origTrunks[trunk.knotIndex].Size * trunk.zoom / 2;
                        var trunkBasePos = trunk.position + new Vector2(baseVector.x, 0);

                        for (var j = count - 1; j >= i + 1; j--) // after current only
                        {
                            var anotherTrunk = plot.palms[j].trunk;
                            if (anotherTrunk != null)
                            {
                                var anotherRow = anotherTrunk.row;
                                if (anotherRow <= rowCount - 3)
                                {
                                    break;
                                }
                                
                                var anotherBaseVector = origTrunks[anotherTrunk.knotIndex].Size * anotherTrunk.zoom / 2;
                                var anotherTrunkBasePos = anotherTrunk.position + new Vector2(anotherBaseVector.x, 0);

                                if (Mathf.Abs(trunkBasePos.x - anotherTrunkBasePos.x) < (anotherBaseVector.x - baseVector.x) / 4)
                                {
                                    visTrunk = false;
                                    break;
                                }
                            }
                        }
                    }

                    // A hidden trunk takes no pool sprite, and VisualizePalm skips a null sprite.
                    if (visTrunk)
                    {
                        ps = GetPoolItem(trunk.knotIndex, true);
                    }
                }

                if (palm.frond != null)
                {
                    pl = GetPoolItem(palm.frond.knotIndex, false);
                }
                palm.VisualizePalm(orderOffset += 2, ps, pl);

                //покерный клуб за ближними стволами
                if (displayClub2 && palm.trunk != null)
                {
                    // poker_club2 is inserted once, after the first trunk whose row/rowCount
                    // exceeds 0.7 (rows 4 and 5 when rowCount is 5). It takes the current counter
                    // value and bumps the counter, so later palms draw over it.
                    var row = (float) palm.trunk.row / rowCount;
                    if (row > 0.7f)
                    {
                        displayClub2 = false;
                        var club2 = (SceneItemSprite) GetItem("poker_club2");
                        club2.Active = true;
                        club2.OrderInLayer = orderOffset++;
                    }
                }
                //покерный клуб за кустиками переднего плана
                if (displayClub1 && palm.frond != null)
                {
                    // Only foreground bushes have a row above rowCount, so poker_club1 goes in
                    // after the first bush and the remaining bushes draw over it.
                    var row = (float) palm.frond.row / rowCount;
                    if (row > 1f)
                    {
                        displayClub1 = false;
                        var club1 = (SceneItemSprite) GetItem("poker_club1");
                        club1.Active = true;
                        club1.OrderInLayer = orderOffset++;
                    }
                }
            }

            // The ground depends only on the coordinates: (x+y+1) mod (origGroundCount+1) picks
            // the ground with that 1-based number, and 0 shows none. With 3 grounds, plot (2,3)
            // gives 2 and plot (1,2) gives 0.
            var randomNumber = (currentPlot.x + currentPlot.y + 1) % (origGroundCount + 1);
            for (var i = grounds.Count; i > 0; i--)
            {
                grounds[i - 1].Active = i == randomNumber;
            }
        }

        /// <summary>
        /// With fade, it only plays a step sound and starts a 0.3 s fade to opaque; the move itself
        /// happens in GoToNextForestPlot when the tween completes.
        /// </summary>
        private void GoToForestPlot(Point n, bool fade = false)
        {
            if (fade)
            {
                // Stereo pan follows the direction: -0.5 for west, 0.5 for east and 0 for north or
                // south.
                var pan = 0f;
                if (n.x < currentPlot.x)
                {
                    pan = -0.5f;
                }
                else if (n.x > currentPlot.x)
                {
                    pan = 0.5f;
                }

                tracks[Random.Range(0, origWalkSoundCount)].Play(1, false, false, true, null, pan);

                nextPlot = n;
                fader.Active = true;
                fader.Alpha = 0;
                var descr = LeanTween.value(fader.GameObject, x => { fader.Alpha = x; }, fader.Alpha, 1, 0.3f);
                AnimationHandler.RegisterEx<SceneItemColorRect>(descr, fader, GoToNextForestPlot);
                return;
            }

            // Coordinates wrap across all four grid edges, so the forest has no border; with
            // plotLimit 3, x -1 becomes 6 and x 7 becomes 0.
            var dLimit = plotLimit * 2;
            if (n.x > dLimit) n.x = 0;
            if (n.x < 0) n.x = dLimit;
            if (n.y > dLimit) n.y = 0;
            if (n.y < 0) n.y = dLimit;
            currentPlot = n;

            ResetPoolItems();

            var withArrows = true;
            var displayClub = false;
            var plot = plots[currentPlot.x][currentPlot.y];
            // Only first visits count. In phase 1 each one increments uniqueSteps, and the else-if
            // chain fires at most one event per step and hides the arrows.
            if (!plot.isVisited)
            {
                //Generate next plot using existing passes
                if(phase == 1) //поиск в дефолтном лесу
                {
                    uniqueSteps++;

                    if (uniqueSteps == uniqueStepsToFindBanana) //банан найден
                    {
                        LuaHelper.CallFunction("extern_FindBanana");
                        withArrows = false;
                    }
                    else if (uniqueSteps == uniqueStepsToFindPokerChip1) //покерная фишка найдена
                    {
                        LuaHelper.CallFunction("extern_FindPokerChip1");
                        withArrows = false;
                    }
                    else if (uniqueSteps == uniqueStepsToGetStressed) //стресс
                    {
                        LuaHelper.CallFunction("extern_GetStressed");
                        withArrows = false;
                    }
                    else if (uniqueSteps == uniqueStepsToFindMonkeys) //найдены обезьяны
                    {
                        withArrows = false;
                        LuaHelper.CallFunction("extern_FindMonkeys");
                    }
                }

                // Passes are random here; path plots were already generated by GeneratePath, so
                // they keep their path passes.
                GeneratePlot(currentPlot);
            }

            //обработка путей в случае фазы поиска покерной фишки 2
            if(phase == 2)
            {
                // A move is on the path if it equals any path plot up to one past the last
                // visited, so stepping back along the path or one step forward is accepted. The
                // first matching index is recorded and the wrong-step count is cleared.
                var mustWrongStep = true;
                for (int i = 0, imax = lastVisitedPlotIndex + 1; i <= imax; i++)
                {
                    var step = _pathToClub[i];
                    if (n == step)
                    {
                        lastVisitedPlotIndex = i;
                        currentWrongStepCount = 0;
                        mustWrongStep = false;
                        break;
                    }
                }

                if (mustWrongStep)
                {
                    // Off-path moves add up until the path is rejoined; with allowedWrongStepCount
                    // 2, the third such move calls extern_WrongPath and hides the arrows.
                    currentWrongStepCount++;
                    if (currentWrongStepCount > allowedWrongStepCount)
                    {
                        withArrows = false;
                        LuaHelper.CallFunction("extern_WrongPath"); //слишком много неверных шагов
                    }
                }
                else
                {
                    // pokerChip2Found makes the chip event fire only once per puzzle setup.
                    if (!pokerChip2Found && currentPlot == _pathToClub[pokerChip2PlotIndex])
                    {
                        withArrows = false;
                        LuaHelper.CallFunction("extern_FindPokerChip2");

                        pokerChip2Found = true;
                    }

                    var lastStepIndex = _pathToClub.Count;
                    if (currentPlot == _pathToClub[lastStepIndex - 1])
                    {
                        withArrows = false;
                        LuaHelper.CallFunction("extern_FindClub");
                        displayClub = true;
                    }
                }
            }

            // Visualize current plot
            VisualizeCurrentPlot(displayClub);

            SetArrowsVisible(withArrows);
        }

        /// <summary>
        /// Completion callback of the fade-in: performs the move while the screen is covered, then
        /// fades back to transparent and deactivates the fader. A forced completion skips both.
        /// </summary>
        private void GoToNextForestPlot(ISceneItem group, bool forced)
        {
            if (forced)
            {
                return;
            }

            GoToForestPlot(nextPlot);

            var descr = LeanTween.value(fader.GameObject, x => { fader.Alpha = x; }, fader.Alpha, 0, 0.3f);
            AnimationHandler.RegisterEx<SceneItemColorRect>(descr, fader, (item, fcd) =>
            {
                fader.Active = false;
            });
        }

        /// <summary>
        /// Moves to (0,0) without fade, and only while the monkey step count has not been reached.
        /// In phase 1, (0,0) is generated at start, so this does not add a unique step.
        /// </summary>
        public void GoToForestPlotWithMonkey()
        {
            if (uniqueSteps < uniqueStepsToFindMonkeys)
            {
                GoToForestPlot(new Point(0, 0));
            }
        }

        //generate plots along the path to poker club
        private void GeneratePath()
        {
            // d encodes passes for GeneratePlot: +2 (south) when the previous step is further
            // south, +1 (north) when the next step is further north or for the last step, and 0
            // falls back to random. The path (3,3),(3,4),(4,4) gives 1, 2, 1.
            var n = _pathToClub.Count;
            for (var i = 0; i < n; i++)
            {
                var d = 0;
                if (i > 0)
                {
                    if (_pathToClub[i].y > _pathToClub[i - 1].y)
                    {
                        d += 2;
                    }
                }

                if (i < n - 1 && _pathToClub[i].y < _pathToClub[i + 1].y || i == n - 1)
                {
                    d++;
                }

                if (d == 0)
                {
                    d = -1;
                }

                GeneratePlot(_pathToClub[i], d);
            }

            // The chip plot index is drawn from n/3-1 up to n-3 because the upper bound is
            // exclusive; n 9 gives 2..6.
            pokerChip2PlotIndex = Random.Range(n / 3 - 1, n - 2);
            // -1 lets the first move to path[0] match as index 0.
            lastVisitedPlotIndex = -1;
            currentWrongStepCount = 0;
            pokerChip2Found = false;
        }

        /// <summary>
        /// Fades back to the last path plot reached and clears the wrong-step count; it relies on
        /// phase 2 having recorded at least the start plot.
        /// </summary>
        public void ReturnBack()
        {
            currentWrongStepCount = 0;
            GoToForestPlot(_pathToClub[lastVisitedPlotIndex], true);
        }

        /// <summary>
        /// When enabled, east and west are always shown, while north and south follow the current
        /// plot's passes.
        /// </summary>
        public void SetArrowsVisible(bool yesNo)
        {
            if (yesNo)
            {
                var plot = plots[currentPlot.x][currentPlot.y];
                arrowW.Active = true;
                arrowE.Active = true;
                arrowN.Active = plot.northPass;
                arrowS.Active = plot.southPass;
            }
            else
            {
                arrowW.Active = false;
                arrowE.Active = false;
                arrowN.Active = false;
                arrowS.Active = false;
            }
        }
    }
}
