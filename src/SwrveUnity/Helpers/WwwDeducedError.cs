namespace SwrveUnity.Helpers
{
    public enum WwwDeducedError
    {
        NoError = 0,            // No error.
        NetworkError = 1,       // Low level network error (i.e. DNS, timeout, ...).
        /// <summary>
        /// The header and body errors take 2 and 3, following the explicit 1.
        /// </summary>
        ApplicationErrorHeader, // A response header indicating it was an error.
        ApplicationErrorBody    // A response body indicating it was an error.
    }
}
