/*
 * A request header whose Accept passes its name and value to the builder's AddHeader.
 */
namespace SELBEVAN.Integration.JsonApiServices.Core.RequestParams
{
  /// <summary>
  /// A request header.
  /// </summary>
  public class HeaderParam : RequestParamBase
  {
    public HeaderParam(string name, string value) : base(name)
    {
      Value = value;
    }

    public string Value { get; }

    public override void Accept(IHttpClientBuilderFacade builderFacade)
    {
      // A header named like a query param is still accepted, because the name rule is per
      // parameter type.
      builderFacade.AddHeader(Name, Value);
    }
  }
}
