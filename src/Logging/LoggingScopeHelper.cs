/*
 * Copies request or response details into a logging-scope dictionary under "jsonApiLog_" keys,
 * returning the same dictionary so calls can chain. A null message leaves it unchanged.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace SELBEVAN.Integration.JsonApiServices.Logging
{
  public static class LoggingScopeHelper
  {
    /// <summary>
    /// Добавляет информацию исходного <see cref="HttpRequestMessage"/> в контекст журналирования
    /// </summary>
    /// <param name="scope"></param>
    /// <param name="httpRequest"></param>
    /// <returns></returns>
    public static async Task<Dictionary<string, object>> AddHttpRequestLoggingFields(
      this Dictionary<string, object> scope, HttpRequestMessage httpRequest)
    {
      if (httpRequest != null)
      {
        // Stores the whole message object, not only its headers; the indexer overwrites any value
        // already under this key.
        scope["jsonApiLog_requestHeaders"] = httpRequest;
        scope["jsonApiLog_requestUrl"] = httpRequest.RequestUri;
        if (httpRequest.Content != null)
          scope["jsonApiLog_requestBody"] = await httpRequest.Content.ReadAsStringAsync();
      }
      return scope;
    }

    /// <summary>
    /// Добавляет информацию исходного <see cref="HttpResponseMessage"/> в контекст журналирования
    /// </summary>
    /// <param name="scope"></param>
    /// <param name="httpResponse"></param>
    /// <returns></returns>
    public static async Task<Dictionary<string, object>> AddHttpResponseLoggingFields(
      this Dictionary<string, object> scope, HttpResponseMessage httpResponse)
    {
      if (httpResponse != null)
      {
        scope["jsonApiLog_responseHeaders"] = httpResponse;
        // Status is stored as the HttpStatusCode enum value, for example HttpStatusCode.NotFound,
        // not as a number.
        scope["jsonApiLog_responseCode"] = httpResponse.StatusCode;
        if (httpResponse.Content != null)
          scope["jsonApiLog_responseBody"] = await httpResponse.Content.ReadAsStringAsync();
      }
      return scope;
    }
  }
}
