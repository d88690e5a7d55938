/*
 * Runs IAction objects and keeps the recoverable ones in a local SQL store so unfinished work can
 * be found again. Each started recoverable action gets a row in u_actions holding its state and
 * parameters, with its type name and tag stored once in the u_actions_h and u_actions_t lookup
 * tables; when a non-instant one finishes, its row's state is rewritten. The FinishPendingActions
 * methods read back the rows still in the Pending state, rebuild those actions by reflection and
 * complete them. Initialize must be called once before Instance is non-null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ObleNia;
using ObleNia.Actions.Classes;
using UnityEngine;

namespace ObleNia.Actions
{
    public class Worker
    {
        #region Construct

        private static Worker _instance;
        private Worker()
        {
            
        }

        public static Worker Instance
        {
            get { return _instance; }
        }

        public static void Initialize()
        {
            if (_instance == null)
                _instance = new Worker();
            else
                Debug.LogError("Worker class already initialized!");
        }

        #endregion

        #region Working methods

        public T StartAction<T>(Action onFinish = null, params object[] args) where T : IAction
        {
            Type actionType = typeof (T);

            // Args must match a constructor of T; otherwise Activator throws before anything is
            // started or saved.
            IAction action = (IAction) Activator.CreateInstance(actionType, args);

            StartAction(action, onFinish);

            return (T) action;
        }

        public void StartActionLua(IAction action, Action onFinish = null)
        {
            StartAction(action, onFinish);
        }

        public void FinishPendingActionsByTag(string tag)
        {
            string[] tagArray = {tag};
            var pendingActions = GetPendingActions(null, tagArray);

            if (pendingActions == null)
                return;

            foreach (var pendingAction in pendingActions)
            {
                // Each rebuilt action carries the ActionFinished listener, so its row's state is
                // written back when it raises OnFinish.
                pendingAction.Complete();
            }

            Debug.LogFormat("Worker: Finished {0} pending actions with tag \"{1}\".", pendingActions.Count, tag);
        }

        public void FinishPendingActionsByType(string actionType)
        {
            var pendingActions = GetPendingActions(new[] { actionType }, null);

            if (pendingActions == null)
                return;

            foreach (var pendingAction in pendingActions)
            {
                pendingAction.Complete();
            }

            Debug.LogFormat("Worker: Finished {0} pending actions with type \"{1}\".", pendingActions.Count, actionType);
        }

#endregion

        #region Internal handlers

        private void ActionFinished(IAction action)
        {
            UpdateActionState(action);
        }

        private void StartAction(IAction action, Action onFinish)
        {
            // Instant actions never get the state-update listener, so their row keeps the state
            // saved right after Start.
            if (!action.IsInstant && action.IsRecoverable)
            {
                action.OnFinish.AddListener(ActionFinished);
            }

            if (onFinish != null)
            {
                action.OnFinish.AddListener(
                    delegate
                    {
                        onFinish();
                    });
            }

            // Listeners are attached before Start so that a finish raised during Start still
            // reaches them; the row is saved after Start so it records the state Start left
            // behind.
            action.Start();

            if (action.IsRecoverable)
            {
                SaveAction(action);
            }
        }

        #endregion

        #region Static methods

        private static void SaveAction(IAction action)
        {
            int actionTypeId = GetOrCreateRegisterType(action.GetType());
            int tagId = GetOrCreateActionTag(action.Tag);

            // Parameters go through Convert.ToString and quote escaping; a null string formats as
            // empty, which gives ''.
            string query = string.Format("INSERT INTO u_actions (name_id, tag_id, state, args) VALUES ({0},{1},{2},'{3}')",
                actionTypeId, tagId, (int) action.State, EscapeSql(Convert.ToString(action.Parameters)));
            DataRequesterLocal.Instance.ChangeDataByQuery(query);

            // The new row's id is read back as the table's highest id and handed to the action for
            // later state updates.
            int actionId = GetId("u_actions");
            action.ApplyId(actionId);
        }

        private static void UpdateActionState(IAction action)
        {
            string query = string.Format("UPDATE u_actions SET state={0} WHERE id={1}", (int) action.State, action.Id);
            DataRequesterLocal.Instance.ChangeDataByQuery(query);
        }

        private List<IAction> GetPendingActions(string[] typeFilter = null, string[] tagFilter = null)
        {
            var query = new StringBuilder();
            query.AppendFormat("SELECT a.id, n.name AS type, t.name AS tag, a.args FROM u_actions a " +
                "INNER JOIN u_actions_h n ON a.name_id=n.id " +
                "INNER JOIN u_actions_t t ON a.tag_id=t.id " + 
                "WHERE state={0}", (int) ActionState.Pending);

            AppendArrayFilter(query, "type", typeFilter);
            AppendArrayFilter(query, "tag", tagFilter);

            var resultDict = DataRequesterLocal.Instance.GetDataByQuery(query.ToString());

            // Any result other than the four expected columns, or one with no rows, returns null
            // rather than an empty list, so callers check for null.
            if (resultDict.Count != 4 || resultDict["id"].Count == 0)
                return null;

            int arraySize = resultDict["id"].Count;

            List<IAction> pendingActions = new List<IAction>(arraySize);
            for (int i = 0; i < arraySize; i++)
            {
                // The stored name comes from Type.ToString, which carries no assembly name, so
                // Type.GetType finds only types in the calling assembly or mscorlib; rows it
                // cannot resolve are logged and skipped.
                Type actionType = Type.GetType((string)resultDict["type"][i]);
                if (actionType == null)
                {
                    Debug.LogError("Can't get type for action instantiation.");
                    continue;
                }
                string tag = (string)resultDict["tag"][i];
                string arg = (string)resultDict["args"][i];

                // Rebuilt actions need a constructor that takes the tag and the args as two
                // strings.
                IAction action = (IAction)Activator.CreateInstance(actionType, tag, arg);
                action.ApplyId((int)resultDict["id"][i]);
                action.OnFinish.AddListener(ActionFinished);

                pendingActions.Add(action);
            }

            return pendingActions;
        }

        private static void AppendArrayFilter(StringBuilder sb, string fieldName, string[] array)
        {
            if (array == null || array.Length < 1)
                return;

            sb.Append(" AND ");
            // One value gives an equality test and more give IN: ["a"] becomes type='a', and
            // ["a","b"] becomes type IN ('a','b').
            if (array.Length == 1)
            {
                sb.AppendFormat("{0}='{1}'", fieldName, EscapeSql(array[0]));
            }
            else
            {
                sb.AppendFormat("{0} IN (", fieldName);
                for (int i = 0; i < array.Length; i++)
                {
                    if (i > 0)
                        sb.Append(',');

                    sb.Append('\'');
                    sb.Append(EscapeSql(array[i]));
                    sb.Append('\'');
                }
                sb.Append(')');
            }
        }

        private static string EscapeSql(string value)
        {
            // Doubles single quotes for SQL string literals, so it's becomes it''s; null stays
            // null.
            return value == null ? null : value.Replace("'", "''");
        }

        private static int GetOrCreateRegisterType(Type actionType)
        {
            string typeStr = actionType.ToString();
            const string TableName = "u_actions_h";
            return GetOrCreateName(typeStr, TableName);
        }

        private static int GetOrCreateActionTag(string tag)
        {
            const string TableName = "u_actions_t";
            return GetOrCreateName(tag, TableName);
        }

        private static int GetOrCreateName(string name, string tableName)
        {
            bool success;
            // Returns the existing id when the name is already in the table; otherwise inserts the
            // name and takes the table's highest id as the new one.
            int id = DataRequesterLocal.Instance.GetValue<int>(out success, tableName, "id", "name", name);

            if (success)
            {
                return id;
            }

            string query = string.Format("INSERT INTO {0} (name) VALUES ('{1}')", tableName, EscapeSql(name));
            DataRequesterLocal.Instance.ChangeDataByQuery(query);

            return GetId(tableName);
        }

        private static int GetId(string tableName)
        {
            string query = string.Format("SELECT MAX(id) AS id FROM {0}", tableName);
            var output = DataRequesterLocal.Instance.GetDataByQuery(query);
            return (int)output["id"][0];
        }

        #endregion

    }
}
