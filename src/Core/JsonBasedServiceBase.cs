/*
 * Sends HTTP requests described by a ServiceRequest and wraps the outcome in JsonApiResult
 * objects, so callers receive error results rather than exceptions. A derived service gets a
 * request from CreateRequest, which runs the ConfigureRequest hook, and passes it to
 * ExecuteRequest, ExecuteRequest<TResult> or DownloadFile. All three go through CallService, which
 * sends the message built by HttpClientBuilder, logs and rethrows failures, and captures the
 * status, headers and body text into ResponseMetaInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using SELBEVAN.Integration.JsonApiServices.Core.Results;
using SELBEVAN.Integration.JsonApiServices.Logging;

namespace SELBEVAN.Integration.JsonApiServices.Core
{
    public abstract class JsonBasedServiceBase<TConfig> where TConfig : JsonApiServiceConfig
    {
        protected IHttpClientFactory HttpClientFactory { get; }

        protected TConfig Config { get; }

        protected IRequestErrorLogger RequestErrorLogger { get; }

        public JsonBasedServiceBase(TConfig config, IHttpClientFactory httpClientFactory, IRequestErrorLogger requestErrorLogger)
        {
            Config = config;
            HttpClientFactory = httpClientFactory;
            RequestErrorLogger = requestErrorLogger;
        }

        /// <summary>
        /// Builds a new request for each call, so parameters added to one request do not carry over
        /// into the next; override ConfigureRequest to add settings that every request shares.
        /// </summary>
        protected virtual ServiceRequest CreateRequest()
        {
            var request = new ServiceRequest(Config);
            ConfigureRequest(request);
            return request;
        }

        protected virtual void ConfigureRequest(ServiceRequest request)
        {
        }

        /// <summary>
        /// IsSucceeded is true whenever a response arrived, even with a 4xx or 5xx code, so callers
        /// must also check IsSuccessStatusCode; the body is not deserialized here.
        /// </summary>
        protected virtual async Task<JsonApiResult> ExecuteRequest(ServiceRequest request)
        {
            // Declared outside the try so the catch can attach it; it is still null there whenever
            // CallService itself threw.
            ResponseMetaInfo metaInfo = null;

            try
            {
                var (response, meta) = await CallService(request).ConfigureAwait(false);
                metaInfo = meta;

                return new JsonApiResult
                {
                    IsSucceeded = true,
                    IsSuccessStatusCode = response.IsSuccessStatusCode,
                    Error = null,
                    Meta = metaInfo
                };
            }
            catch (Exception ex)
            {
                return new JsonApiErrorResult(ex, metaInfo);
            }
        }

        /// <summary>
        /// Failures are handled at two levels: a failed HTTP call yields a JsonApiErrorResult,
        /// while a failed deserialization of RawContent yields IsSucceeded false with the status
        /// flag and metadata kept, so the raw body remains available.
        /// </summary>
        protected virtual async Task<JsonApiResult<TResult>> ExecuteRequest<TResult>(ServiceRequest request)
        {
            ResponseMetaInfo metaInfo = null;

            try
            {
                var (response, meta) = await CallService(request).ConfigureAwait(false);
                metaInfo = meta;
                // Starts at the default value, so a deserialization failure reports null for
                // reference types or 0 for int.
                TResult data = default(TResult);

                try
                {
                    data = metaInfo.DeserializeContent<TResult>();

                    return new JsonApiResult<TResult>
                    {
                        IsSucceeded = true,
                        IsSuccessStatusCode = response.IsSuccessStatusCode,
                        Error = null,
                        Meta = metaInfo,
                        Data = data
                    };
                }
                catch (Exception deEx)
                {
                    // If the logger throws here, the outer catch turns that exception into a
                    // JsonApiErrorResult instead.
                    await RequestErrorLogger.LogDeserializeJsonException(response, deEx, typeof(TResult));
                    return new JsonApiResult<TResult>
                    {
                        IsSucceeded = false,
                        IsSuccessStatusCode = response.IsSuccessStatusCode,
                        Error = JsonApiErrorResult.GetServiceError(deEx, metaInfo),
                        Meta = metaInfo,
                        Data = data
                    };
                }
            }
            catch (Exception requestEx)
            {
                return new JsonApiErrorResult<TResult>(requestEx, metaInfo);
            }
        }

        /// <summary>
        /// Returns the body as bytes and sets IsSucceeded by the same rule as ExecuteRequest.
        /// </summary>
        protected virtual async Task<JsonApiResult<byte[]>> DownloadFile(ServiceRequest request)
        {
            ResponseMetaInfo metaInfo = null;

            try
            {
                var (response, meta) = await CallService(request).ConfigureAwait(false);
                metaInfo = meta;
                return new JsonApiResult<byte[]>
                {
                    IsSucceeded = true,
                    IsSuccessStatusCode = response.IsSuccessStatusCode,
                    Error = null,
                    Meta = metaInfo,
                    Data = await response.Content.ReadAsByteArrayAsync()
                };
            }
            catch (Exception ex)
            {
                return new JsonApiErrorResult<byte[]>(ex, metaInfo);
            }
        }

        /// <summary>
        /// Every exception is logged according to its type and then rethrown, so the caller's catch
        /// decides the shape of the result.
        /// </summary>
        private async Task<(HttpResponseMessage response, ResponseMetaInfo meta)> CallService(ServiceRequest request)
        {
            // Keeps the awaits below, which have no ConfigureAwait, from resuming on the caller's
            // context; the previous context comes back when the using block ends.
            using (new NoSyncrhonizationContext())
            {
                // Declared outside the builder's using so the catch blocks can log it; it is null
                // there if HttpClientBuilder's constructor threw.
                HttpRequestMessage httpRequest = null;

                try
                {
                    using (var httpClientBuilder = new HttpClientBuilder(HttpClientFactory, Config, GetType().Name, request))
                    {
                        httpRequest = httpClientBuilder.Request;
                        var httpResponse = await httpClientBuilder.Client.SendAsync(httpRequest);

                        var meta = await GetMetaInfo(httpResponse);

                        return (httpResponse, meta);
                    }
                }
                catch (WebException webEx)
                {
                    // The bare throw keeps the original stack trace for the callers that turn it
                    // into a result.
                    await RequestErrorLogger.LogWebException(httpRequest, webEx);
                    throw;
                }
                catch (TimeoutException timeoutEx)
                {
                    await RequestErrorLogger.LogTimeoutException(httpRequest, timeoutEx, Config.Timeout.TotalSeconds);
                    throw;
                }
                catch (Exception requestEx)
                {
                    await RequestErrorLogger.LogGenericException(httpRequest, requestEx);
                    throw;
                }
            }
        }

        /// <summary>
        /// Copies only the response headers, not the content headers, each as a list of values,
        /// then reads the whole body as a string; ExecuteRequest&lt;TResult&gt; later deserializes
        /// that string.
        /// </summary>
        protected virtual async Task<ResponseMetaInfo> GetMetaInfo(HttpResponseMessage response)
        {
            var code = response.StatusCode;
            var headers = new Dictionary<string, IEnumerable<string>>();
            foreach (var header in response.Headers)
            {
                headers.Add(header.Key, header.Value.ToList());
            }

            var meta = new ResponseMetaInfo(headers) { Code = code };

            var json = await response.Content.ReadAsStringAsync();
            meta.RawContent = json;

            return meta;
        }
    }
}
