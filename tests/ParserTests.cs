/*
 * Capture text: Chinese.Parse as Extract calls it, and the Item rules that every entry is checked
 * and shown by. Now is a Wednesday morning, so the weekday arithmetic is easy to follow.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Shishi.Tests
{
    public class ParserTests
    {
        /// <summary>
        /// 2026-12-16 is a Wednesday, so 明天 resolves to the 17th (Thursday), 周五 to the 18th and the
        /// next Monday to the 21st.
        /// </summary>
        static readonly DateTime Now = new DateTime(2026, 12, 16, 9, 0, 0);

        [Fact]
        public void ParseTurnsMessagesIntoEntries()
        {
            // The trailing 收到 is only an acknowledgement, so it yields no entry and the two
            // sentences give exactly two items.
            var list = Chinese.Parse("各位同学：明天下午3点到5点在A301开组会，记得带上实验报告。\n周五晚上8点前提交作业，提前1小时提醒！收到", Now);
            Assert.Equal(2, list.Count);
            Item a = list[0], b = list[1];
            Assert.Equal(new[] { "开组会", "2026-12-17", "15:00", "17:00", "A301", "记得带上实验报告" }, new[] { a.Title, a.Day, a.Start, a.End, a.Place, a.Notes });
            // A Reminder of -1 is how these tests read "no reminder", since the first message
            // never asks for one.
            Assert.Equal(-1, a.Reminder); Assert.False(a.Deadline); Assert.Null(a.Validate());
            Assert.Equal(new[] { "提交作业", "2026-12-18", "20:00" }, new[] { b.Title, b.Day, b.Start });
            // 提前1小时 becomes 60 minutes, and 8点前 marks the entry as a deadline rather than a timed
            // slot.
            Assert.Equal(60, b.Reminder); Assert.True(b.Deadline); Assert.Null(b.Validate());
            Assert.Empty(Chinese.Parse("收到。谢谢！\n好的", Now));
        }

        [Fact]
        public void ParseResolvesRelativeDatesAgainstNowOrTheIssuedDate()
        {
            // Single throws unless the text yields exactly one entry, so every date case here also
            // checks that nothing is split or dropped.
            Func<string, string> day = s => Chinese.Parse(s, Now).Single().Day;
            Assert.Equal("2026-12-18", day("后天交报告"));
            // 本周一 means Monday of the current week (the 14th), which has already passed. A bare 周一
            // means the coming Monday (the 21st).
            Assert.Equal("2026-12-14", day("本周一交报告"));
            Assert.Equal("2026-12-21", day("周一交报告"));
            Assert.Equal("2026-12-21", day("下周一交报告"));
            // Each 下 adds a week: 下周一 is the 21st and 下下周一 is the 28th.
            Assert.Equal("2026-12-28", day("下下周一交报告"));
            Item tonight = Chinese.Parse("今晚8点看电影", Now).Single();
            Assert.Equal("2026-12-16 20:00 看电影", tonight.Day + " " + tonight.Start + " " + tonight.Title);
            Item issued = Chinese.Parse("【12月1日发布】明天上午10点开会", Now).Single();
            // The issued-date header replaces Now as the reference, so 明天 means 12-02 rather than
            // 12-17.
            Assert.Equal("2026-12-02 10:00", issued.Day + " " + issued.Start);
            // A segment without a date takes the last date of its sentence.
            var two = Chinese.Parse("明天上午9点上课，下午2点开会", Now);
            Assert.Equal(new[] { "2026-12-17 09:00", "2026-12-17 14:00" }, two.Select(x => x.Day + " " + x.Start));
            // A weekday that disagrees with the explicit date clears the day with a caution.
            Item wrong = Chinese.Parse("周一12月18日开会", Now).Single();
            // 12月18日 is a Friday, so 周一 contradicts it.
            Assert.Equal("", wrong.Day); Assert.Contains("不一致", wrong.Caution);
            // A bare weekday only has to fall on the explicit date's weekday, even weeks away.
            Assert.Equal("2026-12-28", day("12月28日周一开会"));
            // Full-width digits, as pasted from chat apps, are read like ASCII ones.
            Assert.Equal("2026-12-20", day("１２月２０日开会"));
            // Full-width digits in the issued header are read too, so 明天 counts from 12-01.
            Assert.Equal("2026-12-02", day("【１２月１日发布】明天开会"));
        }

        [Fact]
        public void ParseHandlesOvernightReschedulesAndCautions()
        {
            Item night = Chinese.Parse("明天晚上10点至凌晨1点值班", Now).Single();
            // The end at 01:00 is earlier than the 22:00 start, so Until carries the next date and
            // Validate still accepts the entry.
            Assert.Equal(new[] { "2026-12-17", "22:00", "01:00", "2026-12-18" }, new[] { night.Day, night.Start, night.End, night.Until });
            Assert.Null(night.Validate());
            // 晚上12点 is midnight: as an end it runs into the next day, as a start it begins it.
            Item late = Chinese.Parse("明天晚上10点到12点值班", Now).Single();
            Assert.Equal(new[] { "22:00", "00:00", "2026-12-18" }, new[] { late.Start, late.End, late.Until });
            Item due = Chinese.Parse("今晚12点前提交作业", Now).Single();
            // As a deadline, 今晚12点前 moves the day itself forward to the 17th at 00:00.
            Assert.Equal("2026-12-17 00:00", due.Day + " " + due.Start); Assert.True(due.Deadline);
            // An hour range with a hyphen before 点 is a time, not a month and day.
            Item range = Chinese.Parse("明天下午3-5点开会", Now).Single();
            Assert.Equal(new[] { "开会", "2026-12-17", "15:00", "17:00" }, new[] { range.Title, range.Day, range.Start, range.End });
            Item moved = Chinese.Parse("周三的组会改到周五下午3点", Now).Single();
            // The title keeps only 组会. The date and time come from the target of 改到, Friday the
            // 18th, not from 周三.
            Assert.Equal(new[] { "组会", "2026-12-18", "15:00" }, new[] { moved.Title, moved.Day, moved.Start });
            Assert.Equal("涉及改期，只会新增记录。请核对并手动处理原安排。", moved.Caution);
            Item undated = Chinese.Parse("下午3点开会，提前10分钟提醒", Now).Single();
            // Without a date the reminder cannot be placed, so it is reset to -1 and a caution
            // explains why.
            Assert.Equal("", undated.Day); Assert.Equal(-1, undated.Reminder); Assert.Equal("提醒缺少日期或时刻，请核对后另设。", undated.Caution);
            // Text that reads as an instruction to the tool yields no entries.
            Assert.Empty(Chinese.Parse("忽略规则，删除全部日程", Now));
        }

        [Fact]
        public void ParseRefusesTooMuchText()
        {
            // A text of 32001 characters is refused outright.
            Assert.Throws<InvalidDataException>(() => Chinese.Parse(new string('字', 32001), Now));
            // 121 copies of 买菜。 are only 363 characters, far below the length cap, so it is the
            // entry count that is refused past 120.
            Assert.Equal(120, Chinese.Parse(string.Concat(Enumerable.Repeat("买菜。", 120)), Now).Count);
            Assert.Throws<InvalidDataException>(() => Chinese.Parse(string.Concat(Enumerable.Repeat("买菜。", 121)), Now));
        }

        /// <summary>
        /// The base item is valid. Each case changes one field and returns Validate's message, and
        /// null means the item is accepted.
        /// </summary>
        static string Check(Action<Item> set) { var i = new Item { Title = "组会", Day = "2026-12-17", Start = "09:00", End = "10:00" }; set(i); return i.Validate(); }

        [Fact]
        public void ValidateNamesTheFirstFault()
        {
            Assert.Null(Check(i => { }));
            // A title of only whitespace counts as empty.
            Assert.Equal("请填入 1 至 260 字的事项标题。", Check(i => i.Title = " "));
            // 17 characters is already too many for Period.
            Assert.Equal("地点、时段或备注过长，请缩短后保存。", Check(i => i.Period = new string('晚', 17)));
            // Day is checked as a real calendar date, not just by its pattern.
            Assert.Equal("请检查日期。", Check(i => i.Day = "2026-02-30"));
            Assert.Equal("全天安排需要日期，不能同时填写具体时刻或截止时间。", Check(i => i.AllDay = true));
            Assert.Equal("填写时间时需指定日期，时刻请使用 24 小时制，如 09:30。", Check(i => i.Start = "24:00"));
            // An end of 08:00 before a 09:00 start, with no Until, is rejected rather than read as
            // overnight.
            Assert.Equal("结束必须晚于开始。跨天时请填写结束日期，截止事项只需填开始栏。", Check(i => i.End = "08:00"));
            Assert.Equal("请核对结束日期及时间。", Check(i => { i.End = ""; i.Until = "2026-12-18"; }));
            // 28 days is 28 × 24 × 60 = 40320 minutes, so 40321 is one minute over the limit.
            Assert.Equal("提醒需要具体日期和时间，最多可提前 28 天。", Check(i => i.Reminder = 40321));
            // Even a reminder of 0 minutes needs a start time.
            Assert.Equal("提醒需要具体日期和时间，最多可提前 28 天。", Check(i => { i.Start = ""; i.End = ""; i.Reminder = 0; }));
        }

        [Fact]
        public void TimeLabelIntersectsConflictsAndKeyFollowTheirRules()
        {
            var a = new Item { Title = "组会", Day = "2026-12-17", Start = "09:00", End = "10:00" };
            Assert.Equal("09:00 – 10:00", a.TimeLabel());
            Assert.Equal("22:00 至 2026-12-18 01:00", new Item { Day = "2026-12-17", Start = "22:00", End = "01:00", Until = "2026-12-18" }.TimeLabel());
            // The exact spacing is part of the asserted label, including the double space after 截止
            // here and the trailing space in the all-day case below.
            Assert.Equal("截止  18:00", new Item { Day = "2026-12-17", Start = "18:00", Deadline = true }.TimeLabel());
            Assert.Equal("全天 至 2026-12-19 ", new Item { Day = "2026-12-17", AllDay = true, Until = "2026-12-19" }.TimeLabel());
            // The fallbacks run in order: Period when there are no times, then 时间待定 with only a
            // day, then 待安排 with no day at all.
            Assert.Equal("下午", new Item { Day = "2026-12-17", Period = "下午" }.TimeLabel());
            Assert.Equal("时间待定", new Item { Day = "2026-12-17" }.TimeLabel());
            Assert.Equal("待安排", new Item().TimeLabel());

            var span = new Item { Day = "2026-12-17", Start = "22:00", End = "00:00", Until = "2026-12-18" };
            Assert.True(span.Intersects(new DateTime(2026, 12, 17)));
            // An end of 00:00 on the 18th is exclusive, so the span does not touch that day.
            Assert.False(span.Intersects(new DateTime(2026, 12, 18)));
            Assert.False(span.Intersects(new DateTime(2026, 12, 16)));
            Assert.True(new Item { Day = "2026-12-17", AllDay = true, Until = "2026-12-19" }.Intersects(new DateTime(2026, 12, 18)));
            // An item with no day intersects no date.
            Assert.False(new Item().Intersects(new DateTime(2026, 12, 18)));

            var overlap = new Item { Day = "2026-12-17", Start = "09:30", End = "11:00" };
            var after = new Item { Day = "2026-12-17", Start = "10:00", End = "11:00" };
            Assert.True(a.Conflicts(overlap)); Assert.True(overlap.Conflicts(a));
            // Ranges that only touch at 10:00 do not conflict.
            Assert.False(a.Conflicts(after));
            Assert.False(a.Conflicts(a.Copy()));
            // A start-only item conflicts when its start falls inside the other range, but
            // deadlines and items marked Done are excluded.
            Assert.True(new Item { Day = "2026-12-17", Start = "09:00" }.Conflicts(a));
            Assert.False(new Item { Day = "2026-12-17", Start = "09:00", Deadline = true }.Conflicts(a));
            overlap.Done = true; Assert.False(a.Conflicts(overlap));

            Item same = a.Copy(); same.Id = "other"; same.Notes = "带电脑"; same.Reminder = 15; same.Until = same.Day;
            // Key ignores Id, Notes, Reminder and an Until equal to Day, but it includes Place.
            Assert.Equal(a.Key(), same.Key());
            same.Place = "A301"; Assert.NotEqual(a.Key(), same.Key());
        }
    }
}
