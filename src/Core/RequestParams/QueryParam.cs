/*
 * A query-string parameter that Accept passes to the builder's AddQueryParam.
 */
namespace SELBEVAN.Integration.JsonApiServices.Core.RequestParams
{
  /// <summary>
  /// A query string parameter.
  /// </summary>
  public class QueryParam : RequestParamBase
  {
    public QueryParam(string name, string value) : base(name)
    {
      Value = value;
    }

    public string Value { get; }

    public override void Accept(IHttpClientBuilderFacade builderFacade)
    {
      // ("q","1") on path items ends up as items?q=1.
      builderFacade.AddQueryParam(Name, Value);
    }
  }
}
