/*
 * Tests the registration extensions. They check resolving a service by its interface, the default
 * logging handler's condition and level, and how proxy settings from config reach the primary
 * handler before the configureClientHandler callback sees it.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SELBEVAN.Integration.JsonApiServices.Core;
using SELBEVAN.Integration.JsonApiServices.Core.RequestParams;
using SELBEVAN.Integration.JsonApiServices.Logging;
using Xunit;

namespace SELBEVAN.Integration.JsonApiServices.Tests
{
  public class ServiceCollectionExtensionsTests
  {
    [Fact]
    public async Task ServiceRegisteredByInterfaceResolvesAndCalls()
    {
      // Type arguments are implementation, interface and config, and the service resolves through
      // the interface.
      var (provider, _) = TestCaller.Build(s => s.AddJsonApiService<EchoService, IEchoService, JsonApiServiceConfig>(TestCaller.Config(TestCaller.Api.Port)));

      var result = await provider.GetRequiredService<IEchoService>().Get("items");

      Assert.True(result.IsSucceeded);
      Assert.Equal("/items", result.Data.Path);
    }

    [Fact]
    public async Task DefaultLoggingHandlerLogsTheAnswersTheConditionAccepts()
    {
      // Only non-2xx answers are logged, and at Warning: GET /ok answers 200 and is skipped, while
      // POST /fail with status=500 is logged.
      var (provider, log) = TestCaller.Build(s => s.AddJsonApiServiceWithDefaultLoggingHandler<EchoService, JsonApiServiceConfig>(
        TestCaller.Config(TestCaller.Api.Port), shouldLogCondition: r => !r.IsSuccessStatusCode, logLevel: LogLevel.Warning));
      var service = provider.GetRequiredService<EchoService>();

      await service.Execute(service.Request(HttpMethod.Get, "ok"));
      await service.Execute(service.Request(HttpMethod.Post, "fail")
        .AddParams(new QueryParam("status", "500"), new BodyParam(new { A = 1 })));

      var entry = Assert.Single(log.Entries, e => e.Category == typeof(RequestLogHandler).FullName);
      Assert.Equal(LogLevel.Warning, entry.Level);
      Assert.Equal($"http://127.0.0.1:{TestCaller.Api.Port}/fail?status=500", entry.Scope["jsonApiLog_requestUrl"].ToString());
      // The scope carries the serialized request body, response code and response body, plus
      // elapsedMs as a long.
      Assert.Equal("{\"A\":1}", entry.Scope["jsonApiLog_requestBody"]);
      Assert.Equal(HttpStatusCode.InternalServerError, entry.Scope["jsonApiLog_responseCode"]);
      Assert.Contains("\"method\":\"POST\"", (string)entry.Scope["jsonApiLog_responseBody"]);
      Assert.IsType<long>(entry.Scope["elapsedMs"]);

      // Without a condition or level, every answer is logged at Trace.
      var (byInterface, allLogged) = TestCaller.Build(s => s.AddJsonApiServiceWithDefaultLoggingHandler<EchoService, IEchoService, JsonApiServiceConfig>(
        TestCaller.Config(TestCaller.Api.Port)));
      await byInterface.GetRequiredService<IEchoService>().Get("ok");

      var everyAnswer = Assert.Single(allLogged.Entries, e => e.Category == typeof(RequestLogHandler).FullName);
      Assert.Equal(LogLevel.Trace, everyAnswer.Level);
      Assert.Equal(HttpStatusCode.OK, everyAnswer.Scope["jsonApiLog_responseCode"]);
    }

    [Fact]
    public void ProxyComesFromConfigBeforeConfigureClientHandlerRuns()
    {
      // Captures handler.Proxy from inside configureClientHandler; seen starts as a dummy WebProxy
      // so a callback that never ran stays visible.
      IWebProxy ProxySeenByCaller(bool? defaultProxy, string proxyAddress)
      {
        IWebProxy seen = new WebProxy("http://unset.invalid");
        var config = TestCaller.Config(TestCaller.Api.Port);
        config.DefaultProxy = defaultProxy;
        config.ProxyAddress = proxyAddress;
        var (provider, _) = TestCaller.Build(s => s.AddJsonApiService<EchoService, JsonApiServiceConfig>(config, handler => seen = handler.Proxy));
        // The named client is keyed by the service type name, and building its handler runs the
        // callback.
        provider.GetRequiredService<IHttpMessageHandlerFactory>().CreateHandler(nameof(EchoService));
        return seen;
      }

      // With DefaultProxy true and no address, Proxy is null; false gives a WebProxy with no
      // address; an address gives a WebProxy for it, normalized with a trailing slash.
      Assert.Null(ProxySeenByCaller(true, null));
      Assert.Null(Assert.IsType<WebProxy>(ProxySeenByCaller(false, null)).Address);
      Assert.Equal(new Uri("http://proxy.invalid:3128/"), Assert.IsType<WebProxy>(ProxySeenByCaller(true, "http://proxy.invalid:3128")).Address);
    }
  }
}
