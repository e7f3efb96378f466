namespace SELBEVAN.Integration.JsonApiServices.Core.RequestParams
{
  /// <summary>
  /// A named part of a request; a request holds one parameter of a name per parameter type.
  /// </summary>
  public abstract class RequestParamBase : IVisitedByHttpClientBuilder
  {
    protected RequestParamBase(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public abstract void Accept(IHttpClientBuilderFacade builderFacade);
  }
}
