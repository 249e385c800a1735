/*
 * Builds the planner's main window and runs its whole working loop: a side rail switches among six
 * filtered lists, a capture card gathers text from typing, the clipboard, dictation or imported
 * files, and every new or edited entry goes through the Editor dialog before it is stored. All
 * writes go through Commit, which saves the full list with LocalStore and only then replaces Items
 * and redraws, so the screen always matches what was saved. A read failure at load sets locked,
 * and that flag blocks saving, capture, import and reminders. The locked, busy and speech fields
 * keep capture, dictation and import from overlapping. A 12-second DispatcherTimer, started by
 * Welcome once the first-run dialog is accepted, calls CheckTime to mark due reminders and show a
 * topmost popup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Speech.Recognition;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;

namespace Shishi
{
    /// <summary>
    /// Holds the in-memory list together with the view state (view index, focus date, page) that
    /// Refresh reads each time it rebuilds the list from scratch.
    /// </summary>
    sealed class Desk : Window
    {
        internal static readonly bool AccountsEnabled = false;

        /// <summary>
        /// Replaced as a whole list by Commit, never edited in place; callers build a changed copy
        /// and commit that copy.
        /// </summary>
        internal List<Item> Items = new List<Item>();
        readonly string folder;
        string file;
        /// <summary>
        /// locked means the data file could not be read; busy means an image or PDF import is
        /// awaiting recognition; closed stops late callbacks from touching the window after it has
        /// closed.
        /// </summary>
        bool locked, busy, closed;
        /// <summary>
        /// focus is the day that the daily and weekly views show; checkedAt is the end of the last
        /// reminder window that CheckTime scanned.
        /// </summary>
        DateTime focus = DateTime.Today, checkedAt = DateTime.Now;
        /// <summary>
        /// view indexes views and glyph and drives the filter in Refresh (0 all open, 1 focus day,
        /// 2 focus week, 3 unscheduled, 4 clashing, 5 done); page is the zero-based page of 40
        /// rows.
        /// </summary>
        int view, page;
        readonly string[] views = { "全部事项", "每日计划", "每周计划", "待安排", "时间冲突", "已完成" };
        readonly string[] glyph = { "\uE8A9", "\uE787", "\uE8EF", "\uE823", "\uE7BA", "\uE73E" };
        readonly List<Button> nav = new List<Button>();
        readonly StackPanel rows = new StackPanel(), dates = new StackPanel();
        readonly TextBlock heading = Widgets.Text("", 25, "#1D2824", true), count = Widgets.Text("", 14, "#58655F"),
            status = Widgets.Text("", 13, "#58655F"), accountInfo = Widgets.Text("本机访客", 13, "#58655F"),
            dateHeading = Widgets.Text("", 14, "#226552", true);
        readonly TextBox search = Widgets.Input("", 170, 260), draft = Widgets.Input("", 0, 32000, 68);
        Border capture;
        readonly DispatcherTimer clock = new DispatcherTimer { Interval = TimeSpan.FromSeconds(12) };
        readonly ScrollViewer scroll;
        readonly Button voice, attach, accountButton;
        System.Windows.Forms.NotifyIcon tray;
        SpeechRecognitionEngine speech;
        /// <summary>
        /// Caps a dictation session at 16 seconds by calling StopVoice if recognition has not
        /// finished by then.
        /// </summary>
        readonly DispatcherTimer stopSpeech = new DispatcherTimer { Interval = TimeSpan.FromSeconds(16) };

        /// <summary>
        /// data is the folder that holds the store file and the first-run marker. Layout is built
        /// first and LoadScope runs last, so the first Refresh finds every control in place.
        /// </summary>
        internal Desk(string data)
        {
            folder = data;
            Widgets.Setup(this, "拾时   ·   日程与待办", 1140, 810);
            MinWidth = Math.Min(880, Width);
            MinHeight = Math.Min(575, Height);
            Language = XmlLanguage.GetLanguage("zh-CN");
            DockPanel shell = new DockPanel();
            Content = shell;
            DockPanel side = Widgets.Docked(shell, new DockPanel { Background = Widgets.Col("#EAF1EC"), Width = 185 }, Dock.Left);
            StackPanel head = Widgets.Docked(side, Widgets.Row(), Dock.Top);
            head.Margin = new Thickness(21, 26, 0, 29);
            // Without an associated icon the window keeps its default icon, and the header shows
            // only the text.
            try
            {
                using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location))
                {
                    BitmapSource source = Imaging.CreateBitmapSourceFromHIcon(
                        icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(40, 40));
                    Icon = source;
                    Widgets.Add(head, new Image { Source = source, Width = 40, Height = 40 });
                }
            }
            catch { }
            Widgets.Add(head, Widgets.Text("  拾时", 25, "#226552", true));
            StackPanel bottom = Widgets.Docked(side, new StackPanel { Margin = new Thickness(13, 0, 13, 14) }, Dock.Bottom);
            accountInfo.Margin = new Thickness(12, 5, 0, 5);
            Widgets.Add(bottom, accountInfo);
            accountButton = RailButton(bottom, "账号与登录", "\uE77B", OpenAccount);
            if (!AccountsEnabled) accountButton.Visibility = Visibility.Collapsed;
            RailButton(bottom, "关于与隐私", "\uE72E", Privacy);
            StackPanel links = new StackPanel { Margin = new Thickness(13, 0, 13, 0) };
            Widgets.Add(side, Widgets.Scroll(links));
            // j copies the loop index so each rail button's delegate selects its own view, not the
            // final value of i; picking a view also resets focus to today.
            for (int i = 0; i < views.Length; i++) { int j = i; nav.Add(RailButton(links, views[i], glyph[i], delegate { focus = DateTime.Today; SetView(j); })); }
            Widgets.Add(links, new Border { Margin = new Thickness(12, 13, 12, 13), Background = Widgets.Col("#D0DED5"), Height = 1 });
            RailButton(links, "导入文件", "\uE8B5", Import);
            RailButton(links, "导出日历", "\uEDE1", Export);
            RailButton(links, "收至托盘", "\uE921", HideToTray);
            DockPanel work = Widgets.Add(shell, new DockPanel { Margin = new Thickness(26, 22, 22, 17) });
            DockPanel header = Widgets.Docked(work, new DockPanel { Margin = new Thickness(0, 0, 0, 17) }, Dock.Top);
            StackPanel actions = Widgets.Docked(header, Widgets.Row(), Dock.Right);
            actions.VerticalAlignment = VerticalAlignment.Center;
            Widgets.Add(actions, Widgets.Text("搜索  ", 14, "#58655F"));
            Widgets.Add(actions, search);
            search.ToolTip = "在当前清单搜索标题、地点和备注";
            // A new search always starts again on the first page.
            search.TextChanged += delegate { page = 0; Refresh(); };
            // In the daily view a new entry starts on the focused day; in every other view it
            // starts undated.
            Widgets.Add(actions, Widgets.Btn("＋  新建事项", delegate { Review(new List<Item> { new Item { Day = view == 1 ? Item.DateText(focus) : "" } }); }, PaintStyle.Accent)).Margin = new Thickness(12, 0, 0, 0);
            StackPanel top = Widgets.Add(header, new StackPanel());
            Widgets.Add(top, dateHeading); Widgets.Add(top, heading);
            StackPanel panel = new StackPanel();
            capture = Widgets.Docked(work, Widgets.Card(panel, 14, "#FFFFFF", 15), Dock.Top);
            DockPanel caption = Widgets.Add(panel, new DockPanel { Margin = new Thickness(0, 0, 0, 9) });
            Widgets.Docked(caption, Widgets.Text("本机规则识别    ·    Ctrl + Enter", 12, "#58655F"), Dock.Right);
            Widgets.Add(caption, Widgets.Text("从消息、通知或笔记中整理事项", 15, "#1D2824", true));
            Widgets.Add(panel, draft); draft.ToolTip = "粘贴或输入多条文字，用换行、句号或分号分隔。整理后逐条确认。";
            // Ctrl+Enter runs Extract and is marked handled, so the TextBox does not also insert a
            // line break.
            draft.PreviewKeyDown += delegate (object s, KeyEventArgs e) { if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Control) { e.Handled = true; Extract(); } };
            DockPanel captionActions = Widgets.Add(panel, new DockPanel { Margin = new Thickness(0, 10, 0, 0) });
            Button extract = Widgets.Docked(captionActions, Widgets.Btn("整理并核对", Extract, PaintStyle.Accent), Dock.Right);
            extract.Margin = new Thickness(0);
            StackPanel controls = Widgets.Add(captionActions, Widgets.Row());
            Widgets.Add(controls, Widgets.Btn("粘贴", Paste));
            voice = Widgets.Add(controls, Widgets.Btn("语音输入", Voice)); attach = Widgets.Add(controls, Widgets.Btn("图片 / PDF / 文件", Import));
            Widgets.Add(controls, Widgets.Btn("清空输入", delegate { if (draft.Text != "" && Widgets.ConfirmYesNo(this, "清空当前输入内容？已保存的日程不受影响。")) draft.Clear(); }, PaintStyle.Danger));
            Widgets.Docked(work, dates, Dock.Top);
            DockPanel hint = Widgets.Docked(work, new DockPanel { Margin = new Thickness(0, 0, 0, 6) }, Dock.Top);
            Button expand = Widgets.Docked(hint, Widgets.Btn("收起输入区", delegate { }), Dock.Right);
            expand.Padding = new Thickness(8, 3, 8, 3); expand.FontSize = 13;
            // Toggles the capture card. The label is reset from the card's new Visibility here,
            // and again in IsVisibleChanged for the cases where Append shows the card.
            expand.Click += delegate { capture.Visibility = capture.IsVisible ? Visibility.Collapsed : Visibility.Visible; expand.Content = capture.Visibility == Visibility.Visible ? "收起输入区" : "展开输入区"; };
            capture.IsVisibleChanged += delegate { expand.Content = capture.Visibility == Visibility.Visible ? "收起输入区" : "展开输入区"; };
            Widgets.Docked(hint, count, Dock.Left); status.Margin = new Thickness(0, 9, 0, 0);
            Widgets.Docked(work, status, Dock.Bottom);
            scroll = Widgets.Add(work, Widgets.Scroll(rows));
            PreviewKeyDown += delegate (object s, KeyEventArgs e) { if (e.Key == Key.F && Keyboard.Modifiers == ModifierKeys.Control) { search.Focus(); search.SelectAll(); e.Handled = true; } };
            // Stops the timer and any dictation and removes the tray icon. closed also makes a
            // pending import or recognition callback drop its result.
            Closed += delegate { closed = true; clock.Stop(); EndVoice(); if (tray != null) { tray.Visible = false; tray.Dispose(); } };
            clock.Tick += delegate { CheckTime(); };
            LoadScope();
        }

        /// <summary>
        /// Replaces the button's plain label with an icon glyph in Segoe MDL2 Assets plus the label
        /// text. LoadScope later finds the label as the last TextBlock in that row.
        /// </summary>
        Button RailButton(Panel p, string label, string c, Action action)
        {
            Button b = Widgets.Add(p, Widgets.Btn(label, action));
            StackPanel row = Widgets.Row();
            TextBlock icon = Widgets.Add(row, Widgets.Text(c, 16, "#226552"));
            icon.FontFamily = new FontFamily("Segoe MDL2 Assets");
            Widgets.Add(row, Widgets.Text("    " + label, 15, "#1D2824"));
            b.Content = row;
            b.Margin = new Thickness(0, 1, 0, 1); b.Padding = new Thickness(13, 10, 7, 10);
            b.HorizontalContentAlignment = HorizontalAlignment.Left; b.Background = Brushes.Transparent; b.BorderBrush = Brushes.Transparent;
            return b;
        }

        internal void RunTimer() { clock.Start(); }
        /// <summary>
        /// Loads the single local list file. Any read failure switches to an empty, locked list
        /// instead of throwing, so the window still opens, and locked then suspends every write.
        /// </summary>
        void LoadScope()
        {
            bool account = false;
            file = System.IO.Path.Combine(folder, "guest.dat");
            locked = false;
            // locked is cleared first, so a successful reload, such as after a restore or clear,
            // unlocks saving again.
            try { Items = LocalStore.Read(file); } catch { locked = true; Items = new List<Item>(); }
            accountInfo.Text = AccountsEnabled ? (account ? "个人清单 · 已登录" : "本机访客") : "本机免费版    1.0.0";
            ((StackPanel)accountButton.Content).Children.OfType<TextBlock>().Last().Text = account ? "    退出账号" : "    账号与登录";
            checkedAt = DateTime.Now;
            // Clears any leftover input and search and shows the full list.
            draft.Clear(); search.Clear(); SetView(0);
            Note("记录仅保存在本机    ·    退出拾时后将暂停提醒");
        }
        /// <summary>
        /// While locked, every status message is replaced by the unreadable-data warning shown in
        /// the error colour.
        /// </summary>
        void Note(string value) { status.Text = locked ? "当前数据文件无法读取，已暂停写入。可前往「关于与隐私」检查备份。" : value; status.Foreground = Widgets.Col(locked ? "#A13D37" : "#58655F"); }
        /// <summary>
        /// Saves the whole list atomically from the caller's view: nothing changes if the store is
        /// locked, any item fails Validate, or Save throws. Items is swapped and redrawn only after
        /// Save succeeds, and the return value tells the caller whether to roll back its UI.
        /// </summary>
        bool Commit(List<Item> data)
        {
            if (locked || data.Any(x => x.Validate() != null)) return false;
            try { LocalStore.Save(file, data); }
            catch { Note("无法保存，请检查数据目录权限及可用空间。"); return false; }
            Items = data; Refresh(); return true;
        }
        /// <summary>
        /// Upsert by Id: drops any item with the same Id, then appends the given one. An edited
        /// copy therefore replaces its original and a new Id is added.
        /// </summary>
        internal bool StoreItem(Item i) { var data = Items.Where(x => x.Id != i.Id).ToList(); data.Add(i); return Commit(data); }

        /// <summary>
        /// Opens the modal Editor for confirmation. It is refused while a file is unreadable, an
        /// import is running or dictation is active, so dialogs never stack on pending capture. The
        /// status line reports the Editor's Saved count.
        /// </summary>
        void Review(List<Item> items, bool edit = false)
        {
            if (locked || busy || speech != null) { Note("请先完成当前输入操作。"); return; }
            if (items.Count == 0) { Note("没有识别到可保存的事项。"); return; }
            var dialog = new Editor(this, items, edit); dialog.ShowDialog();
            if (dialog.Saved > 0)
            {
                // After adding new entries the search is cleared and the full list is shown, so
                // the saved entries are not hidden by the current filter.
                if (!edit) { search.Clear(); SetView(0); }
                Note("已保存 " + dialog.Saved + " 条。" + (edit ? "" : "剩余内容未写入。"));
            }
            else Note("此次未保存任何记录。");
        }
        internal void SetView(int n) { view = n; page = 0; Refresh(); }
        /// <summary>
        /// Rebuilds the date strip and all rows from Items on every call; no row keeps state
        /// between calls.
        /// </summary>
        internal void Refresh()
        {
            // Refresh does nothing until scroll has been assigned in the constructor.
            if (scroll == null) return;
            // mon is the Monday of focus's week. For a Wednesday (DayOfWeek 3) the step back is (3
            // + 6) % 7 = 2 days; for a Sunday (0) it is 6 days.
            DateTime today = DateTime.Today, mon = focus.Date.AddDays(-((int)focus.DayOfWeek + 6) % 7);
            dateHeading.Text = today.ToString("yyyy 年 M 月 d 日   dddd", CultureInfo.GetCultureInfo("zh-CN"));
            heading.Text = views[view];
            dates.Children.Clear(); rows.Children.Clear();
            for (int i = 0; i < nav.Count; i++) nav[i].Background = i == view ? Widgets.Col("#CFE4D8") : Brushes.Transparent;
            if (view == 1 || view == 2)
            {
                DockPanel dayNav = Widgets.Add(dates, new DockPanel { Margin = new Thickness(0, 0, 0, 9) });
                // Docked left in this order, the buttons read previous, next, today.
                foreach (int d in new[] { -1, 1, 0 })
                {
                    Button b = Widgets.Docked(dayNav, Widgets.Btn(d == 0 ? "今天" : (d < 0 ? "上一" : "下一") + (view == 1 ? "天" : "周"), delegate
                    {
                        if (d == 0) focus = DateTime.Today;
                        else if (focus.Year > 1901 || d > 0) if (focus.Year < 9998 || d < 0) focus = focus.AddDays(d * (view == 1 ? 1 : 7));
                        SetView(view);
                    }, PaintStyle.Outline), Dock.Left);
                    b.Padding = new Thickness(9, 3, 9, 3);
                }
                DatePicker jump = Widgets.Docked(dayNav, new DatePicker { SelectedDate = focus, DisplayDateStart = new DateTime(1901, 1, 1), DisplayDateEnd = new DateTime(9998, 12, 31), Width = 138, Margin = new Thickness(7, 0, 6, 0), ToolTip = "跳转到所选日期" }, Dock.Right);
                // Picking a date moves focus and redraws in the current view.
                jump.SelectedDateChanged += delegate { if (jump.SelectedDate is DateTime d) { focus = d; SetView(view); } };
                Widgets.Add(dayNav, Widgets.Text(view == 1 ? focus.ToString("yyyy 年 M 月 d 日") : mon.ToString("yyyy.MM.dd") + "  –  " + mon.AddDays(6).ToString("MM.dd"), 14, "#226552", true));
                UniformGrid uniformGrid = Widgets.Add(dates, new UniformGrid { Columns = 7, Margin = new Thickness(0, 0, 0, 11) });
                for (int i = 0; i < 7; i++)
                {
                    DateTime date = mon.AddDays(i);
                    // Each day tile counts the open items that Intersects that date, across all of
                    // Items and not only the filtered rows.
                    string label = "周" + "一二三四五六日"[i] + "  " + date.Day + "\n" + Items.Count(x => !x.Done && x.Intersects(date)) + " 项";
                    // The focused day is highlighted only in the daily view; today gets an outline
                    // style. Clicking a tile opens that day in the daily view.
                    Button b = Widgets.Add(uniformGrid, Widgets.Btn(label, delegate { focus = date; SetView(1); }, view == 1 && date == focus ? PaintStyle.Accent : date == today ? PaintStyle.Outline : PaintStyle.Normal));
                    b.Padding = new Thickness(2, 4, 2, 4); b.FontSize = 13;
                }
            }
            // overlaps is computed from every item, so the clash marks and view 4 do not depend on
            // the search text.
            HashSet<string> overlaps = OverlapSet(Items); string q = search.Text.Trim();
            // View 5 shows done items and all other views show open ones. View 3 keeps items with
            // no day, or with no start time that are not all-day. The search matches title, place,
            // notes and day text. Undated items sort last by standing in as "9999"; ties order by
            // start time, then by title.
            List<Item> shown = Items.Where(x => (view == 5 ? x.Done : !x.Done) && (view == 0 || view == 5 || (view == 1 && x.Intersects(focus)) || (view == 2 && Enumerable.Range(0, 7).Any(n => x.Intersects(mon.AddDays(n)))) || (view == 3 && (x.Day == "" || (x.Start == "" && !x.AllDay))) || (view == 4 && overlaps.Contains(x.Id)))).Where(x => q == "" || (x.Title + " " + x.Place + " " + x.Notes + " " + x.Day).IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(x => x.Day == "" ? "9999" : x.Day).ThenBy(x => x.Start).ThenBy(x => x.Title).ToList();
            // Pulls page back when the list shrinks. For 85 rows the last page is (85 − 1) / 40 =
            // 2. For 0 rows, (−1) / 40 truncates to 0.
            page = Math.Min(page, Math.Max(0, (shown.Count - 1) / 40));
            count.Text = (view == 5 ? "按日期排列" : "待办") + "  " + shown.Count + " 项" + (shown.Count > 40 ? "    ·    第 " + (page + 1) + " 页" : "");
            // An empty list shows a message card instead. Its wording checks, in order, the locked
            // state, an active search and then the view.
            if (shown.Count == 0)
            {
                StackPanel empty = new StackPanel { Margin = new Thickness(0, 24, 0, 25) };
                TextBlock a = Widgets.Add(empty, Widgets.Text("\uE73A", 30, "#226552")); a.FontFamily = new FontFamily("Segoe MDL2 Assets");
                Widgets.Add(empty, Widgets.Text(locked ? "数据暂时不可用" : q != "" ? "没有匹配的事项" : view == 4 ? "没有时间冲突" : view == 5 ? "还没有完成记录" : view == 0 ? "清单为空" : "这个视图下暂无事项", 17, "#1D2824", true, 8));
                Widgets.Add(empty, Widgets.Text(locked ? "请先恢复数据。" : q != "" ? "试试其它关键词或切换清单。" : "粘贴一段文字，核对后再加入清单。也可以直接新建事项。", 14, "#58655F"));
                foreach (TextBlock l in empty.Children) l.TextAlignment = TextAlignment.Center;
                Widgets.Add(rows, Widgets.Card(empty, 15, "#FFFFFF", 0)); return;
            }
            string previous = null;
            // Because rows are sorted by Day, a date header appears each time Day changes, once
            // per day on the page. A page that begins mid-day repeats that day's header.
            foreach (Item i in shown.Skip(page * 40).Take(40))
            {
                if (previous != i.Day)
                {
                    previous = i.Day; DateTime? parsed = Item.ParseDay(previous); string title = parsed == null ? "未指定日期" : parsed.Value.ToString("yyyy 年 M 月 d 日   dddd", CultureInfo.GetCultureInfo("zh-CN"));
                    Widgets.Add(rows, Widgets.Text(parsed != null && parsed == today ? "今天   ·   " + title : title, 14, "#226552", true, 7));
                }
                AddRow(i, overlaps.Contains(i.Id));
            }
            if (shown.Count > 40)
            {
                StackPanel pageNav = Widgets.Add(rows, Widgets.Row());
                // Previous is offered only after the first page, and next only while rows remain
                // beyond this page.
                if (page > 0) Widgets.Add(pageNav, Widgets.Btn("上一页", delegate { page--; Refresh(); })); if ((page + 1) * 40 < shown.Count) Widgets.Add(pageNav, Widgets.Btn("下一页", delegate { page++; Refresh(); }));
            }
            scroll.ScrollToTop();
        }

        /// <summary>
        /// Finds clashing open, timed, non-deadline items in one sweep ordered by Begin. Each item
        /// is tested only against last, the earlier item that reaches furthest; an item without
        /// Finish counts as ending at its Begin. Example: A 9:00–12:00, B 10:00–11:00, C
        /// 11:30–13:00. B clashes with A, and since B ends first A stays as last, so C is then also
        /// checked against A.
        /// </summary>
        internal static HashSet<string> OverlapSet(List<Item> data)
        {
            var result = new HashSet<string>(); Item last = null;
            foreach (Item i in data.Where(x => !x.Done && !x.Deadline && x.Begin() != null).OrderBy(x => x.Begin()))
            {
                if (last != null && last.Conflicts(i)) { result.Add(last.Id); result.Add(i.Id); }
                // On equal end times the later-starting item becomes last.
                if (last == null || (i.Finish() ?? i.Begin()) >= (last.Finish() ?? last.Begin())) last = i;
            }
            return result;
        }
        /// <summary>
        /// One card per item. clash turns the time label red and adds a clash line.
        /// </summary>
        void AddRow(Item i, bool clash)
        {
            DockPanel panel = new DockPanel();
            var check = Widgets.Docked(panel, new CheckBox { IsChecked = i.Done, ToolTip = i.Done ? "恢复待办" : "标记完成", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2, 0, 15, 0), LayoutTransform = new ScaleTransform(1.28, 1.28) }, Dock.Left);
            // Toggles Done on a copy through StoreItem. If the save is refused, the checkbox is
            // set back to the stored state, since the click has already flipped it.
            check.Click += delegate { Item x = i.Copy(); x.Done = !i.Done; if (!StoreItem(x)) { check.IsChecked = i.Done; return; } Note(x.Done ? "已移至「已完成」，可在那里恢复。" : "已恢复为待办。"); };
            StackPanel actions = Widgets.Docked(panel, Widgets.Row(), Dock.Right); actions.VerticalAlignment = VerticalAlignment.Center;
            Widgets.Add(actions, Widgets.Btn("编辑", delegate { Review(new List<Item> { i }, true); }, PaintStyle.Outline));
            // Deletes by committing every item except this Id, and only after confirmation; the
            // message appears only if the save succeeded.
            Button remove = Widgets.Add(actions, Widgets.Btn("删除", delegate { if (Widgets.ConfirmYesNo(this, "确定删除「" + i.Title + "」？") && Commit(Items.Where(x => x.Id != i.Id).ToList())) Note("已删除这条记录。"); }, PaintStyle.Danger)); remove.Margin = new Thickness();
            TextBlock time = Widgets.Docked(panel, Widgets.Text(i.TimeLabel(), 14, clash ? "#A13D37" : "#226552", true), Dock.Left); time.Width = 133;
            StackPanel details = Widgets.Add(panel, new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0) });
            TextBlock title = Widgets.Add(details, Widgets.Text(i.Title, 16, i.Done ? "#58655F" : "#1D2824", true));
            if (i.Done) title.TextDecorations = TextDecorations.Strikethrough;
            if (clash) Widgets.Add(details, Widgets.Text("时间重叠", 13, "#A13D37", true, 2));
            var meta = new List<string>();
            if (i.Place != "") meta.Add(i.Place);
            // A deadline item shows as overdue once its Begin time has passed and it is still
            // open.
            if (!i.Done && i.Deadline && i.Begin() is DateTime due && due < DateTime.Now) meta.Add("已过截止时间");
            // Reminder < 0 means no reminder. Otherwise the label reads already reminded, then
            // expired once Alarm has passed without a reminder, then on time for 0, or the minutes
            // in advance.
            if (i.Reminder >= 0 && !i.Done) meta.Add(i.Notified ? "已提醒" : i.Alarm() is DateTime alarm && alarm <= DateTime.Now ? "提醒已过期" : i.Reminder == 0 ? "准时提醒" : "提前 " + i.Reminder + " 分钟");
            // Notes longer than 70 characters are cut to 70 with an ellipsis.
            if (i.Notes != "") meta.Add(i.Notes.Length > 70 ? i.Notes.Substring(0, 70) + "…" : i.Notes);
            if (meta.Count > 0) Widgets.Add(details, Widgets.Text(string.Join("    ·    ", meta), 13, "#58655F", false, 2));
            Widgets.Add(rows, Widgets.Card(panel, 13, "#FFFFFF", 7));
        }

        /// <summary>
        /// Parses the draft with Chinese.Parse relative to now and sends the result to Review.
        /// InvalidDataException messages are shown as they are; any other failure gets a generic
        /// message.
        /// </summary>
        void Extract()
        {
            if (locked || busy || speech != null) return;
            try
            {
                string text = draft.Text; if (string.IsNullOrWhiteSpace(text)) { Note("请输入或粘贴文字，再选择整理。"); draft.Focus(); return; }
                int old = Items.Count; List<Item> extracted = Chinese.Parse(text, DateTime.Now); Review(extracted);
                // The draft is cleared only if Items grew by exactly the number of parsed entries;
                // after a partial save, or none, the text stays for another try.
                if (Items.Count > old && Items.Count - old == extracted.Count) draft.Clear();
            }
            catch (InvalidDataException e) { Note(e.Message); }
            catch { Note("未能处理这段文字，请分成几段后再试。"); }
        }
        /// <summary>
        /// Adds text to the draft on a new line, shows the capture card and moves the caret to the
        /// end. The whole draft must fit draft.MaxLength (32000), and otherwise nothing is added.
        /// </summary>
        void Append(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) { Note("未识别出可用文字。"); return; }
            string value = (string.IsNullOrWhiteSpace(draft.Text) ? "" : draft.Text + Environment.NewLine) + text;
            if (value.Length > draft.MaxLength) { Note("当前文字合计超过 32000 字，请分批输入。"); return; }
            capture.Visibility = Visibility.Visible; draft.Text = value; draft.CaretIndex = value.Length; draft.ScrollToEnd(); Note("文字已加入输入区。请检查内容，再选择「整理并核对」。");
        }
        void Paste() { try { if (Clipboard.ContainsText()) Append(Clipboard.GetText()); else Note("剪贴板没有文字。"); } catch { Note("无法读取剪贴板，请稍后再试。"); } }
        /// <summary>
        /// Text and calendar files are handled at once; images and PDFs go through Media.Read
        /// asynchronously, with busy set so other capture paths wait. Every file is capped at 20
        /// MiB, and text and .ics files at 2 MiB.
        /// </summary>
        async void Import()
        {
            if (locked || busy || speech != null) return;
            OpenFileDialog picker = new OpenFileDialog { Title = "导入文字、日历或识别图片", CheckFileExists = true, Multiselect = false, Filter = "可用文件|*.txt;*.ics;*.png;*.bmp;*.jpg;*.jpeg;*.pdf|文字 / 日历|*.txt;*.ics|图片 / PDF|*.png;*.bmp;*.jpg;*.jpeg;*.pdf" };
            if (picker.ShowDialog(this) != true) return;
            try
            {
                string path = picker.FileName, extension = System.IO.Path.GetExtension(path).ToLowerInvariant();
                if (new FileInfo(path).Length > 20971520) throw new InvalidDataException("文件请控制在 20 MiB 以内。");
                if (extension == ".ics" || extension == ".txt")
                {
                    if (new FileInfo(path).Length > 2097152) throw new InvalidDataException("文字和日历文件一次最多 2 MiB。");
                    // The decoder is built to throw on invalid UTF-8, and the general catch
                    // reports that as an import failure.
                    string value = File.ReadAllText(path, new UTF8Encoding(false, true));
                    // A .ics file goes straight to confirmation in Review; a .txt file only fills
                    // the draft.
                    if (extension == ".ics") Review(CalendarFile.Read(value));
                    else Append(value);
                    return;
                }
                if (!new[] { ".png", ".bmp", ".jpg", ".jpeg", ".pdf" }.Contains(extension)) throw new InvalidDataException("不支持此文件类型。");
                busy = true; attach.IsEnabled = false; Note("正在使用 Windows 本机文字识别，请稍候…");
                string recognized = await Media.Read(path);
                // The window may have closed while recognition was running, so a late result is
                // dropped.
                if (!closed) Append(recognized);
            }
            catch (InvalidDataException e) { Note(e.Message); }
            catch { Note("导入失败，请检查文件权限、UTF-8 编码或 Windows 文字识别语言包。"); }
            finally { busy = false; attach.IsEnabled = true; }
        }
        /// <summary>
        /// Exports every item, done ones included, after an explicit confirmation.
        /// </summary>
        void Export()
        {
            if (locked || Items.Count == 0) { Note("暂无可导出的安排。"); return; }
            if (!Widgets.ConfirmYesNo(this, "将全部 " + Items.Count + " 条记录导出为未加密的日历文件，包括备注和已完成事项。部分日历应用可能忽略待办。确定继续？")) return;
            SaveFileDialog save = new SaveFileDialog { FileName = "拾时日历_" + DateTime.Today.ToString("yyyyMMdd") + ".ics", DefaultExt = ".ics", Filter = "日历文件|*.ics", OverwritePrompt = true };
            if (save.ShowDialog(this) != true) return;
            try
            {
                if (!save.FileName.EndsWith(".ics", StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException();
                // Writes to a uniquely named temporary file beside the target, then replaces or
                // moves it over the target. A failed write therefore never leaves the chosen file
                // half written, and the finally block removes any leftover temporary file.
                string path = save.FileName + "." + Guid.NewGuid().ToString("N") + ".tmp";
                try
                {
                    File.WriteAllText(path, CalendarFile.Write(Items), new UTF8Encoding(false));
                    if (File.Exists(save.FileName)) File.Replace(path, save.FileName, null);
                    else File.Move(path, save.FileName);
                }
                finally { if (File.Exists(path)) File.Delete(path); }
                Note("日历已导出。文件内容为明文，请妥善保管。");
            }
            catch { Note("日历未能导出，请检查文件名、权限和磁盘空间。"); }
        }
        /// <summary>
        /// speech is cleared before cancelling, so the RecognizeCompleted handler, which checks
        /// speech against its own engine, ignores the cancelled session. This is also how both the
        /// stop button and the 16-second timer end dictation.
        /// </summary>
        void EndVoice() { stopSpeech.Stop(); var d = speech; speech = null; if (d != null) { try { d.RecognizeAsyncCancel(); d.Dispose(); } catch { } } voice.Content = "语音输入"; }
        /// <summary>
        /// Toggles dictation: a second click stops it. Otherwise it picks the first installed
        /// recognizer whose culture is Chinese, asks for consent, and runs one single-phrase
        /// dictation on the default microphone.
        /// </summary>
        void Voice()
        {
            if (busy) return; if (speech != null) { EndVoice(); Note("已停止语音输入。"); return; }
            try
            {
                RecognizerInfo chinese = SpeechRecognitionEngine.InstalledRecognizers().FirstOrDefault(x => x.Culture.TwoLetterISOLanguageName == "zh");
                if (chinese == null) { Note("没有可用的 Windows 中文语音识别组件，请改用文字输入。"); return; }
                if (!Widgets.ConfirmYesNo(this, "是否使用默认麦克风进行本机中文听写？本次最多 16 秒，不保存录音，点击停止可取消。")) return;
                SpeechRecognitionEngine engine = new SpeechRecognitionEngine(chinese); speech = engine;
                engine.LoadGrammar(new DictationGrammar());
                engine.SetInputToDefaultAudioDevice();
                // The completion event may arrive off the UI thread, so it is marshalled through
                // Dispatcher. A stale engine or a closed window is ignored, and a recognized
                // phrase is appended to the draft.
                engine.RecognizeCompleted += delegate (object s, RecognizeCompletedEventArgs e) { Dispatcher.BeginInvoke(new Action(delegate { if (speech != engine || closed) return; EndVoice(); if (e.Error != null || e.Cancelled || e.Result == null) Note("未能识别这一句，请重新尝试。"); else { Append(e.Result.Text); } })); };
                // Removing StopVoice before adding it keeps exactly one handler on the shared
                // timer across repeated sessions.
                stopSpeech.Tick -= StopVoice; stopSpeech.Tick += StopVoice; stopSpeech.Start();
                voice.Content = "停止听写"; engine.RecognizeAsync(RecognizeMode.Single); Note("正在本机听写一句话…");
            }
            catch { EndVoice(); Note("无法启动听写，请检查默认麦克风、权限和中文识别组件。"); }
        }
        void StopVoice(object s, EventArgs e) { EndVoice(); Note("听写已到时。"); }
        /// <summary>
        /// The tray icon is created once and reused. Clicking it restores and activates the window
        /// and hides the icon again. If no icon can be used or the session is not interactive, the
        /// window stays visible.
        /// </summary>
        void HideToTray()
        {
            try
            {
                if (tray == null)
                {
                    tray = new System.Windows.Forms.NotifyIcon { Icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location), Text = "拾时 · 单击打开" };
                    tray.MouseClick += delegate { Show(); WindowState = WindowState.Normal; Activate(); tray.Visible = false; };
                }
                if (tray.Icon == null || !System.Windows.Forms.SystemInformation.UserInteractive) throw new Exception();
                tray.Visible = true; Hide();
            }
            catch { Show(); Note("无法创建通知区域图标，请改用最小化。"); }
        }
        /// <summary>
        /// An item is due when it is open, not yet notified, and its Alarm time falls in the
        /// half-open window (since, now]. Consecutive windows share only an endpoint, so an alarm
        /// is picked up by at most one check.
        /// </summary>
        internal static List<Item> Due(IEnumerable<Item> items, DateTime since, DateTime now)
        { return items.Where(i => !i.Notified && !i.Done && i.Alarm() is DateTime when && when > since && when <= now).ToList(); }
        void CheckTime()
        {
            // checkedAt moves forward before any early return, so the next tick's window always
            // starts where this one ended.
            DateTime now = DateTime.Now, last = checkedAt; checkedAt = now;
            if (closed || locked) return;
            // After midnight the view redraws, and if it was showing the old day, focus follows to
            // the new one.
            if (last.Date != now.Date) { if (focus == last.Date) focus = now.Date; Refresh(); }
            // A gap over 70 seconds, such as after sleep, is skipped, so alarms that fell inside
            // it are not shown.
            if (now - last > TimeSpan.FromSeconds(70)) return;
            List<Item> due = Due(Items, last, now);
            if (due.Count == 0) return;
            HashSet<string> ids = new HashSet<string>(due.Select(i => i.Id));
            // Marks the due items Notified on copies and commits the full list, so they are not
            // reported again.
            List<Item> next = Items.Select(x => { Item copy = x.Copy(); if (ids.Contains(x.Id)) copy.Notified = true; return copy; }).ToList();
            Commit(next);
            Window popup = new Window();
            Widgets.Setup(popup, "拾时   ·   到点提醒", 455, 270);
            popup.Topmost = true;
            DockPanel shell = new DockPanel { Margin = new Thickness(23) };
            Widgets.Docked(shell, Widgets.Text("日程提醒   ·   " + now.ToString("HH:mm"), 21, "#226552", true), Dock.Top);
            Button dismiss = Widgets.Docked(shell, Widgets.Btn("知道了", popup.Close, PaintStyle.Accent), Dock.Bottom);
            dismiss.IsDefault = true;
            Widgets.Add(shell, Widgets.Scroll(Widgets.Text(string.Join(Environment.NewLine, due.Select(x => x.TimeLabel() + "   " + x.Title)), 16, "#1D2824", false, 10)));
            popup.Content = shell; popup.Show(); SystemSounds.Asterisk.Play();
        }
        void OpenAccount() { Privacy(); }
        /// <summary>
        /// Builds the about dialog, or the first-run dialog when first is true. The first-run
        /// version offers only exit and start, and start sets DialogResult true. The normal version
        /// adds data actions: restoring the backup while locked, and clearing the list.
        /// </summary>
        internal Window Details(bool first)
        {
            var dialog = new Window(); Widgets.Setup(dialog, first ? "欢迎使用拾时" : "关于拾时与隐私", 568, 650, this);
            DockPanel shell = new DockPanel { Margin = new Thickness(24) }; dialog.Content = shell;
            StackPanel buttons = Widgets.Docked(shell, Widgets.Row(), Dock.Bottom); buttons.Margin = new Thickness(0, 14, 0, 0); buttons.HorizontalAlignment = HorizontalAlignment.Right;
            StackPanel content = new StackPanel { Margin = new Thickness(0, 0, 8, 0) }; Widgets.Add(shell, Widgets.Scroll(content));
            Widgets.Add(content, Widgets.Text("拾时", 25, "#226552", true));
            Widgets.Add(content, Widgets.Text("Windows  ·  1.0.0  ·  x64  ·  本机免费版", 14, "#58655F", false, 4));
            Action<string, string> section = delegate (string t, string d)
            {
                Widgets.Add(content, Widgets.Text(t, 16, "#1D2824", true, 7));
                Widgets.Add(content, Widgets.Text(d, 14, "#58655F")).LineHeight = 22;
            };
            section("把消息变成日程", "输入文字或导入文件，先核对标题、日期和提醒，确认后才会保存。本版依靠本机规则整理，无法自动执行改期、取消和重复安排。");
            section("数据留在这台电脑", "本版不提供云端服务、账号同步或付费入口。日程及上一版备份使用当前 Windows 用户的 DPAPI 加密，保存在 %LOCALAPPDATA%\\Ixnenia\\Shishi\\v1。清理后无法恢复。换电脑或重置系统前请先导出。");
            section("你决定何时输入", "仅在选择粘贴、导入或语音听写时处理相应内容。文字识别与麦克风听写依赖 Windows 本机组件，不保留录音或图片。导出的 ICS 日历是明文，可能包含个人信息。");
            section("提醒与时间", "按本机时区解释日期。保持应用运行，可最小化或收至托盘。关机、休眠、退出应用期间的提醒不会补发。弹窗会显示标题，重要事项请另设备用提醒。");
            section("许可信息", "南京知幼安科技有限公司。本版基础功能免费使用，未进行 Authenticode 代码签名。所需 .NET Framework 4.8、Windows 语音及文字识别组件适用各自的系统许可。");
            if (first) { Widgets.Add(buttons, Widgets.Btn("退出", dialog.Close)); Widgets.Add(buttons, Widgets.Btn("开始使用", delegate { dialog.DialogResult = true; }, PaintStyle.Accent)).IsDefault = true; return dialog; }
            // Offered only when the current file is unreadable and a .bak exists. The backup is
            // read and sealed again, written to a .restore temporary file and swapped in;
            // LoadScope then reloads and unlocks. On any failure the current file is left as it
            // is.
            if (locked && File.Exists(file + ".bak")) Widgets.Add(buttons, Widgets.Btn("恢复备份", delegate { if (!Widgets.ConfirmYesNo(dialog, "用上一版备份恢复当前清单？损坏文件将被替换。")) return; try { List<Item> items = LocalStore.Read(file + ".bak"); byte[] encrypted = LocalStore.Seal(items); string next = file + ".restore"; try { File.WriteAllBytes(next, encrypted); if (File.Exists(file)) File.Replace(next, file, null); else File.Move(next, file); } finally { if (File.Exists(next)) File.Delete(next); } LoadScope(); dialog.Close(); } catch { Widgets.Info(dialog, "无法恢复该备份，未替换当前记录。"); } }));
            // Refused while an import or dictation is running and needs two confirmations. After
            // LocalStore.Clear, LoadScope reloads the now empty list.
            Widgets.Add(buttons, Widgets.Btn("清空本机清单", delegate { if (busy || speech != null) { Widgets.Info(dialog, "请先结束当前输入或导入。"); return; } if (!Widgets.ConfirmYesNo(dialog, "将永久清空当前清单、上一版备份和输入区。已导出的文件不会删除。是否继续？")) return; if (!Widgets.ConfirmYesNo(dialog, "请再次确认。清空后无法恢复本机记录，仍要清空吗？")) return; try { LocalStore.Clear(file); LoadScope(); Note("清单和本机备份已清空。"); dialog.Close(); } catch { Widgets.Info(dialog, "清理未完成，请检查文件权限。"); } }, PaintStyle.Danger));
            Widgets.Add(buttons, Widgets.Btn("完成", dialog.Close, PaintStyle.Accent));
            return dialog;
        }
        void Privacy() { Details(false).ShowDialog(); }
        /// <summary>
        /// Shows the first-run dialog until a marker file exists. Declining closes the main window.
        /// Reminders start only after acceptance, and they still start if the marker cannot be
        /// written.
        /// </summary>
        internal void Welcome()
        {
            string mark = System.IO.Path.Combine(folder, "intro-v1");
            if (!File.Exists(mark)) { bool? go = Details(true).ShowDialog(); if (go != true) { Close(); return; } try { Directory.CreateDirectory(folder); File.WriteAllText(mark, "1"); } catch { Note("无法记录首开状态，请检查本机文件夹权限。"); } }
            RunTimer();
        }
    }
}
