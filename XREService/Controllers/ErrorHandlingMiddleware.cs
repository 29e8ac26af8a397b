/*
 * Wraps the rest of the request pipeline and turns any exception that escapes it into a JSON error
 * response. The status code is chosen by exception type. The body is a nested anonymous object
 * with the type name, message, HResult and stack trace.
 */
using System;
using Microsoft.AspNetCore.Http;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace XREService.Controllers
{
  public class ErrorHandlingMiddleware
  {
    private readonly RequestDelegate next;

    public ErrorHandlingMiddleware(RequestDelegate next)
    {
      this.next = next;
    }

    public async Task Invoke(HttpContext context)
    {
      try
      {
        // Only exceptions thrown by later middleware and handlers are caught here.
        await next(context);
      }
      catch (Exception ex)
      {
        await HandleExceptionAsync(context, ex);
      }
    }

    /// <summary>
    /// With an inner exception, Inner describes GetBaseException, which is the innermost exception,
    /// not the direct inner one. For example, if A wraps B and B wraps C, the output nests only A
    /// and C.
    /// </summary>
    private static object ExceptionToObject(Exception exception)
    {
      if (exception.InnerException != null)
      {
        return new
        {
          exception.GetType().FullName,
          exception.Message,
          exception.HResult,
          exception.StackTrace,
          Inner = ExceptionToObject(exception.GetBaseException()),
        };
      }
      else
      {
        return new
        {
          exception.GetType().FullName,
          exception.HResult,
          exception.Message,
          exception.StackTrace,
        };
      }
    }

    private static Task HandleExceptionAsync(HttpContext context, Exception exception)
    {
      // The default is 500. Because "is" also matches derived types, the first branch that matches
      // decides the status.
      HttpStatusCode status = System.Net.HttpStatusCode.InternalServerError;
      if (exception is KeyNotFoundException)
      {
        status = System.Net.HttpStatusCode.NotFound;
      }
      else if (exception is UnauthorizedAccessException)
      {
        status = System.Net.HttpStatusCode.Unauthorized;
      }
      else if (exception is InvalidOperationException)
      {
        status = System.Net.HttpStatusCode.BadRequest;
      }
      else if (exception is DbUpdateException)
      {
        // An inner message starting with the SQLite unique-constraint text gives 409. Every other
        // database update failure gives 400.
        if (exception.InnerException != null &&
          exception.InnerException.Message.StartsWith("SQLite Error 19: 'UNIQUE constraint failed:"))
        {
          status = System.Net.HttpStatusCode.Conflict;
        }
        else
        {
          status = System.Net.HttpStatusCode.BadRequest;
        }
      }
      var response = JsonConvert.SerializeObject(ExceptionToObject(exception));
      context.Response.ContentType = "application/json";
      context.Response.StatusCode = (int)status;
      return context.Response.WriteAsync(response);
    }
  }
}
