namespace Fendenia.Api
{
    /// <summary>
    /// Encoding of a request body.
    /// </summary>
    public enum DataType
    {
        PROTO,
        JSON
    }
}
