/*
 * Passes directory calls through to System.IO behind IDirectoryHelper, and adds its own recursive
 * delete. That delete runs in two stages: first the whole tree is walked and every file is made
 * Normal and removed, then empty directories are deleted in repeated passes until the root is
 * gone.
 */
using System;
using System.Threading;
using System.IO;

namespace Melbevia.Retail.IntegrationAgent.Platform
{
    public class DirectoryHelper : IDirectoryHelper
    {
        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            var files = Directory.GetFiles(path, searchPattern, searchOption);
            return (files);
        }

        public bool Exists(string path)
        {
            bool doesExist = Directory.Exists(path);
            return (doesExist);
        }

        public DirectoryInfo CreateDirectory(string path)
        {
            DirectoryInfo di = Directory.CreateDirectory(path);
            return (di);
        }

        public void Delete(string path)
        {
            Directory.Delete(path);
        }

        /// <summary>
        /// When recursive is false, the call goes to Directory.Delete, which only removes an empty
        /// directory.
        /// </summary>
        public void Delete(string path, bool recursive)
        {
            if (recursive)
            {
                RecursiveDeleteDirectory(path);
            }
            else
            {
                Delete(path);
            }
        }

        private void RecursiveDeleteDirectory(string target_dir)
        {
            object deleteTreeLock = new Object();

            DeleteDirectoryFiles(target_dir);

            // Each pass removes only the directories that are currently leaves, so a tree root/a/b
            // takes three passes: b, then a, then root.
            while (Directory.Exists(target_dir))
            {
                lock (deleteTreeLock)
                {
                    DeleteDirectoryDirs(target_dir);
                }
            }
        }

        private void DeleteDirectoryDirs(string target_dir)
        { 
            // some support to allow delete to catchup adding in sleep
            Thread.Sleep(100);

            if (Directory.Exists(target_dir))
            {
                string[] dirs = Directory.GetDirectories(target_dir);
                if (dirs.Length == 0)
                {
                    // The non-recursive delete works only because the earlier file pass already
                    // emptied this directory.
                    Directory.Delete(target_dir, false);
                }
                else
                {
                    foreach (string dir in dirs)
                    {
                        DeleteDirectoryDirs(dir);
                    }
                }
            }
        }

        private void DeleteDirectoryFiles(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (string file in files)
            {
                // Attributes are reset first because File.Delete fails on read-only files.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectoryFiles(dir);
            }
        }

    }
}
