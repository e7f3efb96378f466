/*
 * Classifies an HttpMethod by its name, ignoring case; ReqiereBody is true for every method except
 * GET and DELETE, so PATCH and HEAD count too.
 */
using System;
using System.Net.Http;

namespace SELBEVAN.Integration.JsonApiServices.Core
{
  internal static class HttpMethodExt
  {
    public static bool IsGet(this HttpMethod method)
    {
      return method.Method.Equals(HttpMethodConstants.Get, StringComparison.InvariantCultureIgnoreCase);
    }

    public static bool IsDelete(this HttpMethod method)
    {
      return method.Method.Equals(HttpMethodConstants.Delete, StringComparison.InvariantCultureIgnoreCase);
    }

    public static bool ReqiereBody(this HttpMethod method)
    {
      return !method.IsGet() && !method.IsDelete();
    }
  }
}
