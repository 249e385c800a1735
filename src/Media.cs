/*
 * Turns an image or a PDF of up to 20 pages into text with Windows OCR. Read picks an engine and
 * opens the file read-only. For a PDF it renders each page into a memory stream. Each image or
 * page goes through Scan, which checks the pixel size, recognizes the text and cleans each line
 * with Normalize. Page texts are joined, with a length cap on the total.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Windows.Data.Pdf;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using Windows.Storage.Streams;

namespace Shishi
{
    // Windows OCR 与 PDF 页面解析。文件只通过 FileStream 临时读取。
    internal static class Media
    {
        private static string Normalize(string s)
        {
            // Removes spaces OCR puts between CJK characters, digits and colons.
            s = Regex.Replace(s, @"(?<=[\u4e00-\u9fff\d：:]) +(?=[\u4e00-\u9fff\d：:，。])", "");
            s = Regex.Replace(s, @"(?<=[，、。]) +", "");
            // A full-width dot between a digit and two final digits becomes a colon, so "9．30"
            // reads as 9:30.
            s = Regex.Replace(s, @"(?<=\d)．(?=\d{2}(?:\s|$))", ":");
            // A 一 between two digits and a following time becomes a hyphen, so "30 一 10:00" turns
            // into "30-10:00".
            s = Regex.Replace(s, @"(?<=\d{2})\s*一\s*(?=\d{1,2}[:：])", "-");
            return s;
        }
        public static string Languages() { return string.Join("、", OcrEngine.AvailableRecognizerLanguages.Select(l => l.DisplayName)); }
        private static async Task<string> Scan(IRandomAccessStream input, OcrEngine engine)
        {
            BitmapDecoder d = await BitmapDecoder.CreateAsync(input);
            // Size is checked from the decoder's header before the bitmap is created; the product
            // is computed in long to avoid overflow.
            if (d.PixelHeight > OcrEngine.MaxImageDimension || d.PixelWidth > OcrEngine.MaxImageDimension || (long)d.PixelWidth * d.PixelHeight > 18000000L) throw new InvalidDataException("图片像素过大，请先裁剪需要的区域。");
            using (SoftwareBitmap bmp = await d.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied)) {
                OcrResult r = await engine.RecognizeAsync(bmp);
                return string.Join(Environment.NewLine, r.Lines.Select(line => Normalize(line.Text)));
            }
        }
        public static async Task<string> Read(string path)
        {
            // Simplified Chinese is preferred, with the user's profile languages as a fallback.
            OcrEngine engine = OcrEngine.TryCreateFromLanguage(new Windows.Globalization.Language("zh-Hans-CN")) ?? OcrEngine.TryCreateFromUserProfileLanguages();
            if (engine == null) throw new InvalidDataException("当前设备没有可用的 Windows OCR 语言包，请改用粘贴文字。");
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (IRandomAccessStream input = fs.AsRandomAccessStream()) {
                // Any file without a .pdf extension is treated as an image.
                if (!path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)) return await Scan(input, engine);
                PdfDocument pdf = await PdfDocument.LoadFromStreamAsync(input);
                if (pdf.PageCount > 20) throw new InvalidDataException("一次最多识别 20 页 PDF。");
                StringBuilder all = new StringBuilder();
                for (uint i = 0; i < pdf.PageCount; i++)
                using (PdfPage page = pdf.GetPage(i))
                using (InMemoryRandomAccessStream output = new InMemoryRandomAccessStream()) {
                    // The longest side targets 2400 pixels, with a scale of at most 2.4: a 612×792
                    // page gets 2.4 and renders at 1469×1900, while a 2000×3000 page gets 0.8 and
                    // renders at 1600×2400.
                    Windows.Foundation.Size size = page.Size; double scale = Math.Min(2.4, 2400d / Math.Max(size.Width, size.Height));
                    PdfPageRenderOptions opts = new PdfPageRenderOptions { DestinationHeight = (uint)Math.Max(1, scale * size.Height), DestinationWidth = (uint)Math.Max(1, scale * size.Width) };
                    // The stream is rewound so the decoder reads the rendered image from its
                    // start.
                    await page.RenderToStreamAsync(output, opts); output.Seek(0);
                    all.AppendLine(await Scan(output, engine));
                    // The cap is checked after each page, so reading stops once the total passes
                    // 32000 characters.
                    if (all.Length > 32000) throw new InvalidDataException("识别文本过长，请减少页数。");
                }
                return all.ToString();
            }
        }
    }
}
