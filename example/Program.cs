// A caller's use of the library against the loopback echo stand-in from stubs/, not a real API.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SELBEVAN.Integration.JsonApiServices;
using SELBEVAN.Integration.JsonApiServices.Core;
using SELBEVAN.Integration.JsonApiServices.Core.RequestParams;
using SELBEVAN.Integration.JsonApiServices.Core.Results;
using SELBEVAN.Integration.JsonApiServices.Logging;
using SELBEVAN.Integration.JsonApiServices.Stubs;

// EchoApi starts listening on a free loopback port in its constructor, and `using var` keeps it
// open until the program ends, so the first block's calls all reach it.
using var api = new EchoApi();
// Each block builds its own provider for one port, and disposing it at the block's end disposes
// the services and logger providers it created.
using (var provider = Register(api.Port))
{
  var service = provider.GetRequiredService<OrdersService>();
  // The echo answers with JSON of what it received, so Data shows method GET and path
  // "/api/orders?state=open", with "api" coming from RelativePath.
  var found = await service.Find("open");
  Print("GET with a query param", found, found.Data?.ToString(Formatting.None));
  // No serialize strategy is given, so Json.NET writes the anonymous object as the body,
  // {"Item":"book","Count":2}, under application/json.
  var created = await service.Create(new { Item = "book", Count = 2 });
  Print("POST with a JSON body", created, created.Data?.ToString(Formatting.None));
  // AppendPath adds "report.json" after "files", giving /api/files/report.json, and Data holds the
  // raw bytes of the echo's JSON answer.
  var file = await service.Download("report.json");
  Print("DownloadFile", file, $"{file.Data?.Length} bytes");
}
// FreePort returns a port nothing listens on, so the connection is refused.
using (var provider = Register(EchoApi.FreePort()))
{
  // A refused connection comes back as an error result rather than an exception: IsSucceeded is
  // false, Meta is null and Error holds the HttpRequestException.
  var unreachable = await provider.GetRequiredService<OrdersService>().Find("open");
  Print("GET where nothing listens", unreachable, null);
}

static ServiceProvider Register(int port)
{
  var services = new ServiceCollection();
  // The filter holds HttpClient's own log categories to Warning, so mostly the library's entries
  // reach the console.
  services.AddLogging(logging => logging.AddConsole().AddFilter("System.Net.Http", LogLevel.Warning));
  // With logLevel Information, the default logging handler writes each answer at that level, which
  // the console logger shows.
  services.AddJsonApiServiceWithDefaultLoggingHandler<OrdersService, JsonApiServiceConfig>(new JsonApiServiceConfig
  {
    Scheme = "http",
    Host = "127.0.0.1",
    Port = port,
    RelativePath = "api",
    Timeout = TimeSpan.FromSeconds(10)
  }, logLevel: LogLevel.Information);
  return services.BuildServiceProvider();
}

// Meta is null when no answer came, which prints an empty status; an error result always sets
// Error, so the message is read only when IsSucceeded is false.
static void Print(string call, JsonApiResult result, string data) =>
  Console.WriteLine($"{call}: IsSucceeded={result.IsSucceeded}, IsSuccessStatusCode={result.IsSuccessStatusCode}, " +
    $"status={result.Meta?.Code}, " + (result.IsSucceeded ? $"data={data}" : $"error={result.Error.Message}"));

public class OrdersService : JsonBasedServiceBase<JsonApiServiceConfig>
{
  public OrdersService(JsonApiServiceConfig config, IHttpClientFactory httpClientFactory, IRequestErrorLogger requestErrorLogger)
    : base(config, httpClientFactory, requestErrorLogger)
  {
  }

  public Task<JsonApiResult<JObject>> Find(string state) =>
    ExecuteRequest<JObject>(CreateRequest().SetMethod(HttpMethod.Get).SetPath("orders").AddParam(new QueryParam("state", state)));

  public Task<JsonApiResult<JObject>> Create(object order) =>
    ExecuteRequest<JObject>(CreateRequest().SetMethod(HttpMethod.Post).SetPath("orders")
      .SetContentType(ContentTypes.Json).AddParam(new BodyParam(order)));

  public Task<JsonApiResult<byte[]>> Download(string name) =>
    DownloadFile(CreateRequest().SetMethod(HttpMethod.Get).SetPath("files").AppendPath(name));
}
