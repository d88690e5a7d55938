-- Collections and paintings, read by CollectionsManager and PaintingsManager. Lua hands whole
-- numbers to the C# as Int64 and the C# reads both kinds, so the floats written here could as well
-- be whole numbers.

-- A collection: its item names (one name stands for itself and five parts "<name>_1".."<name>_5"),
-- combine items { name, count } used up by each combine, the Chance of each of the five parts and
-- the Reward. ItemsExtraParams sets the Chance and Cost (IsGold: gold, else diamonds) of items.
collections = {
  {
    "coins",
    { "magnifier", 1.0 },
    Chance = { 50.0, 40.0, 30.0, 20.0, 10.0 },
    Reward = { gold = 500.0 },
  },
  ItemsExtraParams = {
    magnifier = { Chance = 30.0, Cost = 5.0 },
  },
}

-- Paintings by chapter: { file name, cost }.
paintings = {
  case01 = {
    { "painting01", 50.0 },
  },
}
