/*
 * Command-line entry point that logs a banner and its arguments, reads the storage connection
 * string from the secureAppSettings section, builds a BlobStorage and dispatches the first
 * argument to one of its methods. The local Log helper sends messages to both the console and the
 * log file. Any exception ends in the outer catch, which logs it and exits with code 1; otherwise
 * the process exits with 0.
 */
using System;
using System.Linq;
using bravaNix;

namespace fenriNor
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetAssembly(typeof(Program));
                System.Version version = assembly.GetName().Version;

                // Prints Major.Minor.Revision; the Build component is not shown.
                Log(String.Format("briteRia {0}.{1}.{2}", version.Major, version.Minor, version.Revision));
                Log("Copyright (C) 2012 backuptool.example");
                Log("This is free software. This program comes with absolutely no warranty.");
                Console.WriteLine();

                string cmd = "";
                string p1 = "";
                string p2 = "";
                string p3 = "";
                string p4 = "";

                // Up to five positional arguments are taken; any missing one stays an empty
                // string, and arguments past the fifth are ignored.
                int argsCount = args.Count();
                if (argsCount > 0) cmd = args[0];
                if (argsCount > 1) p1 = args[1];
                if (argsCount > 2) p2 = args[2];
                if (argsCount > 3) p3 = args[3];
                if (argsCount > 4) p4 = args[4];

                Log(String.Format("cmd: {0}, p1: {1}, p2: {2}, p3: {3}, p4: {4}", cmd, p1, p2, p3, p4));
                Console.WriteLine();

                // With no command, only the examples are printed; execution then continues, builds
                // the storage client and, since no case matches an empty cmd, exits with 0.
                if (String.IsNullOrEmpty(cmd))
                {
                    Console.WriteLine("Examples:");
                    Console.WriteLine();
                    Console.WriteLine("CopyFileFromLocalToBlob c:\\MyTemp\\test.txt mycontainer");
                    Console.WriteLine("CopyFilesFromLocalToBlob c:\\MyTemp\\ *.zip mycontainer");
                    Console.WriteLine("CopyNewFilesFromLocalToBlob_FullAndIncremental c:\\MyTemp\\ *.* mycontainerFull mycontainerInc");
                    Console.WriteLine("CopyNewFilesFromBlobToLocal mycontainer c:\\MyTemp\\test\\");
                    Console.WriteLine("MoveFilesFromLocalToBlob c:\\MyTemp\\ *.zip mycontainer");
                    Console.WriteLine("DeleteOldFilesFromBlobByDays mycontainer 30");
                    Console.WriteLine();
                }

                var settings = (System.Collections.Specialized.NameValueCollection)System.Configuration.ConfigurationManager.GetSection("secureAppSettings");
                string ConnectionString = settings["AzureStorageConnectionString"];

                pridaRo.jalraVo.BlobStorage b = null;
                // Logs a readable message before rethrowing, so the outer catch still records the
                // full exception and exits with code 1.
                try
                {
                    b = new pridaRo.jalraVo.BlobStorage(ConnectionString);
                }
                catch
                {
                    Log("Error: Invalid connection string");
                    Console.WriteLine();
                    throw;
                }

                if (b != null)
                {
                    // Argument order differs from call order: for "CopyFilesFromLocalToBlob
                    // c:\MyTemp\ *.zip mycontainer", p1 is the folder, p2 the pattern and p3 the
                    // container, which is passed first. An unrecognised cmd matches no case and
                    // the program still exits with 0.
                    switch (cmd)
                    {
                        case "CopyFileFromLocalToBlob":
                            b.BlobUploadFile(p2, true, p1);
                            Console.WriteLine("File upload complete");
                            break;

                        case "CopyFilesFromLocalToBlob":
                            b.BlobUploadFiles(p3, true, p1, p2);
                            Console.WriteLine("Files upload complete");
                            break;

                        case "CopyNewFilesFromLocalToBlob_FullAndIncremental":
                            b.BlobCopyNewFilesFromLocalToBlob(p3, p4, p1, p2);
                            break;

                        case "CopyNewFilesFromBlobToLocal":
                            b.BlobCopyNewFilesFromBlobToLocal(p1, p2);
                            break;

                        case "MoveFilesFromLocalToBlob":
                            b.BlobMoveFilesFromLocalToBlob(p3, true, p1, p2);
                            Console.WriteLine("Files move complete");
                            break;

                        case "DeleteOldFilesFromBlobByDays":
                            // The day count is parsed from p2; a missing or non-numeric value
                            // throws FormatException and ends with exit code 1.
                            b.BlobDeleteOldFilesByDays(p1, Convert.ToInt32(p2));
                            break;
                    }
                }

                Log("Exit code: 0");
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                // Writes the exception chain to the log file only; the console lines below print
                // just the outermost exception.
                Logger.Log(ex);
                Console.WriteLine("Error message: " + ex.Message);
                Console.WriteLine("Error source: " + ex.Source);
                Console.WriteLine("Error stack trace: " + ex.StackTrace);
                Log("Exit code: 1");
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Echoes the message to the console, then appends it with a timestamp to the log file.
        /// </summary>
        static void Log(string message)
        {
            Console.WriteLine(message);
            Logger.Log(message);
        }
    }
}
