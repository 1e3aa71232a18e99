/*
 * Declares reading SystemUser lists through an IUserFilter, with a settable writable repository
 * for user changes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.Users
{
    public interface IUserService
    {
        IWritableRepositoryAsync<SystemUser> Repository { get; set; }
        Task<List<SystemUser>> GetUsers(IUserFilter filter);
    }
}
