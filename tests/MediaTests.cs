/*
 * Reading images and PDFs: Media.Read as Import calls it, through the stand-in in stubs/ that
 * hands on to tesseract and poppler. data/ holds a PNG of two lines, a two-page PDF and a PDF of
 * 21 blank pages.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Shishi.Tests
{
    public class MediaTests
    {
        static string Data(string name) { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name); }
        static string[] Lines(string text) { return text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries); }

        [Fact]
        public async Task ReadGivesTheLinesOfAnImage()
        {
            string text = await Media.Read(Data("note.png"));
            Assert.Equal(new[] { "12月18日下午3:30在A301开组会", "记得带上实验报告" }, Lines(text));
        }

        [Fact]
        public async Task ReadGivesEveryPageOfAPdf()
        {
            Assert.Equal(new[] { "12月18日下午3:30在A301开组会", "记得带上实验报告", "12月19日上午9点交实验报告" }, Lines(await Media.Read(Data("two.pdf"))));
        }

        [Fact]
        public async Task ReadRefusesLongPdfsAndFilesThatAreNoImage()
        {
            var e = await Assert.ThrowsAsync<InvalidDataException>(() => Media.Read(Data("pages21.pdf")));
            Assert.Equal("一次最多识别 20 页 PDF。", e.Message);
            string fake = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllText(fake, "明天下午3点开会");
            try { await Assert.ThrowsAnyAsync<Exception>(() => Media.Read(fake)); } finally { File.Delete(fake); }
        }
    }
}
