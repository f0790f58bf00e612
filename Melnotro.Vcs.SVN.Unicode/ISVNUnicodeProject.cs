/*
 * Contract for an object that supplies its SVNConnectionString on request.
 */
namespace Melnotro.Vcs.SVN.Unicode
{
    public interface ISVNUnicodeProject
    {
        SVNConnectionString GetConnectionString();
    }
}
