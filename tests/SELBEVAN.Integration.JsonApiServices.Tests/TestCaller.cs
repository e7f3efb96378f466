/*
 * Shared test helpers. Echo and IEchoService give the echoed JSON a typed shape, and EchoService
 * exposes the base class's protected request members. TestCaller keeps one echo listener for every
 * test and builds providers whose logs go to a CapturingLoggerProvider, which records each entry
 * with the scope active when it was written.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SELBEVAN.Integration.JsonApiServices.Core;
using SELBEVAN.Integration.JsonApiServices.Core.Results;
using SELBEVAN.Integration.JsonApiServices.Logging;
using SELBEVAN.Integration.JsonApiServices.Stubs;

namespace SELBEVAN.Integration.JsonApiServices.Tests
{
  /// <summary>
  /// What the echo stand-in answers.
  /// </summary>
  public class Echo
  {
    public string Method { get; set; }

    public string Path { get; set; }

    /// <summary>
    /// The echo writes one string per header name, so a repeated header arrives combined.
    /// </summary>
    public Dictionary<string, string> Headers { get; set; }

    public string Body { get; set; }
  }

  public interface IEchoService
  {
    Task<JsonApiResult<Echo>> Get(string path);
  }

  /// <summary>
  /// A caller's service: builds its requests and runs them through the protected members.
  /// </summary>
  public class EchoService : JsonBasedServiceBase<JsonApiServiceConfig>, IEchoService
  {
    public EchoService(JsonApiServiceConfig config, IHttpClientFactory httpClientFactory, IRequestErrorLogger requestErrorLogger)
      : base(config, httpClientFactory, requestErrorLogger)
    {
    }

    /// <summary>
    /// Starts from CreateRequest, which carries the service's config, then sets the method and
    /// path.
    /// </summary>
    public ServiceRequest Request(HttpMethod method, string path) => CreateRequest().SetMethod(method).SetPath(path);

    public Task<JsonApiResult<T>> Execute<T>(ServiceRequest request) => ExecuteRequest<T>(request);

    public Task<JsonApiResult> Execute(ServiceRequest request) => ExecuteRequest(request);

    public Task<JsonApiResult<byte[]>> Download(ServiceRequest request) => DownloadFile(request);

    public Task<JsonApiResult<Echo>> Get(string path) => ExecuteRequest<Echo>(Request(HttpMethod.Get, path));
  }

  public static class TestCaller
  {
    /// <summary>
    /// Static, so one listener serves every test in the process; it is never disposed.
    /// </summary>
    public static readonly EchoApi Api = new EchoApi();

    /// <summary>
    /// A null relativePath makes request paths start at the root.
    /// </summary>
    public static JsonApiServiceConfig Config(int port, string relativePath = null) => new JsonApiServiceConfig
    {
      Scheme = "http",
      Host = "127.0.0.1",
      Port = port,
      Timeout = TimeSpan.FromSeconds(10),
      RelativePath = relativePath
    };

    /// <summary>
    /// The Trace minimum lets every entry reach the capture; the callback adds the service under
    /// test, and the log is returned so it can be inspected.
    /// </summary>
    public static (ServiceProvider provider, CapturingLoggerProvider log) Build(Action<IServiceCollection> register)
    {
      var log = new CapturingLoggerProvider();
      var services = new ServiceCollection();
      services.AddLogging(b => b.SetMinimumLevel(LogLevel.Trace).AddProvider(log));
      register(services);
      return (services.BuildServiceProvider(), log);
    }
  }

  /// <summary>
  /// Scope is null when no scope was active or its state was not a string-to-object dictionary.
  /// </summary>
  public record LogEntry(string Category, LogLevel Level, string Message, Exception Exception, IReadOnlyDictionary<string, object> Scope);

  /// <summary>
  /// Keeps every log entry with the scope it was written in.
  /// </summary>
  public class CapturingLoggerProvider : ILoggerProvider
  {
    /// <summary>
    /// A concurrent queue, since entries can arrive from request continuations on other threads.
    /// </summary>
    public ConcurrentQueue<LogEntry> Entries { get; } = new ConcurrentQueue<LogEntry>();

    public ILogger CreateLogger(string categoryName) => new CapturingLogger(this, categoryName);

    public void Dispose()
    {
    }

    /// <summary>
    /// Keeps only the latest scope: BeginScope returns the logger itself, so a nested scope
    /// replaces the outer one, and disposing either clears it.
    /// </summary>
    private sealed class CapturingLogger(CapturingLoggerProvider provider, string category) : ILogger, IDisposable
    {
      private object _scope;

      public IDisposable BeginScope<TState>(TState state) where TState : notnull
      {
        _scope = state;
        return this;
      }

      public void Dispose() => _scope = null;

      /// <summary>
      /// Every level is reported enabled; the factory's filter, set to Trace in Build, decides what
      /// arrives.
      /// </summary>
      public bool IsEnabled(LogLevel logLevel) => true;

      /// <summary>
      /// The formatter renders the message text; the scope is stored only when it is a dictionary.
      /// </summary>
      public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) =>
        provider.Entries.Enqueue(new LogEntry(category, logLevel, formatter(state, exception), exception, _scope as IReadOnlyDictionary<string, object>));
    }
  }
}
