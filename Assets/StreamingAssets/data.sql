-- The schema of StreamingAssets/data.db, the database ExtDataUpdater copies to persistentDataPath
-- on the first start (no C# code creates or alters a table). data.db is made from this file with
-- python3's sqlite3, from the Assets folder:
--   rm -f StreamingAssets/data.db && python3 -c "import sqlite3; c = sqlite3.connect('StreamingAssets/data.db'); c.executescript(open('StreamingAssets/data.sql').read()); c.close()"
-- A new player starts from empty tables: every reader has a default for an absent row.
-- An integer column whose name does not end in "_long" must hold Int32 values
-- (DataRequesterLocal.GetDataByQuery); values are kept as text in TEXT columns.

-- Save slots: (chapter, scene) -> id (SaveIdGet, SaveIdInsert, SaveIdGetLast).
CREATE TABLE u_saves (
  id      INTEGER PRIMARY KEY,
  chapter TEXT NOT NULL,
  scene   TEXT NOT NULL,
  UNIQUE (chapter, scene)
);

-- Scene values per save slot; type is a CLR type name such as System.Int32.
CREATE TABLE u_scene_values (
  save_id INTEGER NOT NULL,
  name    TEXT NOT NULL,
  ext     TEXT NOT NULL DEFAULT '',
  value   TEXT,
  type    TEXT,
  UNIQUE (save_id, name, ext)
);

CREATE TABLE u_global_values (
  name  TEXT PRIMARY KEY,
  value TEXT,
  type  TEXT
);

CREATE TABLE u_chapter_values (
  chapter TEXT NOT NULL,
  name    TEXT NOT NULL,
  value   TEXT,
  type    TEXT,
  PRIMARY KEY (chapter, name)
);

-- Inventory items in the order they were added; names match ignoring case, as in Inventory.
CREATE TABLE u_inventory (
  id        INTEGER PRIMARY KEY,
  item_name TEXT NOT NULL UNIQUE COLLATE NOCASE,
  count     INTEGER NOT NULL DEFAULT 0
);

-- Items collected per endless-mode card (save slot of chapter and card).
CREATE TABLE u_endless_items (
  save_id   INTEGER NOT NULL,
  item_name TEXT NOT NULL,
  UNIQUE (save_id, item_name)
);

-- Claimed gifts; the id is yyyyMMddHHmmss, read back as value_long.
CREATE TABLE u_gifts (
  id INTEGER PRIMARY KEY
);

CREATE TABLE purchases (
  id            INTEGER PRIMARY KEY,
  iap_name      TEXT NOT NULL,
  complete_date INTEGER
);

CREATE TABLE u_collections (
  name     TEXT PRIMARY KEY,
  quantity INTEGER NOT NULL DEFAULT 0
);

-- name is the painting's SerializationId, "<chapter>_<index>".
CREATE TABLE u_paintings (
  name        TEXT PRIMARY KEY,
  parts_found INTEGER NOT NULL DEFAULT 0,
  assembled   INTEGER NOT NULL DEFAULT 0
);

-- EventScheduler's timers (DataAccess.EventScheduler*); time_long holds DateTime.Ticks.
CREATE TABLE u_time_events (
  id        INTEGER PRIMARY KEY,
  name      TEXT NOT NULL UNIQUE,
  seconds   INTEGER NOT NULL DEFAULT 0,
  repeat    INTEGER NOT NULL DEFAULT 0,
  active    INTEGER NOT NULL DEFAULT 0,
  time_long INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE u_time_events_h (
  id       INTEGER PRIMARY KEY,
  event_id INTEGER,
  name     TEXT NOT NULL,
  calls    INTEGER NOT NULL DEFAULT 0
);

-- Worker's recoverable actions: u_actions_h holds action type names, u_actions_t tags. Worker
-- filters on the result aliases "type" and "tag", so no table here has columns with those names.
CREATE TABLE u_actions_h (
  id   INTEGER PRIMARY KEY,
  name TEXT NOT NULL UNIQUE
);

CREATE TABLE u_actions_t (
  id   INTEGER PRIMARY KEY,
  name TEXT NOT NULL UNIQUE
);

CREATE TABLE u_actions (
  id      INTEGER PRIMARY KEY,
  name_id INTEGER NOT NULL,
  tag_id  INTEGER NOT NULL,
  state   INTEGER NOT NULL DEFAULT 0,
  args    TEXT
);
