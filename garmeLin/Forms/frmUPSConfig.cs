/*
 * Settings dialog built entirely in code, with six tabs: a read-only summary of UPS parameters and
 * flags, controlled-outlet buttons, manual and scheduled battery tests, OS shutdown options, the
 * remote shutdown server, and the alarm sound. Controls are filled from static state in Global,
 * ShutdownManager and RemoteShutdowner.main when the form is built. Settings change only when OK
 * or Apply runs applyConfig. Command buttons and schedule edits act at once: commands go through
 * sendUpsCommand, and schedule changes write the table and reload BatteryTestManager. A one-second
 * timer refreshes the outlet and test labels, and the form registers with RemoteShutdowner for
 * client updates, unregistering when it closes.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace garmeLin.Forms
{
    /// <summary>
    /// Окно настроек: параметры ИБП, управляемый выход, тестирование батареи,
    /// завершение работы ОС, удалённое завершение, звук
    /// </summary>
    public class frmUPSConfig : Form
    {
        public delegate void dOnUpdateMessages();
        public event dOnUpdateMessages onUpdateMessages;
        public bool setData = false;        // команда отправлена в ИБП, параметры нужно перечитать

        /// <summary>
        /// Listed Monday first; buttonSheduleAdd_Click converts the index to DayOfWeek numbering,
        /// where Sunday is 0.
        /// </summary>
        static string[] weekDays = { "Понедельник", "Вторник", "Среда", "Четверг", "Пятница", "Суббота", "Воскресенье" };

        private Button buttonRelayOn, buttonRelayOff;
        private Label labelRelay, labelTest;
        private NumericUpDown numericTestMinutes;
        private ListBox listShedule;
        private ComboBox comboPeriod, comboMethod, comboWeekDay;
        private NumericUpDown numericHour, numericMinute, numericMonthDay, numericUserTime;
        private DateTimePicker pickerDate;
        private CheckBox checkAftertime, checkLowlevel, checkUps, checkWarning, checkRemote, checkAlarm;
        private NumericUpDown numericTime, numericUpsTime, numericFileTimeout, numericWarning, numericWarningRepeat, numericPort;
        private TextBox textFilename, textIp, textPassword;
        private ComboBox comboType, comboMode;
        private ListView listClients;
        /// <summary>
        /// With only System.Windows.Forms imported, this is the Forms timer, so Tick runs on the UI
        /// thread and updateState can touch controls directly.
        /// </summary>
        private Timer timerRefresh;

        public frmUPSConfig()
        {
            Text = "Настройки";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(560, 420);

            TabControl tabs = new TabControl();
            tabs.SetBounds(5, 5, 550, 370);
            Controls.Add(tabs);

            #region ИБП
            TabPage page = addPage(tabs, "ИБП");
            ListView listUps = new ListView();
            listUps.View = View.Details;
            listUps.FullRowSelect = true;
            listUps.SetBounds(5, 5, 530, 330);
            listUps.Columns.Add("Параметр", 330);
            listUps.Columns.Add("Значение", 180);
            // The UPS tab is a snapshot taken when the form is built and is not refreshed while
            // the form is open.
            upsParameters p = Global.curParameters;
            string flags = "";
            // Collects each letter from a to z whose flag is on; with flags a and k set the text
            // becomes "a k ".
            for (char c = 'a'; c <= 'z'; c++)
                if (Global.curConfigFlag.GetFlag(c)) flags += c + " ";
            string[,] rows = {
                { "Модель", Global._model }, { "Тип модели", Global._modelType }, { "Мощность, ВА", Global._power.ToString() },
                { "Номинальное выходное напряжение, В", p.nomOutputVoltage }, { "Номинальная выходная частота, Гц", p.nomOutputFrenq },
                { "Номинальное напряжение батареи, В", p.batnomV }, { "Количество групп батарей", p.batgrp },
                { "Заряд батареи, %", p.batcap }, { "Время работы от батареи, мин", p.battime },
                { "Ёмкость батареи, А·ч", p.batfullcapacity.ToString() },
                { "Напряжение байпаса мин./макс., В", p.minInputVoltage + " / " + p.maxInputVoltage },
                { "Частота байпаса мин./макс., Гц", p.minInputFrenq + " / " + p.maxInputFrenq },
                { "Напряжение режима ECO мин./макс., В", p.minEcoVoltage + " / " + p.maxEcoVoltage },
                { "Включённые флаги ИБП", flags } };
            // GetLength(0) gives the number of rows in the two-column array.
            for (int i = 0; i < rows.GetLength(0); i++)
                listUps.Items.Add(new ListViewItem(new string[] { rows[i, 0], rows[i, 1] }));
            page.Controls.Add(listUps);
            #endregion

            #region Розетка
            page = addPage(tabs, "Розетка");
            labelRelay = addLabel(page, "", 10, 15);
            buttonRelayOn = addButton(page, "Включить", 10, 45, "buttonRelayOn");
            buttonRelayOn.Click += delegate { sendUpsCommand("SKON1=", "включить управляемый выход"); };
            buttonRelayOff = addButton(page, "Выключить", 140, 45, "buttonRelayOff");
            buttonRelayOff.Click += delegate { sendUpsCommand("SKOFF1=", "выключить управляемый выход"); };
            // On models that do not allow outlet control, both buttons are disabled and a note
            // explains why.
            if (Global.isDisableRelay())
            {
                buttonRelayOn.Enabled = buttonRelayOff.Enabled = false;
                addLabel(page, "Эта модель ИБП не позволяет управлять выходом", 10, 85);
            }
            #endregion

            #region Тест батареи
            page = addPage(tabs, "Тест батареи");
            addButton(page, "Тест 10 секунд", 10, 10, "buttonTest10s").Click += delegate { sendUpsCommand("T=", "тест батареи 10 секунд"); };
            addButton(page, "Тест до разряда", 140, 10, "buttonTestLow").Click += delegate { sendUpsCommand("TL=", "тест батареи до разряда"); };
            // numericTestMinutes is created after this handler is attached; the handler reads it
            // only on click, when the field is already set.
            addButton(page, "Тест, мин:", 270, 10, "buttonTestUser").Click += delegate
            {
                // The format {0:00} pads to two digits: 5 minutes gives "T05=".
                sendUpsCommand(String.Format("T{0:00}=", numericTestMinutes.Value), "тест батареи " + numericTestMinutes.Value + " мин.");
            };
            // The range 1 to 99 keeps the minutes at two digits in the command.
            numericTestMinutes = addNumeric(page, 395, 13, 1, 99, 1, "numericTestMinutes");
            addButton(page, "Отменить тест", 10, 40, "buttonTestCancel").Click += delegate { sendUpsCommand("CT=", "отмена теста батареи"); };
            labelTest = addLabel(page, "", 140, 45);

            addLabel(page, "Расписание тестирования:", 10, 75);
            listShedule = new ListBox();
            listShedule.Name = "listShedule";
            listShedule.SetBounds(10, 95, 520, 120);
            page.Controls.Add(listShedule);
            // The item order must match the numeric values of TTTItem.periods, because
            // SelectedIndex is compared with and cast to that enum.
            comboPeriod = addCombo(page, 10, 225, 120, new string[] { "Однократно", "Ежедневно", "Еженедельно", "Ежемесячно" }, 0, "comboPeriod");
            addLabel(page, "Время (ч:м):", 140, 228);
            numericHour = addNumeric(page, 220, 225, 0, 23, 12, "numericHour");
            numericMinute = addNumeric(page, 280, 225, 0, 59, 0, "numericMinute");
            pickerDate = new DateTimePicker();
            pickerDate.Format = DateTimePickerFormat.Short;
            pickerDate.SetBounds(10, 255, 120, 22);
            page.Controls.Add(pickerDate);
            comboWeekDay = addCombo(page, 140, 255, 120, weekDays, 0, "comboWeekDay");
            addLabel(page, "Число:", 270, 258);
            numericMonthDay = addNumeric(page, 320, 255, 1, 31, 1, "numericMonthDay");
            // The order must match TTTItem.methods for the same reason; only the third entry
            // enables the minutes field.
            comboMethod = addCombo(page, 10, 285, 170, new string[] { "Тест 10 секунд", "Тест до разряда", "Тест заданное время" }, 0, "comboMethod");
            addLabel(page, "Минут:", 190, 288);
            numericUserTime = addNumeric(page, 240, 285, 1, 99, 1, "numericUserTime");
            addButton(page, "Добавить", 320, 283, "buttonSheduleAdd").Click += new EventHandler(buttonSheduleAdd_Click);
            addButton(page, "Удалить", 430, 283, "buttonSheduleRemove").Click += new EventHandler(buttonSheduleRemove_Click);
            comboPeriod.SelectedIndexChanged += delegate { updateSheduleControls(); };
            comboMethod.SelectedIndexChanged += delegate { updateSheduleControls(); };
            // Called once here so that the enabled states match the initial selections before any
            // change event fires.
            updateSheduleControls();
            updateShedule();
            #endregion

            #region Выключение ОС
            page = addPage(tabs, "Выключение ОС");
            checkAftertime = addCheck(page, "Завершать работу ОС при отключении сети через, с:", 10, 10, ShutdownManager.shutdown_aftertime, "checkAftertime");
            // The range 1 to 86400 seconds allows at most one day; the stored value must fall
            // within it for addNumeric to accept it.
            numericTime = addNumeric(page, 420, 10, 1, 86400, ShutdownManager.shutdown_time, "numericTime");
            checkLowlevel = addCheck(page, "Завершать работу ОС досрочно при разряде батареи", 10, 40, ShutdownManager.shutdown_lowlevel, "checkLowlevel");
            checkUps = addCheck(page, "Выключать ИБП после завершения работы ОС через, с:", 10, 70, ShutdownManager.shutdown_ups, "checkUps");
            numericUpsTime = addNumeric(page, 420, 70, 1, 990, ShutdownManager.shutdown_ups_time, "numericUpsTime");
            addLabel(page, "Перед завершением выполнить файл:", 10, 103);
            textFilename = addText(page, ShutdownManager.shutdown_filename, 250, 100, 280, "textFilename");
            addLabel(page, "Ожидание выполнения файла, мин:", 10, 133);
            numericFileTimeout = addNumeric(page, 420, 130, 1, 1440, ShutdownManager.shutdown_file_timeout, "numericFileTimeout");
            addLabel(page, "Предупреждать о завершении за, с:", 10, 163);
            numericWarning = addNumeric(page, 420, 160, 1, 86400, ShutdownManager.shutdown_warning, "numericWarning");
            addLabel(page, "Повторять предупреждение через, с:", 10, 193);
            numericWarningRepeat = addNumeric(page, 420, 190, 1, 86400, ShutdownManager.shutdown_warning_repeat, "numericWarningRepeat");
            addLabel(page, "Способ завершения работы ОС:", 10, 223);
            // The selected index is stored directly as shutdown_type, so the item order defines
            // the stored values.
            comboType = addCombo(page, 230, 220, 200, new string[] { "Выключение", "Гибернация", "Спящий режим" }, ShutdownManager.shutdown_type, "comboType");
            #endregion

            #region Удалённое выключение
            page = addPage(tabs, "Удалённое выключение");
            RemoteShutdowner rs = RemoteShutdowner.main;
            checkRemote = addCheck(page, "Сервер удалённого завершения работы включен", 10, 10, rs.enabled, "checkRemote");
            addLabel(page, "Протокол:", 10, 43);
            // The combo index corresponds to the numeric value of RemoteShutdowner.Modes;
            // applyConfig casts it back the same way.
            comboMode = addCombo(page, 120, 40, 100, new string[] { "TCP", "UDP" }, (int)rs.mode, "comboMode");
            addLabel(page, "IP-адрес:", 10, 73);
            textIp = addText(page, rs.ip.ToString(), 120, 70, 150, "textIp");
            addLabel(page, "Порт:", 290, 73);
            numericPort = addNumeric(page, 340, 70, 1, 65535, rs.port, "numericPort");
            addLabel(page, "Пароль:", 10, 103);
            textPassword = addText(page, rs.password, 120, 100, 150, "textPassword");
            addLabel(page, "Подключённые клиенты:", 10, 133);
            listClients = new ListView();
            listClients.View = View.Details;
            listClients.SetBounds(10, 153, 520, 180);
            listClients.Columns.Add("Имя", 200);
            listClients.Columns.Add("Адрес", 170);
            listClients.Columns.Add("Состояние", 130);
            page.Controls.Add(listClients);
            // The shared server receives this form's list view and callback; FormClosed clears
            // both so the server stops updating a closed form.
            rs.lw = listClients;
            rs.whenUpdateList = new RemoteShutdowner.dUpdateList(UpdateClientList);
            #endregion

            #region Звук
            page = addPage(tabs, "Звук");
            checkAlarm = addCheck(page, "Звуковой сигнал при аварии", 10, 10, Global.Config.allow_alarm == "true", "checkAlarm");
            #endregion

            Button buttonOK = addButton(this, "ОК", 320, 385, "buttonOK");
            // OK closes the form only when applyConfig succeeds; Apply leaves it open either way.
            buttonOK.Click += delegate { if (applyConfig()) Close(); };
            addButton(this, "Применить", 440, 385, "buttonApply").Click += delegate { applyConfig(); };

            timerRefresh = new Timer();
            timerRefresh.Interval = 1000;
            timerRefresh.Tick += delegate { updateState(); };
            updateState();
            // The timer starts on Load, once the window exists, and the first client list is
            // requested at the same time.
            Load += delegate
            {
                timerRefresh.Start();
                rs.UpdateClientList();
            };
            // Disposing the timer and unregistering from RemoteShutdowner ensures that no callback
            // reaches this form after it closes.
            FormClosed += delegate
            {
                timerRefresh.Dispose();
                rs.whenUpdateList = null;
                rs.lw = null;
            };
        }

        #region Создание элементов
        TabPage addPage(TabControl tabs, string text)
        {
            TabPage page = new TabPage(text);
            tabs.TabPages.Add(page);
            return page;
        }

        TextBox addText(Control parent, string text, int x, int y, int width, string name)
        {
            TextBox box = new TextBox();
            box.Name = name;
            box.SetBounds(x, y, width, 22);
            box.Text = text;
            parent.Controls.Add(box);
            return box;
        }

        Label addLabel(Control parent, string text, int x, int y)
        {
            Label label = new Label();
            label.Text = text;
            label.AutoSize = true;
            label.Location = new Point(x, y);
            parent.Controls.Add(label);
            return label;
        }

        Button addButton(Control parent, string text, int x, int y, string name)
        {
            Button button = new Button();
            button.Name = name;
            button.Text = text;
            button.SetBounds(x, y, 120, 25);
            parent.Controls.Add(button);
            return button;
        }

        NumericUpDown addNumeric(Control parent, int x, int y, int min, int max, int value, string name)
        {
            NumericUpDown numeric = new NumericUpDown();
            numeric.Name = name;
            // The width is 55 px, plus 30 when the maximum exceeds 99: a maximum of 59 gives 55, a
            // maximum of 86400 gives 85.
            numeric.SetBounds(x, y, 55 + (max > 99 ? 30 : 0), 22);
            numeric.Minimum = min;
            numeric.Maximum = max;
            // Minimum and Maximum are set first because NumericUpDown throws
            // ArgumentOutOfRangeException for a value outside them; callers must pass a value
            // within min and max.
            numeric.Value = value;
            parent.Controls.Add(numeric);
            return numeric;
        }

        ComboBox addCombo(Control parent, int x, int y, int width, string[] items, int index, string name)
        {
            ComboBox combo = new ComboBox();
            combo.Name = name;
            combo.DropDownStyle = ComboBoxStyle.DropDownList;
            combo.SetBounds(x, y, width, 22);
            combo.Items.AddRange(items);
            // The index must be within the item list; an index outside it throws.
            combo.SelectedIndex = index;
            parent.Controls.Add(combo);
            return combo;
        }

        CheckBox addCheck(Control parent, string text, int x, int y, bool value, string name)
        {
            CheckBox check = new CheckBox();
            check.Name = name;
            check.Text = text;
            check.Checked = value;
            check.SetBounds(x, y, 400, 22);
            parent.Controls.Add(check);
            return check;
        }
        #endregion

        /// <summary>
        /// Отправляет команду в ИБП и записывает это в журнал событий
        /// </summary>
        void sendUpsCommand(string cmd, string text)
        {
            ServiceAdapter.sendCommand(cmd);
            sqliteHelper.addMessage("MSG:Отправлена команда: " + text);
            setData = true;
            if (onUpdateMessages != null) onUpdateMessages();
            // The labels are refreshed at once instead of waiting for the next timer tick.
            updateState();
        }

        // состояние управляемого выхода и теста батареи
        void updateState()
        {
            string s = Global.curRelays.s_relay1;
            // "1" shows as on, "0" as off, and anything else, including the initial "NA", as no
            // data.
            labelRelay.Text = "Управляемый выход: " + (s == "1" ? "включен" : s == "0" ? "выключен" : "нет данных")
                + ", задержка: " + Global.curRelays.t_relay1;
            labelTest.Text = (BatteryTestManager.isTesting ? "Идёт тестирование. " : "")
                + "Последний тест: " + (BatteryTestManager.lastResult == "" ? "нет данных" : BatteryTestManager.lastResult);
        }

        #region Расписание тестирования
        void updateSheduleControls()
        {
            // Each field is enabled only for the period or method that uses it; weekly, for
            // example, enables only the weekday combo.
            pickerDate.Enabled = comboPeriod.SelectedIndex == (int)TTTItem.periods.once;
            comboWeekDay.Enabled = comboPeriod.SelectedIndex == (int)TTTItem.periods.weekly;
            numericMonthDay.Enabled = comboPeriod.SelectedIndex == (int)TTTItem.periods.monthly;
            numericUserTime.Enabled = comboMethod.SelectedIndex == (int)TTTItem.methods.testUser;
        }

        void updateShedule()
        {
            listShedule.Items.Clear();
            // The list is rebuilt from the schedule table, and ListBox shows each item through its
            // ToString.
            foreach (TTTItem item in sqliteHelper.readTestSheduleTable())
                listShedule.Items.Add(item);
        }

        private void buttonSheduleAdd_Click(object sender, EventArgs e)
        {
            TTTItem item = new TTTItem();
            item.period = (TTTItem.periods)comboPeriod.SelectedIndex;
            item.method = (TTTItem.methods)comboMethod.SelectedIndex;
            item.usertime = (int)numericUserTime.Value;
            // period_time counts minutes after midnight: 14:30 gives 14 * 60 + 30 = 870.
            item.period_time = (int)numericHour.Value * 60 + (int)numericMinute.Value;
            if (item.period == TTTItem.periods.once)
                item.period_arg = pickerDate.Value.Date.Ticks;
            else if (item.period == TTTItem.periods.weekly)
                item.period_arg = (comboWeekDay.SelectedIndex + 1) % 7;//(int)DayOfWeek, список начинается с понедельника
            else if (item.period == TTTItem.periods.monthly)
                item.period_arg = (long)numericMonthDay.Value;
            item.Init();
            sqliteHelper.addToTestSheduleTable(item);
            // The manager re-reads the table, so the new entry is considered on its next tick; the
            // list box is rebuilt from the same table.
            BatteryTestManager.Reload();
            updateShedule();
        }

        private void buttonSheduleRemove_Click(object sender, EventArgs e)
        {
            TTTItem item = listShedule.SelectedItem as TTTItem;
            // With nothing selected the click does nothing.
            if (item == null) return;
            sqliteHelper.removeFromTestSheduleTable(item);
            BatteryTestManager.Reload();
            updateShedule();
        }
        #endregion

        // список клиентов удалённого завершения (вызывается из потоков RemoteShutdowner)
        void UpdateClientList(RemoteClient[] clients)
        {
            ListView lw = RemoteShutdowner.main.lw;
            // RemoteShutdowner may call this before the window handle exists or after the form has
            // closed; BeginInvoke needs a handle, so the update is dropped in those cases.
            if (lw == null || !IsHandleCreated) return;
            // BeginInvoke moves the rebuild onto the UI thread without blocking the server's
            // thread.
            BeginInvoke(new MethodInvoker(delegate
            {
                lw.Items.Clear();
                foreach (RemoteClient client in clients)
                {
                    // Only the codes -1, 0, 5 and 10 have their own text; any other value shows as
                    // waiting.
                    string state = client.state == -1 ? "не используется" : client.state == 0 ? "на связи" : client.state == 5 ? "нет связи"
                        : client.state == 10 ? "завершение работы" : "ожидание";
                    // An address is shown only for a connected socket; otherwise the column stays
                    // blank.
                    string address = (client.handler != null && client.handler.Connected) ? client.handler.RemoteEndPoint.ToString() : "";
                    lw.Items.Add(new ListViewItem(new string[] { client.name ?? "", address, state }));
                }
            }));
        }

        /// <summary>
        /// Применяет и сохраняет настройки; false, если IP-адрес неверен
        /// </summary>
        bool applyConfig()
        {
            IPAddress ip;
            // The IP is checked first, so nothing at all is saved when it is invalid.
            if (!IPAddress.TryParse(textIp.Text, out ip))
            {
                MessageBox.Show("Неверный IP-адрес", "Настройки", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            ShutdownManager.shutdown_aftertime = checkAftertime.Checked;
            ShutdownManager.shutdown_time = (int)numericTime.Value;
            ShutdownManager.shutdown_lowlevel = checkLowlevel.Checked;
            ShutdownManager.shutdown_ups = checkUps.Checked;
            ShutdownManager.shutdown_ups_time = (int)numericUpsTime.Value;
            ShutdownManager.shutdown_filename = textFilename.Text;
            ShutdownManager.shutdown_file_timeout = (int)numericFileTimeout.Value;
            ShutdownManager.shutdown_warning = (int)numericWarning.Value;
            ShutdownManager.shutdown_warning_repeat = (int)numericWarningRepeat.Value;
            ShutdownManager.shutdown_type = comboType.SelectedIndex;
            ShutdownManager.SaveConfig();

            RemoteShutdowner rs = RemoteShutdowner.main;
            RemoteShutdowner.Modes mode = (RemoteShutdowner.Modes)comboMode.SelectedIndex;
            // The server restarts only if a field changed; changing only the password still stops
            // it, saves and restarts it.
            if (rs.enabled != checkRemote.Checked || rs.mode != mode || !rs.ip.Equals(ip) || rs.port != (int)numericPort.Value || rs.password != textPassword.Text)
            {
                // Stopping before the fields change and starting after them applies all the new
                // settings in one restart.
                rs.Stop();
                rs.enabled = checkRemote.Checked;
                rs.mode = mode;
                rs.ip = ip;
                rs.port = (int)numericPort.Value;
                rs.password = textPassword.Text;
                rs.SaveConfig();
                rs.Start();
                rs.UpdateClientList();
            }

            // The alarm setting is stored as the text "true" or "false" and saved on every apply,
            // whether or not it changed.
            Global.Config.allow_alarm = checkAlarm.Checked ? "true" : "false";
            sqliteHelper.updateConfig("allow_alarm", Global.Config.allow_alarm);
            sqliteHelper.saveConfig();
            return true;
        }
    }
}
