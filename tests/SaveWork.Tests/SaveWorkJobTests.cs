/*
 * Runs the built SaveWork program as a child process with the stubs folder first on PATH, types a
 * name on its standard input, then checks the printed code and link and opens the two zips that
 * land in the FTP stub's folder. Before the run it puts a uniquely named project in /javascript
 * and a page in /html. The finally block removes these, the upload folder and the temp zips, and
 * it removes the root folders only if the test created them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using SaveWork;
using Xunit;

// Needs stubs/ftp-server running (the README's test command starts it).
public class SaveWorkJobTests
{
    [Fact]
    public void ZipsBothFoldersAndUploadsThemUnderTheNamesCode()
    {
        string js = "/javascript", html = "/html";
        // Records whether each root folder already existed, so cleanup removes a root only when
        // the test made it.
        bool madeJs = !Directory.Exists(js), madeHtml = !Directory.Exists(html);
        // The "N" format gives 32 hex digits with no hyphens, so the test's entries cannot clash
        // with real projects or with other runs.
        string mine = "savework-test-" + Guid.NewGuid().ToString("N");
        Directory.CreateDirectory(Path.Combine(js, mine));
        Directory.CreateDirectory(html);
        File.WriteAllText(Path.Combine(js, mine, "game.js"), "alert('hoi');");
        // This zip sits inside the JavaScript folder and must be left out of the archive, as
        // checked further down.
        File.WriteAllText(Path.Combine(js, mine + ".zip"), "oud");
        File.WriteAllText(Path.Combine(html, mine + ".html"), "<p>hoi</p>");
        // The expected zip names embed today's date as eight digits: year, month, day.
        string date = DateTime.Now.ToString("yyyyMMdd");
        string jsZip = $"CoderDojo.JavaScript.{date}.zip", htmlZip = $"CoderDojo.HTML.{date}.zip";
        // Stays null until the code is parsed, so cleanup deletes an upload folder only once its
        // path is known.
        string uploads = null;
        try
        {
            var start = new ProcessStartInfo("dotnet", typeof(Program).Assembly.Location)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            string stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
            // The stubs folder is joined to PATH with the Unix ":" separator, so its executables
            // are found before any others.
            start.Environment["PATH"] = stubs + ":" + Environment.GetEnvironmentVariable("PATH");
            using var run = Process.Start(start);
            run.StandardInput.WriteLine("Sam de Vries");
            run.StandardInput.Close();
            // Output is read to the end before WaitForExit, so a full output pipe cannot block the
            // child while the test waits.
            string output = run.StandardOutput.ReadToEnd();
            run.WaitForExit();

            Assert.Equal(0, run.ExitCode);
            // With no match, Groups[1].Value is the empty string, which the next assertion
            // rejects; the code is the name's slug followed by eight hex digits.
            string code = Regex.Match(output, @"Je code is: (sam-de-vries-[0-9a-f]{8})\n").Groups[1].Value;
            Assert.NotEqual("", code);
            Assert.Contains("https://code.dojo-uploads.example/" + code + "\n", output);
            uploads = "/tmp/dojo-ftp/projecten/" + code;

            using (var zip = ZipFile.OpenRead(Path.Combine(uploads, jsZip)))
            {
                var names = zip.Entries.Select(e => e.FullName).ToList();
                Assert.Contains(mine + "/game.js", names);
                Assert.DoesNotContain(mine + ".zip", names);
            }
            using (var zip = ZipFile.OpenRead(Path.Combine(uploads, htmlZip)))
            {
                Assert.Contains(mine + ".html", zip.Entries.Select(e => e.FullName));
            }
        }
        finally
        {
            if (uploads != null) Directory.Delete(uploads, true);
            Directory.Delete(Path.Combine(js, mine), true);
            File.Delete(Path.Combine(js, mine + ".zip"));
            File.Delete(Path.Combine(html, mine + ".html"));
            if (madeJs) Directory.Delete(js, true);
            if (madeHtml) Directory.Delete(html, true);
            // Zips with the expected names are also removed from the system temp folder.
            File.Delete(Path.Combine(Path.GetTempPath(), jsZip));
            File.Delete(Path.Combine(Path.GetTempPath(), htmlZip));
        }
    }
}
