/*
 * Draws a custom vertical scrollbar that sits over the right edge of one ListBox, RichTextBox or
 * DataGridView and keeps a draggable slider in step with it. On Load the first assigned target is
 * chosen, its wheel and content events are hooked, and a calculate method sizes and places the bar
 * and fills the shared fields 多余Count, 空余长度, 单份空余长度 and bi. Dragging the slider turns its Y
 * position into a first-visible index for the target, while the wheel handlers map the target's
 * scroll position back to a slider position. recheck reruns the sizing after content changes; for
 * a ListBox the host must call it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace CalneDex {
    /// <summary>
    /// Built from a Container panel holding a Track that holds the Slider; during use only the
    /// Slider's Y position and the bar's own size and place change.
    /// </summary>
    public class calnedex : UserControl {
        /// <summary>
        /// Mouse position inside the slider at the press; since the slider follows the cursor, e.Y
        /// minus this Y is the drag step.
        /// </summary>
        Point downpoint;
        /// <summary>
        /// Pixels between the slider's bottom and the track's bottom at the press or at the last
        /// scroll step; MouseUp resets it to 0.
        /// </summary>
        int downY = 0;
        int lineNumber = 0;
        RoundPanel Slider;
        Panel Container;
        RoundPanel Track;
        Color borderColor;
        Color trackColor;
        Color sliderColor;
        Color sliderEnterColor;

        public Color TrackColor {
            get => trackColor;
            set => trackColor = value;
        }
        public Color SliderColor {
            get => sliderColor;
            set => sliderColor = value;
        }
        public Color SliderEnterColor {
            get => sliderEnterColor;
            set => sliderEnterColor = value;
        }
        public Color BorderColor {
            get => borderColor;
            set => borderColor = value;
        }
        public ListBox _ListBox { get; set; }
        public DataGridView _DataGridView { get; set; }
        public RichTextBox _RichTextBox { get; set; }



        int ControlType = -1; //0为ListBox,1为RichTextBox,2为DataGridView以后如果扩展控件类型请按照规定继续扩展
        int richLastY = 0;
        /// <summary>
        /// Items, lines or rows that do not fit in the target's visible area, clamped to at least
        /// 0; also the largest first-visible index set by a drag or wheel mapping.
        /// </summary>
        int 多余Count = 0;
        double 空余长度 = 0;//滑块可以滑动的空余长度
        /// <summary>
        /// Pixels of slider travel per hidden item, that is 空余长度 divided by 多余Count.
        /// </summary>
        double 单份空余长度 = 0;
        /// <summary>
        /// After sizing, the ratio of 空余长度 to the track height.
        /// </summary>
        double bi = 0;

        System.ComponentModel.IContainer components = null;

        public calnedex() {
            InitializeComponent();

        }

        /// <summary>
        /// Only one target is tracked: ListBox wins over RichTextBox, which wins over DataGridView.
        /// The target properties must be set before Load fires, or ControlType stays -1 and nothing
        /// is hooked.
        /// </summary>
        private void calnedex_Load(object sender, EventArgs e) {
            // Starts the slider at the top of the track, matching a target scrolled to its first
            // item.
            Slider.Location = new Point(0, 0);
            Slider.Size = new Size(Track.Width, Slider.Height);
            if (_ListBox != null) {
                ControlType = 0;
                calculateListBoxSliderHeight();
                _ListBox.MouseWheel += _ListBox_MouseWheel;
            } else
            if (_RichTextBox != null) {
                ControlType = 1;
                calculateRichTextBoxSliderHeight();
                _RichTextBox.MouseWheel += _RichTextBox_MouseWheel;
                _RichTextBox.TextChanged += _RichTextBox_TextChanged;
            } else
            if (_DataGridView != null) {
                ControlType = 2;
                calculateDataGridViewSliderHeight();
                _DataGridView.MouseWheel += _DataGridView_MouseWheel;
                _DataGridView.RowsAdded += _DataGridView_RowsAdded;
                _DataGridView.RowsRemoved += _DataGridView_RowsRemoved;
            }
        }

        private void _RichTextBox_TextChanged(object sender, EventArgs e) {
            recheck();
        }

        private void _DataGridView_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e) {
            recheck();
        }

        private void _DataGridView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e) {
            recheck();
        }
        //请手动监控Listview或Textbox的内容变化，然后调用此方法 例_DataGridView.DataSource = new List<string>();后请调用hslider1.recheck();
        public void recheck() {
            if (ControlType == 0) {
                calculateListBoxSliderHeight();
                if (Slider.Location.Y > Track.Height - Slider.Height) {
                    Slider.Location = new Point(Slider.Location.X, Track.Height - Slider.Height);
                }
            }
            if (ControlType == 1) {
                calculateRichTextBoxSliderHeight();
                if (Slider.Location.Y > Track.Height - Slider.Height) {
                    Slider.Location = new Point(Slider.Location.X, Track.Height - Slider.Height);
                }
            }
            if (ControlType == 2) {
                calculateDataGridViewSliderHeight();
                if (Slider.Location.Y > Track.Height - Slider.Height) {
                    Slider.Location = new Point(Slider.Location.X, Track.Height - Slider.Height);
                }
            }
            // The track colour is applied only when all four channels are nonzero, so a colour
            // with any zero channel leaves the track unchanged.
            if (TrackColor.A != 0 && TrackColor.R != 0 && TrackColor.G != 0 && TrackColor.B != 0) {
                Track.BackColor = TrackColor;
            }
        }

        /// <summary>
        /// Example: a 200 px ListBox with 20 px items and 40 items gives Height 198, track 196, 10
        /// visible, 多余Count 30, bi 0.75, spare 147, slider 49 and 单份空余长度 4.9.
        /// </summary>
        private void calculateListBoxSliderHeight() {
            Height = _ListBox.Height - 2;
            Width = 17;
            // Overlays the ListBox's right edge, 18 px in and 1 px down; both Locations are in
            // parent coordinates, so they line up only when both controls share a parent.
            Location = new Point(_ListBox.Location.X + _ListBox.Width - 18, _ListBox.Location.Y + 1);
            Track.Location = new Point(1, 1);
            Track.Size = new Size(Width - 2, Height - 2);
            // Visible item count uses integer division, so a partly shown last item is not
            // counted.
            多余Count = _ListBox.Items.Count - (_ListBox.Height / _ListBox.ItemHeight);
            多余Count = 多余Count <= 0 ? 0 : 多余Count;
            bi = (double)多余Count / _ListBox.Items.Count;
            if (_ListBox.Items.Count == 0) {
                bi = 0;
            }
            空余长度 = bi * Track.Height;
            单份空余长度 = 空余长度 / 多余Count;
            int sliderHeight = (int)(Track.Height - (bi * Track.Height));
            // The bar hides itself when everything fits, since 多余Count 0 makes the slider as tall
            // as the track.
            if (sliderHeight < Track.Height) {
                Visible = true;
            } else {
                Visible = false;
            }
            // Enforces a 22 px minimum grip, then recomputes the spare length and ratio so drag
            // math uses the clamped height.
            sliderHeight = sliderHeight < 22 ? 22 : sliderHeight;
            空余长度 = Track.Height - sliderHeight;
            单份空余长度 = 空余长度 / 多余Count;
            bi = 空余长度 / Track.Height;
            Slider.Size = new Size(Track.Width - 4, sliderHeight);
        }

        /// <summary>
        /// Same proportional sizing as the ListBox version, but the track spans the full height and
        /// is 10 px wide with the slider matching it.
        /// </summary>
        private void calculateRichTextBoxSliderHeight() {
            Height = _RichTextBox.Height + 1;
            Width = 17;
            Track.Height = Height;
            Track.Width = Width - 7;
            Location = new Point(_RichTextBox.Location.X + _RichTextBox.Width - 17, _RichTextBox.Location.Y);
            // Visible lines are estimated as height over font height plus 3; e.g. a 200 px box
            // with a 17 px font counts 10 lines.
            int lineCount = _RichTextBox.Height / (_RichTextBox.Font.Height + 3);
            多余Count = _RichTextBox.Lines.Count() - lineCount;
            多余Count = 多余Count <= 0 ? 0 : 多余Count;
            bi = (double)多余Count / _RichTextBox.Lines.Count();
            if (_RichTextBox.Lines.Count() == 0) {
                bi = 0;
            }
            空余长度 = bi * Track.Height;
            单份空余长度 = 空余长度 / 多余Count;
            int sliderHeight = (int)(Track.Height - (bi * Track.Height));
            if (sliderHeight < Track.Height) {
                Visible = true;
            } else {
                Visible = false;
            }
            sliderHeight = sliderHeight < 22 ? 22 : sliderHeight;
            空余长度 = Track.Height - sliderHeight;
            单份空余长度 = 空余长度 / 多余Count;
            bi = 空余长度 / Track.Height;
            Slider.Size = new Size(Track.Width, sliderHeight);
            // Puts the slider at the track bottom on each recalculation, including every text
            // change that calls recheck.
            Slider.Location = new Point(Slider.Location.X, Track.Height - Slider.Height);
        }
        /// <summary>
        /// Same proportional sizing as the ListBox version, with the track filling the whole bar.
        /// </summary>
        private void calculateDataGridViewSliderHeight() {
            Height = _DataGridView.Height;
            Width = 17;
            Location = new Point(_DataGridView.Location.X + _DataGridView.Width - 17, _DataGridView.Location.Y);
            Track.Location = new Point(0, 0);
            Track.Size = new Size(Width, Height);
            int i = 0;
            if (_DataGridView.ColumnHeadersVisible) {
                i = _DataGridView.ColumnHeadersHeight;
            }
            // Visible rows exclude the header when it is shown; e.g. height 300, header 23, row
            // template 22 gives 277 / 22 = 12 rows.
            int high = (_DataGridView.Height - i) / _DataGridView.RowTemplate.Height;
            多余Count = _DataGridView.Rows.Count - high;
            多余Count = 多余Count <= 0 ? 0 : 多余Count;
            bi = (double)多余Count / _DataGridView.Rows.Count;
            if (_DataGridView.Rows.Count == 0) {
                bi = 0;
            }
            空余长度 = bi * Track.Height;
            单份空余长度 = 空余长度 / 多余Count;
            int sliderHeight = (int)(Track.Height - (bi * Track.Height));
            if (sliderHeight < Track.Height) {
                Visible = true;
            } else {
                Visible = false;
            }
            sliderHeight = sliderHeight < 22 ? 22 : sliderHeight;
            空余长度 = Track.Height - sliderHeight;
            单份空余长度 = 空余长度 / 多余Count;
            bi = 空余长度 / Track.Height;
            Slider.Size = new Size(Track.Width - 4, sliderHeight);
        }

        /// <summary>
        /// Hover swaps the slider's Back between SliderEnterColor and SliderColor.
        /// </summary>
        private void Slider_MouseEnter(object sender, EventArgs e) {
            Slider.Back = SliderEnterColor;
        }

        private void Slider_MouseLeave(object sender, EventArgs e) {
            Slider.Back = SliderColor;
        }

        private void Slider_MouseDown(object sender, MouseEventArgs e) {
            downpoint = new Point(e.X, e.Y);
            // Records downY for the drag threshold in MouseMove.
            downY = Track.Height - Slider.Location.Y - Slider.Height;
        }

        /// <summary>
        /// Moves the slider with a left-button drag, then scrolls the target only after the slider
        /// has moved at least one 单份空余长度 step since the last scroll.
        /// </summary>
        private void Slider_MouseMove(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                // Clamps the new top to the range 0 through track height minus slider height.
                int temp = Slider.Location.Y + e.Y - downpoint.Y;
                if (temp <= 0) { temp = 0; }
                if (temp >= Track.Height - Slider.Height) { temp = Track.Height - Slider.Height; }
                Slider.Location = new Point(Slider.Location.X, temp);
                // Simplifies to Y * 多余Count / 空余长度; with spare 147 and 多余Count 30, a slider at Y
                // 49 gives index 10.
                int index = (int)((double)Slider.Location.Y / (Track.Height - Slider.Height) * 空余长度 / 单份空余长度);
                if (ControlType == 0) {
                    int nowY = Track.Height - Slider.Location.Y - Slider.Height;
                    int dtY = downY - nowY;
                    // A negative dtY means the slider moved down; with 单份空余长度 4.9, a 3 px move
                    // truncates to 0 and skips scrolling while 5 px gives 1.
                    int count = (int)(dtY / 单份空余长度);
                    lineNumber = _ListBox.TopIndex;
                    if (count != 0) {
                        _ListBox.TopIndex = index;
                        downY = Track.Height - Slider.Location.Y - Slider.Height;
                    }
                    // Both ends snap exactly so rounding in index cannot leave the list short of
                    // its first or last position.
                    if (Slider.Location.Y == Track.Height - Slider.Height) {
                        _ListBox.TopIndex = 多余Count;
                    }
                    if (Slider.Location.Y == 0) {
                        _ListBox.TopIndex = 0;
                    }
                } else if (ControlType == 1) {
                    int nowY = Track.Height - Slider.Location.Y - Slider.Height;
                    int dtY = downY - nowY;
                    int count = (int)(dtY / 单份空余长度);
                    if (count != 0) {
                        // Scrolling works by placing a zero-length selection at the start of line
                        // index, which discards any user selection. Any exception here is swallowed
                        // and leaves the text where it is.
                        try {
                            _RichTextBox.SelectionStart = _RichTextBox.GetFirstCharIndexFromLine(index);
                            _RichTextBox.SelectionLength = 0;
                            _RichTextBox.ScrollToCaret();
                            downY = Track.Height - Slider.Location.Y - Slider.Height;
                        } catch { }
                    }
                } else if (ControlType == 2) {
                    int nowY = Track.Height - Slider.Location.Y - Slider.Height;
                    int dtY = downY - nowY;
                    int count = (int)(dtY / 单份空余长度);
                    if (count != 0) {
                        _DataGridView.FirstDisplayedScrollingRowIndex = index;
                        downY = Track.Height - Slider.Location.Y - Slider.Height;
                    }
                    // At the track bottom the grid is forced to show its last rows.
                    if (Slider.Location.Y == Track.Height - Slider.Height) {
                        _DataGridView.FirstDisplayedScrollingRowIndex = 多余Count;
                    }
                }


            }
        }

        private void Slider_MouseUp(object sender, MouseEventArgs e) {
            // Clears the press reference so the next drag starts from a fresh MouseDown.
            downY = 0;
        }

        /// <summary>
        /// The work runs on a new thread that Invokes back to the UI thread, so the mapping reads
        /// TopIndex after the ListBox has handled the wheel.
        /// </summary>
        private void _ListBox_MouseWheel(object sender, MouseEventArgs e) {
            Thread thread = new Thread(new ThreadStart(()=>{
                this.Invoke(new MethodInvoker(()=> {
                    // Maps first-visible index to slider top; e.g. TopIndex 15 of 多余Count 30 with
                    // 147 px spare gives 73.
                    int location = (int)((double)_ListBox.TopIndex / 多余Count * (Track.Height - Slider.Height));
                    if (location <= 0) { location = 0; }
                    if (location >= Track.Height - Slider.Height) { location = Track.Height - Slider.Height; }
                    int nowlocation = Slider.Location.Y;
                    // Steps toward the target position for 30 passes with 1 ms sleeps, and the
                    // last pass places the slider exactly on the target.
                    for (int i = 0; i < 30; i++) {
                        Slider.Location = new Point(Slider.Location.X, nowlocation + (int)((location - nowlocation) / 30.0));
                        if (i == 29) {
                            Slider.Location = new Point(Slider.Location.X, location);
                        }
                        Thread.Sleep(1);
                    }
                }));
            }));
            thread.Start();
        }

        private void _RichTextBox_MouseWheel(object sender, MouseEventArgs e) {
            new Thread(delegate () {
                this.Invoke(new MethodInvoker(() => {
                    // Read after this handler returns, as for the ListBox, so the first visible line
                    // already holds the wheel scroll.
                    int index = _RichTextBox.GetCharIndexFromPosition(new Point(0, 0));
                    int current_line = _RichTextBox.GetLineFromCharIndex(index);
                    // Same mapping as the ListBox, using the line of the character at the box's
                    // top-left corner as the first visible line.
                    int location = (int)((double)(Track.Height - Slider.Height) / 多余Count * current_line);
                    if (location <= 0) { location = 0; }
                    if (location >= Track.Height - Slider.Height) { location = Track.Height - Slider.Height; }
                    if (e.Delta < 0) {
                        if (location == richLastY) {
                            if (richLastY != 0) {
                                location = Track.Height - Slider.Height + 1;
                                richLastY = location;
                            }
                        }
                    }

                    int nowlocation = Slider.Location.Y;
                    // Each pass sets the slider one thirtieth of the way from its starting point;
                    // the final pass sets the exact target.
                    for (int i = 0; i < 30; i++) {
                        Slider.Location = new Point(Slider.Location.X, nowlocation + ((location - nowlocation) / 30));
                        if (i == 29) {
                            Slider.Location = new Point(Slider.Location.X, location);
                        }
                    }
                }));
            }).Start();
        }

        private void _DataGridView_MouseWheel(object sender, MouseEventArgs e) {
            Thread thread = new Thread(new ThreadStart(()=>{
                // Waits 10 ms before marshalling to the UI thread so
                // FirstDisplayedScrollingRowIndex reflects the wheel scroll.
                Thread.Sleep(10);
                this.Invoke(new MethodInvoker(()=> {
                    int index = _DataGridView.FirstDisplayedScrollingRowIndex;
                    int location = (int)((double)index / 多余Count * (Track.Height - Slider.Height));
                    if (location <= 0) { location = 0; }
                    if (location >= Track.Height - Slider.Height) { location = Track.Height - Slider.Height; }
                    int nowlocation = Slider.Location.Y;
                    for (int i = 0; i < 30; i++) {
                        Slider.Location = new Point(Slider.Location.X, nowlocation + (int)((location - nowlocation) / 30.0));
                        if (i == 29) {
                            Slider.Location = new Point(Slider.Location.X, location);
                        }
                        Thread.Sleep(1);
                    }
                }));
            }));
            thread.Start();
        }

        /// <summary>
        /// Draws a 1 px border on the top, right and bottom of the container only, in gray unless
        /// BorderColor has all four channels nonzero.
        /// </summary>
        private void Container_Paint(object sender, PaintEventArgs e) {
            Color borderColor = Color.FromArgb(160, 160, 160);
            if (BorderColor.R != 0 && BorderColor.A != 0 && BorderColor.G != 0 && BorderColor.B != 0) {
                borderColor = BorderColor;
            }
            ControlPaint.DrawBorder(e.Graphics, Container.ClientRectangle, borderColor, 1, ButtonBorderStyle.None,
borderColor, 1, ButtonBorderStyle.Solid,
borderColor, 1, ButtonBorderStyle.Solid,
borderColor, 1, ButtonBorderStyle.Solid);
        }
        #region 组件设计器生成的代码

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing) {
            // Child controls such as Container, Track and Slider are disposed through
            // base.Dispose, since WinForms disposes a control's children with it.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent() {
            this.Container = new System.Windows.Forms.Panel();
            this.Track = new RoundPanel();
            this.Slider = new RoundPanel();
            this.Container.SuspendLayout();
            this.Track.SuspendLayout();
            this.SuspendLayout();
            // 
            // Container
            // 
            this.Container.BackColor = System.Drawing.Color.White;
            this.Container.Controls.Add(this.Track);
            this.Container.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Container.Location = new System.Drawing.Point(0, 0);
            this.Container.Name = "Container";
            this.Container.Size = new System.Drawing.Size(17, 347);
            this.Container.TabIndex = 1;
            this.Container.Paint += new System.Windows.Forms.PaintEventHandler(this.Container_Paint);
            // 
            // Track
            // 
            this.Track.Back = System.Drawing.Color.FromArgb(((int)(((byte)(193)))), ((int)(((byte)(219)))), ((int)(((byte)(254)))));
            this.Track.BackColor = System.Drawing.Color.White;
            this.Track.Controls.Add(this.Slider);
            this.Track.Dock = System.Windows.Forms.DockStyle.Right;
            this.Track.Location = new System.Drawing.Point(0, 0);
            this.Track.MatrixRound = 18;
            this.Track.Name = "Track";
            this.Track.Size = new System.Drawing.Size(17, 347);
            this.Track.TabIndex = 1;
            // 
            // Slider
            // 
            this.Slider.Back = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(146)))), ((int)(((byte)(237)))));
            this.Slider.BackColor = System.Drawing.Color.Transparent;
            this.Slider.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Slider.Location = new System.Drawing.Point(3, 46);
            this.Slider.MatrixRound = 15;
            this.Slider.Name = "Slider";
            this.Slider.Size = new System.Drawing.Size(10, 56);
            this.Slider.TabIndex = 0;
            this.Slider.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Slider_MouseDown);
            this.Slider.MouseEnter += new System.EventHandler(this.Slider_MouseEnter);
            this.Slider.MouseLeave += new System.EventHandler(this.Slider_MouseLeave);
            this.Slider.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Slider_MouseMove);
            this.Slider.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Slider_MouseUp);
            // 
            // calnedex
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.Container);
            this.Name = "calnedex";
            this.Size = new System.Drawing.Size(17, 347);
            this.Load += new System.EventHandler(this.calnedex_Load);
            this.Container.ResumeLayout(false);
            this.Track.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
