/*
 * Hidden-object location whose task list and items-to-find count are both fixed at one, with
 * textsList resized to match during init, while GetRandomItems returns an empty list so nothing is
 * picked at random.
 */
using System.Collections.Generic;
using Game.Scene;
using ObleNia.TaskSystem;
using UnityEngine;

namespace MiniGames 
{ 
	public class SecurityDrawer : HoLocation
    {
        public SecurityDrawer()
        {
        }

        protected override int TaskListSize
        {
            get
            {
                return 1;
            }
        }

        protected override int GetAmountOfItemsToFind()
        {
            return TaskListSize;
        }

        protected override void _onInit()
        {
            base._onInit();
            this.textsList.Resize(TaskListSize);
        }

        protected override List<string> GetRandomItems(HashSet<string> sourceList, int numberOfItems)
        {
            return new List<string>();
        }
    }
}
