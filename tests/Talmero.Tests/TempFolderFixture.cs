using System;
using System.IO;
using NUnit.Framework;

namespace Talmero.Tests
{
    /// <summary>
    /// A fresh folder under the system's temp folder for each test, named by the given prefix and
    /// deleted with what it holds when the test ends.
    /// </summary>
    public abstract class TempFolderFixture
    {
        private readonly string _prefix;

        protected string Dir;

        protected TempFolderFixture(string prefix) => _prefix = prefix;

        [SetUp]
        public void MakeFolder()
        {
            Dir = Path.Combine(Path.GetTempPath(), _prefix + Guid.NewGuid());
            Directory.CreateDirectory(Dir);
        }

        [TearDown]
        public void DeleteFolder() => Directory.Delete(Dir, true);
    }
}
