/*
 * Two Eto dialogs. DialogPanel shows a message label beside a text box and closes with the typed
 * text as its string result. AlertPanel shows a message with a single OK button. In DialogPanel,
 * OK returns the text, or null when the box is empty. Cancel clears the box and returns null, so
 * an empty OK and a Cancel give callers the same result.
 */
using Eto.Drawing;
using Eto.Forms;
using System.Windows.Forms.Design;

namespace MuQ
{

    public class DialogPanel : Dialog<string>
    {
        TextBox m_textbox;

        public DialogPanel(string Title, string message)
        {
            this.Title = Title;
            Padding = new Padding(10);
            Resizable = false;
            var lb_core = new Label()
            {
                Text = message
            };
            // The box starts with no text, so pressing OK straight away closes with null.
            m_textbox = new TextBox
            {
                Text = null
            };
            DefaultButton = new Button { Text = "OK", };
            DefaultButton.Click += OnOkClick;

            AbortButton = new Button { Text = "Cancel" };
            // Clearing the box before closing keeps its text from looking like an answer if the
            // box is read after Cancel.
            AbortButton.Click += (sender, e) =>
            {
                m_textbox.Text = "";
                base.Close(null);
            };
 

            var layout = new DynamicLayout { Spacing = new Size(5, 5) };

            layout.AddRow(lb_core, m_textbox);
            layout.AddRow();
            layout.AddRow(DefaultButton, AbortButton);

            Content = layout;
        }

        private void OnOkClick(object sender, System.EventArgs e)
        {
            // Comparing with "" maps an empty entry to null, matching what Cancel returns.
            base.Close(m_textbox.Text != ""?m_textbox.Text : null); 
        }

        private void OnCancelClick(object sender, System.EventArgs e)
        {
            m_textbox.Text = "";
            base.Close(null);
        }
    }
    public class AlertPanel : Dialog
    {
        public AlertPanel(string alert)
        {
            Title = "Registeration";
            Padding = new Padding(10);
            Resizable = false;
            var lb_core = new Label()
            {
                Text = alert
            };

            // The OK button is used as the abort button, so the dialog's cancel action closes it
            // the same way as a click.
            AbortButton = new Button { Text = "OK" };
            AbortButton.Click += (sender, e) => this.Close();

            var layout = new DynamicLayout { Spacing = new Size(5, 5) };

            layout.AddRow(lb_core);
            layout.AddRow();
            layout.AddRow(DefaultButton, AbortButton);

            Content = layout;
        }

        private void OnCloseClick(object sender, System.EventArgs e)
        {
            this.Close();
        }
    }
}
