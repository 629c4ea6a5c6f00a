/*
 * Tests for Hasher: the constructor is expected to reject cpverify.exe because its hash differs
 * from the pinned value. The hashing tests therefore build a Hasher without running its
 * constructor, which skips that check. One test hashes a file with an awkward name and compares
 * the hex digest; another expects failures to throw with the tool's stderr.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using RedCheck.Hashing.Cpverify;
using Xunit;

namespace RedCheck.Hashing.Cpverify.Tests {
    public class HasherTests {
        // The stand-in can never match the pinned hash, so hashing is tested behind the check.
        static Hasher HasherBehindCheck() => (Hasher)RuntimeHelpers.GetUninitializedObject(typeof(Hasher));

        [Fact]
        public void ConstructorRefusesToolWhoseHashDiffersFromPin() {
            var ex = Assert.Throws<Exception>(() => new Hasher());
            Assert.Equal("Executable file \"cpverify.exe\" hash isn't valid.", ex.Message);
        }

        [Fact]
        public void GetHashStringPassesQuotedPathAndAlgorithmName() {
            DirectoryInfo dir = Directory.CreateTempSubdirectory();
            try {
                // The name holds spaces, double quotes, and backslashes before a quote and at the
                // end, all of which command-line quoting must escape.
                string path = Path.Combine(dir.FullName, "a b \"q\" x\\\"y\\\\");
                File.WriteAllText(path, "012345678901234567890123456789012345678901234567890123456789012");
                Assert.Equal("9d151eefd8590b89daa6ba6cb74af9275dd051026bb149a452fd84e5e57b5500",
                    HasherBehindCheck().GetHashString(path, HashAlgorithm.GR3411_2012_256));
            } finally {
                // The recursive delete also removes the written file.
                dir.Delete(true);
            }
        }

        [Fact]
        public void GetHashStringThrowsWithToolStderrOnFailure() {
            // The long name gives more stderr than a pipe holds, written before stdout closes.
            foreach (string name in new[] { Guid.NewGuid().ToString("N"), new string('x', 70000) }) {
                string path = Path.Combine(Path.GetTempPath(), name);
                // Running on a task with a timed wait turns a pipe deadlock into a failed
                // assertion after 30 seconds rather than a stuck run.
                var run = Task.Run(() => Assert.Throws<Exception>(() => HasherBehindCheck().GetHashString(path, HashAlgorithm.GR3411)));
                Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "GetHashString hung");
                Assert.Equal("cpverify.exe: cannot open file: " + path, run.Result.Message);
            }
        }
    }
}
