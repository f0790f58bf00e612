using System.Collections.Generic;

namespace Melnotro.Vcs.SVN.Unicode
{
    /// <summary>
    /// SVN error codes that a caller chooses to ignore
    /// </summary>
    public class ErrorSet : HashSet<int>
    {
    }
}
