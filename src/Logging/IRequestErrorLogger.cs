/*
 * Contract for logging each kind of call failure, each method taking the message involved and the
 * exception.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace SELBEVAN.Integration.JsonApiServices.Logging
{
  /// <summary>
  /// Logs the failures of a call to the API.
  /// </summary>
  public interface IRequestErrorLogger
  {
    /// <summary>
    /// deserializeToType is the type the answer failed to become; int[] is logged as "Int32[]".
    /// </summary>
    Task LogDeserializeJsonException(HttpResponseMessage httpResponse, Exception ex, Type deserializeToType);

    Task LogGenericException(HttpRequestMessage request, Exception ex);

    Task LogTimeoutException(HttpRequestMessage request, TimeoutException ex, double timeoutInSeconds);

    Task LogWebException(HttpRequestMessage request, WebException ex);
  }
}
