/*
 * A topmost fixed dialog that shows one of three power-shutdown messages and records in Mode which
 * one is on screen. Each public Show method sets Mode first and then hands its text to
 * showMessage, which replaces the label text, shows the form without blocking the caller and
 * brings it to the front. The OK button, also triggered by Enter through AcceptButton, only closes
 * the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace garmeLin.Forms
{
    // Предупреждение о завершении работы ОС
    public class frmWarning : Form
    {
        public enum Modes { Warning, Cancel, WarningBattery }

        private Label labelMessage;

        /// <summary>
        /// Callers read Mode to learn which of the three messages the form is currently showing.
        /// </summary>
        public Modes Mode { get; private set; }

        public frmWarning()
        {
            Text = "Предупреждение";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            TopMost = true;
            ClientSize = new Size(340, 110);
            labelMessage = new Label { Location = new Point(10, 10), Size = new Size(320, 55), TextAlign = ContentAlignment.MiddleCenter };
            Button buttonOK = new Button { Text = "OK", Location = new Point(130, 75), Size = new Size(80, 25) };
            buttonOK.Click += delegate { Close(); };
            Controls.Add(labelMessage);
            Controls.Add(buttonOK);
            AcceptButton = buttonOK;
        }

        // timeleft - секунд до завершения работы ОС
        public void ShowWarning(int timeleft)
        {
            Mode = Modes.Warning;
            showMessage("Отсутствует сетевое питание.\nРабота операционной системы будет завершена через " + timeleft + " сек.");
        }

        public void ShowCancel()
        {
            Mode = Modes.Cancel;
            showMessage("Сетевое питание восстановлено.\nЗавершение работы операционной системы отменено.");
        }

        public void ShowWarningBattery()
        {
            Mode = Modes.WarningBattery;
            showMessage("Низкий заряд батареи ИБП.\nВыполняется завершение работы операционной системы.");
        }

        private void showMessage(string msg)
        {
            labelMessage.Text = msg;
            // Show is modeless, so the caller keeps running; Activate brings the form forward when
            // a later message replaces an earlier one while it is still open.
            Show();
            Activate();
        }
    }
}
