/*
 * Gathers the settings of one HTTP call through chainable setters and replays them onto an
 * IHttpClientBuilderFacade in Accept. MergePath joins path parts with one slash. SetPath puts the
 * config's RelativePath in front when one is set. Parameters keep their insertion order; one is
 * rejected when a parameter with the same name, ignoring case, and the same type already exists.
 */
using SELBEVAN.Integration.JsonApiServices.Core.RequestParams;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SELBEVAN.Integration.JsonApiServices.Core
{
    public class ServiceRequest : IVisitedByHttpClientBuilder
    {
        private string _requestPath;
        private readonly List<RequestParamBase> _requestParams;
        private Func<string> _createCacheKey;
        private bool _errorsCachingEnabled;
        private string _contentType;
        private Encoding _encoding;
        private X509Certificate2 _x509certificate;
        private BasicAuthCredentials _basicAuthCredentials;
        private List<string> _acceptTypes;
        private readonly JsonApiServiceConfig _serviceConfig;
        private HttpMethod _method;

        public ServiceRequest(JsonApiServiceConfig serviceConfig)
        {
            _requestParams = new List<RequestParamBase>();
            _serviceConfig = serviceConfig;
        }

        /// <summary>
        /// Replaces any earlier path, including appended segments, so call it before AppendPath;
        /// for example RelativePath "/api/" with "v1/users" gives "api/v1/users".
        /// </summary>
        public virtual ServiceRequest SetPath(string requestPath)
        {
            _requestPath = string.IsNullOrWhiteSpace(_serviceConfig?.RelativePath)
                ? requestPath
                : MergePath(_serviceConfig.RelativePath, requestPath);

            return this;
        }

        public virtual ServiceRequest AppendPath(params string[] segments)
        {
            if (segments == null || !segments.Any())
            {
                return this;
            }

            // Folds the segments together: ("orders", "/42/") gives "orders/42/", and a current
            // path "api" then becomes "api/orders/42/". A single segment is returned untouched.
            var segment = segments
                .Aggregate((total, next) => MergePath(total, next));

            if (string.IsNullOrWhiteSpace(segment))
            {
                return this;
            }

            _requestPath = string.IsNullOrWhiteSpace(_requestPath)
                ? segment
                : MergePath(_requestPath, segment);

            return this;
        }

        public ServiceRequest SetMethod(HttpMethod method)
        {
            _method = method;

            return this;
        }

        public ServiceRequest SetContentType(string contentType, Encoding encoding)
        {
            _contentType = contentType;
            _encoding = encoding;

            return this;
        }

        /// <summary>
        /// Values other than Json and Form leave the current content type unchanged.
        /// </summary>
        public ServiceRequest SetContentType(ContentTypes contentType)
        {
            switch (contentType)
            {
                case ContentTypes.Json:
                    SetContentType("application/json", Encoding.UTF8);
                    break;
                case ContentTypes.Form:
                    SetContentType("application/x-www-form-urlencoded", Encoding.ASCII);
                    break;
            }
            return this;
        }

        public ServiceRequest AddAcceptType(string acceptType)
        {
            if (string.IsNullOrWhiteSpace(acceptType))
            {
                return this;
            }

            // Created lazily, so Accept passes null to SetAcceptTypes when no accept type was
            // added.
            if (_acceptTypes == null)
            {
                _acceptTypes = new List<string>();
            }

            _acceptTypes.Add(acceptType);

            return this;
        }

        public ServiceRequest AddParam(RequestParamBase param)
        {
            if (param == null)
            {
                return this;
            }

            // A duplicate is matched by name, ignoring case, and by exact runtime type, so
            // parameters of different types may share a name; a match throws rather than
            // overwriting.
            if (_requestParams.Any(rp => rp.Name.Equals(param.Name, StringComparison.InvariantCultureIgnoreCase) && rp.GetType().Equals(param.GetType())))
            {
                var type = param.GetType().Name;
                var name = param.Name;
                throw new InvalidOperationException("Ошибка при добавлении параметра запроса. " +
                    $"Параметр (имя: {name}; тип: {type} " +
                    $"уже добавлен для экземпляра {GetType().AssemblyQualifiedName}. " +
                    $"Повторное добавление невозможно.");
            }

            _requestParams.Add(param);

            return this;
        }

        public ServiceRequest AddParams(params RequestParamBase[] parameters)
        {
            // Each item goes through AddParam, so null items are skipped, and a duplicate throws
            // after the earlier items were already added.
            foreach (var param in parameters)
            {
                AddParam(param);
            }

            return this;
        }

        public ServiceRequest SetCacheEnabled(Func<string> createCacheKey, bool errorsCachingEnabled = false)
        {
            _createCacheKey = createCacheKey;
            _errorsCachingEnabled = errorsCachingEnabled;

            return this;
        }

        /// <summary>
        /// Runs the key factory on every call; a null factory or a blank key returns false, while
        /// errorsCachingEnabled is reported either way.
        /// </summary>
        public bool TryGetCacheKey(out string cacheKey, out bool errorsCachingEnabled)
        {
            errorsCachingEnabled = _errorsCachingEnabled;
            cacheKey = _createCacheKey?.Invoke();
            return !string.IsNullOrWhiteSpace(cacheKey);
        }

        public ServiceRequest SetClientX509CertificateInfo(ClientCertificateInfo certificateInfo)
        {
            // Loads a certificate only when both a file and a password are given; otherwise any
            // certificate set earlier is kept.
            if (!string.IsNullOrEmpty(certificateInfo?.File))
            {
                if (!string.IsNullOrEmpty(certificateInfo.Password))
                {
                    _x509certificate = new X509Certificate2(certificateInfo.File, certificateInfo.Password);
                }
            }

            return this;
        }
        
        public ServiceRequest SetClientX509CertificateInfo(X509Certificate2 certificateInfo)
        {
            _x509certificate = certificateInfo;

            return this;
        }

        public ServiceRequest SetBasicAuthCredentials(BasicAuthCredentials basicAuthCredentials)
        {
            _basicAuthCredentials = basicAuthCredentials;

            return this;
        }

        /// <summary>
        /// Unset settings are passed as null, then each parameter applies itself in the order it
        /// was added.
        /// </summary>
        public void Accept(IHttpClientBuilderFacade builderFacade)
        {
            builderFacade.SetRequestPath(_requestPath);
            builderFacade.SetMethod(_method);
            builderFacade.SetContentType(_contentType, _encoding);
            builderFacade.SetAcceptTypes(_acceptTypes);
            builderFacade.SetClientX509Certificate(_x509certificate);
            builderFacade.SetBasicAuthCredentials(_basicAuthCredentials);
            _requestParams.ForEach(rp => rp.Accept(builderFacade));
        }

        /// <summary>
        /// Trims both ends of the left part but only the start of the right part, so ("/a/", "/b/")
        /// gives "a/b/"; a blank side yields the other side trimmed.
        /// </summary>
        private string MergePath(string left, string right)
        {
            var lhs = (left ?? string.Empty).Trim('/');
            var rhs = (right ?? string.Empty).TrimStart('/');

            if (string.IsNullOrWhiteSpace(lhs)) return rhs;
            if (string.IsNullOrWhiteSpace(rhs)) return lhs;

            return lhs
                + "/"
                + rhs;
        }
    }
}
