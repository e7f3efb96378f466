/*
 * Message handler in the HttpClient pipeline that times each send and logs request, response and
 * elapsed milliseconds at a configured level. A response is logged when the predicate returns
 * true; any exception, including one from the predicate or a cancellation, is always logged and
 * then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace SELBEVAN.Integration.JsonApiServices.Logging
{
  /// <summary>
  /// Обработчик запросов и их логгирования
  /// </summary>
  public class RequestLogHandler : DelegatingHandler
  {
    private readonly ILogger _logger;
    private readonly LogLevel _logLevel;
    private readonly Func<HttpResponseMessage, bool> _shouldLog;

    public RequestLogHandler(ILogger<RequestLogHandler> logger, LogLevel logLevel, Func<HttpResponseMessage, bool> shouldLog)
    {
      _logger = logger;
      _logLevel = logLevel;
      _shouldLog = shouldLog;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
      CancellationToken cancellationToken)
    {
      bool shouldLogRequest = false;
      HttpResponseMessage response = null;
      Stopwatch stopwatch = new Stopwatch();
      try
      {
          stopwatch.Start();
          // The stopwatch runs across the send and the predicate call, so elapsedMs includes both.
          response = await base.SendAsync(request, cancellationToken);
          shouldLogRequest = _shouldLog(response);
      }
      catch (Exception)
      {
        // On failure response is still null, so only request fields and elapsedMs are logged.
        shouldLogRequest = true;
        throw;
      }
      finally
      {
        stopwatch.Stop();
        if (shouldLogRequest)
        {
          var scope = new Dictionary<string, object>();
          // Awaited inside finally so the scope holds the bodies before the entry is written.
          await scope.AddHttpRequestLoggingFields(request);
          await scope.AddHttpResponseLoggingFields(response);
          scope["elapsedMs"] = stopwatch.ElapsedMilliseconds;
          using (_logger.BeginScope(scope))
            _logger.Log(_logLevel, "Log http request/response");
        }
      }
      return response;
    }
  }
}
