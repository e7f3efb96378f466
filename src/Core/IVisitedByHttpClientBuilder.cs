namespace SELBEVAN.Integration.JsonApiServices.Core
{
  /// <summary>
  /// A part of a request that hands its values to the builder through the facade.
  /// </summary>
  public interface IVisitedByHttpClientBuilder
  {
    void Accept(IHttpClientBuilderFacade builderFacade);
  }
}
