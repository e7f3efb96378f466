/*
 * Connection settings: scheme, host and port form the client's base address, Timeout its timeout,
 * and the proxy fields choose the handler's proxy.
 */
using System;

namespace SELBEVAN.Integration.JsonApiServices.Core
{
  public class JsonApiServiceConfig
  {
    public string Host { get; set; }

    public string Scheme { get; set; }

    public int Port { get; set; }

    public TimeSpan Timeout { get; set; }
    
    public string RelativePath { get; set; } 

    public bool? DefaultProxy{ get ; set ;}

    public string ProxyAddress{ get; set; }
  }
}
