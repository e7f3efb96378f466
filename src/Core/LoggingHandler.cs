/*
 * Wraps the inner handler's send, writing the request and response text into a buffer and
 * reporting the request, the timing, the response and any error to a RequestInfoLogger. The
 * buffered text goes to the logger only when the handler is disposed, so it collects every
 * exchange sent until then.
 */
using System;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;

namespace SELBEVAN.Integration.JsonApiServices.Core
{
    [Obsolete]
    public class LoggingHandler : DelegatingHandler, IDisposable
    {
        private readonly StringBuilder _sb;
        private RequestInfoLogger _logger;

        public LoggingHandler(HttpMessageHandler innerHandler, RequestInfoLogger logger) : base(innerHandler)
        {
            _sb = new StringBuilder();
            _logger = logger;
        }

        private void WriteLine(string message)
        {
            _sb.AppendLine(message);
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            await _logger.SetRequest(request);
            WriteLine("Request:");
            WriteLine(request.ToString());
            if (request.Content != null)
            {
                WriteLine(await request.Content.ReadAsStringAsync());
            }

            HttpResponseMessage response;
            try
            {
                // Timing covers only the inner send; on an exception StopTimeWatching is skipped,
                // and the error is recorded before the rethrow.
                _logger.StartTimeWatching();
                response = await base.SendAsync(request, cancellationToken);
                _logger.StopTimeWatching();
                await _logger.SetResponse(response);
            }
            catch (Exception ex)
            {
                _logger.SetError(ex, "Ошибка при отправке запроса");
                throw;
            }

            WriteLine("Response:");
            WriteLine(response.ToString());
            if (response.Content != null)
            {
                WriteLine(await response.Content.ReadAsStringAsync());
            }

            return response;
        }

        protected override void Dispose(bool disposing)
        {
            // Passes all text gathered since construction to the logger before the base class
            // disposes the inner handler.
            var logString = _sb.ToString();
            _logger.WriteRequestInfo(logString);
            base.Dispose(disposing);
        }
    }
}
