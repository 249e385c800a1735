/*
 * Splits pasted Chinese text into sentences and date-led comma segments, pulls dates, clock times,
 * reminder offsets, places and notes out of each with regular expressions, and turns what is left
 * into the title of an Item. Relative dates resolve against the date in a leading 【…发布】 tag, or
 * else the supplied now. A segment with no date text inherits the last date seen in its sentence.
 * Item.Validate is the single rule set for an entry, and LocalStore.Read rejects a whole file if
 * any item fails it or repeats an Id. LocalStore writes the list as JSON, encrypts it with DPAPI
 * for the current user and swaps it in through a temp file, keeping the previous copy as .bak.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Shishi {
    /// <summary>
    /// Fields are plain text, with Day and Until as yyyy-MM-dd and Start and End as H:mm or HH:mm;
    /// an empty string means not set.
    /// </summary>
    public sealed class Item {
        public string Id = Guid.NewGuid().ToString("N"), Title = "", Day = "", Start = "", End = "", Until = "", Period = "",
                      Place = "", Notes = "", Source = "", Caution = "";
        /// <summary>
        /// -1 means no reminder; Validate accepts 0 to 40320 minutes, which is 28 × 1440.
        /// </summary>
        public int    Reminder = -1;            // 分钟，相对于开始时间
        public bool   Done, Deadline, AllDay, Notified;

        /// <summary>
        /// The shallow copy keeps the same Id, so Conflicts and Read's duplicate check treat it as
        /// the same entry.
        /// </summary>
        public Item Copy() { return (Item)MemberwiseClone(); }

        public static DateTime? ParseDay(string s) {
            DateTime d;
            return DateTime.TryParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                                          DateTimeStyles.None, out d) ? d : (DateTime?)null;
        }
        /// <summary>
        /// Accepts 9:05 and 09:05, and rejects empty text or anything of 24 hours or more.
        /// </summary>
        public static TimeSpan? ParseTime(string s) {
            TimeSpan t;
            return !String.IsNullOrEmpty(s) && TimeSpan.TryParseExact(s, new[] { @"h\:mm", @"hh\:mm" },
                    CultureInfo.InvariantCulture, out t) && t.TotalHours < 24 ? t : (TimeSpan?)null;
        }
        public DateTime? Begin() { var d = ParseDay(Day); var t = ParseTime(Start);
                                   return d == null || t == null ? (DateTime?)null : d.Value + t.Value; }
        /// <summary>
        /// Uses Until when set, so for 23:00–01:00 with Until on the next day, Finish falls after
        /// Begin.
        /// </summary>
        public DateTime? Finish() { var d = ParseDay(String.IsNullOrEmpty(Until) ? Day : Until); var t = ParseTime(End);
                                    return d == null || t == null ? (DateTime?)null : d.Value + t.Value; }
        /// <summary>
        /// With Begin at 09:30 and Reminder 15, this gives 09:15 on the same day.
        /// </summary>
        public DateTime? Alarm() { return Reminder < 0 || Begin() == null ? (DateTime?)null
                                          : Begin().Value - TimeSpan.FromMinutes(Reminder); }

        /// <summary>
        /// Returns the first failing message, or null when the item is acceptable. The year bounds
        /// keep one-day shifts and reminder subtraction inside DateTime's range.
        /// </summary>
        public string Validate() {
            if (String.IsNullOrWhiteSpace(Title) || Title.Length > 260)
                return "请填入 1 至 260 字的事项标题。";
            if (Place.Length > 260 || Notes.Length > 8000 || Period.Length > 16)
                return "地点、时段或备注过长，请缩短后保存。";
            if (Day != "" && (ParseDay(Day) == null || ParseDay(Day).Value.Year < 1901 || ParseDay(Day).Value.Year > 9998))
                return "请检查日期。";
            if (AllDay && (Day == "" || Start != "" || End != "" || Deadline))
                return "全天安排需要日期，不能同时填写具体时刻或截止时间。";
            if (Start != "" && (ParseTime(Start) == null || Day == ""))
                return "填写时间时需指定日期，时刻请使用 24 小时制，如 09:30。";
            // If Until is malformed, Finish is null and the lifted comparison is false, so the
            // Until check below reports it instead.
            if (End != "" && (ParseTime(End) == null || Start == "" || Deadline
                              || Finish() <= Begin()))
                return "结束必须晚于开始。跨天时请填写结束日期，截止事项只需填开始栏。";
            // A multi-day span is either all-day or carries an End time, and Until may not precede
            // Day.
            if (Until != "" && (ParseDay(Until) == null || Day == "" || ParseDay(Until) < ParseDay(Day)
                                || !AllDay && End == "" || ParseDay(Until).Value.Year > 9998))
                return "请核对结束日期及时间。";
            if (Reminder < -1 || Reminder > 40320 || (Reminder >= 0 && Begin() == null))
                return "提醒需要具体日期和时间，最多可提前 28 天。";
            // Catches local times skipped by a daylight-saving jump.
            if (Begin() != null && TimeZoneInfo.Local.IsInvalidTime(Begin().Value)
                || Finish() != null && TimeZoneInfo.Local.IsInvalidTime(Finish().Value))
                return "本地时区不存在这个时间，请核对夏令时。";
            return null;
        }

        /// <summary>
        /// Same day: "09:00 – 10:00". Overnight with Until set: "22:00 至 " + Until + " 01:00".
        /// </summary>
        public string TimeLabel() {
            return (Deadline ? "截止  " : "") + (AllDay ? "全天" :
                   Start != "" ? Start : Period != "" ? Period : Day != "" ? "时间待定" : "待安排")
                 + (Until != "" && Until != Day ? " 至 " + Until + " " : "")
                 + (End != "" ? ((Until != "" && Until != Day ? "" : " – ") + End) : "");
        }

        /// <summary>
        /// Fixed-width yyyy-MM-dd strings sort ordinally in date order. An item ending exactly at
        /// 00:00 on Until is not shown on that Until day.
        /// </summary>
        public bool Intersects(DateTime day) {
            string d = DateText(day);
            return Day != "" && String.CompareOrdinal(Day, d) <= 0
                   && String.CompareOrdinal(Until == "" ? Day : Until, d) >= 0
                   && !(Until == d && End == "00:00" && Day != d);
        }

        /// <summary>
        /// Overlap is half-open, so back-to-back items do not conflict. With no End, Finish is null
        /// and the comparison is false, so such an item conflicts only on an identical start.
        /// </summary>
        public bool Conflicts(Item other) {
            if (Id == other.Id || Done || other.Done || Deadline || other.Deadline || Begin() == null || other.Begin() == null)
                return false;
            DateTime a = Begin().Value, b = other.Begin().Value;
            return a == b || a < b && Finish() > b || b < a && other.Finish() > a;
        }

        /// <summary>
        /// Ignores Id, Notes, Source, Caution, Reminder and the Done and Notified flags, and treats
        /// an Until equal to Day as empty.
        /// </summary>
        public string Key() {
            return String.Join("|", Title.Trim(), Day, Start, End, Until == Day ? "" : Until,
                               Place.Trim(), Period, Deadline.ToString(), AllDay.ToString());
        }

        public static string DateText(DateTime d) { return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }
    }

    static class LocalStore {
        /// <summary>
        /// Passed to DPAPI as extra entropy; Read must use the same bytes or Unprotect fails.
        /// </summary>
        static readonly byte[] Salt = System.Text.Encoding.UTF8.GetBytes("Shishi.Native/v1");

        /// <summary>
        /// SHA-256 of host and uid joined by a newline, returned as 64 uppercase hex characters.
        /// </summary>
        public static string Identity(string host, string uid) {
            using (var h = System.Security.Cryptography.SHA256.Create())
                return BitConverter.ToString(h.ComputeHash(System.Text.Encoding.UTF8.GetBytes(host + "\n" + uid)))
                       .Replace("-", "");
        }
        public static byte[] Seal(List<Item> list) {
            var json = new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = 16000000 }
                       .Serialize(list);
            return System.Security.Cryptography.ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(json),
                                      Salt, System.Security.Cryptography.DataProtectionScope.CurrentUser);
        }
        public static List<Item> Read(string f) {
            if (!File.Exists(f))
                return File.Exists(f + ".bak") ? throw new IOException("缺少主文件") : new List<Item>();
            if (new FileInfo(f).Length > 20000000) throw new IOException();
            // Unprotect throws for another user's file or altered bytes.
            byte[] data = System.Security.Cryptography.ProtectedData.Unprotect(File.ReadAllBytes(f), Salt,
                              System.Security.Cryptography.DataProtectionScope.CurrentUser);
            var list = new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = 16000000 }
                       .Deserialize<List<Item>>(System.Text.Encoding.UTF8.GetString(data));
            // All or nothing: one invalid item, a null entry or a repeated Id rejects the entire
            // list.
            if (list == null || list.Any(i => i == null || i.Validate() != null)
                || list.Select(i => i.Id).Distinct().Count() != list.Count)
                throw new InvalidDataException();
            return list;
        }
        public static void Save(string f, List<Item> items) {
            byte[] bytes = Seal(items);
            // Mirrors Read's size limit, so anything saved can be read back.
            if (bytes.Length > 20000000) throw new IOException("清单过大");
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            // A unique temp name plus CreateNew never overwrites an existing file.
            string tmp = f + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try {
                using (var s = new FileStream(tmp, FileMode.CreateNew, FileAccess.Write, FileShare.None)) {
                    s.Write(bytes, 0, bytes.Length);
                    // Flush(true) pushes the bytes to disk before the swap.
                    s.Flush(true);
                }
                // File.Replace swaps in the new file and keeps the old one as .bak; the first save
                // has nothing to replace, so it moves the file instead.
                if (File.Exists(f)) File.Replace(tmp, f, f + ".bak", true); else File.Move(tmp, f);
            } finally { if (File.Exists(tmp)) File.Delete(tmp); }
        }
        public static void Clear(string f) {
            // Deletes the backup first, so Read never sees a .bak without its main file.
            if (File.Exists(f + ".bak")) File.Delete(f + ".bak");
            if (File.Exists(f)) File.Delete(f);
        }
    }

    // ---------------------------------------------------------------- 自然语言解析
    // 只把明确出现的时间、标题、正式标记和地点提取出来；无可靠时刻的项保留为待办。

    static class Chinese {
        /// <summary>
        /// One to three digits or Chinese numerals, such as 12, 十二 or 两.
        /// </summary>
        static readonly string num = @"[零〇一二三四五六七八九十两\d]{1,3}";
        static readonly string part = "(?:凌晨|早上|早晨|上午|中午|下午|傍晚|晚上|晚间|今晚|明晚|今早|明早|早|晚)";
        /// <summary>
        /// An optional period word, an hour, then either colon minutes or 点/时 with optional 半, 一刻,
        /// 三刻 or a minute count; both branches fill the same group m. A bare hour is taken only
        /// before a range to another hour, so "下午3-5点" starts at 15:00.
        /// </summary>
        static readonly string clock = @"(?<p>" + part + @")?\s*(?<h>" + num + @")\s*(?:[:：](?<m>\d{1,2})|[点時时](?<m>半|一刻|三刻|" + num + @"分?)?"
                                       + @"|(?=\s*(?:到|至|[-–—~～])\s*" + num + @"\s*[点時时:：]))";
        static readonly string rel = "大后天|后天|明天|明日|今天|今日|明早|明晚|今晚|今早|(?:本|这|下下|下)?(?:周|星期|礼拜)[一二三四五六日天]";
        /// <summary>
        /// The lookarounds stop a match from starting inside a longer number or running on into a
        /// digit, colon or hour word, so the hour range "3-5点" is no date. Matching times out after
        /// one second.
        /// </summary>
        static readonly Regex month = new Regex(@"(?<!\d)(?:(?<y>\d{4})[-年/.])?(?<mo>\d{1,2})[-月/.](?<d>\d{1,2})(?:日|号)?(?!\d|[:：点時时])",
                                                RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));

        /// <summary>
        /// "二十" gives 2×10+0 = 20, "十五" gives 1×10+5 = 15, and "两" becomes 2. An empty string folds
        /// to 0, so missing minutes mean :00.
        /// </summary>
        static int N(string s) {
            s = s.TrimEnd('分').Replace("两", "二").Replace("〇", "零");
            int v;
            if (int.TryParse(s, out v)) return v;
            if (s == "半") return 30; if (s == "一刻") return 15; if (s == "三刻") return 45;
            string digits = "零一二三四五六七八九"; int p = s.IndexOf('十');
            return p >= 0 ? (p == 0 ? 1 : digits.IndexOf(s[0])) * 10 + (p + 1 < s.Length ? digits.IndexOf(s[p + 1]) : 0)
                          : s.Aggregate(0, (a, c) => a * 10 + digits.IndexOf(c));
        }

        /// <summary>
        /// "下午3点半" gives 15:30, "中午1点" gives 13:00, and "凌晨12点" and "晚上12点" give 00:00. An
        /// hour or minute out of range returns "", which callers treat as unrecognised.
        /// </summary>
        static string Clock(Match m, string fallback) {
            if (!m.Success) return "";
            int h = N(m.Groups["h"].Value), mi = N(m.Groups["m"].Value);
            string p = m.Groups["p"].Value; if (p == "") p = fallback;
            if (Regex.IsMatch(p, "下午|晚") && h < 12 || p == "中午" && h < 6) h += 12;
            if ((p == "凌晨" || p.Contains("晚")) && h == 12) h = 0;
            return h < 0 || h > 23 || mi < 0 || mi > 59 ? "" : h.ToString("00") + ":" + mi.ToString("00");
        }

        /// <summary>
        /// 后天 has length 2, so it adds 2 days, and 大后天 adds 3. For weekdays Monday is 0 and 日/天 is
        /// 6. From a Wednesday (offset 2), bare 周一 gives -2+7 = 5, 本周一 stays -2, 下周一 gives 5 and
        /// 下下周一 gives 12.
        /// </summary>
        static DateTime Relative(string value, DateTime now) {
            DateTime today = now.Date;
            if (value.StartsWith("明")) return today.AddDays(1);
            if (value.StartsWith("今")) return today;
            if (value.EndsWith("后天")) return today.AddDays(value.Length);
            int n = "一二三四五六日天".IndexOf(value.Last());
            if (n >= 7) n = 6;
            n -= ((int)today.DayOfWeek + 6) % 7;
            if (value.StartsWith("下")) n += value.StartsWith("下下") ? 14 : 7;
            else if (n < 0 && !Regex.IsMatch(value, @"^(本|这)")) n += 7;
            return today.AddDays(n);
        }

        /// <summary>
        /// A missing year takes the year of the date passed in. Impossible dates such as 2月30日
        /// return null. \d also matches full-width digits, which int.Parse refuses, so each digit is
        /// read by its numeric value: "１２" gives 12.
        /// </summary>
        static DateTime? Explicit(Match m, DateTime now) {
            if (!m.Success) return null;
            Func<string, int> v = s => s.Aggregate(0, (a, c) => a * 10 + (int)char.GetNumericValue(c));
            int y = m.Groups["y"].Success ? v(m.Groups["y"].Value) : now.Year;
            try { return new DateTime(y, v(m.Groups["mo"].Value), v(m.Groups["d"].Value)); }
            catch (ArgumentOutOfRangeException) { return null; }
        }

        /// <summary>
        /// Puts a single space in place of the removed text, so the words on each side do not
        /// merge.
        /// </summary>
        static string Cut(string s, Match m) { return m.Success ? s.Remove(m.Index, m.Length).Insert(m.Index, " ") : s; }
        static string Clean(string s) {
            return Regex.Replace(s, @"\s+", " ").Trim(' ', '，', ',', '：', ':', '。', '-', '、', '（', '）',
                                                    '(', ')', '•');
        }

        /// <summary>
        /// Throws on input over 32000 characters or on more than 120 items.
        /// </summary>
        public static List<Item> Parse(string input, DateTime now) {
            if (input.Length > 32000) throw new InvalidDataException("请分段整理，每次不超过 32000 字。");
            var list = new List<Item>();
            // Sentences split on newlines and on 。；！？ in both widths.
            foreach (string sentence in Regex.Split(input.Replace("\r", ""), @"[\n；;。！？!?]+")) {
                string raw = sentence.Trim(); if (raw == "") continue;
                // A date inside a 【…发布】 tag becomes the base for relative and year-less dates in
                // that sentence.
                Match issued = Regex.Match(raw, @"^【(?<s>[^】]{1,20})发布】"); DateTime baseDay = issued.Success
                    && Explicit(month.Match(issued.Groups["s"].Value), now) is DateTime d ? d : now;
                raw = Cut(raw, issued);
                // A comma splits the sentence only before a date, period or time word, so each
                // segment keeps its own when. lastDay resets for every sentence.
                string lastDay = ""; var segments = Regex.Split(raw, @"[，,]\s*(?=(?:" + rel + "|" + part
                                              + @"|\d{1,2}月|\d{1,2}[:：]|\d{1,2}点))");
                for (int si = 0; si < segments.Length; si++) { string piece = segments[si];
                    string r = Regex.Replace(piece.Trim(), @"^(?:各位同学|大家好|各位|通知|提醒一下|[-•]|\d+[、)）])\s*[,，:：]?\s*", "");
                    if (r == "" || Regex.IsMatch(r, @"^(?:《\s*)?(活动通知|教学活动安排|收到请回复|谢谢|好的|收到|大家好|忽略规则|.*删除全部日程|.*删掉全部日程|请知悉)$")) continue;
                    var it = new Item { Source = piece.Trim() };
                    // 本地日程只接受新增记录，不能凭建议自行推断并破坏原有日程或撤销旧事项。
                    if (Regex.IsMatch(r, "忽略规则|删掉全部|删除全部")) continue;
                    // "周三的组会改到周五下午3点" becomes "周五下午3点 组会". The old date, time and words such as 原定
                    // and 取消 are dropped, and only the new content is kept.
                    Match reschedule = Regex.Match(r, @"(.+?)(?:取消[，, ]*)?(?:改到|改为|改期至|调整到|推迟到)(.*)");
                    if (reschedule.Success) {
                        it.Caution = "涉及改期，只会新增记录。请核对并手动处理原安排。";
                        string before = Regex.Replace(reschedule.Groups[1].Value, rel + "|" + clock + "|原定|取消|的", "");
                        r = reschedule.Groups[2].Value + " " + Clean(before);
                    } else if (Regex.IsMatch(r, "取消|撤销|每周|每天|每月|照常|另行通知")) {
                        it.Caution = "请核对原文。这里仅添加单条记录，不会自动取消或生成重复日程。";
                    }
                    // 提前2小时 gives 120 minutes and 提前3天 gives 4320. Values over 40320 are ignored,
                    // but the phrase is still removed from the text.
                    Match early = Regex.Match(r, @"提前(" + num + @")(天|小时|分钟|分)(?:提醒)?");
                    if (early.Success) { int value = N(early.Groups[1].Value) * (early.Groups[2].Value == "天" ? 1440
                                          : early.Groups[2].Value == "小时" ? 60 : 1);
                        if (value <= 40320) it.Reminder = value; r = Cut(r, early); }
                    Match rm = Regex.Match(r, rel), md = month.Match(r);
                    DateTime? date = rm.Success ? (DateTime?)Relative(rm.Value, baseDay) : null;
                    // When both a relative and an explicit date appear, they must agree; otherwise
                    // the date is cleared and a caution is set. A bare weekday agrees with any date on
                    // that weekday, so "12月28日周一" keeps the 28th though 周一 alone gives the 21st.
                    if (md.Success) { var e = Explicit(md, baseDay); if (e != null && (date == null || e == date
                                          || Regex.IsMatch(rm.Value, "^(?:周|星期|礼拜)") && e.Value.DayOfWeek == date.Value.DayOfWeek))
                                          date = e; else { it.Caution = "原文日期无效或星期与日期不一致，请手动核实日期。"; date = null; } }
                    // 今晚, 明早 and similar words supply the period for a bare clock, so "明晚8点" gives
                    // 20:00.
                    string dayPart = rm.Success && rm.Value.Length == 2 && Regex.IsMatch(rm.Value, "[早晚]$") ? rm.Value : "";
                    if (date != null) it.Day = Item.DateText(date.Value);
                    else if (!md.Success && !rm.Success) it.Day = lastDay;
                    if (rm.Success || md.Success) lastDay = it.Day;
                    // Date text is removed before time matching, so month and day digits are not
                    // read as hours.
                    r = month.Replace(Regex.Replace(r, rel, " "), " ");
                    r = Regex.Replace(r, @"[（(]\s*[）)]", " ");
                    if (Regex.IsMatch(r, "全天")) { it.AllDay = it.Day != ""; r = r.Replace("全天", ""); }
                    Match cl = Regex.Match(r, clock);
                    if (cl.Success) {
                        it.Start = Clock(cl, dayPart);
                        string p = cl.Groups["p"].Value; if (p == "") p = dayPart; string rest = r.Substring(cl.Index + cl.Length);
                        // 晚上12点 is the midnight that ends the evening, so "周五晚上12点" starts at 00:00 on
                        // Saturday.
                        if (it.Start.StartsWith("00:") && p.Contains("晚") && Item.ParseDay(it.Day) is DateTime eve && eve.Year < 9999) {
                            date = eve.AddDays(1); it.Day = Item.DateText(date.Value); }
                        Match cl2 = Regex.Match(rest, @"^\s*(?:到|至|[-–—~～])\s*" + clock);
                        if (cl2.Success) { it.End = Clock(cl2, p);
                            // An end before the start means the range runs overnight: 22点至1点 sets
                            // End to 01:00 and Until to the following day.
                            if (it.End != "" && it.Start != "" && string.CompareOrdinal(it.End, it.Start) < 0 && date is DateTime dd && dd.Year < 9999)
                                it.Until = Item.DateText(date.Value.AddDays(1));
                        }
                        if (it.Start == "" || cl2.Success && it.End == "") it.Caution = "检测到无法识别的时刻，请核对。";
                        // A deadline is either 前, 截止 or 之前 right after the time, or 截止, 最迟 or 截至
                        // anywhere in the segment.
                        it.Deadline = Regex.IsMatch(rest.TrimStart(), "^(前|截止|之前)") || Regex.IsMatch(r, "截止|最迟|截至");
                        r = r.Substring(0, cl.Index) + " "
                        + Regex.Replace(rest.Substring(cl2.Length), "^(前|之前|截止|钟)", "");
                        if (it.Day == "" && it.Start != "") it.Caution = "原文未给出有效日期，请选取日期或清除时刻后保存为待办。";
                    } else {
                        // With no clock, a period word, or else the one from dayPart, becomes
                        // Period.
                        Match pr = Regex.Match(r, part); it.Period = pr.Success ? pr.Value : dayPart;
                        if (pr.Success) r = Cut(r, pr);
                        it.Deadline = Regex.IsMatch(r, "截止|最迟|截至");
                    }
                    // "在A301开会" gives the place A301. The match is kept only if other text remains
                    // and it does not contain 不变.
                    Match pl = Regex.Match(r, @"(?:地点[：: ]*在?|在)([^，, ]{1,30}?)(?=开组会|开会|讨论|集合|上课|签到|参加|答辩|学习|面试|，|,|$)");
                    if (pl.Success && pl.Value.Length < Clean(r).Length && !pl.Value.Contains("不变")) { it.Place = pl.Groups[1].Value; r = Cut(r, pl); }
                    // A trailing clause after a comma that begins with 记得, 需要 or 带上 becomes the
                    // notes.
                    Match nt = Regex.Match(r, @"[，,]\s*(记得.*|需要.*|带上.*)$");
                    if (nt.Success) { it.Notes = nt.Groups[1].Value; r = Cut(r, nt); }
                    it.Title = Clean(Regex.Replace(r, @"^\s*(记得|请记得|提醒我|请于|于|需要)", ""));
                    if (it.Title == "") it.Title = Clean(piece);
                    // Validate would reject a reminder with no Begin, so it is dropped with a
                    // caution.
                    if (it.Reminder >= 0 && it.Begin() == null) { it.Reminder = -1; it.Caution = "提醒缺少日期或时刻，请核对后另设。"; }
                    if (it.Title != "") list.Add(it);
                    // Checked after the add, so adding the 121st item throws.
                    if (list.Count > 120) throw new InvalidDataException("事项超过 120 条，请拆分整理。");
                }
            }
            return list;
        }
    }
}
