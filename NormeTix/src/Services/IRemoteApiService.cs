/*
 * Generic remote call contract; TResult must be a reference type, responseInDProperty defaults to
 * true and httpClient defaults to null.
 */
using System.Net.Http;
using System.Threading.Tasks;
using NormeTix.Models;

namespace NormeTix.Services
{
    /// <summary>
    /// Members start at 1, so an unset value of 0 matches neither Get nor Post.
    /// </summary>
    public enum RemoteApiCallMethod
    {
        Get = 1,
        Post = 2
    }

    public interface IRemoteApiService
    {
        Task<TResult> MakeCall<TRequest, TResult>(string url, RemoteApiCallMethod method, TRequest body, bool responseInDProperty = true, HttpClient httpClient = null)
            where TResult : class;
    }
}
