/*
 * Modal yes/cancel window that asks whether to save the view's dimension parameters or restore
 * them from the saved ones. The only result is the public confirmed flag, which the Yes button
 * sets before closing. Closing the window any other way leaves the flag false, so the caller reads
 * it after the window has closed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DimentionLine
{
    /// <summary>
    /// Окно подтверждения сохранения или восстановления параметров размеров на виде
    /// </summary>
    class Confirmation : Form
    {
        /// <summary>
        /// Stays false for Cancel, Esc or the window's close box; only the Yes handler sets it.
        /// </summary>
        public bool confirmed = false;

        public Confirmation(OperationType operationType)
        {
            Text = "Параметры размеров";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(360, 100);

            Label question = new Label();
            question.Location = new Point(12, 15);
            question.Size = new Size(336, 40);
            // Any operationType other than save gets the restore question.
            question.Text = operationType == OperationType.save
                ? "Сохранить параметры размеров на виде?\nРанее сохраненные параметры будут заменены."
                : "Восстановить параметры размеров на виде по сохраненным?";

            Button yesButton = new Button();
            yesButton.Text = "Да";
            yesButton.Location = new Point(192, 65);
            yesButton.Click += (s, e) => { confirmed = true; Close(); };

            Button cancelButton = new Button();
            cancelButton.Text = "Отмена";
            cancelButton.Location = new Point(273, 65);
            cancelButton.Click += (s, e) => Close();

            Controls.Add(question);
            Controls.Add(yesButton);
            Controls.Add(cancelButton);
            // Enter clicks Yes and Esc clicks Cancel, so the keyboard gives the same two outcomes
            // as the buttons.
            AcceptButton = yesButton;
            CancelButton = cancelButton;
        }
    }
}
