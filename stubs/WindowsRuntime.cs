/*
 * Stand-in for Windows OCR and PDF rendering, used when the program is not built on Windows. It
 * holds only the Windows Runtime members that Media.cs calls and does their work with Debian's
 * tools: tesseract recognizes text (chi_sim for zh-Hans-CN, eng for English), pdfinfo gives a
 * PDF's page count and page sizes, and pdftoppm renders a page to PNG. Each tool reads a temporary
 * copy of the data, which is removed afterwards. Async members return Task, so Media's awaits work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows
{
    internal static class Tool
    {
        /// <summary>
        /// Writes input to a temporary file whose quoted path fills {0} in args, runs the tool and
        /// returns what it printed; a non-zero exit throws with its error text. For example
        /// Run("pdfinfo", "{0}", bytes) prints "Pages: 2" among other lines for a two-page PDF.
        /// </summary>
        internal static byte[] Run(string exe, string args, byte[] input)
        {
            string path = Path.GetTempFileName();
            try {
                File.WriteAllBytes(path, input);
                var info = new ProcessStartInfo(exe, string.Format(args, "\"" + path + "\"")) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true };
                using (Process p = Process.Start(info)) {
                    Task<string> error = p.StandardError.ReadToEndAsync(); var output = new MemoryStream();
                    p.StandardOutput.BaseStream.CopyTo(output); p.WaitForExit();
                    if (p.ExitCode != 0) throw new InvalidDataException(exe + ": " + error.Result.Trim());
                    return output.ToArray();
                }
            } finally { File.Delete(path); }
        }
    }
}

namespace Windows.Foundation
{
    public struct Size { public double Width { get; set; } public double Height { get; set; } }
}

namespace Windows.Globalization
{
    public sealed class Language
    {
        public Language(string languageTag) { LanguageTag = languageTag; }
        public string LanguageTag { get; }
        /// <summary>
        /// .NET knows no script part in a culture name, so "zh-Hans-CN" is named as zh-CN: 中文 (中国).
        /// </summary>
        public string DisplayName { get { try { return CultureInfo.GetCultureInfo(Regex.Replace(LanguageTag, "-Han[st]", "")).NativeName; } catch (CultureNotFoundException) { return LanguageTag; } } }
    }
}

namespace Windows.Storage.Streams
{
    public interface IRandomAccessStream : IDisposable { }
    /// <summary>
    /// Stands for every IRandomAccessStream here: a new one is kept in memory, and
    /// AsRandomAccessStream wraps the stream it is given. Disposing it disposes that stream.
    /// </summary>
    public sealed class InMemoryRandomAccessStream : IRandomAccessStream
    {
        internal readonly Stream Data;
        public InMemoryRandomAccessStream() : this(new MemoryStream()) { }
        internal InMemoryRandomAccessStream(Stream data) { Data = data; }
        public void Seek(ulong position) { Data.Position = (long)position; }
        public void Dispose() { Data.Dispose(); }
        /// <summary>
        /// The bytes from the current position to the end, as a decoder reads them.
        /// </summary>
        internal static byte[] Rest(IRandomAccessStream stream) { var copy = new MemoryStream(); ((InMemoryRandomAccessStream)stream).Data.CopyTo(copy); return copy.ToArray(); }
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        public static IRandomAccessStream AsRandomAccessStream(this Stream stream) { return new InMemoryRandomAccessStream(stream); }
    }
}

namespace Windows.Graphics.Imaging
{
    public enum BitmapPixelFormat { Bgra8 = 87 }
    public enum BitmapAlphaMode { Premultiplied = 0 }
    /// <summary>
    /// Keeps the encoded image, which tesseract reads as it is.
    /// </summary>
    public sealed class SoftwareBitmap : IDisposable
    {
        internal byte[] Encoded;
        public void Dispose() { }
    }
    public sealed class BitmapDecoder
    {
        byte[] data;
        public uint PixelWidth { get; private set; }
        public uint PixelHeight { get; private set; }
        /// <summary>
        /// Reads the size from the image's header; data that is not an image throws.
        /// </summary>
        public static Task<BitmapDecoder> CreateAsync(IRandomAccessStream stream)
        {
            byte[] data = InMemoryRandomAccessStream.Rest(stream);
            return Task.Run(() => { using (var image = System.Drawing.Image.FromStream(new MemoryStream(data), false, false)) return new BitmapDecoder { data = data, PixelWidth = (uint)image.Width, PixelHeight = (uint)image.Height }; });
        }
        public Task<SoftwareBitmap> GetSoftwareBitmapAsync(BitmapPixelFormat format, BitmapAlphaMode alpha) { return Task.FromResult(new SoftwareBitmap { Encoded = data }); }
    }
}

namespace Windows.Media.Ocr
{
    using Windows.Globalization;
    using Windows.Graphics.Imaging;
    public sealed class OcrLine { public string Text { get; internal set; } }
    public sealed class OcrResult { public IReadOnlyList<OcrLine> Lines { get; internal set; } }
    public sealed class OcrEngine
    {
        /// <summary>
        /// tesseract's language names and the tags they stand for; "osd" and other names are left out.
        /// </summary>
        static readonly Dictionary<string, string> Tags = new Dictionary<string, string> { { "chi_sim", "zh-Hans-CN" }, { "eng", "en-US" } };
        /// <summary>
        /// The languages that `tesseract --list-langs` prints, or none when tesseract is missing.
        /// </summary>
        static readonly Lazy<List<string>> Installed = new Lazy<List<string>>(() => {
            try { return Encoding.UTF8.GetString(Tool.Run("tesseract", "--list-langs", new byte[0])).Split('\n').Select(l => l.Trim()).Where(Tags.ContainsKey).ToList(); }
            catch (Win32Exception) { return new List<string>(); }
        });
        readonly string code;
        OcrEngine(string code) { this.code = code; }
        public static uint MaxImageDimension { get { return 10000; } }
        public static IReadOnlyList<Language> AvailableRecognizerLanguages { get { return Installed.Value.Select(c => new Language(Tags[c])).ToList(); } }
        /// <summary>
        /// zh-Hans-CN, zh-CN and zh-SG take chi_sim, any en tag takes eng; null when that language
        /// isn't installed.
        /// </summary>
        public static OcrEngine TryCreateFromLanguage(Language language)
        {
            string tag = language.LanguageTag, code = Regex.IsMatch(tag, "^zh(-Hans|-CN|-SG|$)", RegexOptions.IgnoreCase) ? "chi_sim" : Regex.IsMatch(tag, "^en(-|$)", RegexOptions.IgnoreCase) ? "eng" : "";
            return Installed.Value.Contains(code) ? new OcrEngine(code) : null;
        }
        public static OcrEngine TryCreateFromUserProfileLanguages() { return TryCreateFromLanguage(new Language(CultureInfo.CurrentUICulture.Name)); }
        /// <summary>
        /// Each line that tesseract prints with some text becomes an OcrLine; blank lines between
        /// blocks are dropped. --psm 4 reads the picture as one column of lines, as a message or a
        /// notice is laid out: the full page analysis took the short second line of a two-line
        /// note for a picture and left it out.
        /// </summary>
        public Task<OcrResult> RecognizeAsync(SoftwareBitmap bitmap)
        {
            return Task.Run(() => new OcrResult { Lines = Encoding.UTF8.GetString(Tool.Run("tesseract", "{0} stdout --psm 4 -l " + code, bitmap.Encoded)).Split('\n').Where(l => l.Trim() != "").Select(l => new OcrLine { Text = l.Trim() }).ToList() });
        }
    }
}

namespace Windows.Data.Pdf
{
    using Windows.Foundation;
    public sealed class PdfPageRenderOptions { public uint DestinationWidth { get; set; } public uint DestinationHeight { get; set; } }
    public sealed class PdfDocument
    {
        byte[] data;
        public uint PageCount { get; private set; }
        /// <summary>
        /// pdfinfo counts the pages; data that is not a PDF makes it fail, and that throws.
        /// </summary>
        public static Task<PdfDocument> LoadFromStreamAsync(IRandomAccessStream stream)
        {
            byte[] data = InMemoryRandomAccessStream.Rest(stream);
            return Task.Run(() => new PdfDocument { data = data, PageCount = uint.Parse(Regex.Match(Encoding.UTF8.GetString(Tool.Run("pdfinfo", "{0}", data)), @"^Pages:\s*(\d+)", RegexOptions.Multiline).Groups[1].Value) });
        }
        /// <summary>
        /// Pages count from 0 here and from 1 in poppler; the size is in points, such as
        /// 612 × 792 for a Letter page, as pdfinfo prints "Page    1 size: 612 x 792 pts".
        /// </summary>
        public PdfPage GetPage(uint index)
        {
            uint n = index + 1; Match m = Regex.Match(Encoding.UTF8.GetString(Tool.Run("pdfinfo", "-f " + n + " -l " + n + " {0}", data)), @"size:\s*([\d.]+) x ([\d.]+)");
            return new PdfPage(data, n, new Size { Width = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), Height = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) });
        }
    }
    public sealed class PdfPage : IDisposable
    {
        readonly byte[] data; readonly uint number;
        internal PdfPage(byte[] data, uint number, Size size) { this.data = data; this.number = number; Size = size; }
        public Size Size { get; }
        /// <summary>
        /// pdftoppm renders the page as a PNG of exactly DestinationWidth × DestinationHeight pixels
        /// and writes it to output from its current position.
        /// </summary>
        public Task RenderToStreamAsync(IRandomAccessStream output, PdfPageRenderOptions options)
        {
            return Task.Run(() => { byte[] png = Tool.Run("pdftoppm", "-png -f " + number + " -l " + number + " -scale-to-x " + options.DestinationWidth + " -scale-to-y " + options.DestinationHeight + " {0}", data); ((InMemoryRandomAccessStream)output).Data.Write(png, 0, png.Length); });
        }
        public void Dispose() { }
    }
}
