/*
 * Runs an EchoService through the real DI registration against the shared loopback echo listener,
 * so each assertion checks what actually went over the wire from the echoed JSON. The tests cover
 * request building (path, query, headers, cookies, basic auth), body serialization, status
 * handling, deserialize failures, unreachable hosts and file download. They also check the entries
 * that RequestErrorLogger and RequestLogHandler write, captured together with their scopes.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SELBEVAN.Integration.JsonApiServices.Core;
using SELBEVAN.Integration.JsonApiServices.Core.RequestParams;
using SELBEVAN.Integration.JsonApiServices.Core.Results;
using SELBEVAN.Integration.JsonApiServices.Logging;
using SELBEVAN.Integration.JsonApiServices.Stubs;
using Xunit;

namespace SELBEVAN.Integration.JsonApiServices.Tests
{
  public class JsonBasedServiceBaseTests
  {
    /// <summary>
    /// Registers the service without a logging handler; the out parameter exposes captured entries,
    /// and config defaults to the shared echo port.
    /// </summary>
    private static EchoService Service(out CapturingLoggerProvider log, JsonApiServiceConfig config = null)
    {
      var (provider, captured) = TestCaller.Build(s => s.AddJsonApiService<EchoService, JsonApiServiceConfig>(config ?? TestCaller.Config(TestCaller.Api.Port)));
      log = captured;
      return provider.GetRequiredService<EchoService>();
    }

    [Fact]
    public async Task RegisteredServiceCallsTheApiAndReadsItsAnswer()
    {
      // RelativePath "api/v1" is put before the request path, so items becomes /api/v1/items.
      var service = Service(out _, TestCaller.Config(TestCaller.Api.Port, "api/v1"));
      // The two cookies have different names, so both are accepted and sent in the order added.
      var request = service.Request(HttpMethod.Get, "items")
        .AddParams(new QueryParam("q", "1"), new HeaderParam("X-Trace", "t1"), new CookieParam("session", "s1"), new CookieParam("lang", "en"))
        .AddAcceptType("application/json")
        .SetBasicAuthCredentials(new BasicAuthCredentials("user", "pass"));

      var result = await service.Execute<Echo>(request);

      Assert.True(result.IsSucceeded);
      Assert.True(result.IsSuccessStatusCode);
      Assert.Equal("GET", result.Data.Method);
      Assert.Equal("/api/v1/items?q=1", result.Data.Path);
      Assert.Equal("t1", result.Data.Headers["X-Trace"]);
      Assert.Equal("session=s1; lang=en", result.Data.Headers["Cookie"]);
      Assert.Equal("application/json", result.Data.Headers["Accept"]);
      // Basic credentials are sent as "Basic " plus the Base64 of "user:pass" in ASCII.
      Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:pass")), result.Data.Headers["Authorization"]);
      Assert.Equal(HttpStatusCode.OK, result.Meta.Code);
      Assert.Contains("Date", result.Meta.Headers.Keys);
      // RawContent is the response body as text, here the echo's compact JSON.
      Assert.Contains("\"path\":\"/api/v1/items?q=1\"", result.Meta.RawContent);
    }

    [Fact]
    public async Task BodyIsSerializedWithTheContentTypeAndStrategyGiven()
    {
      var service = Service(out _);

      // Json.NET serializes the body, giving {"Id":5,"Name":"n"} under application/json;
      // charset=utf-8.
      var json = await service.Execute<Echo>(service.Request(HttpMethod.Post, "orders")
        .SetContentType(ContentTypes.Json)
        .AddParam(new BodyParam(new { Id = 5, Name = "n" })));
      // A strategy's string is sent verbatim, and ContentTypes.Form maps to
      // application/x-www-form-urlencoded with charset us-ascii.
      var form = await service.Execute<Echo>(service.Request(HttpMethod.Put, "orders")
        .SetContentType(ContentTypes.Form)
        .AddParam(new BodyParam(new { Id = 5 }, body => "id=5")));
      // The strategy returns null and no content type is set; the body is still "7" and goes as
      // JSON utf-8, so a null falls back to Json.NET and JSON is the default type.
      var plain = await service.Execute<Echo>(service.Request(HttpMethod.Post, "orders")
        .AddParam(new BodyParam(7, body => null)));
      // A null encoding still yields charset=utf-8 in the header.
      var noEncoding = await service.Execute<Echo>(service.Request(HttpMethod.Post, "orders")
        .SetContentType("application/merge-patch+json", null)
        .AddParam(new BodyParam(new { Id = 5 })));

      Assert.Equal("{\"Id\":5,\"Name\":\"n\"}", json.Data.Body);
      Assert.Equal("application/json; charset=utf-8", json.Data.Headers["Content-Type"]);
      Assert.Equal("PUT", form.Data.Method);
      Assert.Equal("id=5", form.Data.Body);
      Assert.Equal("application/x-www-form-urlencoded; charset=us-ascii", form.Data.Headers["Content-Type"]);
      Assert.Equal("7", plain.Data.Body);
      Assert.Equal("application/json; charset=utf-8", plain.Data.Headers["Content-Type"]);
      Assert.Equal("application/merge-patch+json; charset=utf-8", noEncoding.Data.Headers["Content-Type"]);
    }

    [Fact]
    public async Task UntypedCallSucceedsOnANon2xxAnswer()
    {
      var service = Service(out _);

      // status=404 makes the echo answer 404; the untyped call deserializes nothing, so it counts
      // as succeeded while IsSuccessStatusCode is false.
      var result = await service.Execute(service.Request(HttpMethod.Delete, "items").AddParam(new QueryParam("status", "404")));

      Assert.True(result.IsSucceeded);
      Assert.False(result.IsSuccessStatusCode);
      Assert.Equal(HttpStatusCode.NotFound, result.Meta.Code);
      Assert.Contains("\"method\":\"DELETE\"", result.Meta.RawContent);
    }

    [Fact]
    public async Task AnswerThatDoesNotDeserializeKeepsMetaAndIsLogged()
    {
      var service = Service(out var log);

      // The echo's JSON object cannot become int[], so Json.NET throws. The result fails with Data
      // null, yet keeps Meta, and Error.StatusCode takes 202 from it.
      var result = await service.Execute<int[]>(service.Request(HttpMethod.Get, "items").AddParam(new QueryParam("status", "202")));

      Assert.False(result.IsSucceeded);
      Assert.True(result.IsSuccessStatusCode);
      Assert.Null(result.Data);
      Assert.Equal(HttpStatusCode.Accepted, result.Meta.Code);
      Assert.Equal(HttpStatusCode.Accepted, result.Error.StatusCode);
      Assert.IsAssignableFrom<Newtonsoft.Json.JsonException>(result.Error.Exception);
      // Exactly one entry comes from RequestErrorLogger; its scope holds the target type name and
      // the response code.
      var entry = Assert.Single(log.Entries, e => e.Category == typeof(RequestErrorLogger).FullName);
      Assert.Equal(LogLevel.Error, entry.Level);
      Assert.Equal("Error occured during deserializing http response", entry.Message);
      Assert.Equal("Int32[]", entry.Scope["jsonApiLog_deserializeToType"]);
      Assert.Equal(HttpStatusCode.Accepted, entry.Scope["jsonApiLog_responseCode"]);
    }

    [Fact]
    public async Task UnreachableApiGivesErrorResultsAndIsLogged()
    {
      var config = TestCaller.Config(EchoApi.FreePort());
      // This registration adds the default logging handler, so each failed send is logged by
      // RequestLogHandler as well as RequestErrorLogger.
      var (provider, log) = TestCaller.Build(s => s.AddJsonApiServiceWithDefaultLoggingHandler<EchoService, JsonApiServiceConfig>(config));
      var service = provider.GetRequiredService<EchoService>();

      var typed = await service.Execute<Echo>(service.Request(HttpMethod.Get, "items"));
      var untyped = await service.Execute(service.Request(HttpMethod.Get, "items"));

      Assert.IsType<JsonApiErrorResult<Echo>>(typed);
      Assert.IsType<JsonApiErrorResult>(untyped);
      foreach (var result in new JsonApiResult[] { typed, untyped })
      {
        Assert.False(result.IsSucceeded);
        // Nothing answered, so both Meta and the status code in Error stay null.
        Assert.Null(result.Meta);
        Assert.Null(result.Error.StatusCode);
        Assert.IsType<HttpRequestException>(result.Error.Exception);
        Assert.Equal(result.Error.Exception.Message, result.Error.Message);
      }
      var errors = log.Entries.Where(e => e.Category == typeof(RequestErrorLogger).FullName).ToList();
      Assert.Equal(2, errors.Count);
      Assert.All(errors, e => Assert.Equal(LogLevel.Error, e.Level));
      Assert.All(errors, e => Assert.Equal("Error occured during http request", e.Message));
      Assert.All(errors, e => Assert.IsType<HttpRequestException>(e.Exception));
      // Config has no RelativePath, so the logged URL is the bare host, port and path.
      Assert.All(errors, e => Assert.Equal($"http://127.0.0.1:{config.Port}/items", e.Scope["jsonApiLog_requestUrl"].ToString()));
      // The handler logs each failed send at its default Trace level with elapsedMs but no
      // response code, because no response existed.
      var sends = log.Entries.Where(e => e.Category == typeof(RequestLogHandler).FullName).ToList();
      Assert.Equal(2, sends.Count);
      Assert.All(sends, e => Assert.Equal(LogLevel.Trace, e.Level));
      Assert.All(sends, e => Assert.True(e.Scope.ContainsKey("elapsedMs")));
      Assert.All(sends, e => Assert.False(e.Scope.ContainsKey("jsonApiLog_responseCode")));
    }

    [Fact]
    public async Task DownloadFileGivesTheAnswersBytes()
    {
      var service = Service(out _);

      var result = await service.Download(service.Request(HttpMethod.Get, "files/report.json"));

      Assert.True(result.IsSucceeded);
      Assert.Equal(HttpStatusCode.OK, result.Meta.Code);
      // Data equals the UTF-8 bytes of RawContent, that is, the body's raw bytes.
      Assert.Equal(Encoding.UTF8.GetBytes(result.Meta.RawContent), result.Data);
      Assert.Contains("\"path\":\"/files/report.json\"", Encoding.UTF8.GetString(result.Data));
    }
  }
}
