/*
 * Window class that only declares inspector-assigned references for a developer cheat screen: a
 * scene dropdown, action buttons, display toggles and a panel object. No behaviour is defined in
 * this class.
 */
using ObleNia;
using ObleNia.Chapters;
using ObleNia.UI;
using ObleNia.Windows;
using NLua;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    public class WinCheats : WinBase
    {
        /// <summary>
        /// SerializeField lets these protected fields be set in the Unity inspector; nothing in
        /// this class reads them.
        /// </summary>
        [SerializeField] protected GartevikDropDown scenesList;

        [SerializeField] protected Button btnAddDiamonds;
        [SerializeField] protected Button btnAddGold;
        [SerializeField] protected Button btnAddStars;
        [SerializeField] protected Button btnReloadChapter;
        [SerializeField] protected Button btnRestartChapter;
        [SerializeField] protected Button btnDestroyUnused;
        [SerializeField] protected Button btnUnlockStoryCases;
        [SerializeField] protected Button btnUnlockEndlessScenes;
        [SerializeField] protected Button btnOpenMapCards;
        [SerializeField] protected Button btnForceUpdate;
        [SerializeField] protected Button btnResetSaves;
        [SerializeField] protected Toggle toggleShowHO;
        [SerializeField] protected Toggle toggleShowToFind;
        [SerializeField] protected Toggle toggleShowOther;
        [SerializeField] protected Toggle toggleTouchPoly;
        [SerializeField] protected GameObject devPanel;

        /// <summary>
        /// These three toggles are declared as a separate group from the display toggles above.
        /// </summary>
        [SerializeField] protected Toggle toggleLua;
        [SerializeField] protected Toggle toggleUi;
        [SerializeField] protected Toggle toggleScene;
    }
}
