/*
 * Declares response access through a single expression-filtered async query.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.Responses
{
    public interface IResponseService
    {
        Task<List<Response>> WhereAsync(System.Linq.Expressions.Expression<Func<Response, bool>> expression);
    }
}
