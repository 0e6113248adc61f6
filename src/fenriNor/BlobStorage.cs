/*
 * Wraps one Azure BlobServiceClient to move files between a local folder and blob containers. It
 * can upload one file or every file matching a pattern. It can upload only files whose names are
 * absent from a "full" container, sending each to both a full and an incremental container. It can
 * also download blobs missing locally, upload and then delete local files, and delete blobs older
 * than a number of days. Every upload goes through BlobUploadFile, and each action is written to
 * the console and passed to Logger.Log.
 */
using System;
using System.IO;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using bravaNix;

namespace pridaRo.jalraVo
{
    class BlobStorage
    {
        private BlobServiceClient client;

        public BlobStorage(string connectionString)
        {
            client = new BlobServiceClient(connectionString);
        }

        public void BlobUploadFile(string containerName, bool overwrite, string fileName)
        {
            BlobContainerClient container = client.GetBlobContainerClient(containerName);
            container.CreateIfNotExists();
            // The blob name drops the directory, so "C:\data\a.zip" becomes blob "a.zip", and
            // same-named files from different folders land on one blob. With overwrite false, the
            // SDK's Upload throws when that blob already exists.
            container.GetBlobClient(Path.GetFileName(fileName)).Upload(fileName, overwrite);
            Log(String.Format("Uploaded {0} to {1}", fileName, containerName));
        }

        public void BlobUploadFiles(string containerName, bool overwrite, string folder, string searchPattern)
        {
            foreach (string fileName in Directory.GetFiles(folder, searchPattern))
            {
                BlobUploadFile(containerName, overwrite, fileName);
            }
        }

        public void BlobCopyNewFilesFromLocalToBlob(string containerFull, string containerInc, string folder, string searchPattern)
        {
            BlobContainerClient full = client.GetBlobContainerClient(containerFull);
            foreach (string fileName in Directory.GetFiles(folder, searchPattern))
            {
                // A file counts as new only when no blob of the same name exists in the full
                // container, whatever its content. A new file is then uploaded to both containers
                // with overwrite true, so a same-named blob already in the incremental container
                // is replaced.
                if (!full.GetBlobClient(Path.GetFileName(fileName)).Exists())
                {
                    BlobUploadFile(containerFull, true, fileName);
                    BlobUploadFile(containerInc, true, fileName);
                }
            }
        }

        public void BlobCopyNewFilesFromBlobToLocal(string containerName, string folder)
        {
            BlobContainerClient container = client.GetBlobContainerClient(containerName);
            foreach (BlobItem blob in container.GetBlobs())
            {
                string fileName = Path.Combine(folder, blob.Name);
                // Presence is checked by name only, so a local file that differs from its blob is
                // left untouched.
                if (!File.Exists(fileName))
                {
                    container.GetBlobClient(blob.Name).DownloadTo(fileName);
                    Log(String.Format("Downloaded {0} to {1}", blob.Name, fileName));
                }
            }
        }

        public void BlobMoveFilesFromLocalToBlob(string containerName, bool overwrite, string folder, string searchPattern)
        {
            foreach (string fileName in Directory.GetFiles(folder, searchPattern))
            {
                BlobUploadFile(containerName, overwrite, fileName);
                // Deletion runs only after Upload returns; if the upload throws, the exception
                // escapes before this line and the local file stays.
                File.Delete(fileName);
                Log(String.Format("Deleted {0}", fileName));
            }
        }

        public void BlobDeleteOldFilesByDays(string containerName, int days)
        {
            BlobContainerClient container = client.GetBlobContainerClient(containerName);
            // The cutoff is measured back from now in UTC: 30 gives thirty days ago, and 0 gives
            // the current instant, so every blob modified before this call qualifies.
            DateTimeOffset cutoff = DateTimeOffset.UtcNow.AddDays(-days);
            foreach (BlobItem blob in container.GetBlobs())
            {
                // Strict less-than, so a blob modified exactly at the cutoff is kept.
                if (blob.Properties.LastModified < cutoff)
                {
                    container.DeleteBlob(blob.Name);
                    Log(String.Format("Deleted {0} from {1}", blob.Name, containerName));
                }
            }
        }

        private static void Log(string message)
        {
            Console.WriteLine(message);
            Logger.Log(message);
        }
    }
}
