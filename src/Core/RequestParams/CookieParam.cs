/*
 * A request cookie whose Accept hands its name and value to the builder's AddRequestCookie.
 */
namespace SELBEVAN.Integration.JsonApiServices.Core.RequestParams
{
  /// <summary>
  /// A cookie sent with the request.
  /// </summary>
  public class CookieParam : RequestParamBase
  {
    public CookieParam(string name, string value) : base(name)
    {
      Value = value;
    }

    public string Value { get; }

    public override void Accept(IHttpClientBuilderFacade builderFacade)
    {
      // Several cookies share one Cookie header, as "session=s1; lang=en" in the tests.
      builderFacade.AddRequestCookie(Name, Value);
    }
  }
}
