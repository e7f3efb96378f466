/*
 * Logs failed HTTP calls at error level, each kind building a scope of request, response or extra
 * fields and passing it with the exception to Log. Log opens that dictionary as a logger scope
 * around one LogError entry; all methods are virtual for overriding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace SELBEVAN.Integration.JsonApiServices.Logging
{
  public class RequestErrorLogger : IRequestErrorLogger
  {
    private readonly ILogger<RequestErrorLogger> _logger;
    
    public RequestErrorLogger(ILogger<RequestErrorLogger> logger)
    {
      _logger = logger;
    }
    
    /// <summary>
    /// Логируем пытаемся десериализоват ответ, но у нас не получилось
    /// </summary>
    public virtual async Task LogDeserializeJsonException(HttpResponseMessage httpResponse, Exception ex, Type deserializeToType)
    {
      var scope = new Dictionary<string, object>();
      // Response fields go in first, then the request is taken from the response itself, so no
      // separate request argument is needed.
      await scope.AddHttpResponseLoggingFields(httpResponse);
      await scope.AddHttpRequestLoggingFields(httpResponse.RequestMessage);
      // Only the short type name is kept, for example "Order" rather than its namespace-qualified
      // name.
      scope["jsonApiLog_deserializeToType"] = deserializeToType.Name;
      Log("Error occured during deserializing http response", ex, scope);
    }

    /// <summary>
    /// Логируем общую ошибку
    /// </summary>
    public virtual async Task LogGenericException(HttpRequestMessage request, Exception ex)
    {
      var scope = new Dictionary<string, object>();
      await scope.AddHttpRequestLoggingFields(request);
      Log("Error occured during http request", ex, scope);
    }

    /// <summary>
    /// Логируем таймаут
    /// </summary>
    public virtual async Task LogTimeoutException(HttpRequestMessage request, TimeoutException ex, double timeoutInSeconds)
    {
      var scope = new Dictionary<string, object>();
      await scope.AddHttpRequestLoggingFields(request);
      scope["jsonApiLog_timeoutInSeconds"] = timeoutInSeconds;
      Log("Timeout error occured", ex, scope);
    }

    /// <summary>
    /// Логируем ошибки протокола
    /// </summary>
    public virtual async Task LogWebException(HttpRequestMessage request, WebException ex)
    {
      // Only protocol errors, where the server sent a response, are logged; any other status
      // produces no entry.
      if (ex.Status == WebExceptionStatus.ProtocolError)
      {
        string resp;
        // The failed response body is read fully before the scope is built and stored as text
        // under "jsonApiLog_failedResponse".
        using (var reader = new StreamReader(ex.Response.GetResponseStream()))
          resp = reader.ReadToEnd();

        var scope = new Dictionary<string, object>();
        await scope.AddHttpRequestLoggingFields(request);
        scope["jsonApiLog_failedResponse"] = resp;
        Log("Protocol error occured", ex, scope);
      }
    }
    
    
    protected virtual void Log(string message, Exception ex, Dictionary<string, object> logScope)
    {
      // Scope fields attach to the error entry only while the scope is open, so the entry is
      // written inside the using.
      using (_logger.BeginScope(logScope))
        _logger.LogError(ex, message);
    }
  }
}
