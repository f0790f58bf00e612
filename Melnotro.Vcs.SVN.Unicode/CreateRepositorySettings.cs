/*
 * Holds the folder and BDB flag exchanged with SVNCreateRepositoryForm's controls.
 */
namespace Melnotro.Vcs.SVN.Unicode
{
    public class CreateRepositorySettings
    {
        public string Folder { get; set; }
        public bool TypeIsBDB { get; set; }
    }
}
