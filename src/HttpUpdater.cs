/*
 * Updates the installed application from a web folder: a files.txt list on the server names the
 * files, and each one is fetched over HTTP into the temp folder and then moved into the
 * application directory. CheckAndUpdateAsync downloads the listed files that are missing locally,
 * then the library file if it is listed, and always the main executable last. Replacing the
 * executable starts the new copy and kills the current process, so that step must come last for
 * the earlier downloads to finish. Every target path is checked to stay inside the application and
 * temp folders.
 */
using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;

namespace Galvalia
{
    public static class HttpUpdater
    {

        /// <summary>
        /// Read once when the class is first used, so mydbinit.mysociete must already be loaded;
        /// later changes to appurl are not picked up.
        /// </summary>
        public static string serverUrl = mydbinit.mysociete.appurl;

        public static string myApp = "LorraFen.exe";
        public static string myAppdll = "LorraFen.bin";

        /// <summary>
        /// The application folder that every download is moved into and checked against.
        /// </summary>
        public static string localPath = AppDomain.CurrentDomain.BaseDirectory;



        public static async Task CheckAndUpdateAsync()
        {
            try
            {
                var files = await GetFileListAsync();
                if (files == null)
                    return;

                // Only files absent locally are fetched, so an existing file with the same name is
                // never refreshed by this loop; the two application files are handled after it.
                foreach (var file in files.Where(x => x != myApp && x != myAppdll))
                {
                    var localFile = Path.Combine(localPath, file);
                    if (!IsInsideFolder(localPath, localFile))
                        continue;
                    if (!File.Exists(localFile) && file != myApp)
                    {
                        await DownloadFileAsync(file);
                    }
                }

                // The library is fetched before the executable because the executable step ends
                // this process.
                if(files.Where(x=>x == myAppdll).Any())
                {
                    await DownloadFileAsync(myAppdll);
                }

                await DownloadFileAsync(myApp);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur mise à jour : " + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes both paths with GetFullPath so segments like .. are resolved before the
        /// prefix test, and the added separator stops a sibling folder from passing. Example: base
        /// C:\App becomes C:\App\, which C:\App2\x.dll does not start with, so the result is false.
        /// Any path that GetFullPath rejects also gives false.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            try
            {
                string basePath = Path.GetFullPath(baseFolder);
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    basePath += Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        static async Task<string[]> GetFileListAsync()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string url = serverUrl + "/files.txt";
                    string content = await client.GetStringAsync(url);
                    // Splitting on both \r and \n and removing empty entries handles CRLF and LF
                    // lists and drops blank lines.
                    return content.Split(new[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur mise à jour : " + ex.Message);
            }
            // A null result makes CheckAndUpdateAsync stop, after the error message has been
            // shown.
            return null;
        }

        static async Task DownloadFileAsync(string fileName)
        {
            // Files are written to the temp folder first, so a partial download never replaces a
            // file in the application folder.
            string tempFile = Path.Combine(Path.GetTempPath(), fileName + ".tmp");

            if (!IsInsideFolder(localPath, Path.Combine(localPath, fileName)) || !IsInsideFolder(Path.GetTempPath(), tempFile))
                return;

            string url = serverUrl + "/" + fileName;

            MyProgressbar myprog = new MyProgressbar();

            try
            {
                myprog.Show();
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();

                    // Without a Content-Length header there is no total, so the progress bar is
                    // not updated.
                    var totalBytes = response.Content.Headers.ContentLength ?? -1L;
                    bool canReportProgress = totalBytes != -1;

                    using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                    using (FileStream fileStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        byte[] buffer = new byte[8192];
                        long totalRead = 0;
                        int read;

                        while ((read = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await fileStream.WriteAsync(buffer, 0, read);
                            totalRead += read;

                            if (canReportProgress)
                            {
                                // A fraction from 0 to 1; for example, 4096 of 16384 bytes read
                                // gives 0.25.
                                double progressPercent = (double)totalRead / totalBytes;
                                myprog.SetValue(progressPercent);
                            }
                        }
                    }
                }

                // Déplacement du fichier dans le dossier de l'application
                string targetPath = Path.Combine(localPath, fileName);
                if(fileName == myApp)
                {
                    //Si Fichier exe existe déjà on renomme le .old
                    var oldvers = targetPath + ".old";
                    if(File.Exists(targetPath))
                    { 
                        // Renaming the running executable frees its path for the new copy, and the
                        // overwrite flag replaces any .old left by an earlier update.
                        File.Move(targetPath, oldvers, true);//overwrite=true
                    }
                        
                    File.Move(tempFile, targetPath);
                    myprog.Close();
                    

                    if (mydbinit.CurrentUser != null)
                    {
                        string myuser = "";
                        try
                        {
                            // If the user id cannot be read, the new instance starts with an empty
                            // argument.
                            myuser = mydbinit.userid.ToString();
                        }
                        catch (Exception )
                        {

                          
                        }

                        var psi = new ProcessStartInfo
                        {
                            FileName = fileName,
                            Arguments = myuser
                        };
                        System.Diagnostics.Process.Start(psi);
                    }
                    else
                    {
                        // With no logged-in user, the new executable is started without arguments.
                        System.Diagnostics.Process.Start(targetPath);
                    }

                   
                    myprog.Close();
                    // Ending this process at once leaves the new instance running, and nothing
                    // after this call runs.
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                else if(fileName == myAppdll)
                {
                    //Si dllexe existe déjà on renomme le .old
                    targetPath = Path.Combine(localPath, "LorraFen.dll");
                    // The downloaded library is stored under a fixed .dll name in the application
                    // folder, and the previous copy is kept as .old.
                    var oldvers = targetPath + ".old";
                    if (File.Exists(targetPath))
                    {
                        File.Move(targetPath, oldvers, true);//overwrite=true
                    }
                    File.Move(tempFile, targetPath, true);
                    myprog.Close();
                   

                }
                else
                {
                    // Other files simply replace any file of the same name.
                    File.Move(tempFile, targetPath, overwrite: true);
                    myprog.Close();
                }
                    

                
            }
            catch (Exception ex)
            {
               
            }
        }
    }

}
