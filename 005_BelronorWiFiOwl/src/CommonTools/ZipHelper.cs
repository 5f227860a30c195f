/*
 * Compresses a set of registered files into one zip archive or, under a size limit, into several
 * numbered archives. Files are copied to a temporary folder first; with a limit, each file's
 * compressed size is measured in memory, oversized files are cut into byte ranges, and
 * Algorithm.constructPacks groups the pieces, retrying with refined estimates until every written
 * archive meets the size rule. Results come back as ZippedFile records.
 */
using System;
using System.Collections;
using System.IO;
using Belronor.ZipLib.Zip;

namespace Belronor.WiFiOwl.CommonTools
{
    public class ZipHelper
    {
        /// <summary>
        /// Registered files in the order added; compressTo repoints their paths to temporary copies
        /// and, when a size limit is used, empties this list while packing.
        /// </summary>
        private ArrayList m_entries = new ArrayList();

        #region ZippedFile class
        /// <summary>
        /// Result record for one written archive: its path and compressed byte size, compared in
        /// descending size.
        /// </summary>
        public class ZippedFile : Algorithm.IMeasurable
        {
            public string FilePath;
            public long FileSize;

            public int CompareTo(object obj)
            {
                return - this.Size.CompareTo((obj as ZippedFile).Size);
            }

            public long Size { get {return FileSize; } }
        }
        #endregion

        #region ZipFileEntry class
        private class ZipFileEntry : Algorithm.IMeasurable
        {
            public string filepath;
            /// <summary>
            /// Number of trailing megabytes to take from the file; zero or less means the whole
            /// file.
            /// </summary>
            public long lastmb;

            /// <summary>
            /// Byte range within the file; -1 means not chosen yet, and writeToZip fixes it on
            /// first use.
            /// </summary>
            private long start = -1;
            private long length = -1;
            /// <summary>
            /// True only after estimateSize measured compressedSize; split clears it because each
            /// part's size is just the earlier estimate divided evenly.
            /// </summary>
            public bool isCompressedSizeEstimated = false;
            public long compressedSize = -1;

            /// <summary>
            /// Part numbers appended to the entry name, so split pieces get distinct names such as
            /// "app.log.0" and "app.log.1".
            /// </summary>
            public ArrayList partIndices = new ArrayList();

            #region Public methods
            public void writeToZip(ZipOutputStream zos)
            {
                ZipEntry entry = new ZipEntry(_buildName(filepath));
                zos.PutNextEntry(entry);

                byte[] buffer = new byte[8192];
                FileStream file = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // The range is computed once, so an in-memory estimate and the later real write
                // cover the same bytes. Example: lastmb 2 on a 5 MB file gives length 2097152 and
                // start 3145728, the last 2 MB.
                if (start == -1)
                {
                    long len = lastmb*1024*1024;
                    if (lastmb > 0 && file.Length > len)
                    {
                        length = len;
                        start = file.Length - len;
                    }
                    else
                    {
                        start = 0;
                        length = file.Length;
                    }
                }

                file.Position = start;
                long writemoved = length;
                while (writemoved > 0)
                {
                    // Reads at most a buffer's worth or what is left of the range; that minimum is
                    // at most 8192, so it fits an int.
                    int readmoved = file.Read(buffer, 0, (int)Math.Min(buffer.Length, writemoved));
                    writemoved -= readmoved;
                    zos.Write(buffer, 0, readmoved);
                }
                file.Close();
            }


            /// <summary>
            /// Cuts this entry's range into equal pieces: this entry keeps the first, and new
            /// entries appended to addTo take the rest, the last absorbing the remainder. Example:
            /// length 10 and parts 3 give ranges of 3, 3 and 4 bytes. The range must already be
            /// set, which a prior estimateSize ensures.
            /// </summary>
            public void split(int parts, ArrayList addTo)
            {
                long oldsize = compressedSize / parts; 
                long len = length / parts;

                partIndices.Add(0);
                compressedSize = oldsize;
                isCompressedSizeEstimated = false;

                long startPos = start + len;
                long remain = length - len;
                length = len;
                for (int i = 1; i < parts; i++)
                {
                    ZipFileEntry entry = new ZipFileEntry();
                    entry.filepath = this.filepath;
                    entry.start = startPos;
                    entry.length = (i == parts-1 ? remain : len);
                    entry.compressedSize = oldsize;
                    entry.partIndices.Add(i);
                    remain -= len;
                    startPos += len;
                    addTo.Add(entry);
                }
            }
    
            public void estimateSize()
            {
                // Compresses the entry into memory with the same settings as the real archives and
                // takes the stream position as the compressed size; this also fixes the byte
                // range.
                MemoryStream ms = new MemoryStream();
                ZipOutputStream zos = ZipHelper._createZipOutputStream(ms);
                this.writeToZip(zos);
                zos.Finish();
                zos.Flush();
                this.compressedSize = zos.Position;
                isCompressedSizeEstimated = true;
                zos.Close();
            }
            #endregion

            #region Misc members
            private string _buildName(string filepath)
            {
                string addName = "";
                foreach (int index in partIndices) addName += "." + index;
                return Path.GetFileName(filepath) + addName;
            }

            public void trace()
            {
                Log.write(LogLevel.debug, "{0,-20} - {1};{2};{3};{4}", Path.GetFileName(filepath), start, length, compressedSize, isCompressedSizeEstimated);
            }
            #endregion

            #region IComparable Members
            public int CompareTo(object obj)
            {
                // Negated so that sorting orders entries from largest to smallest compressed size,
                // which constructPacks relies on.
                return - this.compressedSize.CompareTo((obj as ZipFileEntry).compressedSize);
            }
            #endregion

            #region IMeasurable Members
            public long Size { get { return this.compressedSize; } }
            #endregion
        }
        #endregion

        public void addEntry(string filepath, int lastmb)
        {
            if (File.Exists(filepath))
            {
                ZipFileEntry entry = new ZipFileEntry();
                entry.filepath = filepath;
                entry.lastmb = lastmb;

                m_entries.Add(entry);
                Log.write(LogLevel.debug, "Add file " + filepath);
            }
            else
            {
                Log.write(LogLevel.debug, "File " + filepath + " doesn't exist");
            }
        }

        public void addEntry(string filepath)
        {
            addEntry(filepath, 0);
        }

        public ArrayList compressTo(string filepath, long sizelimit)
        {
            // Copy all src files to temp dir
            string dir = Path.GetDirectoryName(filepath);
            // Copies go to a "_temp" subfolder beside the output and each entry is repointed to
            // its copy, so later reads see the same bytes even if a source keeps growing; the
            // finally block removes the folder whether packing succeeds or throws.
            string tempSubdir = Path.Combine(dir, "_temp") + @"\";
            Directory.CreateDirectory(tempSubdir);

            try
            {
                foreach (ZipFileEntry entry in m_entries)
                {
                    string tempFile = Path.Combine(tempSubdir, Path.GetFileName(entry.filepath));
                    File.Copy(entry.filepath, tempFile);
                    entry.filepath = tempFile;
                }

                // A limit of zero means one archive holding everything; otherwise every entry is
                // first compressed in memory to get a size for packing.
                if (sizelimit == 0)
                {
                    long compressedSize = _packSingleZip(m_entries, filepath);
                    ZippedFile zippedFile = new ZippedFile();
                    zippedFile.FilePath = filepath;
                    zippedFile.FileSize = compressedSize;

                    return new ArrayList(new object[] { zippedFile });
                }
                else
                {
                    foreach (ZipFileEntry entry in m_entries) entry.estimateSize();
                    _traceEntries();
                    return _packWithLimit(m_entries, filepath, sizelimit);
                }
            }
            finally
            {
                Directory.Delete(tempSubdir, true);
            }
        }

        #region Trace functions
        private void _traceEntries()
        {
            foreach (ZipFileEntry entry in m_entries) entry.trace();
        }

        private static void _tracePacks(ArrayList packs)
        {
            foreach (ArrayList items in packs)
            {
                Log.write(LogLevel.debug, "Pack:");
                long total = 0;
                foreach (ZipFileEntry item in items)
                {
                    item.trace();
                    total += item.compressedSize;
                }
                Log.write(LogLevel.debug, "total size = " + total);
            }
        }
        #endregion

        private static long _packSingleZip(ArrayList entries, string filepath)
        {
            FileStream fileStream = new FileStream(filepath, FileMode.Create);
            ZipOutputStream zos = _createZipOutputStream(fileStream);

            foreach (ZipFileEntry entry in entries)
            {
                entry.writeToZip(zos);
            }

            zos.Finish();
            long ret = zos.Length;
            zos.Close();

            return ret;
        }

        private static ArrayList _packWithLimit(ArrayList entries, string filepath, long limit)
        {
            ArrayList res = new ArrayList();
            // Output names put the pack index before the extension, e.g. "logs.zip" becomes
            // "logs0.zip", "logs1.zip".
            string nameTemplate = Path.GetDirectoryName(filepath) + @"\" + Path.GetFileNameWithoutExtension(filepath) + "{0}" + Path.GetExtension(filepath);

            int index = 0;

            int tryCount = 0;
            // Each try splits oversized entries, groups entries into packs by size, writes each
            // pack and keeps only packs meeting the size rule; entries of rejected packs return to
            // the list for the next try, up to 100 tries.
            do
            {
                int log_id = Log.writeStartEx(LogLevel.debug, "Start pack files (try #{0})", tryCount);

                _splitBigEntries(entries, limit);
                ArrayList packsGroup = Algorithm.constructPacks(entries, limit);

                ArrayList unusedEntries = new ArrayList();
                foreach (ArrayList items in packsGroup)
                {
                    FileStream stream = new FileStream(string.Format(nameTemplate, index), FileMode.Create);
                    ZipOutputStream zos = _createZipOutputStream(stream);

                    foreach (ZipFileEntry entry in items)
                    {
                        entry.writeToZip(zos);
                    }
                    zos.Finish();
                    long compressedSize = zos.Length;
                    zos.Close();

                    // A pack is kept when its real size is under the limit and above 45% of it, or
                    // when it is the only pack. Example: with limit 1,000,000, 600,000 is kept,
                    // 300,000 only if alone, 1,050,000 never.
                    if (compressedSize < limit && (compressedSize > limit * 0.45 || packsGroup.Count == 1))
                    {
                        ZippedFile zippedFile = new ZippedFile();
                        zippedFile.FileSize = compressedSize;
                        zippedFile.FilePath = string.Format(nameTemplate, index);
                        res.Add(zippedFile);

                        // The index advances only for kept packs, so kept archives are numbered
                        // without gaps and the next pack reuses a rejected pack's file name.
                        index++;
                    }
                    else
                    {
                        unusedEntries.Add(items);
                    }
                }

                entries.Clear();
                foreach (ArrayList items in unusedEntries)
                {
                    // For each rejected pack, one entry gets a fresh measured size: the largest
                    // whose size is still a divided guess, or else the largest entry, so every try
                    // refines the sizes used for packing.
                    items.Sort();

                    bool estimated = false;
                    foreach (ZipFileEntry entry in items)
                    {
                        if (!entry.isCompressedSizeEstimated)
                        {
                            entry.estimateSize();
                            entry.trace();
                            estimated = true;
                            break;
                        }
                    }

                    if (!estimated)
                    {
                        (items[0] as ZipFileEntry).estimateSize();
                        (items[0] as ZipFileEntry).trace();
                    }

                    entries.AddRange(items);
                }

                tryCount++;
                Log.writeOk(log_id, LogLevel.debug, "Start pack files (try #{0})", tryCount - 1);
            }
            while (entries.Count > 0 && tryCount < 100);

            if (entries.Count > 0)
            {
                // Reached only when 100 tries still leave entries unpacked.
                throw new FatalException("Zip packing process seems to be cycled. File {0}", string.Format(nameTemplate, ""));
            }


            return res;
        }

        private static void _splitBigEntries(ArrayList entries, long sizeLimit)
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    ZipFileEntry entry = entries[i] as ZipFileEntry;
                    // Only measured sizes trigger a split, into ceil(size / limit) parts, e.g.
                    // 2,500,000 with limit 1,000,000 gives 3; the new parts are appended to the
                    // list being walked but are unmeasured, so this pass does not split them
                    // again.
                    if (entry.isCompressedSizeEstimated && entry.compressedSize > sizeLimit)
                        entry.split((int)Math.Ceiling(((double)entry.compressedSize) / sizeLimit), entries);
                }
            }

        private static ZipOutputStream _createZipOutputStream(Stream inputStream)
        {
            ZipOutputStream zipOutputStream = new ZipOutputStream(inputStream);
            // The same level 5 deflate settings serve estimates and real archives, keeping
            // estimated sizes comparable with written ones.
            zipOutputStream.SetLevel(5);
            zipOutputStream.SetMethod(CompressionMethod.Deflated);

            return zipOutputStream;
        }
    }
}
