// Stand-in for the Laserfiche SDK and server: importing and exporting pages and electronic files,
// and OCR with the tesseract program. Pages are kept as PNG files; page exports are one
// multi-page TIFF written with BitMiracle.LibTiff.NET (libgdiplus cannot write multi-page TIFF).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using BitMiracle.LibTiff.Classic;
using Laserfiche.RepositoryAccess;
using static Laserfiche.RepositoryAccess.LaserficheRepositoryException;

namespace Laserfiche.DocumentServices
{
    #region Import and export

    /// <summary>Imports pages and electronic files (saved at once).</summary>
    public sealed class DocumentImporter
    {
        /// <summary>The document to import into.</summary>
        public DocumentInfo Document { get; set; }

        /// <summary>Where imported pages go (1-based); -1 (the default): after the last page.</summary>
        public int PagePosition { get; set; } = -1;

        /// <summary>Whether imported pages replace those from PagePosition on instead of being inserted.</summary>
        public bool OverwritePages { get; set; }

        /// <summary>Stores a copy of a file as the electronic file, replacing any.</summary>
        public void ImportEdoc(string mime_type, string file_path)
        {
            var extension = Path.GetExtension(file_path);
            Import(file_path, new List<string> { extension.ToLowerInvariant() }, (files, d, e) =>
            {
                var old_file = e.EdocFile;
                e.EdocFile = files[0];
                e.MimeType = string.IsNullOrEmpty(mime_type) ? "application/octet-stream" : mime_type;
                e.Extension = extension.TrimStart('.');
                return new List<string> { old_file };
            });
        }

        /// <summary>Imports the pages of a (multi-page) TIFF, PNG, JPEG, BMP or GIF file.</summary>
        public void ImportImages(string file_path)
        {
            int position = PagePosition, overwrite_count = OverwritePages ? int.MaxValue : 0;
            if (position < 1 && position != -1) throw Fail($"Page position {position} is not valid.");
            Import(file_path, null, (files, d, e) =>
            {
                var index = position == -1 ? e.Pages.Count : Math.Min(position, e.Pages.Count + 1) - 1;
                var old_pages = e.Pages.Skip(index).Take(Math.Min(files.Count, overwrite_count)).ToList();
                e.Pages.RemoveRange(index, old_pages.Count);
                e.Pages.InsertRange(index, files.Select(f => new PageData { File = f }));
                return old_pages.Select(p => p.File).ToList();
            });
        }

        // Copies the file (extensions given) or its pages (null) into files/, records them, deletes replaced files.
        private void Import(string file_path, List<string> extensions, Func<List<string>, RepositoryData, EntryData, List<string>> record)
        {
            var document = Document ?? throw Fail("The importer has no document.");
            if (!File.Exists(file_path)) throw Fail($"File '{file_path}' not found.");
            var store = document.session.Store;
            var new_files = new List<string>();
            try
            {
                if (extensions != null)
                {
                    new_files.Add(store.NewFileName(document.Id, extensions[0]));
                    File.Copy(file_path, store.FilePath(new_files[0]));
                }
                else
                {
                    using (var image = ImageFiles.Load(file_path))
                    {
                        var dimension = new FrameDimension(image.FrameDimensionsList[0]);
                        for (var frame = 0; frame < image.GetFrameCount(dimension); frame++)
                        {
                            image.SelectActiveFrame(dimension, frame);
                            new_files.Add(store.NewFileName(document.Id, ".png"));
                            using (var page = new Bitmap(image)) page.Save(store.FilePath(new_files.Last()), ImageFormat.Png);
                        }
                    }
                }
                store.DeleteFiles(document.Edit((d, e) => record(new_files, d, e)));
            }
            catch
            {
                store.DeleteFiles(new_files);
                throw;
            }
        }
    }

    /// <summary>Exports a document's electronic file or pages.</summary>
    public sealed class DocumentExporter
    {
        /// <summary>Writes the electronic file to file_path.</summary>
        public void ExportElecDoc(DocumentInfo document, string file_path)
        {
            File.Copy(document.Read((d, e) => e.EdocFile != "" ? document.session.Store.FilePath(e.EdocFile)
                : throw Fail($"Document '{d.PathOf(e)}' has no electronic file.")), file_path, true);
        }

        /// <summary>Writes the chosen pages to file_path as one multi-page TIFF (RGB, LZW).</summary>
        public void ExportPages(DocumentInfo document, PageSet pages, string file_path)
        {
            var files = document.Read((d, e) => pages.Select(d, e).Select(p => document.session.Store.FilePath(p.File)).ToList());
            using (var tiff = Tiff.Open(file_path, "w") ?? throw Fail($"Could not write '{file_path}'."))
            {
                for (var page = 0; page < files.Count; page++)
                {
                    using (var bitmap = ImageFiles.Load(files[page])) WritePage(tiff, bitmap, page, files.Count);
                }
            }
        }

        private static void WritePage(Tiff tiff, Bitmap bitmap, int page, int page_count)
        {
            int width = bitmap.Width, height = bitmap.Height;
            tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
            tiff.SetField(TiffTag.PAGENUMBER, page, page_count);
            tiff.SetField(TiffTag.IMAGEWIDTH, width);
            tiff.SetField(TiffTag.IMAGELENGTH, height);
            tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
            tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
            tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
            tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            tiff.SetField(TiffTag.COMPRESSION, Compression.LZW);
            tiff.SetField(TiffTag.ROWSPERSTRIP, tiff.DefaultStripSize(0));
            var bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                byte[] bgra = new byte[width * 4], rgb = new byte[width * 3];
                for (var y = 0; y < height; y++)
                {
                    Marshal.Copy(bits.Scan0 + y * bits.Stride, bgra, 0, bgra.Length);
                    for (var x = 0; x < width * 3; x++) rgb[x] = bgra[x / 3 * 4 + 2 - x % 3];
                    if (!tiff.WriteScanline(rgb, y)) throw Fail("Could not write the TIFF file.");
                }
            }
            finally
            {
                bitmap.UnlockBits(bits);
            }
            tiff.WriteDirectory();
        }
    }

    internal static class ImageFiles
    {
        public static Bitmap Load(string file_path)
        {
            try
            {
                // libgdiplus accepts any stream here and fails only on first use, so touch the image.
                var bitmap = new Bitmap(new MemoryStream(File.ReadAllBytes(file_path)));
                return bitmap.Width > 0 && bitmap.FrameDimensionsList.Length > 0 ? bitmap : throw new ArgumentException("The image is empty.");
            }
            catch (Exception e) when (e is ArgumentException || e is OutOfMemoryException || e is ExternalException)
            {
                throw Fail($"File '{Path.GetFileName(file_path)}' is not an image that can be read as pages.", e);
            }
        }
    }

    #endregion

    #region OCR

    /// <summary>How OCR trades accuracy for speed.</summary>
    public enum OcrOptimizationMode { Accuracy, Balanced, Speed }

    /// <summary>OCR with the tesseract program (Debian package tesseract-ocr).</summary>
    public sealed class OcrEngine : IDisposable
    {
        private bool disposed;

        /// <summary>A new engine.</summary>
        public OcrEngine() { }

        /// <summary>True: read text columns in turn (tesseract --psm 3); false: lines straight across (--psm 4).</summary>
        public bool Decolumnize { get; set; }

        /// <summary>Speed: -c tessedit_do_invert=0 (skip the inverted-text pass); the others have no tesseract match.</summary>
        public OcrOptimizationMode OptimizationMode { get; set; } = OcrOptimizationMode.Balanced;

        /// <summary>True when the tesseract program is on the PATH.</summary>
        public static bool IsOcrEngineAvailable() => FindTesseract() != null;

        /// <summary>Stores the chosen pages' text (HasText) and saves.</summary>
        public void Run(DocumentInfo document, PageSet pages)
        {
            if (disposed) throw new ObjectDisposedException(nameof(OcrEngine));
            var program = FindTesseract() ?? throw Fail("OCR is not available: the tesseract program is not installed.");
            var files = document.Read((d, e) => pages.Select(d, e).Select(p => p.File).ToList());
            var texts = files.Distinct().ToDictionary(f => f, f => Recognize(program, document.session.Store.FilePath(f)));
            document.Edit((d, e) =>
            {
                foreach (var page in e.Pages.Where(p => texts.ContainsKey(p.File)))
                {
                    page.Text = texts[page.File];
                    page.HasText = true;
                }
                return 0;
            });
        }

        /// <summary>Ends the engine (Run then throws).</summary>
        public void Dispose() { disposed = true; }

        private string Recognize(string program, string image_path)
        {
            var arguments = $"\"{image_path}\" stdout --psm {(Decolumnize ? 3 : 4)}" + (OptimizationMode == OcrOptimizationMode.Speed ? " -c tessedit_do_invert=0" : "");
            var start_info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8 };
            using (var process = Process.Start(start_info))
            {
                var error_task = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0) throw Fail($"OCR failed (tesseract exit code {process.ExitCode}): {error_task.Result.Trim()}");
                return new string(output.Where(c => c == '\n' || !char.IsControl(c)).ToArray()).Trim();
            }
        }

        private static string FindTesseract()
        {
            return (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator).Where(d => d != "")
                .Select(d => Path.Combine(d, "tesseract")).FirstOrDefault(File.Exists);
        }
    }

    #endregion
}
