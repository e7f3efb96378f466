/*
 * Upper-case HTTP method names compared case-insensitively by the HttpMethod extensions.
 */
namespace SELBEVAN.Integration.JsonApiServices.Core
{
  internal class HttpMethodConstants
  {
    public const string Get = "GET";
    public const string Post = "POST";
    public const string Put = "PUT";
    public const string Delete = "DELETE";
  }
}
