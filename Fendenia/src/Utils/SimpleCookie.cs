/*
 * Holds a cookie's name, value, path and domain as plain settable strings.
 */
namespace Fendenia.Utils
{
    public class SimpleCookie
    {
        public string name { get; set; }
        public string value { get; set; }
        public string path { get; set; }
        public string domain { get; set; }
    }
}
