/*
 * Shows a fixed-size Eto dialog with a message, a text box, and OK and Cancel buttons, and returns
 * the typed text as its result.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.UI;

using System;

namespace GallaVan
{
    public class DialogPanel : Dialog<string>
    {
        private TextBox m_textbox;
        public DialogPanel(string Title, string message)

        {
            this.Title = Title;
            Padding = new Padding(10);
            Resizable = false;
            Label label = new Label()
            {
                Text = message
            };

            m_textbox = new TextBox() { Text = null };
            DefaultButton = new Button() { Text = "OK" };
            DefaultButton.Click += Save;
            AbortButton = new Button() { Text = "Cancel" };
            // Cancel clears the box and closes with null.
            AbortButton.Click += (sender, e) => { m_textbox.Text = ""; Close(null); };
            var layout = new DynamicLayout { Spacing = new Size(5, 5) };
            layout.AddRow(label, m_textbox);
            // A null row adds empty spacing between the input row and the buttons.
            layout.AddRow(null);
            layout.AddRow(DefaultButton, AbortButton);
            Content = layout;
        }
        /// <summary>
        /// An empty box gives null, the same as Cancel, so callers only need to check for null.
        /// </summary>
        void Save(object sender, EventArgs e) => Close(m_textbox.Text != "" ? m_textbox.Text : null);

        void Cancel(object sender, EventArgs e) { m_textbox.Text = ""; Close(null); }
    }
}
