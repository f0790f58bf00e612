using System.IO;
using Xunit;

namespace Melnotro.Vcs.SVN.Unicode.Tests
{
    public class RepositoryTests : TestHost
    {
        [Fact]
        public void CreateRepositorySilently_MakesARepositoryThatCheckRepositoryFinds()
        {
            string url = CreateRepository();
            Assert.True(File.Exists(Path.Combine(Folder, "repo", "format")));
            Assert.True(Provider.CheckRepository(ref url));
            string notARepository = "file://" + Folder;
            Assert.False(Provider.CheckRepository(ref notARepository));
        }
    }
}
