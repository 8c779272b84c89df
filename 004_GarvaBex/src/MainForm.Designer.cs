namespace GarvaBex
{
    public partial class mainForm : System.Windows.Forms.Form
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(mainForm));
            this.button1 = new System.Windows.Forms.Button();
            this.ConnectBtn = new System.Windows.Forms.Button();
            this.timerForFillingInterface = new System.Windows.Forms.Timer(this.components);
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.PacketSizePanel = new System.Windows.Forms.Panel();
            this.PacketSizeLabel = new System.Windows.Forms.Label();
            this.PacketSize = new System.Windows.Forms.Label();
            this.CancelRWButton = new System.Windows.Forms.Button();
            this.ProgressBarMain = new System.Windows.Forms.ProgressBar();
            this.ReadBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.openConfigFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.readFromFileBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.panel1 = new System.Windows.Forms.Panel();
            this.button4 = new System.Windows.Forms.Button();
            this.TcpConnectButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.UnlockButton = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.NewsButton = new System.Windows.Forms.Button();
            this.SaveBinCfg = new System.Windows.Forms.Button();
            this.settingsBtn = new System.Windows.Forms.Button();
            this.BtnWriteToFile = new System.Windows.Forms.Button();
            this.DebugBtn = new System.Windows.Forms.Button();
            this.BtnOpenInstruction = new System.Windows.Forms.Button();
            this.BtnCANScanner = new System.Windows.Forms.Button();
            this.IMEIlable = new System.Windows.Forms.Label();
            this.cbListenTCP = new System.Windows.Forms.CheckBox();
            this.nUDportTCP = new System.Windows.Forms.NumericUpDown();
            this.BtnReadFromFile = new System.Windows.Forms.Button();
            this.BtnCreateFile = new System.Windows.Forms.Button();
            this.BtnReset = new System.Windows.Forms.Button();
            this.BtnLang = new System.Windows.Forms.Button();
            this.BtnWriteToDevice = new System.Windows.Forms.Button();
            this.BtnReadFromDevice = new System.Windows.Forms.Button();
            this.BtnConnect = new System.Windows.Forms.Button();
            this.CmBDeviceList = new System.Windows.Forms.ComboBox();
            this.SaveConfigOptions = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SaveConfig = new System.Windows.Forms.ToolStripMenuItem();
            this.SaveBinConfig = new System.Windows.Forms.ToolStripMenuItem();
            this.SaveConfigImageList = new System.Windows.Forms.ImageList(this.components);
            this.writeToFileBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.WriteBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.itemsPanel = new System.Windows.Forms.Panel();
            this.writeBinFileWorker = new System.ComponentModel.BackgroundWorker();
            this.newsDownloaderWorker = new System.ComponentModel.BackgroundWorker();
            this.TcpConnection = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.TcpServerConnection = new System.Windows.Forms.ToolStripMenuItem();
            this.TcpClientConnection = new System.Windows.Forms.ToolStripMenuItem();
            this.bottomPanel.SuspendLayout();
            this.PacketSizePanel.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nUDportTCP)).BeginInit();
            this.SaveConfigOptions.SuspendLayout();
            this.TcpConnection.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(2, 5);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // ConnectBtn
            // 
            this.ConnectBtn.Location = new System.Drawing.Point(0, 0);
            this.ConnectBtn.Name = "ConnectBtn";
            this.ConnectBtn.Size = new System.Drawing.Size(75, 23);
            this.ConnectBtn.TabIndex = 0;
            // 
            // timerForFillingInterface
            // 
            this.timerForFillingInterface.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // bottomPanel
            // 
            this.bottomPanel.Controls.Add(this.PacketSizePanel);
            this.bottomPanel.Controls.Add(this.CancelRWButton);
            this.bottomPanel.Controls.Add(this.ProgressBarMain);
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Location = new System.Drawing.Point(0, 674);
            this.bottomPanel.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new System.Drawing.Size(1370, 37);
            this.bottomPanel.TabIndex = 3;
            // 
            // PacketSizePanel
            // 
            this.PacketSizePanel.Controls.Add(this.PacketSizeLabel);
            this.PacketSizePanel.Controls.Add(this.PacketSize);
            this.PacketSizePanel.Location = new System.Drawing.Point(8, 10);
            this.PacketSizePanel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.PacketSizePanel.Name = "PacketSizePanel";
            this.PacketSizePanel.Size = new System.Drawing.Size(250, 20);
            this.PacketSizePanel.TabIndex = 0;
            // 
            // PacketSizeLabel
            // 
            this.PacketSizeLabel.AutoSize = true;
            this.PacketSizeLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.PacketSizeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.PacketSizeLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(63)))), ((int)(((byte)(81)))), ((int)(((byte)(181)))));
            this.PacketSizeLabel.Location = new System.Drawing.Point(0, 0);
            this.PacketSizeLabel.Name = "PacketSizeLabel";
            this.PacketSizeLabel.Size = new System.Drawing.Size(111, 17);
            this.PacketSizeLabel.TabIndex = 4;
            this.PacketSizeLabel.Text = "Размер пакета:";
            // 
            // PacketSize
            // 
            this.PacketSize.AutoSize = true;
            this.PacketSize.Dock = System.Windows.Forms.DockStyle.Right;
            this.PacketSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.PacketSize.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(56)))), ((int)(((byte)(142)))), ((int)(((byte)(60)))));
            this.PacketSize.Location = new System.Drawing.Point(136, 0);
            this.PacketSize.Name = "PacketSize";
            this.PacketSize.Size = new System.Drawing.Size(114, 17);
            this.PacketSize.TabIndex = 3;
            this.PacketSize.Text = "80/512 (16.21%)";
            this.PacketSize.MouseEnter += new System.EventHandler(this.PacketSize_MouseEnter);
            // 
            // CancelRWButton
            // 
            this.CancelRWButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CancelRWButton.BackColor = System.Drawing.SystemColors.Control;
            this.CancelRWButton.Enabled = false;
            this.CancelRWButton.FlatAppearance.BorderSize = 0;
            this.CancelRWButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(48)))), ((int)(((byte)(173)))), ((int)(((byte)(209)))));
            this.CancelRWButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.CancelRWButton.ForeColor = System.Drawing.Color.White;
            this.CancelRWButton.Location = new System.Drawing.Point(1248, 4);
            this.CancelRWButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.CancelRWButton.Name = "CancelRWButton";
            this.CancelRWButton.Size = new System.Drawing.Size(111, 28);
            this.CancelRWButton.TabIndex = 2;
            this.CancelRWButton.Text = "Отмена";
            this.CancelRWButton.UseVisualStyleBackColor = false;
            this.CancelRWButton.Click += new System.EventHandler(this.CancelButton_Clicked);
            // 
            // ProgressBarMain
            // 
            this.ProgressBarMain.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ProgressBarMain.Location = new System.Drawing.Point(291, 4);
            this.ProgressBarMain.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ProgressBarMain.Name = "ProgressBarMain";
            this.ProgressBarMain.Size = new System.Drawing.Size(948, 28);
            this.ProgressBarMain.TabIndex = 1;
            // 
            // ReadBackgroundWorker
            // 
            this.ReadBackgroundWorker.WorkerReportsProgress = true;
            this.ReadBackgroundWorker.WorkerSupportsCancellation = true;
            this.ReadBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.ReadBackgroundWorker_DoWork);
            this.ReadBackgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.ReadBackgroundWorker_ProgressChanged);
            this.ReadBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.ReadBackgroundWorker_RunWorkerCompleted);
            // 
            // openConfigFileDialog
            // 
            this.openConfigFileDialog.FileName = "openConfigFileDialog";
            // 
            // readFromFileBackgroundWorker
            // 
            this.readFromFileBackgroundWorker.WorkerReportsProgress = true;
            this.readFromFileBackgroundWorker.WorkerSupportsCancellation = true;
            this.readFromFileBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.readFromFileBackgroundWorker_DoWork);
            this.readFromFileBackgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.readFromFileBackgroundWorker_ProgressChanged);
            this.readFromFileBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.readFromFileBackgroundWorker_RunWorkerCompleted);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.button4);
            this.panel1.Controls.Add(this.TcpConnectButton);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.UnlockButton);
            this.panel1.Controls.Add(this.button3);
            this.panel1.Controls.Add(this.button2);
            this.panel1.Controls.Add(this.NewsButton);
            this.panel1.Controls.Add(this.SaveBinCfg);
            this.panel1.Controls.Add(this.settingsBtn);
            this.panel1.Controls.Add(this.BtnWriteToFile);
            this.panel1.Controls.Add(this.DebugBtn);
            this.panel1.Controls.Add(this.BtnOpenInstruction);
            this.panel1.Controls.Add(this.BtnCANScanner);
            this.panel1.Controls.Add(this.IMEIlable);
            this.panel1.Controls.Add(this.cbListenTCP);
            this.panel1.Controls.Add(this.nUDportTCP);
            this.panel1.Controls.Add(this.BtnReadFromFile);
            this.panel1.Controls.Add(this.BtnCreateFile);
            this.panel1.Controls.Add(this.BtnReset);
            this.panel1.Controls.Add(this.BtnLang);
            this.panel1.Controls.Add(this.BtnWriteToDevice);
            this.panel1.Controls.Add(this.BtnReadFromDevice);
            this.panel1.Controls.Add(this.BtnConnect);
            this.panel1.Controls.Add(this.CmBDeviceList);
            this.panel1.Location = new System.Drawing.Point(16, 2);
            this.panel1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1354, 47);
            this.panel1.TabIndex = 4;
            // 
            // button4
            // 
            this.button4.BackColor = System.Drawing.Color.White;
            this.button4.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button4.Location = new System.Drawing.Point(1329, 5);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(217, 37);
            this.button4.TabIndex = 27;
            this.button4.Text = "Подключение по TCP";
            this.button4.UseVisualStyleBackColor = false;
            this.button4.Visible = false;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // TcpConnectButton
            // 
            this.TcpConnectButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.TcpConnectButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(162)))), ((int)(((byte)(208)))));
            this.TcpConnectButton.FlatAppearance.BorderSize = 0;
            this.TcpConnectButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(48)))), ((int)(((byte)(173)))), ((int)(((byte)(209)))));
            this.TcpConnectButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.TcpConnectButton.ForeColor = System.Drawing.Color.White;
            this.TcpConnectButton.Location = new System.Drawing.Point(811, 4);
            this.TcpConnectButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.TcpConnectButton.Name = "TcpConnectButton";
            this.TcpConnectButton.Size = new System.Drawing.Size(178, 37);
            this.TcpConnectButton.TabIndex = 28;
            this.TcpConnectButton.Text = "Подключение по TCP";
            this.TcpConnectButton.UseVisualStyleBackColor = false;
            this.TcpConnectButton.Click += new System.EventHandler(this.TcpConnectButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(1000, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "TCP-порт:";
            // 
            // UnlockButton
            // 
            this.UnlockButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("UnlockButton.BackgroundImage")));
            this.UnlockButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.UnlockButton.FlatAppearance.BorderSize = 0;
            this.UnlockButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.UnlockButton.Location = new System.Drawing.Point(753, 2);
            this.UnlockButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.UnlockButton.Name = "UnlockButton";
            this.UnlockButton.Size = new System.Drawing.Size(40, 39);
            this.UnlockButton.TabIndex = 26;
            this.UnlockButton.UseVisualStyleBackColor = true;
            this.UnlockButton.Visible = false;
            this.UnlockButton.Click += new System.EventHandler(this.UnlockButton_Click);
            // 
            // button3
            // 
            this.button3.BackgroundImage = global::GarvaBex.Properties.Resources.Settings;
            this.button3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.button3.FlatAppearance.BorderSize = 0;
            this.button3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button3.Location = new System.Drawing.Point(828, 2);
            this.button3.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(40, 39);
            this.button3.TabIndex = 25;
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Visible = false;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // button2
            // 
            this.button2.BackgroundImage = global::GarvaBex.Properties.Resources.TabMain;
            this.button2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.button2.FlatAppearance.BorderSize = 0;
            this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button2.Location = new System.Drawing.Point(993, 3);
            this.button2.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(40, 39);
            this.button2.TabIndex = 24;
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Visible = false;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // NewsButton
            // 
            this.NewsButton.BackgroundImage = global::GarvaBex.Properties.Resources.NoNews;
            this.NewsButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.NewsButton.FlatAppearance.BorderSize = 0;
            this.NewsButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.NewsButton.Location = new System.Drawing.Point(1298, 1);
            this.NewsButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.NewsButton.Name = "NewsButton";
            this.NewsButton.Size = new System.Drawing.Size(40, 39);
            this.NewsButton.TabIndex = 23;
            this.NewsButton.UseVisualStyleBackColor = true;
            this.NewsButton.Click += new System.EventHandler(this.NewsButton_Click);
            // 
            // SaveBinCfg
            // 
            this.SaveBinCfg.BackgroundImage = global::GarvaBex.Properties.Resources.SaveBinOrange;
            this.SaveBinCfg.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.SaveBinCfg.FlatAppearance.BorderSize = 0;
            this.SaveBinCfg.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.SaveBinCfg.Location = new System.Drawing.Point(607, 2);
            this.SaveBinCfg.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.SaveBinCfg.Name = "SaveBinCfg";
            this.SaveBinCfg.Size = new System.Drawing.Size(40, 39);
            this.SaveBinCfg.TabIndex = 22;
            this.SaveBinCfg.UseVisualStyleBackColor = true;
            this.SaveBinCfg.Visible = false;
            this.SaveBinCfg.Click += new System.EventHandler(this.SaveBinCfg_Click);
            // 
            // settingsBtn
            // 
            this.settingsBtn.BackgroundImage = global::GarvaBex.Properties.Resources.Settings;
            this.settingsBtn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.settingsBtn.FlatAppearance.BorderSize = 0;
            this.settingsBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.settingsBtn.Location = new System.Drawing.Point(1194, 2);
            this.settingsBtn.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.settingsBtn.Name = "settingsBtn";
            this.settingsBtn.Size = new System.Drawing.Size(40, 39);
            this.settingsBtn.TabIndex = 21;
            this.settingsBtn.UseVisualStyleBackColor = true;
            this.settingsBtn.Click += new System.EventHandler(this.settingsBtn_Click);
            // 
            // BtnWriteToFile
            // 
            this.BtnWriteToFile.BackgroundImage = global::GarvaBex.Properties.Resources.Save3;
            this.BtnWriteToFile.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.BtnWriteToFile.FlatAppearance.BorderSize = 0;
            this.BtnWriteToFile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnWriteToFile.Location = new System.Drawing.Point(573, 2);
            this.BtnWriteToFile.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.BtnWriteToFile.Name = "BtnWriteToFile";
            this.BtnWriteToFile.Size = new System.Drawing.Size(45, 39);
            this.BtnWriteToFile.TabIndex = 12;
            this.BtnWriteToFile.UseVisualStyleBackColor = true;
            this.BtnWriteToFile.Click += new System.EventHandler(this.WriteParamsFromFileBn_Click);
            // 
            // DebugBtn
            // 
            this.DebugBtn.BackgroundImage = global::GarvaBex.Properties.Resources.debug;
            this.DebugBtn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.DebugBtn.FlatAppearance.BorderSize = 0;
            this.DebugBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.DebugBtn.Location = new System.Drawing.Point(695, 2);
            this.DebugBtn.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.DebugBtn.Name = "DebugBtn";
            this.DebugBtn.Size = new System.Drawing.Size(40, 39);
            this.DebugBtn.TabIndex = 20;
            this.DebugBtn.UseVisualStyleBackColor = true;
            this.DebugBtn.Click += new System.EventHandler(this.DebugButton_Click);
            // 
            // BtnOpenInstruction
            // 
            this.BtnOpenInstruction.BackgroundImage = global::GarvaBex.Properties.Resources.Manual2;
            this.BtnOpenInstruction.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.BtnOpenInstruction.FlatAppearance.BorderSize = 0;
            this.BtnOpenInstruction.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnOpenInstruction.Location = new System.Drawing.Point(1246, 2);
            this.BtnOpenInstruction.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.BtnOpenInstruction.Name = "BtnOpenInstruction";
            this.BtnOpenInstruction.Size = new System.Drawing.Size(40, 39);
            this.BtnOpenInstruction.TabIndex = 18;
            this.BtnOpenInstruction.UseVisualStyleBackColor = true;
            this.BtnOpenInstruction.Click += new System.EventHandler(this.BtnOpenInstruction_Click);
            // 
            // BtnCANScanner
            // 
            this.BtnCANScanner.BackgroundImage = global::GarvaBex.Properties.Resources.CAN2;
            this.BtnCANScanner.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.BtnCANScanner.FlatAppearance.BorderSize = 0;
            this.BtnCANScanner.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnCANScanner.Location = new System.Drawing.Point(648, 2);
            this.BtnCANScanner.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.BtnCANScanner.Name = "BtnCANScanner";
            this.BtnCANScanner.Size = new System.Drawing.Size(40, 39);
            this.BtnCANScanner.TabIndex = 13;
            this.BtnCANScanner.UseVisualStyleBackColor = true;
            this.BtnCANScanner.Click += new System.EventHandler(this.BtnCANScanner_Click);
            // 
            // IMEIlable
            // 
            this.IMEIlable.AutoSize = true;
            this.IMEIlable.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.IMEIlable.Location = new System.Drawing.Point(4, 12);
            this.IMEIlable.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.IMEIlable.Name = "IMEIlable";
            this.IMEIlable.Size = new System.Drawing.Size(41, 18);
            this.IMEIlable.TabIndex = 16;
            this.IMEIlable.Text = "IMEI:";
            // 
            // cbListenTCP
            // 
            this.cbListenTCP.AutoSize = true;
            this.cbListenTCP.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cbListenTCP.Location = new System.Drawing.Point(816, 11);
            this.cbListenTCP.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.cbListenTCP.Name = "cbListenTCP";
            this.cbListenTCP.Size = new System.Drawing.Size(237, 22);
            this.cbListenTCP.TabIndex = 14;
            this.cbListenTCP.Text = "Подключение по TCP    Порт:";
            this.cbListenTCP.UseVisualStyleBackColor = true;
            this.cbListenTCP.Visible = false;
            this.cbListenTCP.CheckedChanged += new System.EventHandler(this.cbListenTCP_CheckedChanged);
            // 
            // nUDportTCP
            // 
            this.nUDportTCP.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.nUDportTCP.Location = new System.Drawing.Point(1080, 10);
            this.nUDportTCP.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.nUDportTCP.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nUDportTCP.Name = "nUDportTCP";
            this.nUDportTCP.Size = new System.Drawing.Size(95, 24);
            this.nUDportTCP.TabIndex = 15;
            this.nUDportTCP.Value = new decimal(new int[] {
            65060,
            0,
            0,
            0});
            // 
            // BtnReadFromFile
            // 
            this.BtnReadFromFile.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("BtnReadFromFile.BackgroundImage")));
            this.BtnReadFromFile.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.BtnReadFromFile.FlatAppearance.BorderSize = 0;
            this.BtnReadFromFile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnReadFromFile.Location = new System.Drawing.Point(526, 2);
            this.BtnReadFromFile.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.BtnReadFromFile.Name = "BtnReadFromFile";
            this.BtnReadFromFile.Size = new System.Drawing.Size(40, 39);
            this.BtnReadFromFile.TabIndex = 11;
            this.BtnReadFromFile.UseVisualStyleBackColor = true;
            this.BtnReadFromFile.Click += new System.EventHandler(this.ReadParamsFromFileBn_Click);
            // 
            // BtnCreateFile
            // 
            this.BtnCreateFile.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("BtnCreateFile.BackgroundImage")));
            this.BtnCreateFile.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.BtnCreateFile.FlatAppearance.BorderSize = 0;
            this.BtnCreateFile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnCreateFile.Location = new System.Drawing.Point(478, 2);
            this.BtnCreateFile.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.BtnCreateFile.Name = "BtnCreateFile";
            this.BtnCreateFile.Size = new System.Drawing.Size(40, 39);
            this.BtnCreateFile.TabIndex = 10;
            this.BtnCreateFile.UseVisualStyleBackColor = true;
            this.BtnCreateFile.Click += new System.EventHandler(this.BtnCreateFile_Click);
            // 
            // BtnReset
            // 
            this.BtnReset.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("BtnReset.BackgroundImage")));
            this.BtnReset.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.BtnReset.FlatAppearance.BorderSize = 0;
            this.BtnReset.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnReset.Location = new System.Drawing.Point(305, 2);
            this.BtnReset.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.BtnReset.Name = "BtnReset";
            this.BtnReset.Size = new System.Drawing.Size(40, 39);
            this.BtnReset.TabIndex = 2;
            this.BtnReset.UseVisualStyleBackColor = true;
            this.BtnReset.Click += new System.EventHandler(this.BtnReset_Click);
            // 
            // BtnLang
            // 
            this.BtnLang.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("BtnLang.BackgroundImage")));
            this.BtnLang.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BtnLang.FlatAppearance.BorderSize = 0;
            this.BtnLang.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnLang.Location = new System.Drawing.Point(725, 2);
            this.BtnLang.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.BtnLang.Name = "BtnLang";
            this.BtnLang.Size = new System.Drawing.Size(40, 39);
            this.BtnLang.TabIndex = 17;
            this.BtnLang.UseVisualStyleBackColor = true;
            this.BtnLang.Visible = false;
            this.BtnLang.Click += new System.EventHandler(this.change_language_Click);
            // 
            // BtnWriteToDevice
            // 
            this.BtnWriteToDevice.BackgroundImage = global::GarvaBex.Properties.Resources.Write_disabled;
            this.BtnWriteToDevice.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.BtnWriteToDevice.Enabled = false;
            this.BtnWriteToDevice.FlatAppearance.BorderSize = 0;
            this.BtnWriteToDevice.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnWriteToDevice.Location = new System.Drawing.Point(416, 2);
            this.BtnWriteToDevice.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.BtnWriteToDevice.Name = "BtnWriteToDevice";
            this.BtnWriteToDevice.Size = new System.Drawing.Size(40, 39);
            this.BtnWriteToDevice.TabIndex = 1;
            this.BtnWriteToDevice.UseVisualStyleBackColor = true;
            this.BtnWriteToDevice.EnabledChanged += new System.EventHandler(this.BtnWriteToDevice_EnabledChanged);
            this.BtnWriteToDevice.Click += new System.EventHandler(this.BtnWriteToDevice_Click);
            // 
            // BtnReadFromDevice
            // 
            this.BtnReadFromDevice.BackgroundImage = global::GarvaBex.Properties.Resources.Read;
            this.BtnReadFromDevice.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.BtnReadFromDevice.FlatAppearance.BorderSize = 0;
            this.BtnReadFromDevice.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnReadFromDevice.Location = new System.Drawing.Point(369, 2);
            this.BtnReadFromDevice.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.BtnReadFromDevice.Name = "BtnReadFromDevice";
            this.BtnReadFromDevice.Size = new System.Drawing.Size(40, 39);
            this.BtnReadFromDevice.TabIndex = 0;
            this.BtnReadFromDevice.UseVisualStyleBackColor = true;
            this.BtnReadFromDevice.Click += new System.EventHandler(this.ReadAllButton_Click);
            // 
            // BtnConnect
            // 
            this.BtnConnect.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("BtnConnect.BackgroundImage")));
            this.BtnConnect.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.BtnConnect.FlatAppearance.BorderSize = 0;
            this.BtnConnect.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnConnect.Location = new System.Drawing.Point(257, 2);
            this.BtnConnect.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.BtnConnect.Name = "BtnConnect";
            this.BtnConnect.Size = new System.Drawing.Size(40, 39);
            this.BtnConnect.TabIndex = 5;
            this.BtnConnect.UseVisualStyleBackColor = true;
            this.BtnConnect.Click += new System.EventHandler(this.deviceConnectBtn_Click);
            // 
            // CmBDeviceList
            // 
            this.CmBDeviceList.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.7F);
            this.CmBDeviceList.FormattingEnabled = true;
            this.CmBDeviceList.Location = new System.Drawing.Point(53, 9);
            this.CmBDeviceList.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.CmBDeviceList.Name = "CmBDeviceList";
            this.CmBDeviceList.Size = new System.Drawing.Size(189, 25);
            this.CmBDeviceList.TabIndex = 3;
            this.CmBDeviceList.SelectedIndexChanged += new System.EventHandler(this.CmBDeviceList_SelectedIndexChanged);
            // 
            // SaveConfigOptions
            // 
            this.SaveConfigOptions.BackColor = System.Drawing.Color.White;
            this.SaveConfigOptions.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.SaveConfigOptions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SaveConfig,
            this.SaveBinConfig});
            this.SaveConfigOptions.Name = "SaveConfigOptions";
            this.SaveConfigOptions.Size = new System.Drawing.Size(337, 52);
            this.SaveConfigOptions.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.SaveConfigOptions_Closed);
            this.SaveConfigOptions.Opened += new System.EventHandler(this.SaveConfigOptions_Opened);
            // 
            // SaveConfig
            // 
            this.SaveConfig.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.SaveConfig.Name = "SaveConfig";
            this.SaveConfig.Size = new System.Drawing.Size(336, 24);
            this.SaveConfig.Text = "Сохранить конфигурацию";
            this.SaveConfig.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.SaveConfig.Click += new System.EventHandler(this.SaveConfig_Click);
            // 
            // SaveBinConfig
            // 
            this.SaveBinConfig.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.SaveBinConfig.Name = "SaveBinConfig";
            this.SaveBinConfig.Size = new System.Drawing.Size(336, 24);
            this.SaveBinConfig.Text = "Сохранить бинарную конфигурацию";
            this.SaveBinConfig.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.SaveBinConfig.Click += new System.EventHandler(this.SaveBinConfig_Click);
            // 
            // SaveConfigImageList
            // 
            this.SaveConfigImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("SaveConfigImageList.ImageStream")));
            this.SaveConfigImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.SaveConfigImageList.Images.SetKeyName(0, "frtx_transparent.png");
            this.SaveConfigImageList.Images.SetKeyName(1, "bin_transparent.png");
            // 
            // writeToFileBackgroundWorker
            // 
            this.writeToFileBackgroundWorker.WorkerReportsProgress = true;
            this.writeToFileBackgroundWorker.WorkerSupportsCancellation = true;
            this.writeToFileBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.writeToFileBackgroundWorker_DoWork);
            this.writeToFileBackgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.writeToFileBackgroundWorker_ProgressChanged);
            this.writeToFileBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.writeToFileBackgroundWorker_RunWorkerCompleted);
            // 
            // WriteBackgroundWorker
            // 
            this.WriteBackgroundWorker.WorkerReportsProgress = true;
            this.WriteBackgroundWorker.WorkerSupportsCancellation = true;
            this.WriteBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.WriteBackgroundWorker_DoWork);
            this.WriteBackgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.WriteBackgroundWorker_ProgressChanged);
            this.WriteBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.WriteBackgroundWorker_RunWorkerCompleted);
            // 
            // itemsPanel
            // 
            this.itemsPanel.BackColor = System.Drawing.SystemColors.Window;
            this.itemsPanel.Location = new System.Drawing.Point(0, 46);
            this.itemsPanel.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.itemsPanel.Name = "itemsPanel";
            this.itemsPanel.Size = new System.Drawing.Size(1370, 627);
            this.itemsPanel.TabIndex = 1;
            // 
            // writeBinFileWorker
            // 
            this.writeBinFileWorker.WorkerReportsProgress = true;
            this.writeBinFileWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.writeBinFileWorker_DoWork);
            this.writeBinFileWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.writeBinFileWorker_RunWorkerCompleted);
            // 
            // newsDownloaderWorker
            // 
            this.newsDownloaderWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.newsDownloaderWorker_DoWork);
            this.newsDownloaderWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.newsDownloaderWorker_RunWorkerCompleted);
            // 
            // TcpConnection
            // 
            this.TcpConnection.BackColor = System.Drawing.Color.White;
            this.TcpConnection.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.TcpConnection.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.TcpServerConnection,
            this.TcpClientConnection});
            this.TcpConnection.Name = "SaveConfigOptions";
            this.TcpConnection.ShowImageMargin = false;
            this.TcpConnection.Size = new System.Drawing.Size(382, 52);
            this.TcpConnection.Text = "Подключиться по TCP";
            // 
            // TcpServerConnection
            // 
            this.TcpServerConnection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.TcpServerConnection.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TcpServerConnection.Name = "TcpServerConnection";
            this.TcpServerConnection.Size = new System.Drawing.Size(381, 24);
            this.TcpServerConnection.Text = "TCP-сервер (подключение к терминалам FORT)";
            this.TcpServerConnection.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.TcpServerConnection.Click += new System.EventHandler(this.TcpServerConnection_Click);
            // 
            // TcpClientConnection
            // 
            this.TcpClientConnection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.TcpClientConnection.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TcpClientConnection.Name = "TcpClientConnection";
            this.TcpClientConnection.Size = new System.Drawing.Size(381, 24);
            this.TcpClientConnection.Text = "TCP-клиент (подключение к TEDIX-V2-LTE)";
            this.TcpClientConnection.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.TcpClientConnection.Click += new System.EventHandler(this.TcpClientConnection_Click);
            // 
            // mainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(1370, 711);
            this.Controls.Add(this.itemsPanel);
            this.Controls.Add(this.bottomPanel);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MaximizeBox = false;
            this.Name = "mainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GarvaBex";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.mainForm_FormClosing);
            this.Load += new System.EventHandler(this.mainForm_Load);
            this.TextChanged += new System.EventHandler(this.mainForm_TextChanged);
            this.bottomPanel.ResumeLayout(false);
            this.PacketSizePanel.ResumeLayout(false);
            this.PacketSizePanel.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nUDportTCP)).EndInit();
            this.SaveConfigOptions.ResumeLayout(false);
            this.TcpConnection.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
