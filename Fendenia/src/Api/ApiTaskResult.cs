/*
 * Carries the status and decoded reply of one ApiTask request; OutputData is null unless a 200
 * reply decoded.
 */
using System.Net;

namespace Fendenia.Api
{
    public class ApiTaskResult
    {
        public HttpStatusCode StatusCode;
        public object OutputData;
    }
}
