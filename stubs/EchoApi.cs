// Stand-in for the remote JSON API: a loopback HTTP listener that answers every request with a
// JSON object of what it received (method, path with query, headers, body). A "status" query
// parameter sets the answer's status code. Used by the tests and the example in place of a real API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace SELBEVAN.Integration.JsonApiServices.Stubs
{
  public sealed class EchoApi : IDisposable
  {
    private readonly HttpListener _listener = new HttpListener();

    public EchoApi()
    {
      Port = FreePort();
      _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
      _listener.Start();
      _ = Task.Run(Serve);
    }

    public int Port { get; }

    /// <summary>
    /// A loopback port that nothing listens on at the time of the call.
    /// </summary>
    public static int FreePort()
    {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      var port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      return port;
    }

    private async Task Serve()
    {
      while (_listener.IsListening)
      {
        HttpListenerContext context;
        try
        {
          context = await _listener.GetContextAsync();
        }
        catch (Exception) when (!_listener.IsListening)
        {
          return;
        }
        await Answer(context);
      }
    }

    private static async Task Answer(HttpListenerContext context)
    {
      var request = context.Request;
      string body;
      using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
        body = await reader.ReadToEndAsync();

      var headers = new Dictionary<string, string>();
      foreach (var name in request.Headers.AllKeys)
        headers[name] = request.Headers[name];

      var answer = JsonSerializer.SerializeToUtf8Bytes(new
      {
        method = request.HttpMethod,
        path = request.RawUrl,
        headers,
        body
      });

      var response = context.Response;
      response.StatusCode = int.TryParse(request.QueryString["status"], out var status) ? status : 200;
      response.ContentType = "application/json; charset=utf-8";
      response.ContentLength64 = answer.Length;
      await response.OutputStream.WriteAsync(answer, 0, answer.Length);
      response.Close();
    }

    public void Dispose()
    {
      _listener.Close();
    }
  }
}
