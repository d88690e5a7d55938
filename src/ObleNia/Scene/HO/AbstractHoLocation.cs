/*
 * Runs a hidden-object search scene. On init it loads the found flags stored for this chapter and
 * scene, and it groups every scene item tagged as a hidden object under its group name, or under
 * its own name when it has no group. Each OnActivate rebuilds the session: forced and excluded
 * names come from OnPreprocessSearchList and Lua, the rest are picked at random, advanced mode
 * keeps one variant per group, and the first TaskListSize names fill task slots. Clicks go through
 * OnClickItem and PickItem into MarkTaskCompleted, which refills a freed slot once its mark
 * animation ends. Hints choose unfound items and may pan or zoom the camera before the hint
 * animations are created.
 */
using System;
using System.Collections.Generic;

using NLua;

using UnityEngine;

using ObleNia.Chapters;
using ObleNia.Scene.SceneItems;
using ObleNia.TaskSystem;

namespace ObleNia.Scene.HO
{
    public abstract class AbstractHoLocation : LocationScene, IHoLocation
    {
        /// <summary>
        /// Value extension under which found flags are stored per chapter and scene; _onInit,
        /// SerializeFoundItems and ClearFoundItems all read or write rows with it.
        /// </summary>
        public const string DbFoundExtension = "item_found";

        /// <summary>
        /// Rebuilt on every activation just before OnPreprocessSearchList, so
        /// Include/ExcludeFromSearchList only take effect when called from that step (or the Lua
        /// hook it calls); additions made at other times are dropped by the next activation.
        /// </summary>
        protected List<string> includedItems;
        protected List<string> excludedItems;
        /// <summary>
        /// Number of entries at the front of includedItems that were inserted with highOnTheList;
        /// it is passed to RandomShuffle as the first bound along with the list length.
        /// </summary>
        protected int highIncludedItemsCount;

        /// <summary>
        /// Ordered names for the whole session; the first slots are filled at activation and
        /// nextItemToFindIndex points at the next name to bring in when a slot frees.
        /// </summary>
        protected List<string> itemsToFind;
        protected int nextItemToFindIndex;

        /// <summary>
        /// Keyed by scene item id. In normal mode every variant of a group maps to one shared
        /// HOItemTask, so finding any variant decrements the same counter; in advanced mode only
        /// the chosen variant is registered.
        /// </summary>
        protected Dictionary<int, HOItemTask> curSearchList;

        protected abstract bool IsAdvancedHo { get; }

        /// <summary>
        /// Every hidden object by scene item id, built once in _onInit and never cleared.
        /// </summary>
        protected readonly Dictionary<int, IHiddenObject> hiddenObjects = new Dictionary<int, IHiddenObject>(100);
        /// <summary>
        /// Key - name of item, value - list of items with this name. Contains even single items.
        /// </summary>
        protected readonly Dictionary<string, List<IHiddenObject>> hoItems = new Dictionary<string, List<IHiddenObject>>(100, StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Index of the variant chosen per group in advanced mode; entries start at 0 and are
        /// overwritten in OnActivate.
        /// </summary>
        protected Dictionary<string, int> hoItemsIndexes = new Dictionary<string, int>(100);

        protected HashSet<string> foundItems;
        /// <summary>
        /// Names persisted as found; loaded in _onInit, extended by SerializeFoundItems and emptied
        /// by ClearFoundItems. foundItems is the per-activation copy minus excluded names and
        /// inactive groups.
        /// </summary>
        protected readonly HashSet<string> foundItemsRaw = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        protected abstract IHintsManager HintsManager { get; }

        protected LocaleManager.LocaleGroup LocaleItems { get; private set; }

        protected PolygonsCache PolygonsCache { get; private set; }

        public int ItemsToFindTotal { get; protected set; }
        public int ItemsFound { get; protected set; }

        public override IGameCursor GameCursor
        {
            get { return global::Game.GameCursor.Instance; }
        }

        /// <summary>
        /// Bad-click penalty window: when badClicksInPeriod consecutive bad clicks fall within
        /// badClicksTime seconds, the Lua penalty hook runs; badClicksList holds their timestamps
        /// and badClickIdx counts how many slots are filled.
        /// </summary>
        protected int badClicksInPeriod = 4;
        protected float badClicksTime = 5f;
        protected List<float> badClicksList;
        protected int badClickIdx;

        protected bool searchComplete;

        /// <summary>
        /// Runs after every click and every drag start or end; the base version only notifies Lua
        /// of bad clicks.
        /// </summary>
        protected virtual void AfterClickItem(bool isGoodClick)
        {
            if(!isGoodClick)
            {
                _onBadClickLua();
            }
        }

        protected override void _onInit()
        {
            base._onInit();

            LocaleItems = LocaleManager.Instance.GetItemsGroup(SceneName, true);

            PolygonsCache = GetComponent<PolygonsCache>();

            // The result is column data: "name" and "value" lists of equal length. Each value is
            // converted to bool, and only the rows that are true go into foundItemsRaw.
            var foundData = DataAccess.Instance.SceneValuesGetByExt(ChaptersManager.Instance.CurChapterName, SceneName, DbFoundExtension);
            var names = foundData["name"];
            var values = foundData["value"];
            for(int i = 0; i < names.Count; i++)
            {
                var isFound = (bool)Convert.ChangeType(values[i], typeof(bool));
                if(!isFound) continue;
                foundItemsRaw.Add((string)names[i]);
            }

            // Items without IHOParams or with an empty group name become one-element groups keyed
            // by their own name. Grouped items share a list keyed by group name. A name that
            // repeats an existing key, case-insensitively, makes Dictionary.Add throw.
            foreach(var objItem in SceneItemsCollection.Objects)
            {
                if(!IsHO(objItem)) continue;
                var hoParams = objItem.GameObject.GetComponent<IHOParams>();
                var hiddenObject = new HiddenObject(objItem, hoParams);
                hiddenObjects.Add(objItem.Id, hiddenObject);
                if(hoParams == null || string.IsNullOrEmpty(hoParams.GroupName))
                {
                    hoItems.Add(objItem.Name, new List<IHiddenObject> { hiddenObject });
                    hoItemsIndexes.Add(objItem.Name, 0);
                }
                else
                {
                    List<IHiddenObject> items;
                    if(!hoItems.TryGetValue(hoParams.GroupName, out items))
                    {
                        items = new List<IHiddenObject>();
                        hoItems.Add(hoParams.GroupName, items);
                      hoItemsIndexes.Add(hoParams.GroupName,0);
                    }
                    items.Add(hiddenObject);
                }
            }

            // AllTasksMarked is the callback of this handler; each task mark animation is
            // registered with it in MarkTaskCompleted.
            markEventsHandler = new MultipleEventsHandler(AllTasksMarked);

            // The list is sized to badClicksInPeriod slots so that RandomClickChecker can assign
            // by index during its filling phase.
            badClicksList = new List<float>(badClicksInPeriod);
            badClicksList.Resize(badClicksInPeriod, 0);
        }

        protected abstract int TaskListSize { get; }

        #region Luas

        /// <summary>
        /// Each Lua helper returns the bool from LuaHelper.CallFunction, and callers treat true as
        /// "the script handled it". When it is false they fall back to the C# behaviour.
        /// </summary>
        protected bool _isItemMovableLua(ISceneItem item, out bool result)
        {
            return LuaHelper.CallFunction("extern_IsItemMovable", out result, item);
        }

        protected bool _onPreprocessSearchListLua()
        {
            return LuaHelper.CallFunction("extern_OnPreprocessSearchList");
        }

        protected bool _onPickItemLua(ISceneItem item)
        {
            return LuaHelper.CallFunction("extern_OnPickItem", item);
        }

        protected bool _startItemFoundAnimLua(ISceneItem item)
        {
            return LuaHelper.CallFunction("extern_StartItemFoundAnim", item);
        }

        protected bool _onBadClickLua()
        {
            return LuaHelper.CallFunction("extern_OnBadClick");
        }

        protected bool _onPenaltyForBadClicksLua()
        {
            return LuaHelper.CallFunction("extern_OnPenaltyForBadClicks");
        }

        protected bool _searchCompleteLua()
        {
            return LuaHelper.CallFunction("extern_SearchComplete");
        }

        protected bool _allObjectsFoundLua()
        {
            return LuaHelper.CallFunction("extern_AllObjectsFound");
        }

        /// <summary>
        /// Takes the Lua table's values, not its keys, as item names. The explicit string
        /// conversion in the foreach means every value must be a string.
        /// </summary>
        protected bool _getRandomItemsLua(out List<string> returnValues)
        {
            returnValues = null;
            LuaTable values;
            if(!LuaHelper.CallFunction("extern_GetRandomItems", out values))
            {
                return false;
            }
            var keys = values.Values;
            returnValues = new List<string>(keys.Count);
            foreach(string key in keys)
            {
                returnValues.Add(key);
            }
            return true;
        }

        protected bool _getAmountOfItemsToFindLua(out int size)
        {
            return LuaHelper.CallFunction("extern_GetAmountOfItemsToFind", out size);
        }

        #endregion

        #region Level logic

        /// <summary>
        /// Order matters: state is reset and fresh include/exclude lists are created before
        /// OnPreprocessSearchList fills them, and both the found set and the random pool are
        /// derived only after that.
        /// </summary>
        protected override void OnActivate()
        {
            _onActivate();

            _onActivateLua();

            searchComplete = false;

            badClickIdx = 0;

            highIncludedItemsCount = 0;
            includedItems = new List<string>();
            excludedItems = new List<string>();
            OnPreprocessSearchList();

            foundItems = new HashSet<string>(foundItemsRaw, StringComparer.OrdinalIgnoreCase);
            foundItems.ExceptWith(excludedItems);

            var itemNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var itemsToSearch = new List<List<IHiddenObject>>(hoItems.Count);
            // A group counts as unavailable when its first variant is inactive. It is dropped from
            // the candidates and from foundItems.
            foreach(var item in hoItems)
            {
                var objects = item.Value;
                if(!objects[0].Active)
                {
                    foundItems.Remove(objects[0].HOItemName);
                    continue;
                }
                itemNames.Add(item.Key);
                itemsToSearch.Add(item.Value);
            }

            // Forced and excluded names leave the random pool, so a forced name is never picked
            // twice. A name both included and excluded still stays on the list through
            // includedItems.
            itemNames.ExceptWith(includedItems);
            itemNames.ExceptWith(excludedItems);

            // Forced groups are made visible even if they were switched off in the scene.
            for(var i = includedItems.Count - 1; i >= 0; i--)
            {
                var list = hoItems[includedItems[i]];
                for(var j = 0; j < list.Count; j++)
                {
                    list[j].Active = true;
                }
            }

            // A negative amount means "everything available". For example, 10 pool names and 2
            // forced names give 12.
            var amountOfItemsToFind = _GetAmountOfItemsToFind();
            if(amountOfItemsToFind < 0)
            {
                amountOfItemsToFind = itemNames.Count + includedItems.Count;
            }

            ItemsFound = 0;

            // The random count excludes the forced names: an amount of 8 with 2 forced names asks
            // for 6. A list returned by Lua is used as-is and ignores this count.
            var randomItems = _GetRandomItems(itemNames, amountOfItemsToFind - includedItems.Count);

            itemsToFind = new List<string>(includedItems);
            itemsToFind.AddRange(randomItems);
            itemsToFind.RandomShuffle(highIncludedItemsCount, itemsToFind.Count);

            ItemsToFindTotal = itemsToFind.Count;

            // Advanced mode keeps one variant per active group, in dictionary order.
            // randomItemsSet maps a later group index to the variants whose rect overlaps a
            // variant already chosen. A group picks randomly among its free variants, and only
            // when all are covered does it fall back to polygon-area comparison.
            if(IsAdvancedHo)
            {
                var randomItemsSet = new Dictionary<int, HashSet<int>>(hoItems.Count); //Collider index, Covered items indexes
                var itemsToSearchCount = itemsToSearch.Count;
                for(var i = 0; i < itemsToSearchCount; i++)
                {
                    var objects = itemsToSearch[i];
                    var objectsCount = objects.Count;

                    int randomIndex;
                    HashSet<int> objectCollisionSet;
                    if(randomItemsSet.TryGetValue(i, out objectCollisionSet))
                    {
                        if(objectsCount - objectCollisionSet.Count == 0)
                        {
                            //Decide which item we need exclude of the list, if all items are covered
                            //Item index with the smallest covered area will be selected
                            var greatestCoveredItem = 0;
                            double greatestCoveredArea = double.MaxValue;
                            var clipper = new ClipperLib.Clipper(); //Optimization
                            var objectsToFind = itemsToSearch[i];
                            for(var j = 0; j < objectsToFind.Count; j++) //Iterate through all current collider object variations
                            {
                                var item = PolygonsCache.Collection[objectsToFind[j].Id];

                                double coveredArea = 0; // All parts of current object collider, covered by other objects to find (aggregate by all the variations)
                                // Only groups before i are checked. Their non-chosen variants were
                                // already deactivated, so only the chosen variants add to the
                                // covered area.
                                for(var k = 0; k < i; k++) //Iterate through all other objects, which previously placed on the scene (without current)
                                {
                                    for(var l = 0; l < itemsToSearch[k].Count; l++)
                                    {
                                        var objToSearch = itemsToSearch[k][l].SceneItem;
                                        if(!objToSearch.Active) continue;
                                        var objItem = PolygonsCache.Collection[objToSearch.Id];
                                        // The bounding-rect test is a cheap filter before the
                                        // Clipper intersection; non-overlapping rects cannot
                                        // intersect.
                                        if(!item.Rect.Overlaps(objItem.Rect)) continue;

                                        var resultPaths = new List<List<ClipperLib.IntPoint>>();
                                        clipper.Clear();
                                        clipper.AddPaths(item.Paths, ClipperLib.PolyType.ptSubject, true);
                                        clipper.AddPaths(objItem.Paths, ClipperLib.PolyType.ptClip, true);
                                        // Intersects this variant's collider polygons with the
                                        // other item's, and the areas of the resulting paths are
                                        // summed into coveredArea.
                                        clipper.Execute(ClipperLib.ClipType.ctIntersection, resultPaths, ClipperLib.PolyFillType.pftNonZero, ClipperLib.PolyFillType.pftNonZero);
                                        for(var m = 0; m < resultPaths.Count; m++)
                                        {
                                            coveredArea += ClipperLib.Clipper.Area(resultPaths[m]);
                                        }
                                    }
                                }
                                if(coveredArea < greatestCoveredArea)
                                {
                                    greatestCoveredArea = coveredArea;
                                    greatestCoveredItem = j;
                                }
                            }
                            randomIndex = greatestCoveredItem;
                        }
                        else
                        {
                            var freeCells = new List<int>(objectsCount - objectCollisionSet.Count);
                            for(var j = 0; j < objectsCount; j++)
                            {
                                if(objectCollisionSet.Contains(j))
                                {
                                    continue;
                                }
                                freeCells.Add(j);
                            }
                            randomIndex = freeCells[UnityEngine.Random.Range(0, freeCells.Count)];
                        }
                    }
                    else
                    {
                        randomIndex = UnityEngine.Random.Range(0, objects.Count);
                    }
                    // Records the choice so that AddToSearchList can register the chosen variant's
                    // id.
                    hoItemsIndexes[itemsToSearch[i][0].GroupName] = randomIndex;
                    // All other variants are hidden. For the chosen one, any still-active variant
                    // of a later group whose rect overlaps it is marked as covered. Example: group
                    // 0 picks variant 1, which overlaps group 2 variant 0, giving
                    // randomItemsSet[2] = {0}.
                    for (var j = 0; j < objectsCount; j++)
                    {
                        var item = objects[j].SceneItem;
                        if(j != randomIndex)
                        {
                            item.Active = false;
                            continue;
                        }

                        var randomItemRect = PolygonsCache.Collection[item.Id].Rect;
                        for(var k = i + 1; k < itemsToSearchCount; k++)
                        {
                            var listToCheck = itemsToSearch[k];
                            for(var l = 0; l < listToCheck.Count; l++)
                            {
                                var itemToCheck = listToCheck[l].SceneItem;
                                if(!itemToCheck.Active) continue;
                                var rectToCheck = PolygonsCache.Collection[itemToCheck.Id].Rect;
                                if(randomItemRect.Overlaps(rectToCheck))
                                {
                                    if(!randomItemsSet.TryGetValue(k, out objectCollisionSet))
                                    {
                                        objectCollisionSet = new HashSet<int>();
                                        randomItemsSet.Add(k, objectCollisionSet);
                                    }
                                    objectCollisionSet.Add(l);
                                }
                            }
                        }
                    }
                }
            }

            // Slot count is the smaller of the panel size and the total. With TaskListSize 6 and
            // 10 names, slots 0–5 are filled and nextItemToFindIndex becomes 6.
            var itemsTaskSize = Mathf.Min(TaskListSize, ItemsToFindTotal);
            curSearchList = new Dictionary<int, HOItemTask>(itemsTaskSize);
            for(var i = 0; i < itemsTaskSize; i++)
            {
                AddToSearchList(itemsToFind[i], i);
            }
            nextItemToFindIndex = itemsTaskSize;
        }

        /// <summary>
        /// Registers ids for one name under task slot taskTextIndex. Dictionary.Add throws if an id
        /// is already registered, so a name may occupy at most one active slot at a time.
        /// </summary>
        protected virtual void AddToSearchList(string hoItemName, int taskTextIndex)
        {
            var objects = hoItems[hoItemName];
            var itemTask = new HOItemTask { textContentIdx = taskTextIndex };
            string itemName;
            if(IsAdvancedHo)
            {
                // Count 0 makes the first find complete the task: MarkTaskCompleted decrements it
                // to -1, which is not above 0.
                itemTask.count = 0;
                var hiddenObject = objects[hoItemsIndexes[hoItemName]];
                curSearchList.Add(hiddenObject.Id, itemTask);
                itemName = hiddenObject.Name;
            }
            else
            {
                var objectsCount = objects.Count;
                // A group of 3 gets count 3 and must be found three times (3→2→1→0). A single item
                // gets 0 and completes on its first find, like the advanced case.
                itemTask.count = objectsCount != 1 ? objectsCount : 0;
                for(var i = 0; i < objectsCount; i++)
                {
                    curSearchList.Add(objects[i].Id, itemTask);
                }
                itemName = hoItemName;
            }

            // The slot may be reused from a finished task, so it is reset before new data is
            // written.
            var task = GetTask(taskTextIndex);
            task.ResetToDefault();
            SetTaskData(taskTextIndex, itemName, itemTask.count);
            OnAddToSearchList(itemName, taskTextIndex);
        }

        protected virtual List<string> _GetRandomItems(HashSet<string> sourceList, int count)
        {
            List<string> list;
            // The Lua list takes precedence, and the abstract picker runs only when no script
            // handled the call.
            return !_getRandomItemsLua(out list) ? GetRandomItems(sourceList, count) : list;
        }

        protected abstract List<string> GetRandomItems(HashSet<string> sourceList, int numberOfItems);

        protected virtual int _GetAmountOfItemsToFind()
        {
            int value;
            // The Lua amount takes precedence; a negative result from either source is read by
            // OnActivate as "all".
            return !_getAmountOfItemsToFindLua(out value) ? GetAmountOfItemsToFind() : value;
        }

        protected abstract int GetAmountOfItemsToFind();

        public virtual void MarkItemAsFound(string itemName)
        {
            // Unknown names are ignored silently.
            var item = SceneItemsCollection.Get(itemName);
            if(item != null)
            {
                MarkItemAsFound(item);
            }
        }

        protected virtual void MarkItemAsFound(ISceneItem item)
        {
            // Disabled is set first so that CreateItemsAvailableForHintList skips the item while
            // its found animation still runs.
            item.Disabled = true;

            StartItemFoundAnim(item);

            MarkTaskCompleted(item);
        }

        protected virtual void StartItemFoundAnim(ISceneItem item)
        {
            // A true result means the script plays the animation and must later call
            // CompleteItemFoundAnim; otherwise the item is hidden at once.
            var needAnim = _startItemFoundAnimLua(item);
            if(needAnim)
            {
                return;
            }
            CompleteItemFoundAnim(item, false);
        }

        /// <summary>
        /// Deactivates found item
        /// </summary>
        public void CompleteItemFoundAnim(ISceneItem item, bool forced)
        {
            item.Active = false;
        }

        public virtual void MarkTaskCompleted(string itemName)
        {
            var item = SceneItemsCollection.Get(itemName);
            if(item != null)
            {
                MarkTaskCompleted(item);
            }
        }

        protected virtual void MarkTaskCompleted(ISceneItem item)
        {
            // The id must be in curSearchList, or the indexer throws KeyNotFoundException. The id
            // is removed whether or not the task finishes, so each variant counts once.
            var itemTask = curSearchList[item.Id];
            curSearchList.Remove(item.Id);
            if(--itemTask.count > 0)
            {
                SetTaskData(itemTask.textContentIdx, hiddenObjects[item.Id].HOItemName, itemTask.count);
            }
            else
            {
                // ItemsFound counts completed tasks (names), not individual variants.
                ItemsFound++;
                var textContent = GetTask(itemTask.textContentIdx);
                // The task panel marks the slot and reports back through markEventsHandler; when
                // the mark finishes, OnTaskCompleteAnimFinish refills that slot.
                textContent.SetMarked(markEventsHandler.AddEvent(() => 
                {
                    OnTaskCompleteAnimFinish(itemTask);
                }));

                // The search is complete only when no ids remain registered and no names wait to
                // enter a slot.
                if(curSearchList.Count == 0 && nextItemToFindIndex >= itemsToFind.Count)
                {
                    SearchComplete();
                }
            }
        }

        protected virtual void SearchComplete()
        {
            // The flag is set before the Lua call so that AllTasksMarked, which may run later,
            // sees it.
            searchComplete = true;
            _searchCompleteLua();
        }

        protected virtual void OnTaskCompleteAnimFinish(HOItemTask itemTask)
        {
            // The freed slot index is reused for the next pending name; once all names are used
            // the slot stays marked.
            if(nextItemToFindIndex < itemsToFind.Count)
            {
                var itemToFind = itemsToFind[nextItemToFindIndex];
                AddToSearchList(itemToFind, itemTask.textContentIdx);

                nextItemToFindIndex++;
            }
        }

        protected MultipleEventsHandler markEventsHandler;

        protected virtual void AllTasksMarked()
        {
            // Mark animations that finish before the last task completes reach this point with
            // searchComplete still false and do nothing.
            if(!searchComplete)
            {
                return;
            }

            AllObjectsFound();
        }

        protected virtual void AllObjectsFound()
        {
            _allObjectsFoundLua();
        }

        protected abstract ObleNia.TaskSystem.ITask GetTask(int index);

        protected virtual void OnAddToSearchList(string hoItemName, int taskIndex)
        {
        }

        protected virtual void OnPreprocessSearchList()
        {
            _onPreprocessSearchListLua();
        }

        public void IncludeToSearchList(string itemName, bool highOnTheList = false)
        {
            if(IsAdvancedHo)
            {
                // Advanced mode does not support manual inclusion, and the call throws there.
                throw new NotImplementedException(string.Format("{0}: method IncludeToSearchList() doesn't supported in Advanced HO mode!", GetType()));
            }

            if(!hoItems.ContainsKey(itemName))
            {
                Debug.LogErrorFormat("Scene '{0}': couldn't include item '{1}' to search list because item doesn't exist!", SceneName, itemName);
                return;
            }

            if(highOnTheList)
            {
                // High-priority names keep their call order at the front: including A high, B
                // high, then C gives [A, B, C] with a count of 2. Duplicates are not checked.
                includedItems.Insert(highIncludedItemsCount++, itemName);
            }
            else
            {
                includedItems.Add(itemName);
            }
        }

        public void ExcludeFromSearchList(string itemName)
        {
            if(IsAdvancedHo)
            {
                throw new NotImplementedException(string.Format("{0}: method ExcludeFromSearchList() doesn't supported in Advanced HO mode!", GetType()));
            }

            if(!hoItems.ContainsKey(itemName))
            {
                Debug.LogErrorFormat("Scene '{0}': couldn't exclude item '{1}' from search list because item doesn't exist!", SceneName, itemName);
                return;
            }

            // Exclusion only removes the name from the random pool and from foundItems; it does
            // not remove a forced name.
            excludedItems.Add(itemName);
        }

        protected abstract void SetTaskData(int taskIndex, string itemName, int itemIndex);

        protected string GetLocalizedName(string key, int index = 0)
        {
            // Index 0 uses the key itself; index 2 looks up "key_2".
            return LocaleItems.GetString(index == 0 ? key : TextUtils.FArgs("{0}_{1}", key, index));
        }

        #endregion

        #region Input processment

        protected override void OnClick(ISceneItem item)
        {
            var isGoodClick = false;
            // With nothing on the cursor, a click counts as good only when OnClickItem accepts the
            // item. A good click resets the bad-click streak; a bad one adds to it and plays the
            // bad-click sound.
            if(!IsItemOnCursor())
            {
                if(item != null && OnClickItem(item))
                {
                    isGoodClick = true;
                    SuccessClickChecker();
                    RandomClickReset();
                }
                if(!isGoodClick)
                {
                    RandomClickChecker();
                    SuccessClickReset();
                    PlayBadClickSound();
                }
            }
            else if(OnClickWithItemOnCursor())
            {
                isGoodClick = true;
                SuccessClickChecker();
                RandomClickReset();
            }
            else
            {
                SuccessClickReset();
                PlayItemWrongApplySound();
            }

            AfterClickItem(isGoodClick);

            PlayClickEffect();
        }

        protected override bool OnClickItem(ISceneItem item)
        {
            bool handledByScript;
            // When the script handler runs and returns true, the click counts as good without the
            // built-in search check.
            if(_onClickItemLua(item, out handledByScript))
            {
                if(handledByScript)
                {
                    return true;
                }
            }

            // An id not registered in curSearchList counts as a bad click.
            if(!IsObjectToFind(item.Id))
            {
                return false;
            }
            PickItem(item);
            return true;
        }

        public bool IsObjectToFind(int itemId)
        {
            return curSearchList.ContainsKey(itemId);
        }

        public virtual void PickItem(ISceneItem item)
        {
            // An active hint on the item is cancelled before the item is marked, so no hint
            // animation is left on a found item.
            if(HintsManager.HintedItems.Contains(item))
            {
                HintsManager.CancelHintAnimation(item);
            }
            MarkItemAsFound(item);
            PlayItemFoundSound();
            _onPickItemLua(item);
        }

        protected override void OnDragBegin(ISceneItem item)
        {
            // A movable item is picked as soon as a drag starts on it, and the drag start is
            // reported to AfterClickItem as a good click.
            if(!IsItemOnCursor() && item != null && IsItemMovable(item))
            {
                OnClickItem(item);
                AfterClickItem(true);
            }
        }

        protected override void OnDragEnd(ISceneItem item)
        {
            // Only a drag that put an item on the cursor is resolved here; a failed drop resets
            // the success streak but does not count as a bad click.
            if(IsItemOnCursor() && itemGotByDrag)
            {
                var isGoodClick = false;
                if(OnClickWithItemOnCursor())
                {
                    isGoodClick = true;
                    SuccessClickChecker();
                }
                else
                {
                    SuccessClickReset();
                }
                AfterClickItem(isGoodClick);
            }
        }

        protected virtual bool IsItemMovable(ISceneItem item)
        {
            bool result;
            if(_isItemMovableLua(item, out result))
            {
                return result;
            }
            // Without a Lua handler, no item is movable.
            return false;
        }

        protected virtual void RandomClickChecker()
        {
            // Filling phase: timestamps go into slots 0 to period−1 and nothing is checked until
            // the last slot is filled. After that each bad click drops the oldest time and appends
            // the new one.
            if(badClickIdx < badClicksInPeriod)
            {
                badClicksList[badClickIdx] = Time.time;

                if(++badClickIdx < badClicksInPeriod)
                {
                    return;
                }
            }
            else
            {
                badClicksList.RemoveAt(0);
                badClicksList.Add(Time.time);
            }

            // Compares the newest and oldest of the last badClicksInPeriod times. Bad clicks at 1,
            // 2, 3 and 4.5 s give 3.5 < 5, so the penalty runs and the streak restarts. Clicks at
            // 1, 2, 3 and 7 give 6, so the window keeps sliding.
            var dif = badClicksList[badClicksInPeriod - 1] - badClicksList[0];
            if(dif < badClicksTime)
            {
                RandomClickReset();
                _onPenaltyForBadClicksLua();
            }
        }

        protected virtual void RandomClickReset()
        {
            // Only the fill index is reset, so later bad clicks overwrite the stored times from
            // slot 0.
            badClickIdx = 0;
        }

        protected virtual void SuccessClickChecker()
        {
        }

        protected virtual void SuccessClickReset()
        {
        }

        #endregion Input processment

        #region Hints

        public override bool IsSceneDragEnabled
        {
            // Scene dragging is blocked while the camera moves for a hint.
            get { return !_movingByHint && base.IsSceneDragEnabled; }
        }

        public IHiddenObject GetHiddenObject(string objName)
        {
            var item = SceneItemsCollection.Get(objName);
            IHiddenObject result;
            // Returns null and logs an error when the name is unknown or the item is not a hidden
            // object.
            if(item != null && hiddenObjects.TryGetValue(item.Id, out result))
            {
                return result;
            }
            Debug.LogErrorFormat("AbstractHoLocation: There is no hidden object with name '{0}'!", objName);
            return null;
        }

        public IHiddenObject GetHiddenObject(int objId)
        {
            IHiddenObject result;
            if(hiddenObjects.TryGetValue(objId, out result))
            {
                return result;
            }
            Debug.LogErrorFormat("AbstractHoLocation: There is no hidden object with id '{0}'!", objId);
            return null;
        }

        public IList<IHiddenObject> GetGroup(string groupName)
        {
            List<IHiddenObject> group;
            if(!hoItems.TryGetValue(groupName, out group))
            {
                return null;
            }

            // Returns null for unknown names and for one-element groups; real groups are returned
            // as a read-only wrapper over the shared list.
            return group.Count <= 1 ? null : group.AsReadOnly();
        }

        /// <summary>
        /// Hint for the item will be indicated and completed in nearest time.
        /// If numberOfHints is not specified, will indicate global maximum simultaneous hints.
        /// </summary>
        public virtual List<int> ShowHint(int numberOfHints = 1)
        {
            // A second hint request during a hint camera move is ignored.
            if(_movingByHint)
            {
                return null;
            }

            // A count below 1 means "the configured maximum"; the Lua config number arrives as a
            // double and replaces the default of 3 when present.
            if(numberOfHints < 1)
            {
                numberOfHints = 3; //Default value
                var value = LuaAppConfig.LuaHelper.LuaObject["multihint_objects_count"];
                if(value != null)
                {
                    numberOfHints = (int)(double)value;
                }
            }

            var itemsList = new List<int>(numberOfHints);

            var listOfObjectNamesAvailableForHint = CreateItemsAvailableForHintList();

            //Get items to hint
            for(var i = 0; i < numberOfHints; i++)
            {
                // Each attempt may return null, so fewer hints than requested can result. Asking
                // for 3 with 2 candidates gives at most 2 unless the Lua hook supplies an id.
                var itemForHint = GetItemForHint(listOfObjectNamesAvailableForHint, itemsList);
                if(itemForHint.HasValue)
                {
                    itemsList.Add(itemForHint.Value);
                }
            }

            if(itemsList.Count == 0)
            {
                return null;
            }

            // The camera is repositioned only when scene dragging is enabled; otherwise hints are
            // created at once.
            if(IsSceneDragEnabled)
            {
                //Get rect which general contains all hinted items
                var unitedItemsRect = new Rect { xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue };
                // Builds a bounding rect from each item's Position and Size, with Position taken
                // as the minimum corner.
                for(var i = 0; i < itemsList.Count; i++)
                {
                    var item = SceneItemsCollection.Get(itemsList[i]);
                    var itemPos = item.Position;
                    var itemSize = item.Size;
                    if(itemPos.x < unitedItemsRect.xMin) unitedItemsRect.xMin = itemPos.x;
                    if(itemPos.x + itemSize.x > unitedItemsRect.xMax) unitedItemsRect.xMax = itemPos.x + itemSize.x;
                    if(itemPos.y < unitedItemsRect.yMin) unitedItemsRect.yMin = itemPos.y;
                    if(itemPos.y + itemSize.y > unitedItemsRect.yMax) unitedItemsRect.yMax = itemPos.y + itemSize.y;
                }

                //Get camera rect
                var camera = SceneCamera;
                var camRect = CameraTools.CameraManager.GetCameraWorldRect(camera);

                //Create camera rect with allowed bounds by a chapter
                var camAllowedBounds = camRect;
                var curChapter = ChaptersManager.Instance.CurChapter;
                if(curChapter != null)
                {
                    // Only the vertical bounds are narrowed. With camRect y 0 and height 10 and a
                    // border of y 0.1 and height 0.8, the allowed area runs from y 1 with height
                    // 8.
                    var chapterBorder = curChapter.SceneViewArea; //As percent of camera rect ('camRect')
                    // Offsets for camera rect by Y
                    camAllowedBounds.y = camRect.y + chapterBorder.y * camRect.height;
                    // Size for camera rect by Y
                    camAllowedBounds.height = chapterBorder.height * camRect.height;
                }

                // Any hinted item reaching past any edge of the allowed area triggers a camera
                // move.
                var hintedObjsNotCompletelyFitsInCamRect = unitedItemsRect.xMin < camAllowedBounds.xMin || unitedItemsRect.yMin < camAllowedBounds.yMin ||
                    unitedItemsRect.xMax > camAllowedBounds.xMax || unitedItemsRect.yMax > camAllowedBounds.yMax;
                
                if(hintedObjsNotCompletelyFitsInCamRect)
                {
                    _movingByHint = true; //Get possible to block input in scene by hint

                    //Decide target position for camera before its movement
                    var moveTargetPosition = new Vector3(
                        (float)Math.Round(unitedItemsRect.x + unitedItemsRect.width / 2),
                        (float)Math.Round(unitedItemsRect.y + unitedItemsRect.height / 2),
                        camera.transform.position.z);

                    //Define lambda for camera movement
                    Action<Vector2> moveCamera = pos => 
                    {
                        // The value is used as the tween duration: half the distance measured in
                        // camera heights. A distance of 10 with a height of 10 gives 0.5 s, and
                        // easing is added only above 0.5 s.
                        var speed = Vector2.Distance(pos, camera.transform.position) / camRect.height * 0.5f;
                        var tween = LeanTween.move(camera.gameObject, pos, speed);
                        if(speed > 0.5f)
                        {
                            tween.setEase(LeanTweenType.easeInOutCubic);
                        }
                        // The tween end always clears _movingByHint through PositioningForHintEnd;
                        // a forced end skips creating the hints.
                        AnimationHandler.RegisterEx(tween, (id, forced) =>
                        {
                            PositioningForHintEnd(forced, itemsList);
                        });
                    };

                    /*  Ideal situation: camera without changing zoom can focus its center at target position (farther than bounds).
                        Camera can move by X and Y axis without other objects becoming visible.
                        This condition is fulfilled if there are 1 hint item or camera is not zoomed out currently */
                    if(itemsList.Count == 1 || Math.Abs(camera.orthographicSize - CameraMaxSize) < 8)
                    {
                        // The target is clamped using half the current view extents so that the
                        // camera stays within scene bounds.
                        ValidateCameraPosition(ref moveTargetPosition, camRect.width * 0.5f, camRect.height * 0.5f);

                        moveCamera(moveTargetPosition);
                    }
                    else
                    {
                        /*  Another situation: to completely focus camera at target needs zooming to load to shadow the additional objects.
                            Procedure will be the following:
                            1) ensure that world position of the target is correct and limit it if necessary
                            2) decrease ortho size to get object off-screen (by X and Y axis)
                            3) move camera
                            4) increase size to get object on-screen */

                        var orthoSize = CameraMaxSize;
                        var aspect = (float)Screen.width / (float)Screen.height;

                        // The target is clamped with the extents the view will have at
                        // CameraMaxSize, since the move happens after the size tween.
                        ValidateCameraPosition(ref moveTargetPosition, orthoSize * aspect, orthoSize);

                        // Tweens the orthographic size from its current value to CameraMaxSize
                        // over 0.4 s, clamping the position every frame so that the view never
                        // leaves the bounds while the size changes.
                        var tween = LeanTween.value(camera.gameObject, value =>
                        {
                            camera.orthographicSize = value;

                            var newPos = camera.transform.position;
                            ValidateCameraPosition(ref newPos, value * aspect, value);
                            camera.transform.position = newPos;
                        },
                        camera.orthographicSize, orthoSize, 0.4f).setEase(LeanTweenType.easeOutCubic);
                        AnimationHandler.RegisterEx(tween, (id, forced) =>
                        {
                            // The final size is handed to CameraManager. A forced end finishes
                            // without hints; otherwise the pan starts from the new size.
                            CameraTools.CameraManager.SetOrthographicSize(camera, camera.orthographicSize);
                            if(forced)
                            {
                                PositioningForHintEnd(true, itemsList);
                            }
                            else
                            {
                                moveCamera(moveTargetPosition);
                            }
                        });
                    }
                }
                else
                {
                    PositioningForHintEnd(false, itemsList);
                }
            }
            else
            {
                PositioningForHintEnd(false, itemsList);
            }

            // The sound and the return value come right away, even when the hints themselves
            // appear only after the camera move.
            PlayShowHintSound();

            return itemsList;
        }

        private bool _movingByHint;

        protected void PositioningForHintEnd(bool forced, IList<int> itemsList)
        {
            // Clears the input block in every case; hints are created only when the positioning
            // was not forced.
            _movingByHint = false;
            if(!forced)
            {
                CreateHints(itemsList);
            }
        }

        /// <summary>
        /// Базовый функционал создания хинта. Данный метод можно переопределить для создания новых типов хинтов.
        /// </summary>
        /// <param name="itemsIdList">Список объектов, к которым должны привязаны хинты.</param>
        protected virtual void CreateHints(IList<int> itemsIdList)
        {
            // Runs only after positioning finished without being forced, so every id here was
            // chosen by ShowHint.
            for(int i = 0; i < itemsIdList.Count; i++)
            {
                //Create hint
                HintsManager.CreateHintAnimation(itemsIdList[i], null, string.Empty);
            }
        }

        protected virtual List<int> CreateItemsAvailableForHintList()
        {
            var hintedItemsList = HintsManager.HintedItems;

            var itemsToFindList = new List<int>(curSearchList.Count); //Objects that we have to find

            // Candidates are the registered ids that are not yet found (Disabled) and not already
            // hinted; in normal mode this includes every variant of a group.
            foreach(var itemId in curSearchList.Keys)
            {
                var item = SceneItemsCollection.Get(itemId);
                if(!item.Disabled && !hintedItemsList.Contains(item))
                {
                    itemsToFindList.Add(itemId);
                }
            }
            return itemsToFindList;
        }

        protected virtual int? GetItemForHint(List<int> list, List<int> curIdsList)
        {
            // With an empty pool, itemId stays null but is still passed to ModifyHintObject, so
            // the Lua hook can supply an id that is not in the pool.
            var listItemIndex = 0;
            var itemId = default(int?);
            if(list.Count > 0)
            {
                listItemIndex = UnityEngine.Random.Range(0, list.Count);
                itemId = list[listItemIndex];
            }

            var modifiedItemId = ModifyHintObject(itemId);
            if(modifiedItemId == null)
            {
                return null;
            }
            else if(modifiedItemId == itemId)
            {
                // The unchanged pick is removed by index so that later attempts in the same
                // request cannot choose it again.
                list.RemoveAt(listItemIndex);
            }
            else
            {
                var modifiedValue = modifiedItemId.Value;
                // A substituted id is rejected if it is already in this request or already hinted;
                // otherwise it is removed from the pool if present. The original random pick stays
                // in the pool.
                if(curIdsList.Contains(modifiedValue) || HintsManager.HintedItemsIds.Contains(modifiedValue))
                {
                    return null;
                }
                list.Remove(modifiedValue);
            }

            return modifiedItemId;
        }

        protected virtual int? ModifyHintObject(int? itemId)
        {
            object value;
            // The id, possibly null, is passed to Lua. Lua numbers come back as double, and nil
            // means "no hint"; without a handler the id is kept.
            if(LuaHelper.CallFunction("extern_ModifyHintObject", out value, new object[] { itemId }))
            {
                if(value == null) return null;
                return (int)(double)value;
            }
            return itemId;
        }

        #endregion Hints

        #region IHoLocation implementation

        /// <summary>
        /// One instance per task slot: textContentIdx is the slot, and count is the remaining
        /// number of finds (see AddToSearchList for the starting values).
        /// </summary>
        protected class HOItemTask
        {
            public int textContentIdx;
            public int count;
        }

        public static bool IsHO(SceneItemAbstract item)
        {
            // Hidden objects are identified only by the Unity tag "hiddenObj".
            return item != null && item.tag == "hiddenObj";
        }

        public bool IsSearchCompleted()
        {
            return searchComplete;
        }

        public void SerializeFoundItems()
        {
            // Advanced mode stores nothing.
            if(IsAdvancedHo)
            {
                return;
            }

            // Writes true for every name in itemsToFind and adds each to foundItemsRaw, so the
            // next activation starts with them in foundItems.
            for(int i = 0; i < itemsToFind.Count; i++)
            {
                DataAccess.Instance.SceneValueSet(
                    ChaptersManager.Instance.CurChapterName,
                    this.SceneName,
                    itemsToFind[i],
                    true,
                    AbstractHoLocation.DbFoundExtension);
                this.foundItemsRaw.Add(itemsToFind[i]);
            }
        }

        /// <summary>
        /// for clear list all finded items
        /// </summary>
        public void ClearFoundItems()
        {
            // Memory is cleared first. Stored rows are then set to false rather than removed, and
            // _onInit skips false values.
            this.foundItemsRaw.Clear();
            var foundData = DataAccess.Instance.SceneValuesGetByExt(
                ChaptersManager.Instance.CurChapterName, 
                this.SceneName,
                AbstractHoLocation.DbFoundExtension);
            var names = foundData["name"];
            for(int i = 0; i < names.Count; i++)
            {
                DataAccess.Instance.SceneValueSet(
                    ChaptersManager.Instance.CurChapterName, 
                    this.SceneName,
                    (string)names[i], 
                    false, 
                    AbstractHoLocation.DbFoundExtension);
            }
        }

        /// <summary>
        /// Hook for subclasses; the base version plays nothing.
        /// </summary>
        protected virtual void PlayItemFoundSound()
        {
        }

        /// <summary>
        /// Hook for subclasses, called at the end of every ShowHint that found at least one item.
        /// </summary>
        protected virtual void PlayShowHintSound()
        {
        }

        #endregion
    }
}
