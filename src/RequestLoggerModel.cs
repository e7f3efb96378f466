/*
 * Flat record of one HTTP exchange: URL, method, headers and content of request and response,
 * status, timing and outcome. Marked obsolete; the logging classes here pass dictionary scopes
 * instead.
 */
using System;
using System.Net;
using System.Net.Http;

namespace SELBEVAN.Integration.JsonApiServices
{
  [Obsolete]
  public class RequestLoggerModel
  {
    public string Service { get; set; }

    public Uri RequestUrl { get; set; }

    public HttpMethod Method { get; set; }

    public string RequestHeaders { get; set; }

    public string RequestContent { get; set; }

    public HttpStatusCode? StatusCode { get; set; }

    public string ResponseHeaders { get; set; }

    public string ResponseContent { get; set; }

    public double? Timeout { get; set; }

    public DateTime? StartTimestamp { get; set; }

    public double DurationInSec { get; set; }

    public string ErrorTrace { get; set; }

    public bool IsSuccess { get; set; }
  }
}
