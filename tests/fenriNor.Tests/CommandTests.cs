/*
 * Integration tests that run the built fenriNor.dll through `dotnet` as a child process. Each test
 * checks the exit code, the captured standard output, and the resulting state in Azurite
 * development storage or a temporary folder. xUnit makes a new class instance per test, so each
 * test gets its own temporary folder. Random container names keep tests from seeing each other's
 * blobs. Helpers write local files, seed containers with blobs whose content is "in blob", and
 * read back sorted blob names for comparison.
 */
using System.Diagnostics;
using Azure.Storage.Blobs;
using Xunit;

namespace fenriNor.Tests
{
    // Starts the built program as its users do, against Azurite on this machine.
    public class CommandTests
    {
        /// <summary>
        /// The test output folder is expected to hold fenriNor.dll, its .config file and the
        /// fenriNor.log it writes.
        /// </summary>
        private static readonly string ProgramFolder = AppContext.BaseDirectory;
        private readonly BlobServiceClient service = new BlobServiceClient("UseDevelopmentStorage=true");
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        private static (int ExitCode, string Output) Run(params string[] args) => RunFrom(ProgramFolder, args);

        private static (int ExitCode, string Output) RunFrom(string programFolder, params string[] args)
        {
            // Only standard output is captured, so assertions on output see only what the program
            // writes there. The working directory is the program folder, so a copied program runs
            // beside its own files.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = programFolder };
            start.ArgumentList.Add(Path.Combine(programFolder, "fenriNor.dll"));
            foreach (string arg in args) start.ArgumentList.Add(arg);
            using Process process = Process.Start(start);
            // Output is read to the end before waiting, because waiting first can block for good
            // once the child fills the pipe buffer.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        /// <summary>
        /// Yields "t" plus 32 lowercase hex digits, 33 characters. That fits the lowercase, 3–63
        /// character container name rules and is unique per call.
        /// </summary>
        private static string NewContainer() => "t" + Guid.NewGuid().ToString("N");

        private string WriteFile(string name, string content)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        private void Container(string name, params string[] files)
        {
            BlobContainerClient container = service.GetBlobContainerClient(name);
            container.CreateIfNotExists();
            // Every seeded blob holds "in blob", which later tests compare against to tell blob
            // content from local content.
            foreach (string file in files) container.UploadBlob(file, BinaryData.FromString("in blob"));
        }

        /// <summary>
        /// Sorting makes the comparisons independent of the order in which the service lists blobs.
        /// </summary>
        private List<string> BlobNames(string container) =>
            service.GetBlobContainerClient(container).GetBlobs().Select(b => b.Name).OrderBy(n => n).ToList();

        [Fact]
        public void NoCommandPrintsExamplesAndLogsExitCode()
        {
            var (exitCode, output) = Run();
            Assert.Equal(0, exitCode);
            Assert.Contains("briteRia", output);
            Assert.Contains("Examples:", output);
            // The program is expected to append its exit code as the last line of the log in its
            // own folder.
            Assert.EndsWith("Exit code: 0", File.ReadAllLines(Path.Combine(ProgramFolder, "fenriNor.log")).Last());
        }

        [Fact]
        public void DaysThatAreNotANumberExitWithError()
        {
            // "abc" cannot serve as a day count, so the program is expected to report an error and
            // exit with code 1.
            var (exitCode, output) = Run("DeleteOldFilesFromBlobByDays", "somecontainer", "abc");
            Assert.Equal(1, exitCode);
            Assert.Contains("Error message:", output);
        }

        [Fact]
        public void MalformedConnectionStringExitsWithError()
        {
            // The whole program folder is copied into the temporary folder, so only the copy's
            // config gets the bad connection string and other tests keep using Azurite.
            foreach (string file in Directory.GetFiles(ProgramFolder)) File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            string config = Path.Combine(folder, "fenriNor.dll.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("UseDevelopmentStorage=true", "not a connection string"));
            // The config file just serves as an existing file to upload; the bad connection string
            // should make the run fail first.
            var (exitCode, output) = RunFrom(folder, "CopyFileFromLocalToBlob", config, NewContainer());
            Assert.Equal(1, exitCode);
            Assert.Contains("Error message:", output);
        }

        [Fact]
        public void CopyFileFromLocalToBlob()
        {
            string container = NewContainer();
            Assert.Equal(0, Run("CopyFileFromLocalToBlob", WriteFile("a.txt", "hello"), container).ExitCode);
            Assert.Equal("hello", service.GetBlobContainerClient(container).GetBlobClient("a.txt").DownloadContent().Value.Content.ToString());
        }

        [Fact]
        public void CopyFilesFromLocalToBlob()
        {
            string container = NewContainer();
            WriteFile("a.zip", "a");
            WriteFile("b.zip", "b");
            WriteFile("c.txt", "c");
            // The pattern "*.zip" excludes c.txt, so only the two .zip files should appear as
            // blobs.
            Assert.Equal(0, Run("CopyFilesFromLocalToBlob", folder, "*.zip", container).ExitCode);
            Assert.Equal(new[] { "a.zip", "b.zip" }, BlobNames(container));
        }

        [Fact]
        public void CopyNewFilesFromLocalToBlob_FullAndIncremental()
        {
            string full = NewContainer(), inc = NewContainer();
            // old.txt already exists in the full container, so its local copy must be skipped. It
            // must therefore not appear in the incremental container.
            Container(full, "old.txt");
            WriteFile("old.txt", "local");
            WriteFile("new1.txt", "1");
            WriteFile("new2.txt", "2");
            Assert.Equal(0, Run("CopyNewFilesFromLocalToBlob_FullAndIncremental", folder, "*.*", full, inc).ExitCode);
            // The full container holds the two new uploads plus the pre-seeded old.txt, while the
            // incremental container holds only the new files.
            Assert.Equal(new[] { "new1.txt", "new2.txt", "old.txt" }, BlobNames(full));
            Assert.Equal(new[] { "new1.txt", "new2.txt" }, BlobNames(inc));
        }

        [Fact]
        public void CopyNewFilesFromBlobToLocal()
        {
            string container = NewContainer();
            Container(container, "missing.txt", "existing.txt");
            string existing = WriteFile("existing.txt", "local");
            Assert.Equal(0, Run("CopyNewFilesFromBlobToLocal", container, folder).ExitCode);
            Assert.Equal("in blob", File.ReadAllText(Path.Combine(folder, "missing.txt")));
            // The local existing.txt still reads "local", showing a same-named blob never
            // overwrites a file already present.
            Assert.Equal("local", File.ReadAllText(existing));
        }

        [Fact]
        public void MoveFilesFromLocalToBlob()
        {
            string container = NewContainer();
            string moved = WriteFile("a.zip", "a");
            string kept = WriteFile("c.txt", "c");
            Assert.Equal(0, Run("MoveFilesFromLocalToBlob", folder, "*.zip", container).ExitCode);
            Assert.Equal(new[] { "a.zip" }, BlobNames(container));
            // Only the .zip file is uploaded and removed locally; c.txt falls outside the pattern
            // and stays.
            Assert.False(File.Exists(moved));
            Assert.True(File.Exists(kept));
        }

        [Fact]
        public void DeleteOldFilesFromBlobByDays()
        {
            string container = NewContainer();
            Container(container, "a.txt");
            // The blob was just uploaded, so a 30-day cutoff keeps it. A 0-day cutoff is the
            // current instant, which is later than its modification time, so the second run
            // deletes it.
            Assert.Equal(0, Run("DeleteOldFilesFromBlobByDays", container, "30").ExitCode);
            Assert.Equal(new[] { "a.txt" }, BlobNames(container));
            Assert.Equal(0, Run("DeleteOldFilesFromBlobByDays", container, "0").ExitCode);
            Assert.Empty(BlobNames(container));
        }
    }
}
