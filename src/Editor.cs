/*
 * The modal dialog where every new, parsed, imported or edited entry is checked before it is
 * stored. It shows one entry at a time with its place in the list; Save validates an edited copy
 * and stores it through Desk.StoreItem, Skip moves on without storing, and after the last entry
 * the dialog closes. A warning line under the heading shows the entry's Caution, any stored entry
 * it clashes with and a stored entry it repeats, and is redrawn as the fields change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Shishi
{
    sealed class Editor : Window
    {
        /// <summary>
        /// How many entries were stored; Desk.Review reports it.
        /// </summary>
        internal int Saved;
        readonly Desk owner;
        readonly List<Item> items;
        readonly bool edit;
        int index;
        /// <summary>
        /// The entry on show, as it came in; null while Display fills the fields, so their change
        /// events do not redraw the warning from half-filled fields.
        /// </summary>
        Item current;
        readonly TextBlock position = Widgets.Text("", 15, "#226552", true), warning = Widgets.Text("", 13, "#A13D37", false, 6), source = Widgets.Text("", 13, "#58655F", false, 12);
        readonly TextBox title, start, end, period, place, notes, reminder;
        readonly DatePicker day, until;
        readonly CheckBox allDay, deadline;

        internal Editor(Desk owner, List<Item> items, bool edit)
        {
            this.owner = owner; this.items = items; this.edit = edit;
            Widgets.Setup(this, edit ? "拾时   ·   编辑事项" : "拾时   ·   核对事项", 600, 740, owner);
            DockPanel shell = new DockPanel { Margin = new Thickness(24) }; Content = shell;
            StackPanel head = Widgets.Docked(shell, new StackPanel { Margin = new Thickness(0, 0, 0, 8) }, Dock.Top);
            Widgets.Add(head, position); Widgets.Add(head, warning);
            StackPanel buttons = Widgets.Docked(shell, Widgets.Row(), Dock.Bottom); buttons.Margin = new Thickness(0, 14, 0, 0); buttons.HorizontalAlignment = HorizontalAlignment.Right;
            Widgets.Add(buttons, Widgets.Btn(edit ? "取消" : "跳过", edit ? (Action)Close : Next));
            Widgets.Add(buttons, Widgets.Btn("保存", Save, PaintStyle.Accent)).Margin = new Thickness();
            StackPanel form = new StackPanel { Margin = new Thickness(0, 0, 8, 0) }; Widgets.Add(shell, Widgets.Scroll(form));
            title = Box(form, "标题", 0, 260);
            StackPanel dates = Widgets.Add(form, Widgets.Row());
            day = Date(dates, "日期"); until = Date(dates, "结束日期（跨天时填写）");
            StackPanel flags = Widgets.Add(form, Widgets.Row()); flags.Margin = new Thickness(0, 10, 0, 0);
            allDay = Flag(flags, "全天"); deadline = Flag(flags, "截止（只填开始栏）");
            StackPanel times = Widgets.Add(form, Widgets.Row());
            start = Box(times, "开始（如 09:30）", 130, 5); end = Box(times, "结束", 130, 5); period = Box(times, "时段", 130, 16);
            place = Box(form, "地点", 0, 260);
            notes = Box(form, "备注", 0, 8000, 80);
            reminder = Box(form, "提醒（提前分钟数，留空不提醒）", 130, 5);
            Widgets.Add(form, source);
            Display(0);
        }

        /// <summary>
        /// Puts a label in small grey text above the control; in a row the next field starts 14
        /// to the right.
        /// </summary>
        T Field<T>(Panel parent, string label, T control) where T : FrameworkElement
        {
            StackPanel box = Widgets.Add(parent, new StackPanel { Margin = new Thickness(0, 0, parent is StackPanel p && p.Orientation == Orientation.Horizontal ? 14 : 0, 0) });
            Widgets.Add(box, Widgets.Text(label, 13, "#58655F")).Margin = new Thickness(0, 10, 0, 4);
            return Widgets.Add(box, control);
        }
        TextBox Box(Panel parent, string label, double width, int max, double height = 0) { TextBox t = Field(parent, label, Widgets.Input("", width, max, height)); t.TextChanged += delegate { Notice(); }; return t; }
        DatePicker Date(Panel parent, string label)
        {
            DatePicker d = Field(parent, label, new DatePicker { Width = 190 });
            d.SelectedDateChanged += delegate { Notice(); }; return d;
        }
        CheckBox Flag(Panel parent, string label) { CheckBox c = Widgets.Add(parent, new CheckBox { Content = label, Margin = new Thickness(0, 0, 24, 0), VerticalContentAlignment = VerticalAlignment.Center }); c.Click += delegate { Notice(); }; return c; }

        /// <summary>
        /// Fills the fields from entry i; in a list of five the third reads 第 3 / 5 条.
        /// </summary>
        void Display(int i)
        {
            index = i; Item x = items[i]; current = null;
            position.Text = edit ? "编辑事项" : "第 " + (i + 1) + " / " + items.Count + " 条";
            title.Text = x.Title; day.SelectedDate = Item.ParseDay(x.Day); until.SelectedDate = Item.ParseDay(x.Until);
            allDay.IsChecked = x.AllDay; deadline.IsChecked = x.Deadline;
            start.Text = x.Start; end.Text = x.End; period.Text = x.Period; place.Text = x.Place; notes.Text = x.Notes;
            reminder.Text = x.Reminder < 0 ? "" : x.Reminder.ToString(CultureInfo.InvariantCulture);
            source.Text = x.Source == "" ? "" : "原文：" + x.Source; source.Visibility = x.Source == "" ? Visibility.Collapsed : Visibility.Visible;
            current = x; Notice(); title.Focus();
        }
        /// <summary>
        /// A copy of the entry on show with the fields' values; the copy keeps the Id, Done and
        /// Notified. A valid time is written as HH:mm, so "9:30" becomes "09:30". An empty reminder
        /// is -1 and one that is not a number is -2, which Validate refuses.
        /// </summary>
        Item Read()
        {
            Item x = current.Copy(); int minutes;
            Func<string, string> time = s => Item.ParseTime(s.Trim()) is TimeSpan t ? t.ToString(@"hh\:mm") : s.Trim();
            x.Title = title.Text.Trim(); x.Day = day.SelectedDate is DateTime d ? Item.DateText(d) : ""; x.Until = until.SelectedDate is DateTime u ? Item.DateText(u) : "";
            x.AllDay = allDay.IsChecked == true; x.Deadline = deadline.IsChecked == true;
            x.Start = time(start.Text); x.End = time(end.Text); x.Period = period.Text.Trim(); x.Place = place.Text.Trim(); x.Notes = notes.Text.Trim();
            x.Reminder = reminder.Text.Trim() == "" ? -1 : int.TryParse(reminder.Text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out minutes) ? minutes : -2;
            return x;
        }
        /// <summary>
        /// A stored entry of another Id with the same Key, such as the same title, day, times and
        /// place saved once before; null when there is none.
        /// </summary>
        Item Repeats(Item x) { return owner.Items.FirstOrDefault(o => o.Id != x.Id && o.Key() == x.Key()); }
        /// <summary>
        /// The Caution, then each stored entry that Conflicts with the fields as they stand, then a
        /// stored entry it repeats. Clashes only warn; they never block the save.
        /// </summary>
        void Notice()
        {
            if (current == null) return;
            Item x = Read(); var lines = new List<string>();
            if (current.Caution != "") lines.Add(current.Caution);
            foreach (Item o in owner.Items.Where(o => x.Conflicts(o))) lines.Add("时间冲突：与「" + o.Title + "」" + o.Day + " " + o.TimeLabel() + " 重叠。");
            if (Repeats(x) != null) lines.Add("清单中已有相同事项，再次保存会多出一条。");
            warning.Text = string.Join(Environment.NewLine, lines); warning.Visibility = lines.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }
        /// <summary>
        /// Validate's message keeps the entry open to be corrected; a repeat needs a yes first.
        /// Saved grows only when StoreItem has written the list.
        /// </summary>
        void Save()
        {
            Item x = Read(); string error = x.Validate();
            if (error != null) { Widgets.Info(this, error); return; }
            if (Repeats(x) != null && !Widgets.ConfirmYesNo(this, "清单中已有相同事项「" + x.Title + "」。仍要再保存一条吗？")) return;
            if (!owner.StoreItem(x)) { Widgets.Info(this, "无法保存，请检查数据目录权限及可用空间。"); return; }
            Saved++; Next();
        }
        /// <summary>
        /// Shows the next entry, or closes after the last one and after an edit.
        /// </summary>
        void Next() { if (edit || index + 1 >= items.Count) Close(); else Display(index + 1); }
    }
}
