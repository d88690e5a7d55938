/*
 * One grid cell's state: whether it was generated, its north and south passes and its palms;
 * ResetPlot clears it for reuse.
 */
using System.Collections.Generic;

namespace MiniGames.DateForest
{
    public class Plot
    {
        public bool isVisited;
        public bool northPass;
        public bool southPass;

        public List<Palm> palms;

        public Plot()
        {
            palms = new List<Palm>();
        }

        public void ResetPlot()
        {
            isVisited = false;
            northPass = false;
            southPass = false;
            palms.Clear();
        }
    }
}
