/*
 * Tests the obsolete LoggingHandler with a RequestInfoLogger, wrapped directly around an
 * HttpClientHandler without DI. They check that nothing is logged while the client lives and one
 * entry appears once it is disposed: Information for a successful POST, Error for a refused GET,
 * whose exception still reaches the caller.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using SELBEVAN.Integration.JsonApiServices.Core;
using SELBEVAN.Integration.JsonApiServices.Stubs;
using Xunit;

#pragma warning disable CS0612 // LoggingHandler and RequestInfoLogger are the older, obsolete logging

namespace SELBEVAN.Integration.JsonApiServices.Tests
{
  public class LoggingHandlerTests
  {
    [Fact]
    public async Task RequestAndResponseAreWrittenWhenTheHandlerIsDisposed()
    {
      var log = new CapturingLoggerProvider();
      var url = $"http://127.0.0.1:{TestCaller.Api.Port}/orders";
      // The service name "orders" and timeout 10 show up in the message as its leading name and
      // "of timeout 10 s".
      using (var client = new HttpClient(new LoggingHandler(new HttpClientHandler(), new RequestInfoLogger(log.CreateLogger("requests"), "orders", 10))))
      {
        await client.PostAsync(url, new StringContent("{\"n\":1}"));
        // Nothing is logged while the client is alive.
        Assert.Empty(log.Entries);
      }

      var entry = Assert.Single(log.Entries);
      Assert.Equal(LogLevel.Information, entry.Level);
      // The message opens with service, method, URL, status and success, in the order of
      // RequestInfoLogger's template.
      Assert.StartsWith($"orders POST {url} -> OK, success: True", entry.Message);
      Assert.Contains("of timeout 10 s", entry.Message);
      Assert.Contains("Request:", entry.Message);
      Assert.Contains("Response:", entry.Message);
      Assert.Contains("{\"n\":1}", entry.Message);

      var failed = new CapturingLoggerProvider();
      // The exception propagates to the caller even though the handler logs it.
      using (var client = new HttpClient(new LoggingHandler(new HttpClientHandler(), new RequestInfoLogger(failed.CreateLogger("requests"), "orders", 10))))
        await Assert.ThrowsAsync<HttpRequestException>(() => client.GetAsync($"http://127.0.0.1:{EchoApi.FreePort()}/orders"));

      var error = Assert.Single(failed.Entries);
      Assert.Equal(LogLevel.Error, error.Level);
      // The handler's error text and the exception type both land in the logged trace.
      Assert.Contains("Ошибка при отправке запроса", error.Message);
      Assert.Contains("HttpRequestException", error.Message);
    }
  }
}
