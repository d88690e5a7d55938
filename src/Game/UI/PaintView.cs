/*
 * Displays one painting card in a list. AssignPainting fills in the title, either the author or
 * the remaining-fragment progress, and the assemble offer from an IPainting. Later, OnLoadingDone
 * is called by the owner when one of the card's resource tasks finishes, and it puts either the
 * full image or the found fragments onto the card. Assembling pays gold through CurrencyHelper;
 * only on a successful payment does it mark the painting assembled, swap the canvas for the
 * complete image, open the painting window with its effect and report score and analytics.
 * DestroyView resets the visual parts so the card can be reused.
 */
using System;
using System.Collections.Generic;
using Game.Helpers;
using Game.Helpers.ResourceTasks;
using Game.Paintings;
using Game.Windows;
using ObleNia;
using ObleNia.ResourceSystem;
using ObleNia.UI;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Game.UI
{
    public class PaintView: MonoBehaviour
    {
        [SerializeField] protected GameObject assembleContainer;
        [SerializeField] protected GartevikButton assembleButton;
        [SerializeField] protected GartevikText assembleCost;
        [SerializeField] protected GartevikButton showButton;
        [SerializeField] protected GartevikImage paintFrame;
        [SerializeField] protected GartevikImage paintPreview;
        [SerializeField] protected GartevikText title;
        [SerializeField] protected GartevikText author;
        [SerializeField] protected GartevikText progress;
        [SerializeField] protected GartevikImage completePainting;
        [SerializeField] protected GartevikImage paintingCanvas;
        [SerializeField] protected List<GartevikImage> paintingFragments;
        [SerializeField] protected Button previewButton;

        /// <summary>
        /// Set by AssignPainting. LoadingEnabled, the click handlers and OnLoadingDone all read it,
        /// so they need AssignPainting to have run first.
        /// </summary>
        private IPainting _painting;
        /// <summary>
        /// Built once in Awake from paintingFragments and passed to the shader helper whenever
        /// found fragments are drawn.
        /// </summary>
        private GartevikImage[] _fragmentsCache;
        /// <summary>
        /// Format template taken from the progress label the first time it is needed, with slots
        /// {0} for the count, {1} for the plural word and {2} for the chapter.
        /// </summary>
        private string _progressFormatString;
        /// <summary>
        /// Tasks that load this card's art. The first task's key selects the sprite in
        /// GetLoadedResource, and ContainsTask matches finished tasks against this list.
        /// </summary>
        private List<IResourceTask> _resourceTasks;

        public int Index { get; private set; }

        protected void Awake()
        {
            // -1 marks a card that has no painting assigned yet.
            Index = -1;
            showButton.onClick.AddListener(OnClickShow);
            assembleButton.onClick.AddListener(OnClickAssemble);
            _fragmentsCache = PaintingHelper.BuildFragmentsCache(paintingFragments);
            // Clicking the preview does the same as the show button, but only while that button is
            // active, which AssignPainting ties to the painting being assembled.
            previewButton.onClick.AddListener(() =>
            {
                if (showButton.IsActive()) OnClickShow();
            });
        }

        public bool LoadingEnabled
        {
            // True once at least one fragment is found; it reads _painting, so AssignPainting must
            // have run.
            get { return _painting.FoundedFragments > 0; }
        }

        public void AssignPainting(IPainting painting, int index, List<IResourceTask> resourceTasks)
        {
            _painting = painting;
            _resourceTasks = resourceTasks;
            Index = index;

            title.gameObject.SetActive(true);
            title.text = _painting.Title;
            // FreeFragments picks the layout: 0 shows the author, any other value shows the
            // progress line. For example, 3 gives progress text formatted with 3, the plural word
            // under key "PiecePlural" plus TextUtils.GetPluralIndex(3), and the chapter name from
            // the "common" table.
            int freeFragments = _painting.FreeFragments;
            if (freeFragments == 0)
            {
                progress.gameObject.SetActive(false);
                author.gameObject.SetActive(true);
                author.text = _painting.Author;
            }
            else
            {
                author.gameObject.SetActive(false);
                var locale = LocaleManager.Instance;
                string pluralText = locale.GetString("Paintings", "PiecePlural" + TextUtils.GetPluralIndex(freeFragments));
                string chapterText = locale.GetString("common", _painting.Chapter);
                progress.gameObject.SetActive(true);
                // The label's prefab text is read only once, before the first Format overwrites
                // it; reading it again later would take an already filled string with no
                // placeholders as the template.
                if (_progressFormatString == null)
                    _progressFormatString = progress.text;
                progress.text = string.Format(_progressFormatString, freeFragments, pluralText, chapterText);
            }

            paintingCanvas.gameObject.SetActive(true);
            showButton.gameObject.SetActive(_painting.Assembled);

            // The assemble offer with its gold cost appears only when no free fragments are left
            // and the painting is not yet assembled; an assembled painting gets the show button
            // instead.
            if (!_painting.Assembled && freeFragments == 0)
            {
                assembleContainer.gameObject.SetActive(true);
                assembleCost.text = _painting.Cost.NumberToString();
            }
            else
            {
                assembleContainer.gameObject.SetActive(false);
            }
        }

        private IGraphSpriteResource GetLoadedResource()
        {
            // Looks up the sprite resource by the key of the first task in _resourceTasks; used
            // both after loading finishes and after assembling.
            var graphManager = ResManagerProvider.Get<IGraphSpriteResource>();
            var resource = graphManager.GetResource(_resourceTasks.First().ResourceKey);
            return resource;
        }

        private void OnClickShow()
        {
            ShowPaintingWindow(false);
        }

        private void ShowPaintingWindow(bool withAssembleEffect)
        {
            WinPaintingView window;
            WindowsManager.Instance.OpenWindow(out window);
            window.ShowPainting(_painting, withAssembleEffect);
        }

        private void OnClickAssemble()
        {
            // Payment reports through the callback, and a false result leaves the card untouched.
            // On success the visual switch mirrors what OnLoadingDone does for an assembled
            // painting, using the resource returned by GetLoadedResource.
            CurrencyHelper.Pay(CurrencyType.Gold, _painting.Cost, result =>
                {
                    if (!result) return;
                    _painting.Assemble();
                    showButton.gameObject.SetActive(true);
                    assembleContainer.gameObject.SetActive(false);
                    paintingCanvas.gameObject.SetActive(false);
                    paintingFragments.ForEach(x => x.gameObject.SetActive(false));
                    var resource = GetLoadedResource();
                    completePainting.LoadedSprite = resource.LoadedSprite;
                    completePainting.gameObject.SetActive(true);

                    ShowPaintingWindow(true);
                    // The count is read after Assemble, so it includes this painting, and it is
                    // reported as the score.
                    var assembledPaintingCount = PaintingsManager.Instance.GetNumberOfAssembledPaintings();

                    GameCenterProvider.Instance.ReportScore(assembledPaintingCount);

                    // Spending is logged as a negative gold amount, then the painting's Name is
                    // attached as payload before the event itself is sent.
                    Analytics.Statistics.Instance.EconomyEvent(CurrencyType.Gold, -_painting.Cost, "assemble_painting");
                    Analytics.Statistics.Instance.AddEventPayload("Painting_ID", _painting.Name, false);
                    Analytics.Statistics.Instance.Event("player.painting_assembled");
                });
        }

        public bool ContainsTask(IResourceTask task)
        {
            // Compares by reference, so only the same task objects passed to AssignPainting match.
            return _resourceTasks.Exists(x => x == task);
        }

        public void OnLoadingDone(IResourceTask task)
        {
            var resource = GetLoadedResource();

            // With no free fragments left the empty canvas is hidden; otherwise it stays visible
            // behind the fragments.
            if (_painting.FreeFragments == 0)
                paintingCanvas.gameObject.SetActive(false);

            if (_painting.Assembled)
            {   
                completePainting.LoadedSprite = resource.LoadedSprite;
                completePainting.gameObject.SetActive(true);
            }
            else if (_painting.FoundedFragments > 0)
            {
                // For a painting that is not assembled, the number of found fragments is drawn
                // onto the cached fragment images; with none found, nothing is drawn.
                PaintingHelper.ApplyShaderOnFragments(resource, _fragmentsCache, _painting.FoundedFragments); 
            }
        }

        public void DestroyView()
        {
            // Restores the state AssignPainting expects: canvas visible, fragments and complete
            // image hidden, and the complete image's sprite reset. Index and the assigned painting
            // are left unchanged.
            paintingCanvas.gameObject.SetActive(true);
            paintingFragments.ForEach(x => x.gameObject.SetActive(false));
            completePainting.ResetSprite();
            completePainting.gameObject.SetActive(false);
        }
    }
}
