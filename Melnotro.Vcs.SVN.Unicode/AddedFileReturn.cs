/*
 * Two-valued outcome: afrFailed (value 0) and afrSuccess (value 1).
 */
namespace Melnotro.Vcs.SVN.Unicode
{
    public enum AddedFileReturn
    {
        afrFailed,
        afrSuccess,
    }
}
