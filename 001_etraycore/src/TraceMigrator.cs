/*
 * Moves stored traces from the old trace path to the new one given by TracePathDirectory. migrate
 * copies the whole tree, overwriting files of the same name, and then deletes the old tree. The
 * delete runs only after CopyAll has returned, because it removes the source that CopyAll reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace etray_core
{
    public class TraceMigrator
    {
        protected TracePathDirectory _tracePathDirectory;

        public TraceMigrator(TracePathDirectory tracePathDirectory)
        {
            _tracePathDirectory = tracePathDirectory;
        }

        public void migrate()
        {
            DirectoryInfo sourceDirectory = new DirectoryInfo(_tracePathDirectory.getOldTracePath());
            DirectoryInfo destinationDirectory = new DirectoryInfo(_tracePathDirectory.getNewTracePath());

            CopyAll(sourceDirectory, destinationDirectory);
            DeleteDirectoriesRecursive(sourceDirectory);

        }

        protected void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            // Check if the source and target paths are the same
            if (source.FullName.ToLower() == target.FullName.ToLower())
            {
                return;
            }

            if (!Directory.Exists(target.FullName))
            {
                Directory.CreateDirectory(target.FullName);
            }

            foreach (FileInfo fileTobeCopied in source.GetFiles())
            {
                // Existing files in the target are overwritten.
                fileTobeCopied.CopyTo(Path.Combine(target.FullName, fileTobeCopied.Name), true);
            }

            DirectoryInfo nextTargetSubDirectoryInfoToCopyTo;

            foreach (DirectoryInfo directoryToCopy in source.GetDirectories())
            {
                // CreateSubdirectory returns the folder whether or not it already exists, so a
                // rerun merges into an existing tree.
                nextTargetSubDirectoryInfoToCopyTo = target.CreateSubdirectory(directoryToCopy.Name);
                CopyAll(directoryToCopy, nextTargetSubDirectoryInfoToCopyTo);
            }
        }

        /// <summary>
        /// Deletes depth first. A folder is removed only when it has no subfolders at call time; a
        /// parent whose subfolders have just been deleted is revisited, so it and its files
        /// are removed too.
        /// </summary>
        protected void DeleteDirectoriesRecursive(DirectoryInfo dirInfoToDelete)
        {
            // Ends the recursion on the revisit, or on a path that has already been deleted.
            if (!Directory.Exists(dirInfoToDelete.FullName))
                return;

            List<string> subDirectories = Directory.GetDirectories(dirInfoToDelete.FullName).ToList();


            if (subDirectories.Count == 0)
            {

                // Files are deleted first because Directory.Delete without the recursive flag
                // throws on a folder that is not empty.
                List<string> files = Directory.GetFiles(dirInfoToDelete.FullName).ToList();
                foreach (var file in files)
                {
                    File.Delete(file);
                }

                Directory.Delete(dirInfoToDelete.FullName);

                return;
            }

            foreach (var innerDirectoryPath in subDirectories)
            {
                DeleteDirectoriesRecursive(new DirectoryInfo(innerDirectoryPath));
            }

            DeleteDirectoriesRecursive(dirInfoToDelete);
        }
    }
}
