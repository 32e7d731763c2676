namespace Fendenia.Utils
{
    /// <summary>
    /// Base URL of the platform's local web assets, so HTML can link style_fendenia.css.
    /// </summary>
    public interface IBaseUrl
    {
        string Get();
    }
}
