/*
 * Import and export of calendars: CalendarFile.Write as Export calls it, CalendarFile.Read as
 * Import calls it on an .ics file, and the files that Read refuses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Shishi.Tests
{
    public class CalendarFileTests
    {
        [Fact]
        public void WriteThenReadKeepsEntries()
        {
            var items = new List<Item> {
                new Item { Title = "组会；讨论, 方案\\初稿", Day = "2026-12-17", Start = "09:30", End = "11:00", Place = "A301", Notes = "第一行\n第二行", Reminder = 15 },
                new Item { Title = "出差", Day = "2026-12-20", Until = "2026-12-22", AllDay = true },
                new Item { Title = "提交作业", Day = "2026-12-18", Start = "20:00", Deadline = true, Done = true },
                new Item { Title = "值班", Day = "2026-12-17", Start = "22:00", End = "01:00", Until = "2026-12-18" },
                new Item { Title = new string('长', 30) },
            };
            string text = CalendarFile.Write(items);
            Assert.Contains("BEGIN:VTODO", text); Assert.Contains("TRIGGER:-PT15M", text);
            Assert.All(text.Split(new[] { "\r\n" }, StringSplitOptions.None), l => Assert.True(System.Text.Encoding.UTF8.GetByteCount(l) <= 75));
            var back = CalendarFile.Read(text);
            Assert.Equal(items.Select(x => x.Key()), back.Select(x => x.Key()));
            Assert.Equal("第一行\n第二行", back[0].Notes);
            Assert.True(back[2].Deadline); Assert.True(back[2].Done);
            Assert.Equal("日历导入 · 出差", back[1].Source);
        }

        [Fact]
        public void ReadTakesAnotherAppsCalendar()
        {
            string ics = "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\nUID:1\r\nDTSTART:20261217T013000Z\r\nDTEND:20261217T023000Z\r\nSUMMARY:项目评审会议，请全体成员准时参加并准备好各自的\r\n 进度汇报材料\r\nBEGIN:VALARM\r\nDESCRIPTION:别的\r\nEND:VALARM\r\nEND:VEVENT\r\n"
                       + "BEGIN:VEVENT\r\nDTSTART;VALUE=DATE:20261224\r\nDTEND;VALUE=DATE:20261225\r\nSTATUS:CANCELLED\r\nEND:VEVENT\r\n"
                       + "BEGIN:VEVENT\r\nDTSTART;VALUE=DATE:20261224\r\nDTEND;VALUE=DATE:20261226\r\nRRULE:FREQ=YEARLY\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";
            var list = CalendarFile.Read(ics);
            Assert.Equal(2, list.Count);
            DateTime start = new DateTime(2026, 12, 17, 1, 30, 0, DateTimeKind.Utc).ToLocalTime();
            Assert.Equal("项目评审会议，请全体成员准时参加并准备好各自的进度汇报材料", list[0].Title);
            Assert.Equal(Item.DateText(start) + " " + start.ToString("HH:mm") + " " + start.AddHours(1).ToString("HH:mm"), list[0].Day + " " + list[0].Start + " " + list[0].End);
            Assert.Equal("", list[0].Notes);
            Assert.Equal(new[] { "未命名事项", "2026-12-24", "2026-12-25" }, new[] { list[1].Title, list[1].Day, list[1].Until });
            Assert.True(list[1].AllDay); Assert.StartsWith("包含重复规则", list[1].Caution);
        }

        [Fact]
        public void ReadRefusesBrokenOrOversizedCalendars()
        {
            Assert.Throws<InvalidDataException>(() => CalendarFile.Read("BEGIN:VCALENDAR\nBEGIN:VEVENT\nDTSTART;TZID=Asia/Shanghai:20261217T090000\nEND:VEVENT\nEND:VCALENDAR"));
            Assert.Throws<InvalidDataException>(() => CalendarFile.Read("BEGIN:VCALENDAR\nBEGIN:VEVENT\nSUMMARY:a\nEND:VEVENT\n"));
            Assert.Throws<InvalidDataException>(() => CalendarFile.Read("BEGIN:VCALENDAR\nBEGIN:VEVENT\nSUMMARY:a\nEND:VCALENDAR"));
            Assert.Throws<InvalidDataException>(() => CalendarFile.Read("BEGIN:VCALENDAR\nBEGIN:VEVENT\nDTSTART:2026-12-17\nEND:VEVENT\nEND:VCALENDAR"));
            string many = string.Concat(Enumerable.Repeat("BEGIN:VTODO\nSUMMARY:a\nEND:VTODO\n", 500));
            Assert.Equal(500, CalendarFile.Read("BEGIN:VCALENDAR\n" + many + "END:VCALENDAR").Count);
            Assert.Throws<InvalidDataException>(() => CalendarFile.Read("BEGIN:VCALENDAR\n" + many + "BEGIN:VTODO\nEND:VTODO\nEND:VCALENDAR"));
        }
    }
}
