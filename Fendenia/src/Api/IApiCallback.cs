/*
 * Receives the request that was sent, its HTTP status code and the decoded response.
 */
using System.Net;
using Fendenia.Api.Input;
using Fendenia.Api.Output;


namespace Fendenia.Api
{
	public interface IApiCallback
	{
		void OnApiCallComplete(ApiInput input, HttpStatusCode result, ApiOutput output);
	}
}
