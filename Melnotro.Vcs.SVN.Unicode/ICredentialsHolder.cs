namespace Melnotro.Vcs.SVN.Unicode
{
    /// <summary>
    /// Credentials kept for a repository
    /// </summary>
    public interface ICredentialsHolder
    {
    }
}
