/*
 * Converts schedule items to and from iCalendar text using floating local times. Write turns each
 * item into a VEVENT, or a VTODO for deadlines and untimed items, and folds long lines. Read
 * unfolds the text and walks it line by line, filling one current item between BEGIN and END
 * markers. Esc/Unesc and ParseTime are the shared helpers for text values and dates. Write's
 * exclusive all-day end date is undone by Read's minus-one-day step, so exported items round-trip.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Shishi
{
    // iCalendar。不假设屏幕日期表示的是地区时间，而是写入/读取浮动时间。
    // 因此其他独立日历应用按各自所在地区显示的墙钟时间相同。
    internal static class CalendarFile
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Backslash is escaped first so the backslashes added for ';' and ',' are not doubled;
        /// e.g. "a;b" becomes "a\;b".
        /// </summary>
        private static string Esc(string v) { return v.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r", "").Replace("\n", "\\n"); }
        /// <summary>
        /// Both \n and \N become a newline, and any other escaped character loses its backslash.
        /// </summary>
        private static string Unesc(string v) { return Regex.Replace(v, @"\\([\\nN,;])", m => m.Groups[1].Value.ToLowerInvariant() == "n" ? "\n" : m.Groups[1].Value); }
        public static string Write(IEnumerable<Item> input)
        {
            StringBuilder b = new StringBuilder();
            // Folds by UTF-8 bytes per text element, so a multi-byte character is never split: 30
            // three-byte characters fold after the 24th (72+3 > 74), and the continuation's
            // leading space counts as 1.
            Action<string> add = text => {
                int count = 0;
                TextElementEnumerator elements = StringInfo.GetTextElementEnumerator(text);
                while (elements.MoveNext()) {
                    string ch = elements.GetTextElement();
                    int size = Encoding.UTF8.GetByteCount(ch);
                    if (count + size > 74) { b.Append("\r\n "); count = 1; }
                    b.Append(ch); count += size;
                }
                b.Append("\r\n");
            };
            add("BEGIN:VCALENDAR"); add("VERSION:2.0"); add("PRODID:-//Ixnenia//Shishi Windows 1.0//ZH"); add("CALSCALE:GREGORIAN");
            foreach (Item it in input) {
                // A deadline, or a timed item with no start time, is exported as a to-do rather
                // than an event.
                bool todo = it.Deadline || (!it.AllDay && it.Start == "");
                string comp = todo ? "VTODO" : "VEVENT";
                add("BEGIN:" + comp); add("UID:" + it.Id + "@shishi.local"); add("DTSTAMP:" + DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", Inv));
                add("SUMMARY:" + Esc(it.Title));
                if (it.Place != "") add("LOCATION:" + Esc(it.Place));
                if (it.Notes != "" || it.Period != "") add("DESCRIPTION:" + Esc((it.Period + " " + it.Notes).Trim()));
                // An all-day DTEND is exclusive, so an item running through the 3rd is written
                // with an end of the 4th.
                if (it.AllDay) { add("DTSTART;VALUE=DATE:" + it.Day.Replace("-", "")); add("DTEND;VALUE=DATE:" + Item.ParseDay(it.Until == "" ? it.Day : it.Until).Value.AddDays(1).ToString("yyyyMMdd", Inv)); }
                else if (it.Start != "") { add((it.Deadline ? "DUE" : "DTSTART") + ":" + it.Begin().Value.ToString("yyyyMMdd'T'HHmmss", Inv)); if (it.End != "") add("DTEND:" + it.Finish().Value.ToString("yyyyMMdd'T'HHmmss", Inv)); }
                else if (it.Day != "") add((it.Deadline ? "DUE" : "DTSTART") + ";VALUE=DATE:" + it.Day.Replace("-", ""));
                // Only to-dos carry a completion status.
                if (todo && it.Done) add("STATUS:COMPLETED");
                // A negative Reminder means no alarm; 15 gives TRIGGER:-PT15M, fired 15 minutes
                // before start.
                if (it.Reminder >= 0 && !it.Done && !todo) { add("BEGIN:VALARM"); add("ACTION:DISPLAY"); add("TRIGGER:-PT" + it.Reminder + "M"); add("DESCRIPTION:" + Esc(it.Title)); add("END:VALARM"); }
                add("END:" + comp);
            }
            add("END:VCALENDAR");
            return b.ToString();
        }
        /// <summary>
        /// Only date, minute and second forms are accepted; a trailing Z is treated as UTC and
        /// converted to the local clock, other values stay floating.
        /// </summary>
        private static DateTime ParseTime(string field, string raw)
        {
            if (field.Contains("TZID=")) throw new InvalidDataException("暂不处理带独立时区规则的日历。请导出 UTC 或本地浮动时间文件。");
            string core = raw.TrimEnd('Z'); DateTime dt;
            if (!DateTime.TryParseExact(core, new[] { "yyyyMMdd", "yyyyMMdd'T'HHmm", "yyyyMMdd'T'HHmmss" }, Inv, DateTimeStyles.None, out dt))
                throw new InvalidDataException("日历中有无法识别的日期。");
            return raw.EndsWith("Z") ? DateTime.SpecifyKind(dt, DateTimeKind.Utc).ToLocalTime() : dt;
        }
        public static List<Item> Read(string data)
        {
            List<Item> list = new List<Item>(); Item cur = null; bool todo = false; bool alarm = false;
            // Both calendar markers must be present before any parsing starts.
            if (!data.Contains("BEGIN:VCALENDAR") || !data.Contains("END:VCALENDAR")) throw new InvalidDataException("日历格式不完整。");
            // A line break followed by a space or tab is a folded continuation; stray CRs are
            // removed afterwards.
            string unfolded = Regex.Replace(data, @"\r?\n[ \t]", "").Replace("\r", "");
            foreach (string line in unfolded.Split('\n')) {
                // Lines with no colon, or a colon at the start, carry no property and are skipped.
                int p = line.IndexOf(':'); if (p < 1) continue;
                // The parameters in head are kept for the TZID check, and key is the bare property
                // name; val keeps its case, so STATUS values must match exactly.
                string head = line.Substring(0, p).ToUpperInvariant(); string key = head.Split(';')[0]; string val = line.Substring(p + 1);
                if (line == "BEGIN:VEVENT" || line == "BEGIN:VTODO") { cur = new Item(); todo = line.EndsWith("VTODO"); continue; }
                if (cur == null) continue;
                if (line == "BEGIN:VALARM") { alarm = true; continue; }
                if (line == "END:VALARM") { alarm = false; continue; }
                // Alarm properties are ignored so an alarm's DESCRIPTION cannot overwrite the
                // item's notes.
                if (alarm) continue;
                if (key == "SUMMARY") cur.Title = Unesc(val);
                if (key == "LOCATION") cur.Place = Unesc(val);
                if (key == "DESCRIPTION") cur.Notes = Unesc(val);
                if (key == "RRULE" || key == "EXDATE" || key == "RDATE" || key == "DURATION" || key == "RECURRENCE-ID") cur.Caution = "包含重复规则或时长，仅取当前条目。请补充时间并检查。";
                // A cancelled entry is dropped by clearing cur, so its remaining lines, END
                // included, are skipped until the next BEGIN.
                if (key == "STATUS") { cur.Done = val == "COMPLETED"; if (val == "CANCELLED") cur = null; continue; }
                if (key == "DTSTART" || key == "DUE") {
                    // An 8-character value is date-only; only events become all-day, while
                    // date-only to-dos stay untimed.
                    DateTime dt = ParseTime(head, val); cur.Day = Item.DateText(dt); cur.Deadline = key == "DUE"; cur.AllDay = !todo && val.Length == 8; cur.Start = val.Length == 8 ? "" : dt.ToString("HH:mm", Inv);
                }
                if (key == "DTEND") {
                    // A date-only end is exclusive, so one day is subtracted to recover the last
                    // day.
                    DateTime dt = ParseTime(head, val); cur.Until = Item.DateText(val.Length == 8 ? dt.AddDays(-1) : dt); cur.End = val.Length == 8 ? "" : dt.ToString("HH:mm", Inv);
                }
                if (line == "END:VEVENT" || line == "END:VTODO") {
                    // An end day equal to the start day is cleared, making the item single-day;
                    // the limit is exceeded when the 501st item is added.
                    if (cur.Until == cur.Day) cur.Until = ""; if (cur.Title == "") cur.Title = "未命名事项"; cur.Source = "日历导入 · " + cur.Title; list.Add(cur); if (list.Count > 500) throw new InvalidDataException("请分批导入，每次最多 500 条。"); cur = null;
                }
            }
            // A component that is never closed makes the whole import fail.
            if (cur != null) throw new InvalidDataException("日历条目不完整。");
            return list;
        }
    }
}
