/*
 * Overwrites copies of cacert.pem on each ready fixed drive with the cacert.pem stored beside the
 * running executable. Main hands each drive root to ButtonUpdateShapesCertificate_Click. That
 * method checks that the source file exists, then searches the drive's non-system top-level
 * folders for files named cacert.pem. It keeps only those whose full path matches the path markers
 * and copies the source over each one. Drives are handled one after another, and no state is
 * shared between calls apart from console output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.VisualBasic.CompilerServices;

namespace shapes_cert_updater
{
    internal static class Module1
    {

        [STAThread]
        public static void Main()
        {
            Console.WriteLine("Shapes Update Certificate Application Started...");
            DriveInfo[] drives = DriveInfo.GetDrives();

            for (int i = 0; i < drives.Length; i++)
            {
                // Check only fixed drives
                if (drives[i].DriveType == DriveType.Fixed && drives[i].IsReady)
                {
                    ButtonUpdateShapesCertificate_Click(drives[i].Name);
                }
            }
            Console.WriteLine("Shapes Update Certificate Finished...");

        }
        /// <summary>
        /// Works on one drive root. Only folders under the root are searched, so a cacert.pem lying
        /// directly in the root is never found.
        /// </summary>
        private static void ButtonUpdateShapesCertificate_Click(string inDrvName)
        {

            Console.Write("Scanning drive " + inDrvName + " ...");

            string MyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string cert_pem_path = System.IO.Path.GetDirectoryName(MyPath);
            // The source path is built with a backslash separator, so it assumes Windows-style
            // paths.
            cert_pem_path += @"\cacert.pem";

            if (!My.MyProject.Computer.FileSystem.FileExists(cert_pem_path))
            {
                Console.WriteLine("The new cacert.pem file could not be found in path " + cert_pem_path);
                return;
            }

            List<FileInfo> listFiles = new List<FileInfo>();
            String filterstr = "cacert.pem";

            // List all Directories, Loop through each Directory and do a GetFiles Search
            DirectoryInfo maindir = new DirectoryInfo(inDrvName);
            DirectoryInfo[] dirs = maindir.GetDirectories();
            FileInfo[] files;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            // Search the main directory and add files to the list
            foreach (var dir in dirs)
            {
                // The System attribute is tested only on top-level folders. Subfolders found later
                // are queued whatever their attributes.
                if ((dir.Attributes & FileAttributes.System) != FileAttributes.System)
                {
                    // Each folder is searched on its own, so an access error skips only the folder
                    // that raised it and the rest of the top-level folder is still searched.
                    Console.Write(".");
                    // The queue walks the tree breadth-first. If GetFiles or GetDirectories throws
                    // for a folder, none of that folder's subfolders are queued.
                    Queue<DirectoryInfo> pending = new Queue<DirectoryInfo>();
                    pending.Enqueue(dir);
                    while (pending.Count > 0)
                    {
                        DirectoryInfo current = pending.Dequeue();
                        try
                        {
                            files = current.GetFiles(filterstr);
                            listFiles.AddRange(files);
                            foreach (var subdir in current.GetDirectories())
                            {
                                pending.Enqueue(subdir);
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
            sw.Stop();
            double estimTime = sw.ElapsedMilliseconds / 60000.00d;

            int i = 1;
            String sfile;
            ArrayList CertFilesList = new ArrayList();

            for (i = 0; i <= listFiles.Count - 1; i++)
            {
                sfile = listFiles[i].FullName;
                Console.WriteLine("Found file " + sfile);

                // A match needs both ZENVETEC and SHAPES somewhere in the full path, compared
                // case-insensitively by upper-casing, so a cacert.pem elsewhere on the drive is
                // only listed, never overwritten.
                if (sfile.ToUpper().Contains("ZENVETEC") & sfile.ToUpper().Contains("SHAPES"))
                {
                    CertFilesList.Add(sfile);
                }
                else if ( sfile.ToLower().Contains("bg_prog_studiovisualizer") )
                {
                    // A path containing bg_prog_studiovisualizer in any letter case is also taken,
                    // even when neither marker above appears.
                    CertFilesList.Add(sfile);
                }

            }
            // Check to see if anything was found

            if (CertFilesList.Count == 0)
            {
                // Returning here ends only this drive; Main goes on to the next drive.
                Console.WriteLine("Could not find any instances of Shapes certificate on drive " + inDrvName);
                return;
            }

            for (i = 0; i <= CertFilesList.Count - 1; i++)
            {
                string cert = Conversions.ToString(CertFilesList[i]);
                // The file may have been removed after the scan, so its existence is checked
                // again; a missing file is skipped without a message.
                if (My.MyProject.Computer.FileSystem.FileExists(cert))
                {
                    try
                    {
                        Console.WriteLine("Replacing file " + cert);
                        // The true argument overwrites the existing file. A failed copy is
                        // reported and the loop goes on to the next file.
                        My.MyProject.Computer.FileSystem.CopyFile(cert_pem_path, cert, true);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error occured while replacing file " + ex.Message);
                    }
                }
            }


        }
    }
}
