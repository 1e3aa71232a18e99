/*
 * An environment with a name, a code and a Dropbox path.
 */
namespace NormeTix.Services
{
    public interface IEnvironment
    {
        string Name { get; set; }
        string Code { get; set; }
        string DropboxPath { get; set; }
    }
}
