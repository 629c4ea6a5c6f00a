/*
 * Hashes a file by running the cpverify executable, resolved against the current directory, and
 * returning its standard output with trailing newlines removed. Construction first reads that
 * executable, compares its SHA-256 with a fixed value and throws if they differ. GetHashString
 * then quotes the file path, passes the algorithm's enum name, and throws with the tool's error
 * output when the exit code is not zero.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace RedCheck.Hashing.Cpverify {
    public class Hasher {
        public const string ExecutableSha256 = "953F002627D706041125D958BAECC6F69BB7E481142EE6ED6F6E96D8C5432F5B";
        public const string ExecutableName = "cpverify.exe";

        public Hasher() {
            using (SHA256 sha = SHA256.Create()) {
                // The digest becomes uppercase hex pairs with the dashes removed, so bytes 0xAB
                // 0x01 give "AB01"; the case-insensitive comparison also accepts a lowercase
                // constant.
                string exeHash = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(ExecutableName))).Replace("-", "");
                if (!string.Equals(ExecutableSha256, exeHash, StringComparison.OrdinalIgnoreCase)) {
                    throw new Exception("Executable file \"" + ExecutableName + "\" hash isn't valid.");
                }
            }
        }

        public string GetHashString(string filePath, HashAlgorithm hashAlgorithm) {
            // The enum interpolates as its member name, for example "-alg GR3411_2012_256".
            string result = RunCpverify(Path.GetFullPath(ExecutableName), $"-mk {QuoteArgument(filePath)} -alg {hashAlgorithm}", out int exitCode,
                out string errorOutput);
            if (exitCode != 0) {
                throw new Exception(errorOutput);
            }

            return result;
        }

        /// <summary>
        /// Wraps the value in quotes, doubling backslashes only where they come before a quote or
        /// the closing quote, and escaping each embedded quote; null yields an empty quoted
        /// argument. Example: C:\dir\ becomes "C:\dir\\" and a\"b becomes "a\\\"b".
        /// </summary>
        static string QuoteArgument(string value) {
            var sb = new StringBuilder("\"");
            int slashes = 0;
            foreach (char c in value ?? string.Empty) {
                if (c == '\\') {
                    slashes++;
                    continue;
                }
                sb.Append('\\', c == '"' ? slashes * 2 + 1 : slashes);
                sb.Append(c);
                slashes = 0;
            }
            // Trailing backslashes are doubled so they don't escape the closing quote.
            sb.Append('\\', slashes * 2).Append('"');
            return sb.ToString();
        }

        static string RunCpverify(string cpverifyPath, string args, out int exitCode, out string errorOutput) {
            using (var p = new Process {
                StartInfo = {
                    FileName = cpverifyPath,
                    Arguments = args,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    WorkingDirectory = Directory.GetCurrentDirectory()
                }
            }) {
                p.Start();
                // These characters strip trailing CR and LF from both output streams.
                char[] trim = Environment.NewLine.ToCharArray();
                // Stderr is drained alongside stdout, so a child filling either pipe can't block.
                Task<string> error = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd()?.TrimEnd(trim);
                // Result blocks until stderr reaches end of stream.
                errorOutput = error.Result?.TrimEnd(trim);
                p.WaitForExit();
                exitCode = p.ExitCode;
                return output;
            }
        }
    }
}
