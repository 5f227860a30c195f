/*
 * Copies a directory tree recursively and reports the result as an integer code instead of
 * throwing, except when the source directory is missing. copyDir creates the destination with
 * createDir when needed, copies each top-level file through copyFile, then recurses into each
 * subdirectory. The first non-zero code stops the walk and is returned. The codes are 0 for
 * success, 2 when creating a directory fails and 3 when copying a file fails, and the exception
 * message in each failing case goes to Trace.
 */
using System;
using System.IO;

namespace Belronor.WiFiOwl.Agent
{
    internal class DirectoryUtility
	{
        public static int copyDir(string strSourceDir, string strDestDir)
        {
            if (!Directory.Exists(strSourceDir))
            {
                // A missing source is the one failure signalled by an exception rather than a
                // return code.
                throw new ApplicationException("Directory can not be located");
            }

            if (!Directory.Exists(strDestDir))
            {
                int temp = createDir(strDestDir);
                if (temp!=0)
                     return (temp);
            }

            String[] strFileList = Directory.GetFiles(strSourceDir);

            foreach (string strFile in strFileList)
            {
                FileInfo objSourceFile = new FileInfo(strFile);
                // File.Copy is called without overwrite, so a file that already exists at the
                // destination makes copyFile fail and the whole copy return 3.
                string strDestFile = strDestDir + "//";
                strDestFile += objSourceFile.Name;

                int nReturnValue = copyFile(strFile, strDestFile);
                if (nReturnValue != 0)
                {
                    System.Console.WriteLine("Error in copying file");
                    return (3);
                }
            }

            string[] strDirList = Directory.GetDirectories(strSourceDir);
            foreach (string strDir in strDirList)
            {
                DirectoryInfo objSourceDir = new DirectoryInfo(strDir);
                string strDestDirName = strDestDir + "\\";
                strDestDirName += objSourceDir.Name;

                // The result of the recursive copy is returned when non-zero, so failures below
                // the top level reach the caller.
                int nDirReturnValue = copyDir(strDir, strDestDirName);
                if (nDirReturnValue != 0)
                    return (nDirReturnValue);
            }
            return (0);
        }

        public static int createDir(string strDir)
        {
            try
            {
                Directory.CreateDirectory(strDir);
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.WriteLine(exc.Message);
                return (2);
            }
            return (0);
        }

        public static int copyFile(string strSrcFileName, string strDesFileName)
        {
            try
            {
                File.Copy(strSrcFileName, strDesFileName);
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.WriteLine(exc.Message);
                return (3);
            }
            return (0);
        }

	}
}
