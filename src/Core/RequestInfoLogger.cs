/*
 * Gathers one HTTP exchange into a single RequestLoggerModel and writes it as one structured log
 * entry. A caller fills the model with SetRequest, StartTimeWatching and StopTimeWatching, then
 * SetResponse or SetError, and calls WriteRequestInfo last. IsSuccess starts false and is set only
 * by SetResponse, or cleared by SetError, so writing before either logs at Error. An instance
 * holds one model, so each setter overwrites the values of any earlier call.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace SELBEVAN.Integration.JsonApiServices.Core
{
  /// <summary>
  /// Fills a <see cref="RequestLoggerModel"/> for <see cref="LoggingHandler"/> and writes it to the
  /// log with the handler's text.
  /// </summary>
  [Obsolete]
  public class RequestInfoLogger
  {
    private readonly ILogger _logger;
    private readonly RequestLoggerModel _model;
    private readonly Stopwatch _stopwatch = new Stopwatch();

    public RequestInfoLogger(ILogger logger, string service, double? timeoutInSeconds)
    {
      _logger = logger;
      // The timeout may be null and is logged as given.
      _model = new RequestLoggerModel { Service = service, Timeout = timeoutInSeconds };
    }

    public async Task SetRequest(HttpRequestMessage request)
    {
      _model.Method = request.Method;
      _model.RequestUrl = request.RequestUri;
      _model.RequestHeaders = request.Headers.ToString();
      // Content is read only when present; headers are kept as their text block.
      if (request.Content != null)
        _model.RequestContent = await request.Content.ReadAsStringAsync();
    }

    public void StartTimeWatching()
    {
      // Restart zeroes the stopwatch, so the duration counts from this call and not from
      // construction.
      _model.StartTimestamp = DateTime.Now;
      _stopwatch.Restart();
    }

    public void StopTimeWatching()
    {
      _stopwatch.Stop();
      // TotalSeconds keeps the fraction: 1500 ms of elapsed time gives 1.5.
      _model.DurationInSec = _stopwatch.Elapsed.TotalSeconds;
    }

    public async Task SetResponse(HttpResponseMessage response)
    {
      _model.StatusCode = response.StatusCode;
      _model.ResponseHeaders = response.Headers.ToString();
      if (response.Content != null)
        _model.ResponseContent = await response.Content.ReadAsStringAsync();
      _model.IsSuccess = response.IsSuccessStatusCode;
    }

    public void SetError(Exception ex, string message)
    {
      // The trace is the message, a line break, then the exception's ToString with its type and
      // stack; IsSuccess turns false even if a response was already set.
      _model.ErrorTrace = $"{message}{Environment.NewLine}{ex}";
      _model.IsSuccess = false;
    }

    public void WriteRequestInfo(string text)
    {
      // The level is Information only for a 2xx answer with no error; the named placeholders
      // become structured fields, and the caller's text goes last as RequestInfo.
      _logger.Log(_model.IsSuccess ? LogLevel.Information : LogLevel.Error,
        "{Service} {Method} {RequestUrl} -> {StatusCode}, success: {IsSuccess}, started {StartTimestamp}, " +
        "{DurationInSec} s of timeout {Timeout} s\n{RequestHeaders}\n{RequestContent}\n{ResponseHeaders}\n" +
        "{ResponseContent}\n{ErrorTrace}\n{RequestInfo}",
        _model.Service, _model.Method, _model.RequestUrl, _model.StatusCode, _model.IsSuccess,
        _model.StartTimestamp, _model.DurationInSec, _model.Timeout, _model.RequestHeaders,
        _model.RequestContent, _model.ResponseHeaders, _model.ResponseContent, _model.ErrorTrace, text);
    }
  }
}
