namespace SELBEVAN.Integration.JsonApiServices.Core.Results
{
  /// <summary>
  /// IsSucceeded tells whether the call and the reading of its answer worked; IsSuccessStatusCode
  /// tells whether the API answered with a 2xx code.
  /// </summary>
  public class JsonApiResult
  {
    public bool IsSucceeded { get; set; }

    public bool IsSuccessStatusCode { get; set; }

    public ServiceError Error { get; set; }

    public ResponseMetaInfo Meta { get; set; }
  }

  public class JsonApiResult<T> : JsonApiResult
  {
    public T Data { get; set; }
  }
}
