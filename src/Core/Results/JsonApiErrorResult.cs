/*
 * Builds failed results from an exception and whatever response meta exists; the untyped and typed
 * forms both set IsSucceeded false and share GetServiceError, so Error is filled the same way.
 */
using System;

namespace SELBEVAN.Integration.JsonApiServices.Core.Results
{
  public class JsonApiErrorResult : JsonApiResult
  {
    public JsonApiErrorResult(Exception exception, ResponseMetaInfo meta)
    {
      IsSucceeded = false;
      Error = GetServiceError(exception, meta);
      Meta = meta;
    }

    /// <summary>
    /// The exception is dereferenced, so it must not be null; StatusCode is null when meta is null,
    /// meaning no answer arrived.
    /// </summary>
    public static ServiceError GetServiceError(Exception exception, ResponseMetaInfo meta)
    {
      return new ServiceError
      {
        Exception = exception,
        Message = exception.Message,
        StatusCode = meta?.Code
      };
    }
  }

  public class JsonApiErrorResult<T> : JsonApiResult<T>
  {
    public JsonApiErrorResult(Exception exception, ResponseMetaInfo meta)
    {
      IsSucceeded = false;
      Error = JsonApiErrorResult.GetServiceError(exception, meta);
      Meta = meta;
    }
  }
}
