namespace SELBEVAN.Integration.JsonApiServices.Core
{
  /// <summary>
  /// Content types known to <see cref="ServiceRequest.SetContentType(ContentTypes)"/>.
  /// </summary>
  public enum ContentTypes
  {
    Json,
    Form
  }
}
