-- The named queries QueriesHolder serves, one statement a section, packed into assets.zip and read
-- from persistentDataPath/queries.sql. The callers fill the {n} places with string.Format: DataAccess
-- doubles quotes in strings, the DataAccessLayer classes pass values as they are, so strings are
-- quoted here. A literal brace would be written doubled. SaveIdGetLast, InvGetList,
-- GetAllCollections and GetAllPaintings are not formatted. Tables: StreamingAssets/data.sql.

-- [SaveIdGet]
SELECT id AS value FROM u_saves WHERE chapter='{0}' AND scene='{1}'
-- [SaveIdInsert]
INSERT INTO u_saves (chapter, scene) VALUES ('{0}', '{1}')
-- [SaveIdGetLast]
SELECT MAX(id) AS value FROM u_saves

-- A value is replaced as a new row, so rowid order is the order of the last writes.
-- [SceneSetValue]
INSERT OR REPLACE INTO u_scene_values (save_id, name, value, ext, type) VALUES ({0}, '{1}', '{2}', '{3}', '{4}')
-- [SceneGetValue]
SELECT value, type FROM u_scene_values WHERE save_id={0} AND name='{1}' AND ext=''
-- [SceneGetValueExt]
SELECT value, type FROM u_scene_values WHERE save_id={0} AND name='{1}' AND ext='{2}'
-- [SceneGetValuesByExt]
SELECT name, value FROM u_scene_values WHERE save_id={0} AND ext='{1}' ORDER BY rowid
-- [SceneClearChapter]
DELETE FROM u_scene_values WHERE save_id IN (SELECT id FROM u_saves WHERE chapter='{0}')

-- An added item goes to the end of the list; a removed one stays with count 0.
-- [InvGetList]
SELECT item_name FROM u_inventory WHERE count > 0 ORDER BY id
-- [InvAddItems]
INSERT OR REPLACE INTO u_inventory (item_name, count) VALUES ('{0}', COALESCE((SELECT MAX(count, 0) FROM u_inventory WHERE item_name='{0}'), 0) + {1})
-- [InvRemoveItems]
UPDATE u_inventory SET count = MAX(count - {1}, 0) WHERE item_name='{0}'
-- [InvGetNumOfItem]
SELECT count AS value FROM u_inventory WHERE item_name='{0}'

-- [GlobalValueGet]
SELECT value, type FROM u_global_values WHERE name='{0}'
-- [GlobalValueSet]
INSERT OR REPLACE INTO u_global_values (name, value, type) VALUES ('{0}', '{1}', '{2}')

-- [ChapterValueGet]
SELECT value, type FROM u_chapter_values WHERE chapter='{0}' AND name='{1}'
-- [ChapterValueSet]
INSERT OR REPLACE INTO u_chapter_values (chapter, name, value, type) VALUES ('{0}', '{1}', '{2}', '{3}')
-- [ChapterValueClearChapter]
DELETE FROM u_chapter_values WHERE chapter='{0}'

-- [AddEndlessItem]
INSERT OR IGNORE INTO u_endless_items (save_id, item_name) VALUES ({0}, '{1}')
-- [GetEndlessItems]
SELECT item_name FROM u_endless_items WHERE save_id={0} ORDER BY rowid

-- [GiftStore]
INSERT OR IGNORE INTO u_gifts (id) VALUES ({0})
-- [GiftSelect]
SELECT id AS value_long FROM u_gifts WHERE id={0}

-- [AddPurchase]
INSERT INTO purchases (iap_name, complete_date) VALUES ('{0}', CAST(strftime('%s', 'now') AS INTEGER))
-- [GetPurchasesCount]
SELECT COUNT(*) AS result FROM purchases WHERE iap_name='{0}'

-- [SetCollectionData]
INSERT OR REPLACE INTO u_collections (name, quantity) VALUES ('{0}', {1})
-- [GetCollectionData]
SELECT name, quantity FROM u_collections WHERE name='{0}'
-- [GetAllCollections]
SELECT name, quantity FROM u_collections

-- [SetPaintingData]
INSERT OR REPLACE INTO u_paintings (name, parts_found, assembled) VALUES ('{0}', {1}, {2})
-- [GetPaintingData]
SELECT name, parts_found, assembled FROM u_paintings WHERE name='{0}'
-- [GetAllPaintings]
SELECT name, parts_found, assembled FROM u_paintings
