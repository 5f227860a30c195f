/*
 * Exercises the shared utilities through their public calls: the logger with its rotating file
 * writer, the zip packer, the string cipher and the period parser. Each test that touches disk
 * gets a fresh folder under the system temp path from NewDir, so tests do not share files. Each
 * test asserts only on what lands on disk or comes back from a round trip. The logging test sets
 * the static Log level and registers a writer under a key. It removes the writer by that key
 * before reading the file back.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Utils;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace CommonTools.Tests
{
    public class CommonToolsTests
    {
        static string NewDir()
        {
            // The Guid in "N" format is 32 hex digits with no dashes, which gives a new folder
            // name on every call.
            string dir = Path.Combine(Path.GetTempPath(), "wifiowl-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void LogWritesThroughRotatingLogWriterAndFiltersByLevel()
        {
            string dir = NewDir();
            string filebase = Path.Combine(dir, "test");
            // With the level at info, the Information message passes and the Debug one is dropped;
            // the assertions check both sides of that cut.
            Log.LogLevel = LogLevel.info;
            // A limit of 100000 is far above the few short lines written here, so all output stays
            // in test.log.
            Log.addWriter(new RotatingLogWriter(filebase, 100000, 3, new ReaderWriterLock(), new object()), "t");
            Log.write(LogLevel.Information, "hello {0}", 42);
            Log.write(LogLevel.Debug, "not written");
            // The test expects writeFailed to mark its text with a leading "!!! ".
            Log.writeFailed(LogLevel.ERROR, "broken");
            // The writer is detached by the same key "t" it was added under before the file is
            // read.
            Log.removeWriter("t");

            string text = File.ReadAllText(filebase + ".log");
            Assert.Contains("hello 42", text);
            Assert.Contains("!!! broken", text);
            Assert.DoesNotContain("not written", text);
        }

        [Fact]
        public void RotatingLogWriterShiftsFullFile()
        {
            string dir = NewDir();
            string filebase = Path.Combine(dir, "rot");
            // A 200 limit against 40 lines of 13 to 14 characters each, over 500 in all, forces at
            // least one shift. That is why rot1.log must exist while the newest line sits in
            // rot.log.
            ILogWriter w = new RotatingLogWriter(filebase, 200, 3, new ReaderWriterLock(), new object());
            for (int i = 0; i < 40; i++) w.write("line number " + i);
            // The writer is closed before the files are checked.
            w.close();
            Assert.True(File.Exists(filebase + "1.log"));
            Assert.Contains("line number 39", File.ReadAllText(filebase + ".log"));
        }

        [Fact]
        public void ZipHelperPacksFilesThatReadBack()
        {
            string dir = NewDir();
            string a = Path.Combine(dir, "a.txt"), b = Path.Combine(dir, "b.txt");
            File.WriteAllText(a, new string('x', 5000));
            File.WriteAllText(b, "second file");
            ZipHelper zip = new ZipHelper();
            zip.addEntry(a);
            zip.addEntry(b);
            // This path does not exist, and the archive is expected to hold only the two real
            // files.
            zip.addEntry(Path.Combine(dir, "missing.txt"));
            // A 1 MiB limit per archive is far above the roughly 5 KB of input, so a single
            // ZippedFile comes back.
            ArrayList zips = zip.compressTo(Path.Combine(dir, "out.zip"), 1024 * 1024);

            Assert.Single(zips);
            string path = ((ZipHelper.ZippedFile)zips[0]).FilePath;
            using (ZipFile zf = new ZipFile(path))
            {
                Assert.Equal(2, (int)zf.Count);
                foreach (ZipEntry e in zf)
                {
                    using (StreamReader r = new StreamReader(zf.GetInputStream(e)))
                    {
                        string content = r.ReadToEnd();
                        // Entry order is not checked; each entry only has to match one of the two
                        // contents.
                        Assert.True(content == "second file" || content == new string('x', 5000));
                    }
                }
            }
        }

        [Fact]
        public void SimpleCipherRoundTripsAndHidesText()
        {
            // The non-ASCII character checks that the round trip keeps characters outside ASCII.
            string enc = SimpleCipher.Instance.encrypt("smtp-pässword");
            Assert.NotEqual("smtp-pässword", enc);
            // Besides differing from the input, the output must not contain its plain prefix.
            Assert.DoesNotContain("smtp", enc);
            Assert.Equal("smtp-pässword", SimpleCipher.Instance.decrypt(enc));
        }

        [Fact]
        public void DateTimePeriodParsesRelativeAndExactCodes()
        {
            DateTime now = new DateTime(2024, 5, 10, 12, 0, 0);
            // The test expects this code to give a start one week back (now minus 7 days) and an
            // end two days after that (now minus 5 days).
            DateTimePeriod p = new DateTimePeriod("0@day@2!week@1", now);
            Assert.Equal(now.AddDays(-7), p.Start);
            Assert.Equal(now.AddDays(-5), p.End);

            DateTimePeriod e = new DateTimePeriod(new DateTime(2024, 1, 1), new DateTime(2024, 1, 2));
            // An exact period written out by ToString must parse back to the same bounds; the now
            // passed here does not change the expected result.
            DateTimePeriod back = new DateTimePeriod(e.ToString(), now);
            Assert.Equal(new DateTime(2024, 1, 1), back.Start);
            Assert.Equal(new DateTime(2024, 1, 2), back.End);
        }
    }
}
