/*
 * Declares the setters a request part uses to write itself into the request being built; each
 * parameter's Accept calls the one it needs, so the builder never inspects parameter types.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SELBEVAN.Integration.JsonApiServices.Core
{
  /// <summary>
  /// What a visitor may set on the request being built.
  /// </summary>
  public interface IHttpClientBuilderFacade
  {
    void AddHeader(string name, string value);

    void AddQueryParam(string name, string value);

    void AddRequestCookie(string name, string value);

    void SetRequestPath(string path);

    /// <summary>
    /// A null strategy leaves serialization to Json.NET, as BodyParam states.
    /// </summary>
    void SetRequestBody(object value, Func<object, string> bodySerialyzeStrategy = null);

    void SetMethod(HttpMethod method);

    void SetContentType(string contentType, Encoding encoding);

    void SetAcceptTypes(List<string> acceptTypes);

    void SetClientX509Certificate(X509Certificate2 x509certificate);

    void SetBasicAuthCredentials(BasicAuthCredentials basicAuthCredentials);
  }
}
