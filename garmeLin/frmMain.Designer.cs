using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using garmeLin.Properties;

namespace garmeLin
{
    partial class frmMain
    {
        #region Код, созданный конструктором форм
        private void InitializeComponent()
        {
            this.components = new Container();
            this.SuspendLayout();

            // Таймеры
            this.timerUpdate = new System.Windows.Forms.Timer(this.components);
            this.timerUpdate.Interval = 1000;
            this.timerUpdate.Tick += new System.EventHandler(this.timerUpdate_Tick);
            this.timerUpdate.Enabled = true;
            this.timerSound = new System.Windows.Forms.Timer(this.components);
            this.timerSound.Interval = 10000;
            this.timerSound.Tick += new System.EventHandler(this.timerSound_Tick);
            this.timerSound.Enabled = true;
            this.updateView = new System.Windows.Forms.Timer(this.components);      // включается в setYesMode, выключается в setNoMode
            this.updateView.Interval = 1000;
            this.updateView.Tick += new System.EventHandler(this.updateView_Tick);
            this.timerService = new System.Windows.Forms.Timer(this.components);
            this.timerService.Interval = 1000;
            this.timerService.Tick += new System.EventHandler(this.timerService_Tick);
            this.timerService.Enabled = true;

            this.toolTip1 = new ToolTip(this.components);

            // Пиктограммы журнала событий: 0 - сообщение, 1 - предупреждение, 2 - авария
            this.imageListMessages = new ImageList(this.components);
            this.imageListMessages.ColorDepth = ColorDepth.Depth32Bit;
            this.imageListMessages.ImageSize = new Size(16, 16);
            this.imageListMessages.Images.AddRange(new Image[] { new Bitmap(16, 16), new Bitmap(16, 16), new Bitmap(16, 16) });

            // Меню пиктограммы в трее
            this.contextMenuTray = new ContextMenuStrip(this.components);
            this.menuItemOpenAgent = new ToolStripMenuItem("Открыть");
            this.menuItemOpenAgent.Click += new System.EventHandler(this.menuItemOpenAgent_Click);
            this.toolStripMenuItem2 = new ToolStripSeparator();
            this.menuItemAbout = new ToolStripMenuItem("О программе", Resources.menuItemAbout_Image);
            this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
            this.toolStripMenuItem3 = new ToolStripSeparator();
            this.menuItemExit = new ToolStripMenuItem("Выход");
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
            this.contextMenuTray.Items.AddRange(new ToolStripItem[] { this.menuItemOpenAgent, this.toolStripMenuItem2, this.menuItemAbout, this.toolStripMenuItem3, this.menuItemExit });

            this.notifyTrayIcon = new NotifyIcon(this.components);
            this.notifyTrayIcon.ContextMenuStrip = this.contextMenuTray;
            this.notifyTrayIcon.Icon = this.Icon;
            this.notifyTrayIcon.Text = "Агент ИБП";
            this.notifyTrayIcon.Visible = true;
            this.notifyTrayIcon.MouseClick += new MouseEventHandler(this.notifyTrayIcon_MouseClick);
            this.notifyTrayIcon.MouseDoubleClick += new MouseEventHandler(this.notifyTrayIcon_MouseDoubleClick);

            this.exportFileDialog = new SaveFileDialog();
            this.exportFileDialog.DefaultExt = "csv";
            this.exportFileDialog.Filter = "csv files (*.csv)|*.csv";

            // Кнопки выбора рабочего окна и ярлыки
            this.pictureBoxMonitor = newButton(this, Resources._1kn1, 8, 8, 120, 32, "Монитор", this.pictureBoxMonitor_Click, this.pictureBoxMonitor_MouseDown, this.pictureBoxMonitor_MouseUp, this.pictureBoxMonitor_MouseEnter, this.pictureBoxMonitor_MouseLeave);
            this.pictureBoxStat = newButton(this, Resources._2kn1, 132, 8, 120, 32, "Статистика", this.pictureBoxStat_Click, this.pictureBoxStat_MouseDown, this.pictureBoxStat_MouseUp, this.pictureBoxStat_MouseEnter, this.pictureBoxStat_MouseLeave);
            this.pictureBoxLog = newButton(this, Resources._3kn1, 256, 8, 120, 32, "Журнал событий", this.pictureBoxLog_Click, this.pictureBoxLog_MouseDown, this.pictureBoxLog_MouseUp, this.pictureBoxLog_MouseEnter, this.pictureBoxLog_MouseLeave);
            this.pictureBoxHelp = newButton(this, Resources._4kn1, 604, 8, 32, 32, "Помощь", this.pictureBoxHelp_Click, this.pictureBoxHelp_MouseDown, this.pictureBoxHelp_MouseUp, this.pictureBoxHelp_MouseEnter, this.pictureBoxHelp_MouseLeave);
            this.pictureBoxSite = newButton(this, Resources._5kn1, 640, 8, 32, 32, "Сайт", this.pictureBoxSite_Click, this.pictureBoxSite_MouseDown, this.pictureBoxSite_MouseUp, this.pictureBoxSite_MouseEnter, this.pictureBoxSite_MouseLeave);
            this.pictureBoxGear = newButton(this, Resources._6kn2, 676, 8, 32, 32, "Настройки", this.pictureBoxGear_Click, this.pictureBoxGear_MouseDown, this.pictureBoxGear_MouseUp, this.pictureBoxGear_MouseEnter, this.pictureBoxGear_MouseLeave);

            // Сообщения на месте окна монитора (поверх окон)
            this.labelErrorMsg = newLabel(this, "Нет связи с ИБП", 180, 200);
            this.labelErrorMsg.Font = new Font("Microsoft Sans Serif", 14F);
            this.labelGettingDataMsg = newLabel(this, "Получение данных от ИБП...", 180, 200);
            this.labelGettingDataMsg.Font = new Font("Microsoft Sans Serif", 14F);

            // Окно монитора 3-фазного ИБП (поверх окна 1-фазного)
            this.groupBoxMonitor3Ph = newGroup(this, "Монитор", 8, 48, 532, 380);
            this.groupBoxMonitor3Ph.Visible = false;
            this.groupBox7 = newGroup(this.groupBoxMonitor3Ph, "Вход", 8, 18, 255, 130);
            this.label37 = newLabel(this.groupBox7, "Напряжение фазное / линейное:", 10, 20);
            this.label30 = newLabel(this.groupBox7, "L1:", 10, 42);
            this.labelInputVoltage3Ph_L1 = newLabel(this.groupBox7, "-", 50, 42);
            this.labelInputLineVoltage3Ph_L1 = newLabel(this.groupBox7, "-", 140, 42);
            this.label31 = newLabel(this.groupBox7, "L2:", 10, 62);
            this.labelInputVoltage3Ph_L2 = newLabel(this.groupBox7, "-", 50, 62);
            this.labelInputLineVoltage3Ph_L2 = newLabel(this.groupBox7, "-", 140, 62);
            this.label32 = newLabel(this.groupBox7, "L3:", 10, 82);
            this.labelInputVoltage3Ph_L3 = newLabel(this.groupBox7, "-", 50, 82);
            this.labelInputLineVoltage3Ph_L3 = newLabel(this.groupBox7, "-", 140, 82);
            this.label35 = newLabel(this.groupBox7, "Частота:", 10, 104);
            this.labelInputFrequency3Ph = newLabel(this.groupBox7, "-", 90, 104);

            this.groupInputBypass3Ph = newGroup(this.groupBoxMonitor3Ph, "Вход байпаса", 270, 18, 255, 130);
            this.label47 = newLabel(this.groupInputBypass3Ph, "Напряжение фазное / линейное:", 10, 20);
            this.label40 = newLabel(this.groupInputBypass3Ph, "L1:", 10, 42);
            this.labelInputBypassVoltage3Ph_L1 = newLabel(this.groupInputBypass3Ph, "-", 50, 42);
            this.labelInputBypassLineVoltage3Ph_L1 = newLabel(this.groupInputBypass3Ph, "-", 140, 42);
            this.label42 = newLabel(this.groupInputBypass3Ph, "L2:", 10, 62);
            this.labelInputBypassVoltage3Ph_L2 = newLabel(this.groupInputBypass3Ph, "-", 50, 62);
            this.labelInputBypassLineVoltage3Ph_L2 = newLabel(this.groupInputBypass3Ph, "-", 140, 62);
            this.label44 = newLabel(this.groupInputBypass3Ph, "L3:", 10, 82);
            this.labelInputBypassVoltage3Ph_L3 = newLabel(this.groupInputBypass3Ph, "-", 50, 82);
            this.labelInputBypassLineVoltage3Ph_L3 = newLabel(this.groupInputBypass3Ph, "-", 140, 82);
            this.label46 = newLabel(this.groupInputBypass3Ph, "Частота:", 10, 104);
            this.labelInputBypassFrequency3Ph = newLabel(this.groupInputBypass3Ph, "-", 90, 104);

            // Выход 3 фазы (ИБП 3/3)
            this.groupOutput3Ph_3 = newGroup(this.groupBoxMonitor3Ph, "Выход", 8, 154, 517, 160);
            this.label28 = newLabel(this.groupOutput3Ph_3, "Напряжение", 90, 16);
            this.label38 = newLabel(this.groupOutput3Ph_3, "Фаза", 10, 34);
            this.label50 = newLabel(this.groupOutput3Ph_3, "фазное", 90, 34);
            this.label51 = newLabel(this.groupOutput3Ph_3, "линейное", 190, 34);
            this.label52 = newLabel(this.groupOutput3Ph_3, "Нагрузка", 290, 34);
            this.label15 = newLabel(this.groupOutput3Ph_3, "Ток", 390, 34);
            this.label14 = newLabel(this.groupOutput3Ph_3, "L1", 10, 56);
            this.labelOutputVoltage3Ph_L1 = newLabel(this.groupOutput3Ph_3, "-", 90, 56);
            this.labelOutputLineVoltage3Ph_L1 = newLabel(this.groupOutput3Ph_3, "-", 190, 56);
            this.labelOutputPower3Ph_L1 = newLabel(this.groupOutput3Ph_3, "-", 290, 56);
            this.labelOutputCurrent3Ph_L1 = newLabel(this.groupOutput3Ph_3, "-", 390, 56);
            this.label17 = newLabel(this.groupOutput3Ph_3, "L2", 10, 76);
            this.labelOutputVoltage3Ph_L2 = newLabel(this.groupOutput3Ph_3, "-", 90, 76);
            this.labelOutputLineVoltage3Ph_L2 = newLabel(this.groupOutput3Ph_3, "-", 190, 76);
            this.labelOutputPower3Ph_L2 = newLabel(this.groupOutput3Ph_3, "-", 290, 76);
            this.labelOutputCurrent3Ph_L2 = newLabel(this.groupOutput3Ph_3, "-", 390, 76);
            this.label27 = newLabel(this.groupOutput3Ph_3, "L3", 10, 96);
            this.labelOutputVoltage3Ph_L3 = newLabel(this.groupOutput3Ph_3, "-", 90, 96);
            this.labelOutputLineVoltage3Ph_L3 = newLabel(this.groupOutput3Ph_3, "-", 190, 96);
            this.labelOutputPower3Ph_L3 = newLabel(this.groupOutput3Ph_3, "-", 290, 96);
            this.labelOutputCurrent3Ph_L3 = newLabel(this.groupOutput3Ph_3, "-", 390, 96);
            this.label29 = newLabel(this.groupOutput3Ph_3, "Итого:", 10, 116);
            this.labelOutputPower3Ph_Avg = newLabel(this.groupOutput3Ph_3, "-", 290, 116);
            this.labelOutputCurrent3Ph_Sum = newLabel(this.groupOutput3Ph_3, "-", 390, 116);
            this.label48 = newLabel(this.groupOutput3Ph_3, "Частота:", 10, 136);
            this.labelOutputFrequency3Ph_3 = newLabel(this.groupOutput3Ph_3, "-", 90, 136);

            // Выход 1 фаза (ИБП 3/1), на месте выхода 3 фазы
            this.groupOutput3Ph_1 = newGroup(this.groupBoxMonitor3Ph, "Выход", 8, 154, 255, 130);
            this.label16 = newLabel(this.groupOutput3Ph_1, "Напряжение:", 10, 25);
            this.labelOutputVoltage3Ph = newLabel(this.groupOutput3Ph_1, "-", 120, 25);
            this.label18 = newLabel(this.groupOutput3Ph_1, "Частота:", 10, 50);
            this.labelOutputFrequency3Ph = newLabel(this.groupOutput3Ph_1, "-", 120, 50);
            this.label25 = newLabel(this.groupOutput3Ph_1, "Нагрузка:", 10, 75);
            this.labelOutputPower3Ph = newLabel(this.groupOutput3Ph_1, "-", 120, 75);
            this.label26 = newLabel(this.groupOutput3Ph_1, "Ток:", 10, 100);
            this.labelOutputCurrent3Ph = newLabel(this.groupOutput3Ph_1, "-", 120, 100);

            this.groupBox3 = newGroup(this.groupBoxMonitor3Ph, "Батарея", 8, 320, 517, 50);
            this.label11 = newLabel(this.groupBox3, "Напряжение батареи:", 10, 22);
            this.labelBatteryVoltageP3Ph = newLabel(this.groupBox3, "-", 150, 22);
            this.label13 = newLabel(this.groupBox3, "Температура:", 260, 22);
            this.labelTemperature3Ph = newLabel(this.groupBox3, "-", 370, 22);

            // Окно монитора 1-фазного ИБП
            this.groupBoxMonitor = newGroup(this, "Монитор", 8, 48, 532, 380);
            this.groupBox1 = newGroup(this.groupBoxMonitor, "Вход", 8, 18, 255, 80);
            this.label3 = newLabel(this.groupBox1, "Напряжение:", 10, 25);
            this.labelInputVoltage = newLabel(this.groupBox1, "-", 140, 25);
            this.label12 = newLabel(this.groupBox1, "Частота:", 10, 50);
            this.labelInputFrenq = newLabel(this.groupBox1, "-", 140, 50);
            this.groupBox5 = newGroup(this.groupBoxMonitor, "Батарея", 270, 18, 255, 80);
            this.label1 = newLabel(this.groupBox5, "Напряжение батареи:", 10, 25);
            this.labelBatteryVoltageP = newLabel(this.groupBox5, "-", 150, 25);
            this.label2 = newLabel(this.groupBox5, "Температура:", 10, 50);
            this.labelTemperature = newLabel(this.groupBox5, "-", 150, 50);
            this.groupBox4 = newGroup(this.groupBoxMonitor, "Выход", 8, 104, 255, 130);
            this.label6 = newLabel(this.groupBox4, "Напряжение:", 10, 25);
            this.labelOutputVoltage = newLabel(this.groupBox4, "-", 140, 25);
            this.label8 = newLabel(this.groupBox4, "Частота:", 10, 50);
            this.labelOutputFrenq = newLabel(this.groupBox4, "-", 140, 50);
            this.label7 = newLabel(this.groupBox4, "Нагрузка:", 10, 75);
            this.labelPower = newLabel(this.groupBox4, "-", 140, 75);
            this.label10 = newLabel(this.groupBox4, "Ток:", 10, 100);
            this.labelCurrent = newLabel(this.groupBox4, "-", 140, 100);

            // Окно статистики
            this.groupBoxStat = newGroup(this, "Статистика", 8, 48, 532, 380);
            this.label19 = newLabel(this.groupBoxStat, "Всего аварий и предупреждений:", 16, 30);
            this.labelTotalAlarms = newLabel(this.groupBoxStat, "0", 300, 30);
            this.label20 = newLabel(this.groupBoxStat, "Переходов в автономный режим:", 16, 55);
            this.labelBatteryMode = newLabel(this.groupBoxStat, "0", 300, 55);
            this.label21 = newLabel(this.groupBoxStat, "Аварийных отключений (порт EPO):", 16, 80);
            this.labelEPO = newLabel(this.groupBoxStat, "0", 300, 80);
            this.label22 = newLabel(this.groupBoxStat, "Низкий уровень заряда батареи:", 16, 105);
            this.labelLowBatteryVoltage = newLabel(this.groupBoxStat, "0", 300, 105);
            this.label23 = newLabel(this.groupBoxStat, "Перегрузок:", 16, 130);
            this.labelOverload = newLabel(this.groupBoxStat, "0", 300, 130);
            this.label24 = newLabel(this.groupBoxStat, "Перегревов:", 16, 155);
            this.labelHighTemperature = newLabel(this.groupBoxStat, "0", 300, 155);
            this.labelStartLogDate = newLabel(this.groupBoxStat, "Отсчет событий начат с", 16, 190);
            this.pictureBoxClearCount = newButton(this.groupBoxStat, Resources.obnulit1, 16, 220, 120, 30, "Обнулить счетчик событий", this.pictureBoxClearCount_Click, this.pictureBoxClearCount_MouseDown, this.pictureBoxClearCount_MouseUp, this.pictureBoxClearCount_MouseEnter, this.pictureBoxClearCount_MouseLeave);

            // Окно журнала событий
            this.groupBoxLog = newGroup(this, "Журнал событий", 8, 48, 532, 380);
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader1.Text = "";
            this.columnHeader1.Width = 24;
            this.columnHeader4 = new ColumnHeader();
            this.columnHeader4.Text = "№";
            this.columnHeader4.Width = 50;
            this.columnHeader2 = new ColumnHeader();
            this.columnHeader2.Text = "Сообщение";
            this.columnHeader2.Width = 290;
            this.columnHeader3 = new ColumnHeader();
            this.columnHeader3.Text = "Дата и время";
            this.columnHeader3.Width = 130;
            this.listViewMessages = new ListView();
            this.listViewMessages.Columns.AddRange(new ColumnHeader[] { this.columnHeader1, this.columnHeader4, this.columnHeader2, this.columnHeader3 });
            this.listViewMessages.FullRowSelect = true;
            this.listViewMessages.Location = new Point(8, 20);
            this.listViewMessages.Size = new Size(516, 312);
            this.listViewMessages.SmallImageList = this.imageListMessages;
            this.listViewMessages.View = View.Details;
            this.groupBoxLog.Controls.Add(this.listViewMessages);
            this.pictureBoxClearLog = newButton(this.groupBoxLog, Resources.clearLog1, 8, 340, 120, 30, "Очистить журнал", this.pictureBoxClearLog_Click, this.pictureBoxClearLog_MouseDown, this.pictureBoxClearLog_MouseUp, this.pictureBoxClearLog_MouseEnter, this.pictureBoxClearLog_MouseLeave);
            this.pictureBoxExportLog = newButton(this.groupBoxLog, Resources.eksport1, 136, 340, 120, 30, "Экспорт в CSV", this.pictureBoxExportLog_Click, this.pictureBoxExportLog_MouseDown, this.pictureBoxExportLog_MouseUp, this.pictureBoxExportLog_MouseEnter, this.pictureBoxExportLog_MouseLeave);

            // Панель состояния ИБП справа
            this.pictureBoxModel = newPicture(this, 548, 48, 164, 120);                 // модель ИБП
            this.pictureBoxConnection = newPicture(this, 548, 176, 32, 32);             // связь USB / RS
            this.pictureBoxConnection.Click += new System.EventHandler(this.pictureBoxConnection_Click);
            this.pictureBox1 = newPicture(this, 588, 176, 124, 32);
            this.labelChargeBattery = newLabel(this, "Заряд батареи:", 548, 216);
            this.labelChargeBattery.Visible = false;
            this.pictureBoxBattery = newPicture(this, 548, 236, 164, 60);
            this.pictureBoxBattery.Visible = false;
            this.label5 = newLabel(this, "Время работы от батареи:", 548, 304);
            this.label5.Visible = false;
            this.label4 = newLabel(this, "-----", 548, 324);                           // шрифт ЖКИ задается в конструкторе
            this.label4.Visible = false;
            this.label9 = newLabel(this, "мин", 672, 332);
            this.label9.Visible = false;

            this.labelWorkMode = newLabel(this, "Режим: нет связи", 8, 436);
            this.labelWorkMode.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold);
            this.labelWorkMode.Click += new System.EventHandler(this.labelWorkMode_Click);

            // Главное окно
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackgroundImage = Resources._001;
            this.ClientSize = new Size(720, 462);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Агент ИБП";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.Resize += new System.EventHandler(this.frmMain_Resize);
            this.FormClosing += new FormClosingEventHandler(this.frmMain_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.frmMain_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private Label newLabel(Control parent, string text, int x, int y)
        {
            Label label = new Label();
            label.AutoSize = true;
            label.Location = new Point(x, y);
            label.Text = text;
            parent.Controls.Add(label);
            return label;
        }

        private GroupBox newGroup(Control parent, string text, int x, int y, int width, int height)
        {
            GroupBox group = new GroupBox();
            group.Location = new Point(x, y);
            group.Size = new Size(width, height);
            group.Text = text;
            parent.Controls.Add(group);
            return group;
        }

        private PictureBox newPicture(Control parent, int x, int y, int width, int height)
        {
            PictureBox picture = new PictureBox();
            picture.Location = new Point(x, y);
            picture.Size = new Size(width, height);
            picture.SizeMode = PictureBoxSizeMode.Zoom;
            parent.Controls.Add(picture);
            return picture;
        }

        // Кнопка-картинка: изображение обычного состояния, подсказка и обработчики мыши
        private PictureBox newButton(Control parent, Image image, int x, int y, int width, int height, string tip,
            System.EventHandler click, MouseEventHandler down, MouseEventHandler up, System.EventHandler enter, System.EventHandler leave)
        {
            PictureBox button = newPicture(parent, x, y, width, height);
            button.BorderStyle = BorderStyle.FixedSingle;
            button.Cursor = Cursors.Hand;
            button.Image = image;
            this.toolTip1.SetToolTip(button, tip);
            button.Click += click;
            button.MouseDown += down;
            button.MouseUp += up;
            button.MouseEnter += enter;
            button.MouseLeave += leave;
            return button;
        }
    }
}
