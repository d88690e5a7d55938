namespace Game.Paintings
{
    /// <summary>
    /// Main interface for painting manager
    /// </summary>
    public interface IPaintingsManager
    {
        /// <summary>
        /// Initialize the painting manager
        /// </summary>
        void Initialize();

        /// <summary>
        /// Get all paintings
        /// </summary>
        PaintingsCollection Paintings { get; }

        /// <summary>
        /// Returns pictures of the specified chapter
        /// </summary>
        /// <param name="chapterName">The name of the chapter</param>
        /// <returns>Collection of the chapter pictures</returns>
        PaintingsCollection GetChapterPaintings(string chapterName);

        /// <summary>
        /// Count number of uncompleted pictures in the specified chapter
        /// </summary>
        /// <param name="chapterName">Chapter pack name</param>
        /// <returns>The number of uncompleted pictures</returns>
        int GetUncompletedPicturesCount(string chapterName);

        /// <summary>
        /// Count number of available to assemble fragments in the chapter
        /// </summary>
        /// <param name="chapterName">Chapter pack name</param>
        /// <returns>The number of available fragments to assemble pictures</returns>
        int GetAvailableFragmentsCount(string chapterName);

        /// <summary>
        /// Get main painting instance of the chapter
        /// </summary>
        /// <param name="chapterName">Chapter pack name</param>
        /// <returns>Instance of main current chapter painting</returns>
        IPainting GetWinPainting(string chapterName);

        /// <summary>
        /// Get painting by name
        /// </summary>
        /// <param name="paintingName">Name of the painting</param>
        /// <returns>Instance of the painting</returns>
        IPainting GetPainting(string paintingName);

        /// <summary>
        /// Count number of assembled paintings
        /// </summary>
        /// <returns>The number of  assembled pictures</returns>
        int GetNumberOfAssembledPaintings();
    }
}
