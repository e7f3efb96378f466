using System;

namespace SELBEVAN.Integration.JsonApiServices.Core.RequestParams
{
  /// <summary>
  /// The request body; Json.NET serializes it unless a serialize strategy is given. A request
  /// holds one body.
  /// </summary>
  public class BodyParam : RequestParamBase
  {
    private readonly Func<object, string> _bodySerialyzeStrategy;

    public BodyParam(object value, Func<object, string> bodySerialyzeStrategy = null) : base("body")
    {
      Value = value;
      _bodySerialyzeStrategy = bodySerialyzeStrategy;
    }

    public object Value { get; }

    public override void Accept(IHttpClientBuilderFacade builderFacade)
    {
      builderFacade.SetRequestBody(Value, _bodySerialyzeStrategy);
    }
  }
}
