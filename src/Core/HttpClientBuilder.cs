/*
 * Assembles a named HttpClient from IHttpClientFactory and one HttpRequestMessage, all within the
 * constructor. Each visitor object is handed a facade that writes path, query, headers, cookies,
 * method, body, content type, accept types and credentials into the builder's private fields. Only
 * after every visitor has run are the client and request built from those fields plus the service
 * config. Callers read Client and Request afterwards, and Dispose releases the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;

namespace SELBEVAN.Integration.JsonApiServices.Core
{
  /// <summary>
  /// Класс для построетния HttpClient и HttpRequestMessage по указанной конфигурации
  /// </summary>
  internal class HttpClientBuilder : IDisposable
  {
    public HttpClient Client { get; private set; }

    public HttpRequestMessage Request { get; private set; }

    protected virtual string MediaType { get; } = "application/json";

    private string _requestPath;
    /// <summary>
    /// Filled through the facade with Dictionary.Add, so a visitor adding the same query, cookie or
    /// header name twice throws ArgumentException.
    /// </summary>
    private readonly Dictionary<string, string> _queryParams;
    private readonly Dictionary<string, string> _cookies;
    private readonly Dictionary<string, string> _headers;

    private string _contentType;
    private Encoding _encoding;
    private X509Certificate2 _x509certificate;
    private List<string> _acceptTypes;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly JsonApiServiceConfig _serviceConfig;
    private readonly string _httpClientName;
    /// <summary>
    /// Run in array order, so a later visitor's Set calls overwrite an earlier one's, while Add
    /// calls accumulate.
    /// </summary>
    private readonly IVisitedByHttpClientBuilder[] _visitedObjects;

    private Func<object, string> _bodySerialyzeStrategy;
    private BasicAuthCredentials _basicAuthCredentials;
    private object _bodyData;
    private HttpMethod _method;

    public HttpClientBuilder(IHttpClientFactory httpClientFactory, JsonApiServiceConfig serviceConfig, string httpClientName , params IVisitedByHttpClientBuilder[] visitedObjects)
    {
      _serviceConfig = serviceConfig;
      _httpClientName = httpClientName;
      _visitedObjects = visitedObjects;

      _queryParams = new Dictionary<string, string>();
      _cookies = new Dictionary<string, string>();
      _headers = new Dictionary<string, string>();
      _httpClientFactory = httpClientFactory;
      
      // Everything is built here, so a builder is complete or its constructor has thrown; visitors
      // cannot add anything afterwards.
      Build();
    }

    private void Build()
    {
      if (_serviceConfig == null)
        throw new InvalidOperationException($"Для экземпляра типа {this.GetType().AssemblyQualifiedName} не определен объет настроек сервиса {typeof(JsonApiServiceConfig).AssemblyQualifiedName}");

      #region Сборка запроса

      // The facade is disposed right after the loop and drops its builder reference, so a facade
      // kept by a visitor no longer reaches this builder.
      using (var facade = new HttpClientBuilderFacade(this))
        foreach (var visitor in _visitedObjects)
          visitor.Accept(facade);

      #endregion

      #region Construct Client

      Client = _httpClientFactory.CreateClient(_httpClientName);
      // Base address comes only from scheme, host and port; the request path is added later as a
      // relative URI.
      Client.BaseAddress = BuildBaseAddress();
      ClientCommonSetup();

      Client.Timeout = _serviceConfig.Timeout;

      // Example: login "u", password "p" gives "u:p", whose ASCII bytes encode to "dTpw".
      // Encoding.ASCII turns non-ASCII characters into '?'.
      if (_basicAuthCredentials != null)
      {
        var authenticationString = $"{_basicAuthCredentials.Login}:{_basicAuthCredentials.Password}";
        var base64EncodedAuthenticationString = Convert.ToBase64String(Encoding.ASCII.GetBytes(authenticationString));
        Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64EncodedAuthenticationString);
      }
      #endregion Construct Client

      #region Construct Request

      // Some visitor must have called SetMethod; HttpRequestMessage rejects a null method.
      Request = new HttpRequestMessage(_method, BuildRequestUri());
      // Request.Headers accepts only request headers; content headers such as Content-Type belong
      // to SetContentType.
      foreach (var h in _headers)
        Request.Headers.Add(h.Key, h.Value);
      // Example: cookies a=1 and b=2 become the single header "a=1; b=2".
      if (_cookies.Any())
        Request.Headers.Add("Cookie", string.Join("; ", _cookies.Select(c => c.Key + "=" + c.Value)));

      if (_bodyData != null)
      {
        string serializedBody = SerializeBody();
        var ctIsEmpty = string.IsNullOrWhiteSpace(_contentType);
        var encIsNull = _encoding == null;
        // Without a content type MediaType is used; without an encoding, UTF-8.
        if (!ctIsEmpty && !encIsNull)
          Request.Content = new StringContent(serializedBody, _encoding, _contentType);
        else if (!encIsNull && ctIsEmpty)
          Request.Content = new StringContent(serializedBody, _encoding, MediaType);
        else
          Request.Content = new StringContent(serializedBody, Encoding.UTF8, ctIsEmpty ? MediaType : _contentType);
      }

      #endregion Construct Request
    }

    private Uri BuildBaseAddress()
    {
      var ub = new UriBuilder(_serviceConfig.Scheme, _serviceConfig.Host, _serviceConfig.Port);
      return ub.Uri;
    }

    private Uri BuildRequestUri()
    {
      var qs = "";
      
      // Pairs are joined as given; example: path "orders" with a=1, b=2 gives "orders?a=1&b=2",
      // resolved against the base address.
      if(_queryParams.Any())
        qs = "?" + string.Join("&",
               _queryParams.Select(kvp => kvp.Key + "=" + kvp.Value));

      // With no params and a null path the URI is empty and the base address alone is used.
      return new Uri(_requestPath + qs, UriKind.Relative);
    }

    /// <summary>
    /// Настройка загоняется в переменную, потому что мы определили её. Все нужные настройки, конфигурации можно добпавить через httpClientBuilder
    /// Но в конкректном случае мы можем заменить любое значение клиента
    /// </summary>
    protected virtual void ClientCommonSetup()
    {
      // Runs after BaseAddress is set and before Timeout and Authorization, so an override can
      // read the base address but not those later values. Null or whitespace entries are skipped.
      if (_acceptTypes != null)
        foreach (var type in _acceptTypes)
          if(!string.IsNullOrWhiteSpace(type))
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(type));
    }

    private string SerializeBody()
    {
      if (_bodyData == null)
        return null;

      // A strategy that returns null falls back to Newtonsoft JSON, as does having no strategy.
      return _bodySerialyzeStrategy?.Invoke(_bodyData) ?? JsonConvert.SerializeObject(_bodyData);
    }

    public void Dispose()
    {
      Client?.Dispose();
    }
    /// <summary>
    /// Exposes only setters over the builder's private state, so visitors change the request
    /// without seeing the builder itself.
    /// </summary>
    private class HttpClientBuilderFacade : IHttpClientBuilderFacade, IDisposable
    {
      private HttpClientBuilder _builder;

      public HttpClientBuilderFacade(HttpClientBuilder builder)
      {
        _builder = builder;
      }

      public void AddHeader(string name, string value)
      {
        _builder._headers.Add(name, value);
      }

      public void AddQueryParam(string name, string value)
      {
        _builder._queryParams.Add(name, value);
      }

      public void AddRequestCookie(string name, string value)
      {
        _builder._cookies.Add(name, value);
      }

      public void SetRequestPath(string path)
      {
        _builder._requestPath = path;
      }

      /// <summary>
      /// The strategy is replaced on every call, so calling again without one resets serialization
      /// to JSON.
      /// </summary>
      public void SetRequestBody(object value, Func<object, string> bodySerialyzeStrategy = null)
      {
        _builder._bodyData = value;
        _builder._bodySerialyzeStrategy = bodySerialyzeStrategy;
      }

      public void SetMethod(HttpMethod method)
      {
        _builder._method = method;
      }

      public void Dispose()
      {
        _builder = null;
      }

      public void SetContentType(string contentType, Encoding encoding)
      {
        _builder._contentType = contentType;
        _builder._encoding = encoding;
      }

      public void SetAcceptTypes(List<string> acceptTypes)
      {
        _builder._acceptTypes = acceptTypes;
      }

      public void SetClientX509Certificate(X509Certificate2 x509certificate)
      {
        _builder._x509certificate = x509certificate;
      }

      public void SetBasicAuthCredentials(BasicAuthCredentials basicAuthCredentials)
      {
        _builder._basicAuthCredentials = basicAuthCredentials;
      }
    }
  }
}
