using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using JallaRel.Common.Design;

namespace JallaRel.Common.Addin
{
    /// <summary>
    /// The licence information dialog's results: one line a row of the table (its kind, project and
    /// finding), with a button for the row's fix action whose Tag is the row.
    /// </summary>
    internal class LicenseResultsView : UserControl
    {
        public Panel panel;
        private EventHandler fixHandler;
        private DataTable table;

        public LicenseResultsView()
        {
            panel = new Panel();
            panel.AutoScroll = true;
            Controls.Add(panel);
            Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        }

        public DataTable Table
        {
            get { return table; }
        }

        public void AddFixHandler(EventHandler handler)
        {
            fixHandler += handler;
        }

        /// <summary>
        /// Lays the rows out in the panel and sizes the panel to them.
        /// </summary>
        public void SetTable(DataTable table)
        {
            this.table = table;
            panel.Controls.Clear();
            int width = Math.Max(Width, 400);
            int y = 4;
            foreach (DataRow row in table.Rows)
            {
                ValidationState action = (ValidationState)(int)row["Action"];
                Label text = new Label();
                text.Location = new Point(4, y);
                int textWidth = width - (action == ValidationState.None ? 8 : 128);
                text.ForeColor = (EditorMode)(int)row["Type"] == EditorMode.Error ? Color.DarkRed : SystemColors.ControlText;
                EnvDTE.Project project = row["Project"] as EnvDTE.Project;
                text.Text = (EditorMode)(int)row["Type"] + ": " + (project != null ? project.Name + ": " : "") + row["Description"];
                text.Size = new Size(textWidth, TextRenderer.MeasureText(text.Text, text.Font, new Size(textWidth, 0), TextFormatFlags.WordBreak).Height + 2);
                panel.Controls.Add(text);
                int height = text.Height;
                if (action != ValidationState.None)
                {
                    Button fix = new Button();
                    fix.Text = FixText(action);
                    fix.Tag = row;
                    fix.Location = new Point(width - 120, y);
                    fix.Size = new Size(112, 23);
                    fix.Click += delegate(object sender, EventArgs e) { if (fixHandler != null) fixHandler(sender, e); };
                    panel.Controls.Add(fix);
                    height = Math.Max(height, fix.Height);
                }
                y += height + 6;
            }
            panel.Size = new Size(width, y);
        }

        private static string FixText(ValidationState action)
        {
            switch (action)
            {
                case ValidationState.EmbedResource:
                    return "Embed resource";
                case ValidationState.FixLicense:
                    return "Fix license";
                case ValidationState.AddReference:
                    return "Add reference";
            }
            return "Add license file";
        }

        /// <summary>
        /// Fits the view to its rows (keepSize: the view keeps the size it was given) and lets the
        /// panel fill it, scrolling when the rows are longer.
        /// </summary>
        public void UpdateLayout(bool keepSize)
        {
            if (!keepSize)
                Size = new Size(Width, Math.Min(panel.Height, Parent == null ? panel.Height : Math.Max(40, Parent.ClientSize.Height - Top - 40)));
            panel.Dock = DockStyle.Fill;
        }
    }
}
