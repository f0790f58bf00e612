/*
 * Two run flags, plus a HashSet of them that holds each flag at most once.
 */
using System.Collections.Generic;

namespace Melnotro.Vcs.SVN.Unicode
{
    public enum SvnRunFlag
    {
        eSvnRun_SuppressPasswordPrompt,
        eSvnRun_ShowDialog,
    }

    public class SvnRunFlags : HashSet<SvnRunFlag>
    {
    }
}
