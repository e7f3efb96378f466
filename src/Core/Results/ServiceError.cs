using System;
using System.Net;

namespace SELBEVAN.Integration.JsonApiServices.Core.Results
{
  /// <summary>
  /// Why a call failed; StatusCode is null when no answer was received.
  /// </summary>
  public class ServiceError
  {
    public Exception Exception { get; set; }

    public string Message { get; set; }

    public HttpStatusCode? StatusCode { get; set; }
  }
}
