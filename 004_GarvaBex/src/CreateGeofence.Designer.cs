namespace GarvaBex
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    partial class CreateGeofence
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        public System.Windows.Forms.Button SaveButton;
        private System.Windows.Forms.Label labelLon;
        private System.Windows.Forms.Label labelLat;
        public System.Windows.Forms.TextBox lon;
        public System.Windows.Forms.TextBox lat;
        private ErrorProvider errorProvider1;
        private Label labelLatLon;
        public TextBox CoordFromGoogle;
  public System.Windows.Forms.TextBox rad;
        public RadioButton radioButton1;
        public RadioButton radioButton2;
        public Label labelRad;

        /// <summary>
        /// Чистим.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
      {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GarvaBex.CreateGeofence));
            this.SaveButton = new System.Windows.Forms.Button();
            this.labelLon = new System.Windows.Forms.Label();
            this.labelLat = new System.Windows.Forms.Label();
            this.lon = new System.Windows.Forms.TextBox();
            this.lat = new System.Windows.Forms.TextBox();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.CoordFromGoogle = new System.Windows.Forms.TextBox();
            this.labelLatLon = new System.Windows.Forms.Label();
            this.labelRad = new System.Windows.Forms.Label();
            this.rad = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();

            // SaveButton

            this.SaveButton.BackColor = System.Drawing.SystemColors.Control;
            this.SaveButton.Enabled = false;
            this.SaveButton.FlatAppearance.BorderSize = 0;
            this.SaveButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(48)))), ((int)(((byte)(173)))), ((int)(((byte)(209)))));
            this.SaveButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.SaveButton.ForeColor = System.Drawing.Color.White;
            this.SaveButton.Location = new System.Drawing.Point(126, 173);
            this.SaveButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new System.Drawing.Size(92, 30);
            this.SaveButton.TabIndex = 4;
            this.SaveButton.Text = "Сохранить";
            this.SaveButton.UseVisualStyleBackColor = false;
            this.SaveButton.EnabledChanged += new System.EventHandler(this.button1_EnabledChanged);
            this.SaveButton.Click += new System.EventHandler(this.button1_Click);

            // labelLon

            this.labelLon.AutoSize = true;
            this.labelLon.Location = new System.Drawing.Point(36, 107);
            this.labelLon.Name = "labelLon";
            this.labelLon.Size = new System.Drawing.Size(67, 17);
            this.labelLon.TabIndex = 8;
            this.labelLon.Text = "Долгота:";

            // labelLat

            this.labelLat.AutoSize = true;
            this.labelLat.Location = new System.Drawing.Point(36, 78);
            this.labelLat.Name = "labelLat";
            this.labelLat.Size = new System.Drawing.Size(62, 17);
            this.labelLat.TabIndex = 6;
            this.labelLat.Text = "Широта:";

            // lon

            this.lon.Location = new System.Drawing.Point(122, 105);
            this.lon.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.lon.Name = "lon";
            this.lon.Size = new System.Drawing.Size(196, 22);
            this.lon.TabIndex = 7;
            this.lon.TextChanged += new System.EventHandler(this.lon_TextChanged);
            this.lon.Enter += new System.EventHandler(this.lon_Enter);
            this.lon.Leave += new System.EventHandler(this.lon_Leave);

            // lat

            this.lat.Location = new System.Drawing.Point(122, 75);
            this.lat.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.lat.Name = "lat";
            this.lat.Size = new System.Drawing.Size(196, 22);
            this.lat.TabIndex = 5;
            this.lat.TextChanged += new System.EventHandler(this.lat_TextChanged);
            this.lat.Enter += new System.EventHandler(this.lat_Enter);
            this.lat.Leave += new System.EventHandler(this.lat_Leave);

            // radioButton1

            this.radioButton1.AutoSize = true;
            this.radioButton1.Checked = true;
            this.radioButton1.Location = new System.Drawing.Point(33, 18);
            this.radioButton1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(267, 21);
            this.radioButton1.TabIndex = 9;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Ввести координаты по отдельности";
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);

            // radioButton2

            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new System.Drawing.Point(33, 42);
            this.radioButton2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(276, 21);
            this.radioButton2.TabIndex = 10;
            this.radioButton2.Text = "Вставить координаты из Google карт";
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);

            // errorProvider1

            this.errorProvider1.ContainerControl = this;

            // CoordFromGoogle

            this.CoordFromGoogle.Location = new System.Drawing.Point(40, 105);
            this.CoordFromGoogle.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.CoordFromGoogle.Name = "CoordFromGoogle";
            this.CoordFromGoogle.Size = new System.Drawing.Size(278, 22);
            this.CoordFromGoogle.TabIndex = 11;
            this.CoordFromGoogle.Visible = false;
            this.CoordFromGoogle.TextChanged += new System.EventHandler(this.CoordFromGoogle_TextChanged);
            this.CoordFromGoogle.Enter += new System.EventHandler(this.latLon_Enter);
            this.CoordFromGoogle.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.latLon_KeyPress);
            this.CoordFromGoogle.Leave += new System.EventHandler(this.latLon_Leave);

            // labelLatLon

            this.labelLatLon.AutoSize = true;
            this.labelLatLon.Location = new System.Drawing.Point(36, 78);
            this.labelLatLon.Name = "labelLatLon";
            this.labelLatLon.Size = new System.Drawing.Size(196, 17);
            this.labelLatLon.TabIndex = 12;
            this.labelLatLon.Text = "Координаты через запятую:";
            this.labelLatLon.Visible = false;
            
            // labelRad

            this.labelRad.AutoSize = true;
            this.labelRad.Location = new System.Drawing.Point(36, 137);
            this.labelRad.Name = "labelRad";
            this.labelRad.Size = new System.Drawing.Size(120, 17);
            this.labelRad.TabIndex = 14;
            this.labelRad.Text = "Радиус в метрах:";

            //rad
            
            this.rad.Location = new System.Drawing.Point(174, 136);
            this.rad.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.rad.MaxLength = 5;
            this.rad.Name = "rad";
            this.rad.Size = new System.Drawing.Size(143, 22);
            this.rad.TabIndex = 13;
            this.rad.TextChanged += new System.EventHandler(this.rad_TextChanged);
            this.rad.Enter += new System.EventHandler(this.rad_Enter);
            this.rad.Leave += new System.EventHandler(this.rad_Leave);
                       
            // CreateGeofence

            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(359, 217);
            this.Controls.Add(this.labelRad);
            this.Controls.Add(this.rad);
            this.Controls.Add(this.labelLatLon);
            this.Controls.Add(this.CoordFromGoogle);
            this.Controls.Add(this.radioButton2);
            this.Controls.Add(this.radioButton1);
            this.Controls.Add(this.SaveButton);
            this.Controls.Add(this.labelLon);
            this.Controls.Add(this.labelLat);
            this.Controls.Add(this.lon);
            this.Controls.Add(this.lat);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateGeofence";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Создать геозону";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
