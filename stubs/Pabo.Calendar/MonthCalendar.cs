// Stand-in for the third-party Pabo.Calendar month calendar control, which can't be had here.
// A small WinForms control with only the members NewReportDialog uses: it draws one month, moves
// between months with the arrows of its header and selects one day by a click or by SelectDate,
// raising MonthChanged and DaySelected as the dialog expects.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Pabo.Calendar
{
    public enum mcSelectionMode
    {
        One
    }

    public delegate void MonthChangedEventHandler(object sender, MonthChangedEventArgs e);

    public delegate void DaySelectedEventHandler(object sender, DaySelectedEventArgs e);

    public class MonthChangedEventArgs : EventArgs
    {
        public MonthChangedEventArgs(int month, int year)
        {
            Month = month;
            Year = year;
        }

        public int Month { get; private set; }

        public int Year { get; private set; }
    }

    public class DaySelectedEventArgs : EventArgs
    {
        public DaySelectedEventArgs(DateTime[] days)
        {
            Days = days;
        }

        /// <summary>The selected days (one in single selection mode).</summary>
        public DateTime[] Days { get; private set; }
    }

    /// <summary>The month shown; setting Month or Year shows another month.</summary>
    public class ActiveMonth
    {
        private readonly MonthCalendar m_owner;

        internal ActiveMonth(MonthCalendar owner)
        {
            m_owner = owner;
        }

        public int Month
        {
            get { return m_owner.Shown.Month; }
            set { m_owner.ShowMonth(new DateTime(Year, value, 1)); }
        }

        public int Year
        {
            get { return m_owner.Shown.Year; }
            set { m_owner.ShowMonth(new DateTime(value, Month, 1)); }
        }
    }

    /// <summary>Colours of one kind of day (selected, focused, weekend, trailing, disabled).</summary>
    public class DayColors
    {
        public Color BackColor { get; set; }
        public Color BackColor1 { get; set; }
        public Color Border { get; set; }
        public Color Date { get; set; }
    }

    public class MonthColors
    {
        public DayColors Disabled { get; } = new DayColors { BackColor1 = Color.LightGray, Date = Color.Gray };
        public DayColors Focus { get; } = new DayColors { BackColor = Color.LightBlue, Border = Color.Blue };
        public DayColors Selected { get; } = new DayColors { BackColor = Color.SteelBlue, Border = Color.Navy };
        public DayColors Trailing { get; } = new DayColors { Date = Color.Gray };
        public DayColors Weekend { get; } = new DayColors { BackColor1 = Color.White };
    }

    public class BoxPadding
    {
        public int Bottom { get; set; }
        public int Left { get; set; }
        public int Right { get; set; }
        public int Top { get; set; }
    }

    public class DayPadding
    {
        public int Horizontal { get; set; }
        public int Vertical { get; set; }
    }

    public class MonthProperties
    {
        public Image BackgroundImage { get; set; }
        public BoxPadding BoxPadding { get; } = new BoxPadding();
        public MonthColors Colors { get; } = new MonthColors();
        public Font DateFont { get; set; } = Control.DefaultFont;
        public DayPadding Padding { get; } = new DayPadding();
        public Font TextFont { get; set; } = Control.DefaultFont;
    }

    public class HeaderProperties
    {
        public Font Font { get; set; } = Control.DefaultFont;
    }

    public class FooterProperties
    {
        public Color BackColor1 { get; set; } = SystemColors.Control;
        public Font Font { get; set; } = Control.DefaultFont;
        public bool ShowToday { get; set; } = true;
    }

    public class WeekdaysProperties
    {
        public Color BackColor1 { get; set; } = SystemColors.Control;
        public Color BorderColor { get; set; } = Color.Transparent;
        public Font Font { get; set; } = Control.DefaultFont;
        public Color TextColor { get; set; } = SystemColors.ControlText;
    }

    public class WeeknumbersProperties
    {
        public Font Font { get; set; } = Control.DefaultFont;
    }

    public class MonthCalendar : Control
    {
        private DateTime m_shown = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        private DateTime? m_selected;

        public MonthCalendar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            ActiveMonth = new ActiveMonth(this);
            Size = new Size(180, 150);
        }

        public event MonthChangedEventHandler MonthChanged;

        public event DaySelectedEventHandler DaySelected;

        public ActiveMonth ActiveMonth { get; private set; }
        public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;
        public FooterProperties Footer { get; } = new FooterProperties();
        public HeaderProperties Header { get; } = new HeaderProperties();
        public ImageList ImageList { get; set; }
        public DateTime MaxDate { get; set; } = DateTime.MaxValue;
        public DateTime MinDate { get; set; } = DateTime.MinValue;
        public MonthProperties Month { get; } = new MonthProperties();
        public mcSelectionMode SelectionMode { get; set; } = mcSelectionMode.One;
        public bool SelectTrailingDates { get; set; } = true;
        public bool ShowFooter { get; set; } = true;
        public bool ShowToday { get; set; } = true;
        public WeekdaysProperties Weekdays { get; } = new WeekdaysProperties();
        /// <summary>
        /// This stub draws no week-number column, so the Weeknumbers font has no effect, while
        /// Pabo's calendar can show week numbers.
        /// </summary>
        public WeeknumbersProperties Weeknumbers { get; } = new WeeknumbersProperties();

        internal DateTime Shown
        {
            get { return m_shown; }
        }

        /// <summary>Selects the day and shows its month; raises no DaySelected.</summary>
        public void SelectDate(DateTime date)
        {
            m_selected = date.Date;
            ShowMonth(date);
            Invalidate();
        }

        internal void ShowMonth(DateTime date)
        {
            DateTime first = new DateTime(date.Year, date.Month, 1);
            if (first == m_shown)
            {
                return;
            }
            m_shown = first;
            Invalidate();
            MonthChanged?.Invoke(this, new MonthChangedEventArgs(first.Month, first.Year));
        }

        private int HeaderHeight
        {
            get { return Header.Font.Height + 6; }
        }

        private int WeekdaysHeight
        {
            get { return Weekdays.Font.Height + 4; }
        }

        private int FooterHeight
        {
            get { return ShowFooter ? Footer.Font.Height + 4 : 0; }
        }

        /// <summary>First day drawn in the grid: the start of the week holding the 1st.</summary>
        private DateTime GridStart
        {
            get
            {
                int offset = ((int)m_shown.DayOfWeek - (int)Culture.DateTimeFormat.FirstDayOfWeek + 7) % 7;
                return m_shown.AddDays(-offset);
            }
        }

        private Rectangle DayRect(int index)
        {
            Rectangle area = GridArea;
            int w = area.Width / 7, h = area.Height / 6;
            return new Rectangle(area.Left + (index % 7) * w, area.Top + (index / 7) * h, w, h);
        }

        private Rectangle GridArea
        {
            get
            {
                int top = HeaderHeight + WeekdaysHeight + Month.BoxPadding.Top;
                return new Rectangle(Month.BoxPadding.Left, top,
                    Math.Max(7, ClientSize.Width - Month.BoxPadding.Left - Month.BoxPadding.Right),
                    Math.Max(6, ClientSize.Height - top - FooterHeight - Month.BoxPadding.Bottom));
            }
        }

        private bool IsSelectable(DateTime day)
        {
            if (day < MinDate.Date || day > MaxDate.Date)
            {
                return false;
            }
            return SelectTrailingDates || day.Month == m_shown.Month;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            if (Month.BackgroundImage != null)
            {
                g.DrawImage(Month.BackgroundImage, ClientRectangle);
            }

            // Header: arrows and the month's name.
            int hh = HeaderHeight;
            string title = m_shown.ToString("MMMM yyyy", Culture);
            TextRenderer.DrawText(g, title, Header.Font, new Rectangle(0, 0, ClientSize.Width, hh), ForeColor);
            TextRenderer.DrawText(g, "<", Header.Font, new Rectangle(0, 0, hh, hh), ForeColor);
            TextRenderer.DrawText(g, ">", Header.Font, new Rectangle(ClientSize.Width - hh, 0, hh, hh), ForeColor);

            // Week day names.
            Rectangle area = GridArea;
            int w = area.Width / 7;
            Rectangle wdRow = new Rectangle(area.Left, hh, w * 7, WeekdaysHeight);
            using (Brush b = new SolidBrush(Weekdays.BackColor1))
            {
                g.FillRectangle(b, wdRow);
            }
            string[] names = Culture.DateTimeFormat.AbbreviatedDayNames;
            for (int i = 0; i < 7; i++)
            {
                string name = names[((int)Culture.DateTimeFormat.FirstDayOfWeek + i) % 7];
                TextRenderer.DrawText(g, name, Weekdays.Font, new Rectangle(area.Left + i * w, hh, w, WeekdaysHeight), Weekdays.TextColor);
            }

            // Days.
            DateTime day = GridStart;
            for (int i = 0; i < 42; i++, day = day.AddDays(1))
            {
                Rectangle r = DayRect(i);
                Color back = Color.Empty, text = ForeColor, border = Color.Empty;
                if (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
                {
                    back = Month.Colors.Weekend.BackColor1;
                }
                if (day.Month != m_shown.Month)
                {
                    text = Month.Colors.Trailing.Date;
                }
                if (day < MinDate.Date || day > MaxDate.Date)
                {
                    back = Month.Colors.Disabled.BackColor1;
                    text = Month.Colors.Disabled.Date;
                }
                if (m_selected.HasValue && m_selected.Value == day)
                {
                    back = Month.Colors.Selected.BackColor;
                    border = Month.Colors.Selected.Border;
                }
                else if (ShowToday && day == DateTime.Today)
                {
                    border = Month.Colors.Focus.Border;
                }
                if (!back.IsEmpty)
                {
                    using (Brush b = new SolidBrush(back))
                    {
                        g.FillRectangle(b, r);
                    }
                }
                if (!border.IsEmpty)
                {
                    using (Pen p = new Pen(border))
                    {
                        g.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
                    }
                }
                Rectangle textRect = Rectangle.Inflate(r, -Month.Padding.Horizontal, -Month.Padding.Vertical);
                TextRenderer.DrawText(g, day.Day.ToString(Culture), day.Month == m_shown.Month ? Month.DateFont : Month.TextFont, textRect, text);
            }

            if (ShowFooter)
            {
                Rectangle footer = new Rectangle(0, ClientSize.Height - FooterHeight, ClientSize.Width, FooterHeight);
                using (Brush b = new SolidBrush(Footer.BackColor1))
                {
                    g.FillRectangle(b, footer);
                }
                if (Footer.ShowToday)
                {
                    TextRenderer.DrawText(g, DateTime.Today.ToString("d", Culture), Footer.Font, footer, ForeColor);
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int hh = HeaderHeight;
            if (e.Y < hh)
            {
                if (e.X < hh)
                {
                    ShowMonth(m_shown.AddMonths(-1));
                }
                else if (e.X >= ClientSize.Width - hh)
                {
                    ShowMonth(m_shown.AddMonths(1));
                }
                return;
            }
            DateTime day = GridStart;
            for (int i = 0; i < 42; i++, day = day.AddDays(1))
            {
                if (DayRect(i).Contains(e.Location))
                {
                    if (IsSelectable(day))
                    {
                        SelectDate(day);
                        DaySelected?.Invoke(this, new DaySelectedEventArgs(new DateTime[] { day }));
                    }
                    return;
                }
            }
        }
    }
}
