using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalneDex.Tests {
    /// <summary>
    /// xUnit builds a fresh instance per test, so each test gets its own form, disposed afterwards.
    /// </summary>
    public class CalneDexTests : IDisposable {
        readonly Form form = new Form { ClientSize = new Size(400, 400) };

        public void Dispose() {
            form.Dispose();
        }

        /// <summary>
        /// The bar is added before its target so it stays in front. DoEvents lets handles and
        /// layout settle before the test measures anything.
        /// </summary>
        calnedex Show(Control target, calnedex bar) {
            form.Controls.Add(bar);
            form.Controls.Add(target);
            form.Show();
            Application.DoEvents();
            return bar;
        }

        /// <summary>
        /// The bar's first child holds the track, and the track's first child is the thumb.
        /// </summary>
        static RoundPanel Track(calnedex bar) => (RoundPanel)bar.Controls[0].Controls[0];
        static RoundPanel Thumb(calnedex bar) => (RoundPanel)Track(bar).Controls[0];

        /// <summary>
        /// The On* handlers are protected, so reflection is the only way to raise them from here.
        /// </summary>
        static void Raise(Control control, string name, EventArgs e) {
            typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }

        // Presses the thumb, moves it so its top lands at y, and lets it go.
        static void Drag(calnedex bar, int y) {
            RoundPanel thumb = Thumb(bar);
            Raise(thumb, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            // The move is taken relative to the press point at y 5, so the thumb shifts by y -
            // Top. With Top 40 and y 100 the event goes to 65, a 60 pixel move, and the thumb
            // lands at 100.
            Raise(thumb, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 5, 5 + y - thumb.Top, 0));
            Raise(thumb, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
        }

        static void Wheel(Control target, int delta) {
            target.Focus();
            Raise(target, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 10, 10, delta));
        }

        /// <summary>
        /// Gives up silently after 5 seconds; the assertion that follows then reports the failure.
        /// </summary>
        static void WaitFor(Func<bool> arrived) {
            Stopwatch watch = Stopwatch.StartNew();
            while (!arrived() && watch.ElapsedMilliseconds < 5000) {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        static ListBox List(int count) {
            ListBox list = new ListBox { Location = new Point(10, 20), Size = new Size(150, 200) };
            list.Items.AddRange(Enumerable.Range(0, count).Select(i => (object)i).ToArray());
            return list;
        }

        static string Lines(int count) => string.Join("\n", Enumerable.Range(0, count).Select(i => "line " + i));

        /// <summary>
        /// Thumb height is the track minus the hidden share. With track 198, 86 of 100 hidden: 198
        /// - 170.28 = 27.72, truncated to 27.
        /// </summary>
        static int ShareOf(int track, int hidden, int total) => (int)(track - (double)hidden / total * track);

        [Fact]
        public void ListBoxBar_SitsOverTheListAndScrollsItByDragAndWheel() {
            ListBox list = List(100);
            calnedex bar = Show(list, new calnedex { _ListBox = list });
            RoundPanel track = Track(bar), thumb = Thumb(bar);
            // The bar is 17 wide, ends one pixel inside the list's right edge, and sits one pixel
            // inside the top and bottom (20 + 1, 200 - 2).
            Assert.Equal(new Rectangle(10 + 150 - 18, 21, 17, 198), bar.Bounds);
            int hidden = 100 - list.Height / list.ItemHeight;
            Assert.Equal(ShareOf(track.Height, hidden, 100), thumb.Height);
            int travel = track.Height - thumb.Height;

            Drag(bar, travel / 2);
            Assert.Equal(travel / 2, thumb.Top);
            Assert.Equal((int)((double)(travel / 2) / travel * hidden), list.TopIndex);
            // The last pixel is less than one item's travel, so only the snap reaches the end.
            Drag(bar, travel - 1);
            Drag(bar, travel);
            Assert.Equal(hidden, list.TopIndex);
            Drag(bar, 0);
            Assert.Equal(0, list.TopIndex);

            list.TopIndex = 30;
            Wheel(list, -120);
            Func<int> place = () => (int)((double)list.TopIndex / hidden * travel);
            WaitFor(() => thumb.Top == place());
            // The last drag left the thumb at 0, so this shows the wheel actually moved it.
            Assert.NotEqual(0, thumb.Top);
            Assert.Equal(place(), thumb.Top);
        }

        [Fact]
        public void RichTextBoxBar_FollowsTheTextAndScrollsItByDragAndWheel() {
            RichTextBox text = new RichTextBox { Location = new Point(10, 10), Size = new Size(150, 200), Text = Lines(100) };
            calnedex bar = Show(text, new calnedex { _RichTextBox = text });
            RoundPanel track = Track(bar), thumb = Thumb(bar);
            // The test counts a text line as Font.Height + 3 pixels tall.
            Func<int, int> hidden = lines => lines - text.Height / (text.Font.Height + 3);
            Assert.Equal(ShareOf(track.Height, hidden(100), 100), thumb.Height);
            // After the text is filled, the thumb sits at the bottom of its travel.
            Assert.Equal(track.Height - thumb.Height, thumb.Top);

            text.Text = Lines(40);
            Assert.Equal(ShareOf(track.Height, hidden(40), 40), thumb.Height);
            Assert.Equal(track.Height - thumb.Height, thumb.Top);
            int travel = track.Height - thumb.Height;

            // A selection is set first, so the drag can be seen to collapse it to the start of the
            // target line.
            text.Select(3, 5);
            Drag(bar, travel / 2);
            int line = (int)((double)(travel / 2) / travel * hidden(40));
            Assert.Equal(text.GetFirstCharIndexFromLine(line), text.SelectionStart);
            Assert.Equal(0, text.SelectionLength);

            text.Select(text.GetFirstCharIndexFromLine(30), 0);
            text.ScrollToCaret();
            Wheel(text, -120);
            // Windows scrolls the text only after the MouseWheel event; the thumb follows the line shown then.
            text.Select(text.GetFirstCharIndexFromLine(35), 0);
            text.ScrollToCaret();
            int first = text.GetLineFromCharIndex(text.GetCharIndexFromPosition(Point.Empty));
            int place = (int)((double)travel / hidden(40) * first);
            WaitFor(() => thumb.Top == place);
            // This keeps the check from passing with the thumb still where the drag left it.
            Assert.NotEqual(travel / 2, place);
            Assert.Equal(place, thumb.Top);
        }

        [Fact]
        public void DataGridViewBar_FollowsTheRowsAndScrollsThemByDragAndWheel() {
            // Without this, the blank new-row line would count as one more row.
            DataGridView grid = new DataGridView { Location = new Point(10, 10), Size = new Size(200, 200), AllowUserToAddRows = false };
            grid.Columns.Add("c", "c");
            grid.Rows.Add(20);
            calnedex bar = Show(grid, new calnedex { _DataGridView = grid });
            RoundPanel track = Track(bar), thumb = Thumb(bar);
            int shown = (grid.Height - grid.ColumnHeadersHeight) / grid.RowTemplate.Height;
            Assert.Equal(ShareOf(track.Height, 20 - shown, 20), thumb.Height);
            // The thumb resizes on both adding and removing rows, with no recheck call.
            grid.Rows.Add(20);
            Assert.Equal(ShareOf(track.Height, 40 - shown, 40), thumb.Height);
            grid.Rows.RemoveAt(0);
            Assert.Equal(ShareOf(track.Height, 39 - shown, 39), thumb.Height);
            int hidden = 39 - shown, travel = track.Height - thumb.Height;

            Drag(bar, travel / 2);
            Assert.Equal((int)((double)(travel / 2) / travel * hidden), grid.FirstDisplayedScrollingRowIndex);
            Drag(bar, travel - 1);
            Drag(bar, travel);
            Assert.Equal(hidden, grid.FirstDisplayedScrollingRowIndex);

            grid.FirstDisplayedScrollingRowIndex = 10;
            Wheel(grid, -120);
            Func<int> place = () => (int)((double)grid.FirstDisplayedScrollingRowIndex / hidden * travel);
            WaitFor(() => thumb.Top == place());
            Assert.Equal(place(), thumb.Top);
        }

        [Fact]
        public void Recheck_ResizesThumbPullsItBackAndAppliesTrackColor() {
            ListBox list = List(100);
            calnedex bar = Show(list, new calnedex { _ListBox = list, TrackColor = Color.FromArgb(255, 1, 2, 3) });
            RoundPanel track = Track(bar), thumb = Thumb(bar);
            // The thumb is at the bottom of its travel before the list shrinks, so recheck has to
            // pull it back inside the new range.
            Drag(bar, track.Height - thumb.Height);
            for (int i = 0; i < 50; i++) {
                list.Items.RemoveAt(0);
            }
            bar.recheck();
            Assert.Equal(ShareOf(track.Height, 50 - list.Height / list.ItemHeight, 50), thumb.Height);
            Assert.Equal(track.Height - thumb.Height, thumb.Top);
            Assert.Equal(Color.FromArgb(255, 1, 2, 3), track.BackColor);
        }

        [Fact]
        public void Colours_PaintThumbOnHoverAndBorder() {
            ListBox list = List(100);
            calnedex bar = Show(list, new calnedex { _ListBox = list, SliderColor = Color.Navy, SliderEnterColor = Color.Orange, BorderColor = Color.FromArgb(255, 10, 20, 30) });
            RoundPanel thumb = Thumb(bar);
            Raise(thumb, "OnMouseEnter", EventArgs.Empty);
            Assert.Equal(Color.Orange, thumb.Back);
            Raise(thumb, "OnMouseLeave", EventArgs.Empty);
            Assert.Equal(Color.Navy, thumb.Back);
            Assert.Equal(Color.FromArgb(255, 10, 20, 30), TopLeftOfBorder(bar));
        }

        static Color TopLeftOfBorder(calnedex bar) {
            Control container = bar.Controls[0];
            using (Bitmap picture = new Bitmap(container.Width, container.Height)) {
                container.DrawToBitmap(picture, new Rectangle(Point.Empty, container.Size));
                // Pixel (1, 0) is on the top border, just past the corner.
                return picture.GetPixel(1, 0);
            }
        }

        [Fact]
        public void ColourRules_KeepDefaultsWhenAChannelIsZero() {
            ListBox list = List(100);
            // Red has zero green and blue, and Yellow has zero blue. Both are ignored, so the
            // white track and the 160 grey border stay.
            calnedex bar = Show(list, new calnedex { _ListBox = list, TrackColor = Color.Red, BorderColor = Color.Yellow });
            bar.recheck();
            Assert.Equal(Color.White, Track(bar).BackColor);
            Assert.Equal(Color.FromArgb(255, 160, 160, 160), TopLeftOfBorder(bar));
        }

        [Fact]
        public void RoundPanel_PaintsRoundedBackOverBackColor() {
            ListBox list = List(100);
            calnedex bar = Show(list, new calnedex { _ListBox = list });
            RoundPanel track = Track(bar);
            using (Bitmap picture = new Bitmap(track.Width, track.Height)) {
                track.DrawToBitmap(picture, new Rectangle(Point.Empty, track.Size));
                // The rounded corner leaves BackColor showing, while the inside is painted with
                // Back.
                Assert.Equal(track.BackColor.ToArgb(), picture.GetPixel(0, 0).ToArgb());
                Assert.Equal(track.Back.ToArgb(), picture.GetPixel(track.Width / 2, track.Height - 2).ToArgb());
                Assert.Equal(track.Back.ToArgb(), picture.GetPixel(2, track.Height / 2).ToArgb());
            }
        }

        [Fact]
        public void ThumbHeight_HasA22PixelFloorAndBarHidesWhenAllFits() {
            // With 2000 items the computed share truncates to about 1 pixel, so the 22 pixel floor
            // applies.
            ListBox list = List(2000);
            calnedex bar = Show(list, new calnedex { _ListBox = list });
            Assert.Equal(22, Thumb(bar).Height);
            Assert.True(bar.Visible);
            list.Items.Clear();
            // A single item fits in the list, so nothing is hidden and the bar hides.
            list.Items.Add(1);
            bar.recheck();
            Assert.False(bar.Visible);
        }
    }
}
