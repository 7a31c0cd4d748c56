// Stand-in for the connector host's SDK: the host's document tools (merging multi-page TIFF files).
using System.Collections.Generic;
using System.IO;
using BitMiracle.LibTiff.Classic;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk
{
    /// <summary>
    /// Merges multi-page TIFF files. libgdiplus under Mono cannot write multi-page TIFF, so LibTiff.NET does.
    /// </summary>
    public class DocumentTools : IDocumentToolsBase
    {
        private class Page
        {
            public int Width;
            public int Height;
            public int[] Raster;
            public float Resolution;
        }

        public bool MergeDocuments(string source_path, string target_path, MergeActions merge_action)
        {
            var source = ReadPages(source_path);
            var target = ReadPages(target_path);
            if (source == null || target == null)
                return false;

            var pages = new List<Page>();
            pages.AddRange(merge_action == MergeActions.InsertPages ? source : target);
            pages.AddRange(merge_action == MergeActions.InsertPages ? target : source);
            WritePages(pages, target_path);
            return true;
        }

        /// <summary>
        /// Every page of a TIFF file as RGBA, or null when the file cannot be read as TIFF.
        /// </summary>
        private static List<Page> ReadPages(string path)
        {
            if (!File.Exists(path))
                return null;
            using (Tiff tiff = Tiff.Open(path, "r"))
            {
                if (tiff == null)
                    return null;
                var pages = new List<Page>();
                short count = tiff.NumberOfDirectories();
                for (short i = 0; i < count; i++)
                {
                    tiff.SetDirectory(i);
                    var page = new Page
                    {
                        Width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt(),
                        Height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt(),
                        Resolution = tiff.GetField(TiffTag.XRESOLUTION)?[0].ToFloat() ?? 200
                    };
                    page.Raster = new int[page.Width * page.Height];
                    if (!tiff.ReadRGBAImageOriented(page.Width, page.Height, page.Raster, Orientation.TOPLEFT))
                        return null;
                    pages.Add(page);
                }
                return pages;
            }
        }

        private static void WritePages(List<Page> pages, string path)
        {
            using (Tiff tiff = Tiff.Open(path, "w"))
            {
                for (int p = 0; p < pages.Count; p++)
                {
                    var page = pages[p];
                    tiff.SetField(TiffTag.IMAGEWIDTH, page.Width);
                    tiff.SetField(TiffTag.IMAGELENGTH, page.Height);
                    tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                    tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                    tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                    tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    tiff.SetField(TiffTag.COMPRESSION, Compression.LZW);
                    tiff.SetField(TiffTag.ROWSPERSTRIP, page.Height);
                    tiff.SetField(TiffTag.XRESOLUTION, page.Resolution);
                    tiff.SetField(TiffTag.YRESOLUTION, page.Resolution);
                    tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                    tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                    tiff.SetField(TiffTag.PAGENUMBER, p, pages.Count);

                    var row = new byte[page.Width * 3];
                    for (int y = 0; y < page.Height; y++)
                    {
                        for (int x = 0; x < page.Width; x++)
                        {
                            int pixel = page.Raster[y * page.Width + x];
                            row[x * 3] = (byte)Tiff.GetR(pixel);
                            row[x * 3 + 1] = (byte)Tiff.GetG(pixel);
                            row[x * 3 + 2] = (byte)Tiff.GetB(pixel);
                        }
                        tiff.WriteScanline(row, y);
                    }
                    tiff.WriteDirectory();
                }
            }
        }
    }
}
