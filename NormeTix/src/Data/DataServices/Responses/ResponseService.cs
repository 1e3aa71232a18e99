/*
 * Wraps a writable Response repository and exposes only filtered reads. WhereAsync passes the LINQ
 * expression straight to the repository and returns its task unawaited, so any failure surfaces
 * when the caller awaits it.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;
using MvvmCross;
using MvvmCross.Plugin.Messenger;

namespace NormeTix.Data.DataServices.Responses
{
    public class ResponseService : IResponseService
    {
        readonly IWritableRepositoryAsync<Response> _repository;

        public ResponseService(IWritableRepositoryAsync<Response> repository)
        {
            _repository = repository;
        }

        public Task<List<Response>> WhereAsync(Expression<Func<Response, bool>> expression)
        {
            return _repository.WhereAsync(expression);
        }
    }
}
