/*
 * Writes a debug log header into the application's isolated storage, creating a TVLog folder when
 * needed and overwriting debugLog.txt with the current time and two marker lines.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace Nokia.Media.VideoClient.Common
{
    public static class Logger
    {
        const string Dir = "TVLog";
        const string LogFileName = "debugLog.txt";

        private static void CreateIsolatedStorageFile()
        {
            DateTime now = DateTime.Now;
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {

                // The folder must exist before OpenFile below can create a file inside it.
                if (!userStore.DirectoryExists(Dir))
                {
                    userStore.CreateDirectory(Dir);
                }

                // Only IsolatedStorageException is swallowed, so the method returns silently
                // without a log.
                try
                {
                    // FileMode.Create truncates any earlier debugLog.txt, so each call starts a
                    // fresh log.
                    var isolatedStorageFileStream = userStore.OpenFile(Path.Combine(Dir, LogFileName), FileMode.Create,
                                                                       FileAccess.Write);

                    using(var writer = new StreamWriter(isolatedStorageFileStream))
                    {
                        writer.WriteLine(now.ToString());
                        writer.WriteLine("Start adding log to the debegLog.txt file");
                        writer.WriteLine("=====>");
                        writer.Close();
                    }
                    isolatedStorageFileStream.Close();
                } 
                catch(IsolatedStorageException)
                { 
                }
            }
        }

        public static void WriteToLogger(string log)
        {
        }

        public static void WriteMemoryUsageToLogger()
        {
        }
    }
}
