namespace SybeFen
{
    /// <summary>
    /// The outcome of an operation, as text.
    /// </summary>
    class Result
    {
        public string rstInfo;
    }
}
