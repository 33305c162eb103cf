/*
 * Brings the running executable and its neighbouring files up to date with a version published on
 * a server. CheckForUpdate compares the assembly version with mydbinit.mysociete.appversion and,
 * when they differ, hands off to HttpUpdater for http URLs or to FtpDownload otherwise.
 * FtpDownload lists the FTP directory and passes each plain file name to FtpDownloadFile, which
 * writes a timestamp-suffixed temporary copy and then swaps it in, keeping the previous file as
 * ".old". When the swapped file is the executable itself, the new copy is launched with the
 * current user id and this process is killed, so the executable must always be handled last. The
 * instance members wrap a WebClient for downloads that report progress through
 * ItemDownloadProgressEventArgs.
 */
using System;
using System.Net;
using System.IO;
using System.Windows;
using System.Diagnostics;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Controls.Primitives;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Net.Http;

namespace Galvalia
{
    public class VersionUpdater : IDisposable
    {
        
        #region Fields
        /// <summary>
        /// Signature for DownloadProgressChanged, so handlers receive byte counts as well as a
        /// percentage.
        /// </summary>
        public delegate void DownloadProgressEvent(object sender, ItemDownloadProgressEventArgs args);
        private ProgressDialog pb;
        /// <summary>
        /// StartFileDownload, CancelDownload and IsDownloading all go through this client, so it
        /// must be assigned before any of them is called.
        /// </summary>
        private WebClient _webClient;
        /// <summary>
        /// Combined into the partial-file name in httpdownload, so the resumable download only
        /// finds an earlier .part file while this value stays the same.
        /// </summary>
        private static string attributes = "";
        #endregion
        #region Properties
        /// <summary>
        /// Server base location; its scheme picks HTTP or FTP in CheckForUpdate, and every remote
        /// file is addressed as myurl + "/" + name.
        /// </summary>
        private static string myurl                                      
        {
            get
           
            {
                return mydbinit.mysociete.appurl;
            }
        }
        private static string myversion
        {
            get
            {
                return  mydbinit.mysociete.appversion ;
            }
        }
        /// <summary>
        /// The same credentials are sent on FTP listing, FTP download and HTTP requests.
        /// </summary>
        private static string myusername
        {
            get
            {
                return mydbinit.mysociete.servusername;
            }
        }
        private static string mypassword
        {
            get
            {
                return mydbinit.mysociete.servpassword;
            }
        }
        /// <summary>
        /// Working directory of the process. Downloads are written under it, while the later
        /// existence checks and renames use bare relative names, which resolve against the same
        /// directory.
        /// </summary>
        private static string mypath
        {
            get
            {
                return Environment.CurrentDirectory;
            }
        }
        /// <summary>
        /// File name of the running executable, for example an assembly named App gives "App.exe".
        /// It is used as a relative path, so the swap only works when the executable sits in the
        /// working directory.
        /// </summary>
        private static string myapp
        {
            get
            {
                return System.Windows.Application.ResourceAssembly.GetName().Name + ".exe";
            }
        }
        /// <summary>
        /// True while the wrapped WebClient has an asynchronous transfer in progress.
        /// </summary>
        public bool IsDownloading
        {
            get
            {
                return _webClient.IsBusy;
            }
        }
        #endregion
        #region Events

        public event DownloadProgressEvent DownloadProgressChanged;
        public event System.ComponentModel.AsyncCompletedEventHandler DownloadFileCompleted;
        #endregion

        #region Updates
        public static async Task CheckForUpdate()
        {
            // Any exception is shown to the user in a message box and not rethrown, so a caller
            // awaiting this task never sees it fault.
            try
            {

                // Deletes the copy renamed aside by the last executable swap; by now the process
                // runs from the newer file, so the old one is no longer locked.
                if (System.IO.File.Exists(myapp + ".old"))
                {

                    System.IO.File.Delete(myapp + ".old");
                }

                if (System.Windows.Application.ResourceAssembly.GetName().Version.ToString() != mydbinit.mysociete.appversion)
                {
                    // Both http and https start with "http". Any other value, including ftp URLs,
                    // goes to FtpDownload; a null or empty URL makes request creation fail there,
                    // and its general catch swallows the error.
                    if (!string.IsNullOrEmpty(myurl) && myurl.StartsWith("http"))
                    {
                        await HttpUpdater.CheckAndUpdateAsync();
                        return;
                    }
                    // Runs synchronously, so the calling thread is blocked for the whole listing
                    // and every transfer.
                    FtpDownload();
                   
                } 
            }
            catch (Exception ex)
            {
                
                DXMessageBox.Show(ex.Message);
            }

            
        }
        #endregion
        #region Dispose
        public void Dispose()
        {
            // Exceptions from disposing are ignored, so Dispose never throws.
            try
            {
                _webClient.Dispose();
            }
            catch (Exception)
            {

                
            }
           
        }
        #endregion
        #region Methode
        public void StartFileDownload(Uri uri, string downloadFilePath)
        {
            // Returns at once; completion and failure come through the WebClient's own events.
            _webClient.DownloadFileAsync(uri, downloadFilePath);
        }
        public void CancelDownload()
        {
            _webClient.CancelAsync();
        }
        /// <summary>
        /// Sends a HEAD request to appurl and returns the last segment of the final request URI.
        /// Because HttpClient follows redirects and updates RequestMessage, a link that redirects
        /// to ".../files/setup.zip" yields "setup.zip". A non-success status, the 30 second timeout
        /// or any other exception gives null.
        /// </summary>
        public async Task<string> RetrieveDestinationFileNameAsync()
        {
            var httpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };
            try
            {
                using var response = await httpClient.SendAsync(new HttpRequestMessage()
                {
                    Method = HttpMethod.Head,
                    RequestUri = new Uri(mydbinit.mysociete.appurl)
                }).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    return Path.GetFileName(response.RequestMessage?.RequestUri?.LocalPath);
                }
            }
            catch
            {

            }

            return null;
        }
        #endregion
        #region FtpDownload
        public static void FtpDownload()
        {
            try
            {
                FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(myurl);
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                ftpRequest.Credentials = new NetworkCredential(myusername, mypassword);
                // Only the last Method assignment takes effect, so the listing returns bare names
                // rather than detailed lines.
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                // Split() with no arguments splits on any whitespace, so the CR/LF line ends leave
                // empty entries, which IsPlainFileName rejects.
                string[] res = new StreamReader(ftpRequest.GetResponse().GetResponseStream()).ReadToEnd().Split();

                foreach (string fiele in res)
                {
                    // The executable is skipped here so that it can be fetched after everything
                    // else.
                    if (IsPlainFileName(fiele) && fiele != myapp)
                    {
                        // DLLs already present locally are kept; every other listed file is
                        // fetched again on each run. For example, an existing "x.dll" is skipped,
                        // but "settings.xml" is always replaced.
                        if (fiele.EndsWith(".dll") && System.IO.File.Exists(fiele))
                        {
                            continue;
                        }
                        else
                        {
                            FtpDownloadFile(fiele);
                        }

                    }
                }
                // This DLL is fetched unconditionally. The executable comes last because its swap
                // relaunches the application and kills this process, so nothing after it would
                // run.
                FtpDownloadFile("LorraFen.dll");
                FtpDownloadFile(myapp);

                ftpRequest = null;
            }
            catch (WebException W)
            {
                // On a network error, answering Yes restarts the whole listing from the start with
                // no retry limit; answering No ends the update silently.
                if (DXMessageBoxMAJ.Show("Echec  mise à jour", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    FtpDownload();
                    return;
                }
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Accepts only bare names inside the working directory: "lib.dll" passes, while "", ".",
        /// "..", "sub/lib.dll" and names with invalid characters fail.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name != "." && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && Path.GetFileName(name) == name;
        }
        public static void FtpDownloadFile(string filename)
        {
            MyProgressbar progressPopup = new MyProgressbar();
            FileStream outputStream = null;
            Stream ftpStream = null;
            FtpWebResponse response = null;
            FtpWebRequest ftpReq = null;


            try
            {
                // The popup is shown before connecting, so it is visible during the blocking
                // request.
                progressPopup.Show();
                progressPopup.SetValue(2.0 / 100);     
                // Suffix precise to the second, appended to the target name to form the temporary
                // file. Two downloads of the same file within one second share a temporary name,
                // and FileMode.Create then overwrites the first.
                string atr = DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss");
                ftpReq = (FtpWebRequest)WebRequest.Create(myurl +"/"+filename);
                ftpReq.Credentials = new NetworkCredential(myusername, mypassword);
                // 600000 ms, so a single stalled read or write may wait ten minutes. Binary mode
                // keeps bytes unaltered, and passive mode has the client open the data connection.
                ftpReq.ReadWriteTimeout = 600000;
                ftpReq.UseBinary = true;
                ftpReq.UsePassive = true;
                ftpReq.KeepAlive = true;
                ftpReq.Method = WebRequestMethods.Ftp.DownloadFile;
                response = (FtpWebResponse)ftpReq.GetResponse();

                ftpStream = response.GetResponseStream();

                outputStream = new FileStream(mypath + "/" +  filename+atr, FileMode.Create);
                byte[] bytesInBuffer = new byte[1024];
                double de = 0;
                // The first block is read before the loop, which writes the current block and then
                // reads the next. Every block is written once, and the loop ends when Read returns
                // 0.
                int readBytesCount = ftpStream.Read(bytesInBuffer, 0, 1024);
                de += readBytesCount;
                try
                {
                    long totalBytes = ftpReq.GetResponse().ContentLength;
                    double valueProgress = 0;
                    while (readBytesCount > 0)
                    {
                        outputStream.Write(bytesInBuffer, 0, readBytesCount);
                        readBytesCount = ftpStream.Read(bytesInBuffer, 0, 1024);
                        
                        de += readBytesCount;
                        valueProgress = ((float)de / readBytesCount) / 100;
                        progressPopup.SetValue(valueProgress);

                    }
                }
                catch (Exception ex)
                {
                    // A failure mid-transfer is only logged, and execution continues to the status
                    // check with whatever bytes were written.
                    Console.WriteLine(ex.ToString());
                }

                // ClosingData is the FTP 226 reply meaning the server finished sending. Any other
                // status leaves the temporary file in place and swaps nothing.
                if (response.StatusCode == FtpStatusCode.ClosingData)
                {
                    try
                    {
                        bool exists = false;
                        if (System.IO.File.Exists(filename+atr))
                        {
                            try
                            {
                                   
                                    // exists records that an original was renamed aside, so the
                                    // rollback below restores ".old" only in that case. An earlier
                                    // ".old" is deleted first because File.Move throws when the
                                    // target already exists.
                                    if (System.IO.File.Exists(filename))
                                    {
                                        exists = true;
                                        if (System.IO.File.Exists(filename + ".old"))
                                            {
                                                    System.IO.File.Delete(filename + ".old");
                                        } 
                                            System.IO.File.Move(filename, filename + ".old");
                                    }
                                    // The streams are closed before the temporary file is moved,
                                    // because the open write handle would block the rename on
                                    // Windows.
                                    outputStream.Close();
                                    ftpStream.Close();
                                    response.Close();
                                    ftpReq = null;                              

                                    // A running executable can be renamed but not overwritten on
                                    // Windows. It was therefore moved to ".old" above, and the new
                                    // copy now takes its name before being launched.
                                    if (filename == myapp)
                                    {
                                        System.IO.File.Move(myapp + atr, myapp);

                                            // The current user id is passed as the only argument.
                                            // If reading userid throws, the new instance is still
                                            // launched, with an empty argument.
                                            if (mydbinit.CurrentUser != null)
                                            {
                                                string id = "";
                                                try
                                                {
                                                    id = mydbinit.userid.ToString();
                                                }
                                                catch (Exception)
                                                {


                                                }
                                                System.Diagnostics.Process.Start(new ProcessStartInfo { FileName = myapp, Arguments = id });
                                            }
                                            else
                                            {
                                                System.Diagnostics.Process.Start(new ProcessStartInfo { FileName = myapp });
                                            }

                                            progressPopup.Close();
                                            // Ends the process at once, without normal shutdown;
                                            // the caller's remaining loop never runs.
                                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                                    }
                                    else
                                    {
                                        // Ordinary files are simply renamed from the temporary
                                        // name onto the target.
                                        System.IO.File.Move(filename+ atr, filename);
                                    }
                                

                            }
                            catch (Exception ex)
                            {

                                // If the target name is empty after a failed swap, the
                                // renamed-aside copy is put back; the temporary file is left
                                // behind.
                                if (!System.IO.File.Exists(filename) && exists)
                                {
                                    System.IO.File.Move(filename + ".old", filename);
                                }
                                
                                return;
                                
                            }
                            
                        }
                    }
                    catch (Exception)
                    {


                    }
                }
            }
            catch (WebException W)
            {
                // Closes the popup and offers a retry. Yes reruns the full FtpDownload for every
                // file, not just this one. When that nested run returns without relaunching,
                // control comes back to the outer FtpDownload loop, which goes on with its
                // remaining names.
                if (progressPopup != null) progressPopup.Close();
                {
                    if (DXMessageBoxMAJ.Show("Echec  mise à jour", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        FtpDownload();
                        return;
                    }
                }
                return;
            }
        }
        /// <summary>
        /// Fetches only the executable, following the same transfer, swap, relaunch and kill
        /// sequence as FtpDownloadFile.
        /// </summary>
        public static void FtpDownload2()
        {
            MyProgressbar progressPopup = new MyProgressbar();
            FileStream outputStream = null;
            Stream ftpStream = null;
            FtpWebResponse response = null;
            FtpWebRequest ftpReq = null;
            try
            {
                progressPopup.Show();
                progressPopup.SetValue(2.0 / 100);

             
                string atr = DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss");

                ftpReq = (FtpWebRequest)WebRequest.Create(myurl + "/" + myapp);
                ftpReq.Credentials = new NetworkCredential(myusername, mypassword);
                ftpReq.ReadWriteTimeout = 600000;
                ftpReq.UseBinary = true;
                ftpReq.UsePassive = true;
                ftpReq.KeepAlive = true;
                ftpReq.Method = WebRequestMethods.Ftp.DownloadFile;
                response = (FtpWebResponse)ftpReq.GetResponse();

                ftpStream = response.GetResponseStream();

                outputStream = new FileStream(mypath + "/" + myapp+atr, FileMode.Create);
                byte[] bytesInBuffer = new byte[1024];
                double de = 0;
                int readBytesCount = ftpStream.Read(bytesInBuffer, 0, 1024);
                de += readBytesCount;
                try
                {
                    long totalBytes = ftpReq.GetResponse().ContentLength;
                    double valueProgress = 0;
                    while (readBytesCount > 0)
                    {
                        outputStream.Write(bytesInBuffer, 0, readBytesCount);
                        readBytesCount = ftpStream.Read(bytesInBuffer, 0, 1024);

                        de += readBytesCount;
                        valueProgress = ((float)de / readBytesCount) / 100;
                        progressPopup.SetValue(valueProgress);

                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }

                if (response.StatusCode == FtpStatusCode.ClosingData)
                {
                    try
                    {
                       
                        if (System.IO.File.Exists(myapp + atr))
                        {
                            try
                            {
                                // Here the current executable is always renamed aside without an
                                // existence check, so a missing executable throws and leads to the
                                // rollback below.
                                System.IO.File.Move(myapp, myapp + ".old");
                                outputStream.Close();
                                ftpStream.Close();
                                response.Close();
                                ftpReq = null;
                                System.IO.File.Move(myapp + atr, myapp);
                                if (mydbinit.CurrentUser != null)
                                {
                                    string id = "";
                                    try
                                    {
                                     id=   mydbinit.userid.ToString();
                                    }
                                    catch (Exception)
                                    {


                                    }
                                    System.Diagnostics.Process.Start(new ProcessStartInfo { FileName = myapp, Arguments = id });
                                }
                                else
                                {
                                    System.Diagnostics.Process.Start(new ProcessStartInfo { FileName = myapp });
                                }
                                progressPopup.Close();
                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                            }
                            catch (Exception ex)
                            {

                                // Restores the previous executable only when the swap left no file
                                // under its name.
                                if (!System.IO.File.Exists(myapp))
                                {
                                    System.IO.File.Move(myapp + ".old"  , myapp);
                                }
                                return;

                            }
                        }
                    }
                    catch (Exception)
                    {


                    }
                }
            }
            catch (WebException W)
            {
                if(progressPopup != null) progressPopup.Close();
                // Yes restarts the full FtpDownload listing, not this single-file method.
                if (DXMessageBoxMAJ.Show("Echec  mise à jour", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    FtpDownload();
                    return;
                }

                          
               
                return;
            }
        }
        #endregion
        #region  Http
        /// <summary>
        /// Resumable HTTP download of the executable into a ".part" file, followed by the same
        /// swap, relaunch and kill as the FTP path.
        /// </summary>
        public static void httpdownload()
        {

            long existResumeLenght = 0;
            int bufferSize = 1024;
            // 1024 × 1000 = 1,024,000 bytes per read.
            bufferSize *= 1000;
            long fileSize = 0;
            MyProgressbar progressPopup = new MyProgressbar();
            try
            {
                string atr = attributes.ToString().Replace('-', ' ') + ".part";

                // The length of an existing partial file becomes the resume offset. For example,
                // 300000 bytes already on disk opens the file for appending and requests the range
                // starting at byte 300000.
                if (File.Exists(mypath + "/" + myapp + atr))
                {
                    FileInfo fileInfo = new FileInfo(mypath + "/" + myapp + atr);
                    fileSize = fileInfo.Length;
                }
                FileStream fileStream;
                if (fileSize > 0)
                {
                    fileStream = new FileStream(mypath + "/" + myapp + atr, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                }
                else
                    fileStream = new FileStream(mypath + "/" + myapp + atr, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);

                // The same credentials as FTP are sent as HTTP credentials.
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(myurl + "/" + myapp);
                httpRequest.Credentials = new NetworkCredential(myusername, mypassword);
                httpRequest.KeepAlive = true;
                //  Resume the download from the place it left off
                httpRequest.AddRange((int)fileSize);
                HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                Stream resStream = httpResponse.GetResponseStream();
                // For a range response ContentLength counts only the remaining bytes, so progress
                // measures the resumed part. For example, with 1,000,000 bytes remaining and
                // 250,000 read, the bar shows 25.
                existResumeLenght = httpResponse.ContentLength;
                int byteSize;
                int downloadedByteSize = 0;
                byte[] downBuffer = new byte[bufferSize];
                try
                {
                    progressPopup.Show();
                    while ((byteSize = resStream.Read(downBuffer, 0, downBuffer.Length)) > 0)
                    {
                        fileStream.Write(downBuffer, 0, byteSize);
                        downloadedByteSize += byteSize;
                        progressPopup.prgTask.Value = (int)(downloadedByteSize / (float)existResumeLenght * 100);
                    }
                    // The status is read before the response is closed. The streams are closed
                    // first so that the ".part" file is free to be renamed.
                    HttpStatusCode status = httpResponse.StatusCode;
                    fileStream.Close();
                    resStream.Close();
                    httpResponse.Close();
                    // 200 (whole file) and 206 (partial content) both lead to the swap; any other
                    // status leaves the ".part" file for the next attempt.
                    if (status == HttpStatusCode.OK || status == HttpStatusCode.PartialContent)
                    {
                        try
                        {
                            // A relative name, resolved against the working directory where the
                            // file was written.
                            if (File.Exists(myapp + atr))
                            {
                                try
                                {
                                    File.Move(myapp, myapp + ".old");
                                    File.Move(myapp + atr, myapp);
                                    if (mydbinit.CurrentUser != null)
                                    {
                                        string id = "";
                                        try
                                        {
                                            id = mydbinit.userid.ToString();
                                        }
                                        catch (Exception)
                                        {


                                        }
                                        System.Diagnostics.Process.Start(new ProcessStartInfo { FileName = myapp, Arguments = id });
                                    }
                                    else
                                    {
                                        System.Diagnostics.Process.Start(new ProcessStartInfo { FileName = myapp });
                                    }
                                    progressPopup.Close();
                                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                                }
                                catch (Exception ex)
                                {

                                    if (!File.Exists(myapp))
                                    {
                                        // Puts the previous executable back when the failed swap
                                        // left none under its name.
                                        File.Move(myapp + ".old", myapp);
                                    }
                                    return;

                                }
                            }
                        }
                        catch (Exception)
                        {

                            // Any failure around the swap only closes the progress popup.
                            progressPopup.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                }


            }
            catch (Exception e)
            {

            }
        }
        #endregion
    }
    /// <summary>
    /// Progress report that carries byte counts on top of the percentage and user state from
    /// ProgressChangedEventArgs.
    /// </summary>
    public class ItemDownloadProgressEventArgs : ProgressChangedEventArgs
    {
        /// <summary>
        /// Used when the sizes are unknown: both counts stay 0.
        /// </summary>
        public ItemDownloadProgressEventArgs(int progressPercentage, object userState) : base(progressPercentage, userState)
        {
            this.BytesReceived = 0;
            this.TotalBytesToReceive = 0;
        }

        /// <summary>
        /// Keeps the counts exactly as given. Their private setters stop handlers from changing
        /// them.
        /// </summary>
        public ItemDownloadProgressEventArgs(int progressPercentage, object userState, long bytesReceived, long totalBytesToReceive) : base(progressPercentage, userState)
        {
            this.BytesReceived = bytesReceived;
            this.TotalBytesToReceive = totalBytesToReceive;
        }

        public long BytesReceived { get; private set; }
        public long TotalBytesToReceive { get; private set; }

    }
    

}
