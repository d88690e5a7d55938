/*
 * Task records read from save data, plus a comparer that orders them. HamEndlessModeTask keeps the
 * cell ordinal and the task name, and HamTask adds a cost and a state parsed into CaseTaskState.
 * HamTaskComparer orders both types by ordinal through one shared method, with nulls first.
 */
namespace Game.Migration.Models
{
    using System;
    using System.Collections.Generic;

    public class HamTask : HamEndlessModeTask
    {
        public HamTask(int ordinal, MigrationDataReader reader)
            : base(ordinal, reader)
        {
            reader.Read<int>("Cost", x => Cost = x);
            // The state name is parsed ignoring case. A name not in CaseTaskState makes Enum.Parse
            // throw ArgumentException.
            reader.Read<string>("TaskState", x => TaskState = (CaseTaskState)Enum.Parse(typeof(CaseTaskState), x, true));
        }

        public int Cost { get; private set; }

        public CaseTaskState TaskState { get; private set; }
    }

    public class HamEndlessModeTask
    {
        public HamEndlessModeTask(int ordinal, MigrationDataReader reader)
        {
            Ordinal = ordinal;

            reader.Read<string>("Name", x => Name = x);
        }

        public int Ordinal { get; private set; }

        public string Name { get; private set; }
    }

    public class HamTaskComparer : IComparer<HamTask>, IComparer<HamEndlessModeTask>
    {
        public int Compare(HamEndlessModeTask x, HamEndlessModeTask y)
        {
            // A null sorts before a non-null value, and two nulls compare equal.
            if (x == null && y != null)
            {
                return -1;
            }

            if (x != null && y == null)
            {
                return 1;
            }

            if (x == null)
            {
                return 0;
            }

            return x.Ordinal.CompareTo(y.Ordinal);
        }

        int IComparer<HamTask>.Compare(HamTask x, HamTask y)
        {
            return Compare(x, y);
        }
    }
}
