using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;

namespace SELBEVAN.Integration.JsonApiServices.Core.Results
{
  /// <summary>
  /// What came back from the API: status code, response headers and the body as text.
  /// </summary>
  public class ResponseMetaInfo
  {
    public ResponseMetaInfo(Dictionary<string, IEnumerable<string>> headers)
    {
      Headers = headers;
    }

    public Dictionary<string, IEnumerable<string>> Headers { get; }

    public HttpStatusCode Code { get; set; }

    public string RawContent { get; set; }

    public T DeserializeContent<T>()
    {
      return JsonConvert.DeserializeObject<T>(RawContent);
    }
  }
}
