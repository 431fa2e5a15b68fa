using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CalneDex {
    static class Program {
        /// <summary>
        /// Windows Forms controls must be created and run on a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        static void Main() {
            Form form = new Form { Text = "CalneDex", ClientSize = new Size(640, 300) };
            ListBox listBox = new ListBox { Location = new Point(10, 10), Size = new Size(200, 280) };
            listBox.Items.AddRange(Enumerable.Range(1, 100).Select(i => (object)("Item " + i)).ToArray());
            // The native scroll bar is turned off so only the calnedex bar drawn over this box
            // shows.
            RichTextBox richTextBox = new RichTextBox { Location = new Point(220, 10), Size = new Size(200, 280), ScrollBars = RichTextBoxScrollBars.None };
            richTextBox.Text = string.Join("\n", Enumerable.Range(1, 100).Select(i => "Line " + i));
            DataGridView dataGridView = new DataGridView { Location = new Point(430, 10), Size = new Size(200, 280), ScrollBars = ScrollBars.None };
            dataGridView.Columns.Add("Row", "Row");
            for (int i = 1; i <= 100; i++) {
                dataGridView.Rows.Add("Row " + i);
            }
            // The bars go into Controls before their targets, so they come earlier in z-order and
            // draw in front of the controls they overlap.
            form.Controls.Add(new calnedex { _ListBox = listBox, SliderColor = Color.SteelBlue, SliderEnterColor = Color.RoyalBlue });
            form.Controls.Add(new calnedex { _RichTextBox = richTextBox, SliderColor = Color.SteelBlue, SliderEnterColor = Color.RoyalBlue });
            form.Controls.Add(new calnedex { _DataGridView = dataGridView, SliderColor = Color.SteelBlue, SliderEnterColor = Color.RoyalBlue });
            form.Controls.AddRange(new Control[] { listBox, richTextBox, dataGridView });
            Application.Run(form);
        }
    }
}
