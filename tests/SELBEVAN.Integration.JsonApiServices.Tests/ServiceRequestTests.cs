/*
 * Tests how ServiceRequest joins path pieces and limits parameter names, and when it yields a
 * cache key.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using SELBEVAN.Integration.JsonApiServices.Core;
using SELBEVAN.Integration.JsonApiServices.Core.RequestParams;
using Xunit;

namespace SELBEVAN.Integration.JsonApiServices.Tests
{
  public class ServiceRequestTests
  {
    [Fact]
    public async Task PathJoinsRelativePathAndSegmentsAndAParamNameIsTakenOncePerType()
    {
      var (provider, _) = TestCaller.Build(s => s.AddJsonApiService<EchoService, JsonApiServiceConfig>(TestCaller.Config(TestCaller.Api.Port, "/api/v1/")));
      var service = provider.GetRequiredService<EchoService>();
      // Slashes at each piece's ends are trimmed, the pieces are joined by one slash and the blank
      // " " is dropped, so the path becomes /api/v1/users/7/orders.
      var request = service.Request(HttpMethod.Get, "/users/")
        .AppendPath("7", "/orders")
        .AppendPath(" ")
        .AddParams(new QueryParam("id", "1"), new HeaderParam("id", "h"));

      // The same name in a different case counts as a duplicate for QueryParam and throws;
      // HeaderParam "id" passed because it is another type.
      Assert.Throws<InvalidOperationException>(() => request.AddParam(new QueryParam("ID", "2")));
      var result = await service.Execute<Echo>(request);

      Assert.Equal("/api/v1/users/7/orders?id=1", result.Data.Path);
      Assert.Equal("h", result.Data.Headers["id"]);
    }

    [Fact]
    public void CacheKeyIsGivenOnlyWhenNotBlank()
    {
      var request = new ServiceRequest(TestCaller.Config(TestCaller.Api.Port));

      // There is no key by default or for a blank one; a non-blank key returns true along with the
      // errors-caching flag passed in.
      Assert.False(request.TryGetCacheKey(out _, out _));
      Assert.False(request.SetCacheEnabled(() => " ").TryGetCacheKey(out _, out _));
      Assert.True(request.SetCacheEnabled(() => "users:7", true).TryGetCacheKey(out var key, out var errorsCachingEnabled));
      Assert.Equal("users:7", key);
      Assert.True(errorsCachingEnabled);
    }
  }
}
