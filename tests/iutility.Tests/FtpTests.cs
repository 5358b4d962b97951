/*
 * These tests drive the plug-in's FTP upload with the same ResultBuffer a Lisp call would pass,
 * and check each reply against what the server then holds, read back with WebClient. Put builds
 * the arguments, runs the call while a timer closes open forms, and requires the reply to be a
 * list holding one string. Going by the asserts, the last argument picks the mode: 0 refuses an
 * existing remote file, 1 overwrites, 2 appends, and 5 is rejected. Each test writes its own temp
 * file with a new GUID name, so each run uploads under a fresh remote name.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Teigha.DatabaseServices;
using Teigha.Runtime;
using Xunit;

namespace iutility.Tests
{
    /// <summary>Against the FTP server of stubs/ftp, serving a folder with an upload folder to ftptest/ftptest.</summary>
    public class FtpTests
    {
        const string Url = "ftp://localhost/upload";
        const string User = "ftptest";

        static string LocalFile(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, text);
            return path;
        }

        static string Remote(string path)
        {
            // Downloads, with the same user name used as password, the remote file that has the
            // same name as the local one.
            return new WebClient { Credentials = new NetworkCredential(User, User) }.DownloadString(Url + "/" + Path.GetFileName(path));
        }

        /// <summary>Calls as a user would who clicks OK on each message box shown.</summary>
        static T ClickingOk<T>(Func<T> call)
        {
            // A Windows Forms timer ticks through this thread's message loop, so forms are closed
            // only while the call is waiting inside such a loop.
            using (Timer timer = new Timer { Interval = 300 })
            {
                timer.Tick += (s, e) => System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.Close());
                timer.Start();
                return call();
            }
        }

        static string Put(params object[] args)
        {
            // Int arguments become Int32 values and all others Text, in the order given.
            ResultBuffer rb = new ResultBuffer(args.Select(a => new TypedValue(a is int ? (int)LispDataType.Int32 : (int)LispDataType.Text, a)).ToArray());
            TypedValue[] result = ClickingOk(() => Plugin.App.MI_PutRemoteFile(rb)).AsArray();
            // The reply must be exactly ListBegin, one Text and ListEnd; the text is returned for
            // the caller's assert.
            Assert.Equal(new[] { (int)LispDataType.ListBegin, (int)LispDataType.Text, (int)LispDataType.ListEnd }, result.Select(v => (int)v.TypeCode));
            return (string)result[1].Value;
        }

        [Fact]
        public void UploadThenRefuseOverwriteAndAppend()
        {
            string file = LocalFile("first\n");
            string remote = Url + "/" + Path.GetFileName(file);
            Assert.Equal(remote + " - File Upload success", Put(file, Url, User, User, 0));
            Assert.Equal("first\n", Remote(file));
            // With flag 0 an existing file is refused, and the error names the folder URL, not the
            // file's.
            Assert.Equal("Error: file already exists " + Url, Put(file, Url, User, User, 0));

            File.WriteAllText(file, "second\n");
            Assert.Equal(remote + " - File Upload success", Put(file, Url, User, User, 1));
            Assert.Equal("second\n", Remote(file));
            Assert.Equal(remote + " - File Append success", Put(file, Url, User, User, 2));
            Assert.Equal("second\nsecond\n", Remote(file));
        }

        [Fact]
        public void EachFailedCheckGivesItsError()
        {
            string file = LocalFile("x");
            Assert.StartsWith("Error: Invalid arguement, Possible overwrite flag", Put(file, Url, User, User, 5));
            Assert.StartsWith("Error: file not exists ", Put(file + ".missing", Url, User, User, 0));
            Assert.Equal("Error: Invalid FTP URL", Put(file, "http://localhost/upload", User, User, 0));
            Assert.Equal("Error: ftp connection could not be established", Put(file, Url, User, "wrong", 0));
            Assert.Equal("Error : ftp://localhost/nosuch/" + Path.GetFileName(file) + " - File Upload failed", Put(file, "ftp://localhost/nosuch", User, User, 0));
            // With only the local path given, the missing URL is the error reported.
            Assert.Equal("Error: Invalid arguement, ftp url", Put(file));
        }

        [Fact]
        public void PublicCalls()
        {
            string file = LocalFile("b\n");
            Uri remote = new Uri(Url + "/" + Path.GetFileName(file));
            Assert.True(ExtApp.UploadFileOnServer(remote, User, User, file));
            Assert.Equal("b\n", Remote(file));
            // A URI that is not ftp gives false rather than an exception.
            Assert.False(ExtApp.UploadFileOnServer(new Uri("http://localhost/upload/b.txt"), User, User, file));
            Assert.True(ExtApp.AppendFileOnServer(remote, User, User, file));
            Assert.Equal("b\nb\n", Remote(file));
            // The directory check takes host and path apart, not as one URL.
            Assert.True(ClickingOk(() => Plugin.App.DoesFtpDirectoryExist("localhost", "/upload", User, User)));
            Assert.False(ClickingOk(() => Plugin.App.DoesFtpDirectoryExist("localhost", "/nosuch", User, User)));
            Assert.True(Plugin.App.IsNetworkAvailable());
        }
    }
}
