/*
 * Packs two fixed folders from the root of the current drive into dated zip files in the temp
 * folder, uploads both over FTP into a new remote folder, then opens that folder's web page in the
 * browser. The typed name becomes a slug with a short GUID fragment appended, and that text serves
 * as both the remote folder name and the pickup code. Main calls Zip for each folder, creates the
 * remote directory, and then calls UploadFile twice. Zip relies on GetCleanFolderName to keep
 * subfolders inside the archive.
 */
using Ionic.Zip;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace SaveWork
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.Write("Geef een naam op en druk op ENTER: ");
            string name = Console.ReadLine();
            Console.WriteLine();

            // Zet de naam om naar slug en genereer een GUID zodat deze uniek is.
            string tempFolder = ToUrlSlug(name) + "-" + Guid.NewGuid().ToString().Split('-')[0];

            // Maak de bestanden aan
            var htmlFileName = "CoderDojo.HTML." + DateTime.Now.ToString("yyyyMMdd") + ".zip";
            // Both archive names carry the same yyyyMMdd date, for example
            // CoderDojo.JavaScript.20240131.zip.
            var jsFileName = "CoderDojo.JavaScript." + DateTime.Now.ToString("yyyyMMdd") + ".zip";

            var jsFilePath = Path.Combine(Path.GetTempPath(), jsFileName);
            var htmlFilePath = Path.Combine(Path.GetTempPath(), htmlFileName);

            // GetPathRoot gives the drive root of the working directory, so with C:\work\app this
            // resolves to C:\javascript.
            var pathSource = Path.Combine(Path.GetPathRoot(Environment.CurrentDirectory), "javascript");
            Zip(pathSource, jsFilePath);

            Console.WriteLine("JavaScript map ingepakt.");

            pathSource = Path.Combine(Path.GetPathRoot(Environment.CurrentDirectory), "html");
            Zip(pathSource, htmlFilePath);

            Console.WriteLine("HTML map ingepakt.");

            // Maak de nieuwe map aan.
            WebRequest request = WebRequest.Create(@"ftp://code.dojo-uploads.example/projecten/" + tempFolder);
            // The remote directory has to exist before UploadFile writes into it, so this request
            // runs first.
            request.Method = WebRequestMethods.Ftp.MakeDirectory;
            request.Credentials = new NetworkCredential("<FTP_USER>", "<FTP_PASSWORD>");
            using (var resp = (FtpWebResponse)request.GetResponse())
            {
                Console.WriteLine(resp.StatusDescription);
            }

            Console.WriteLine("Bestanden worden verstuurd...");

            UploadFile(tempFolder, jsFilePath);
            UploadFile(tempFolder, htmlFilePath);

            Console.WriteLine("Bestanden zijn verstuurd. Je code is: " + tempFolder);
            Console.WriteLine("Schrijf deze code op en ga naar ");
            Console.WriteLine("https://code.dojo-uploads.example/" + tempFolder + " om de bestanden op te halen.");

            //Open de browser
            var browserProcess = new System.Diagnostics.Process();
            var startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.FileName = "rundll32";
            // FileProtocolHandler from url.dll hands the URL to the default handler, which opens
            // it in the user's browser.
            startInfo.Arguments = " url.dll,FileProtocolHandler https://code.dojo-uploads.example/" + tempFolder;
            browserProcess.StartInfo = startInfo;
            browserProcess.Start();
        }

        private static void UploadFile(string tempFolder, string targetPath)
        {
            // The remote file keeps the local zip's file name and is placed inside the folder
            // created in Main.
            WebRequest request = WebRequest.Create(@"ftp://code.dojo-uploads.example/projecten/" + tempFolder + "/" + Path.GetFileName(targetPath));

            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.Credentials = new NetworkCredential("<FTP_USER>", "<FTP_PASSWORD>");
            // The timeout is one hour, which is 3,600,000 milliseconds.
            request.Timeout = (int)TimeSpan.FromHours(1).TotalMilliseconds;

            // The whole archive is loaded into memory before it is written to the request stream.
            var bytes = File.ReadAllBytes(targetPath);

            using (Stream writer = request.GetRequestStream())
            {
                writer.Write(bytes, 0, bytes.Length);
            }

            // The stream is closed first, and GetResponse then completes the transfer and returns
            // the server's status.
            using (FtpWebResponse resp = (FtpWebResponse)request.GetResponse())
            {
                Console.WriteLine("Upload File Complete, status " + resp.StatusDescription);
            }
        }

        public static void Zip(string source, string destination)
        {
            using (ZipFile zip = new ZipFile()
            {
                CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression
            })
            {
                // The search covers every subfolder and skips .zip files in any letter case, so
                // older archives are not packed again.
                var files = Directory.GetFiles(source, "*", SearchOption.AllDirectories)
                            // Leave out zip files
                            .Where(f => Path.GetExtension(f).ToLowerInvariant() != ".zip")
                            .ToArray();

                foreach (var filepath in files)
                {
                    // The second argument is the folder inside the archive, which keeps each
                    // file's relative subfolder.
                    zip.AddFile(filepath, GetCleanFolderName(source, filepath));
                }

                string outputFile = destination;
                // When destination is an existing folder, a file name is made from the source
                // folder's name and a timestamp, for example
                // javascript-2024-01-31-14-05-09-123456.zip. Main passes file paths, so they are
                // used unchanged.
                if (Directory.Exists(destination) && !(destination.EndsWith(".zip")))
                {
                    outputFile += String.Format(@"\{0}-{1:yyyy-MM-dd-HH-mm-ss-ffffff}.zip",
                        new DirectoryInfo(source).Name, DateTime.Now);
                }

                zip.Save(outputFile);
            }
        }

        private static string GetCleanFolderName(string source, string filepath)
        {
            if (string.IsNullOrWhiteSpace(filepath))
                return string.Empty;

            // For source C:\javascript and file C:\javascript\img\a.png, the result is \img\a.png,
            // then img\a.png, and finally img\ once the file name is cut off.
            var name = filepath.Substring(source.Length);
            if (name.StartsWith(@"\"))
            {
                name = name.Substring(1);
            }

            // Remove the file name itsef
            name = name.Substring(0, name.Length - new FileInfo(filepath).Name.Length);

            return name;
        }

        /// <summary>
        /// Generates a URL-friendly version of a string.
        /// </summary>
        /// <param name="value">String to convert to slug</param>
        public static string ToUrlSlug(string value)
        {
            //First to lower case
            value = value.ToLowerInvariant();

            //Remove all accents
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // The lowered text is encoded with a code page, and those bytes are then read back as
            // ASCII.
            byte[] bytes = Encoding.GetEncoding("Cyrillic").GetBytes(value);
            value = Encoding.ASCII.GetString(bytes);

            //Replace spaces 
            value = Regex.Replace(value, @"\s", "-", RegexOptions.Compiled);

            //Remove invalid chars 
            value = Regex.Replace(value, @"[^a-z0-9\s-_]", "", RegexOptions.Compiled);

            //Trim dashes from end 
            value = value.Trim('-', '_');

            //Replace double occurences of - or _ 
            value = Regex.Replace(value, @"([-_]){2,}", "$1", RegexOptions.Compiled);
            // For example, "Jan  de Vries" becomes "jan--de-vries" after spaces are replaced, and
            // the repeated dash then collapses to give jan-de-vries.
            return value;
        }
    }
}
