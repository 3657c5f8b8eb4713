namespace HGLibrary_IOLayer
{
    partial class HGIO_SerialPortFrm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.Combox_Port = new System.Windows.Forms.ComboBox();
            this.Combox_Bandrate = new System.Windows.Forms.ComboBox();
            this.Button_Open = new System.Windows.Forms.Button();
            this.Button_COM_Close = new System.Windows.Forms.Button();
            this.Serial_Status = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(53, 49);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "串口：";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(53, 109);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 12);
            this.label2.TabIndex = 0;
            this.label2.Text = "波特率：";
            // 
            // Combox_Port
            // 
            this.Combox_Port.FormattingEnabled = true;
            this.Combox_Port.Location = new System.Drawing.Point(140, 46);
            this.Combox_Port.Name = "Combox_Port";
            this.Combox_Port.Size = new System.Drawing.Size(121, 20);
            this.Combox_Port.TabIndex = 1;
            // 
            // Combox_Bandrate
            // 
            this.Combox_Bandrate.FormattingEnabled = true;
            this.Combox_Bandrate.Items.AddRange(new object[] {
            "460800",
            "115200"});
            this.Combox_Bandrate.Location = new System.Drawing.Point(140, 106);
            this.Combox_Bandrate.Name = "Combox_Bandrate";
            this.Combox_Bandrate.Size = new System.Drawing.Size(121, 20);
            this.Combox_Bandrate.TabIndex = 1;
            // 
            // Button_Open
            // 
            this.Button_Open.Location = new System.Drawing.Point(186, 180);
            this.Button_Open.Name = "Button_Open";
            this.Button_Open.Size = new System.Drawing.Size(75, 23);
            this.Button_Open.TabIndex = 2;
            this.Button_Open.Text = "打开";
            this.Button_Open.UseVisualStyleBackColor = true;
            this.Button_Open.Click += new System.EventHandler(this.Button_Open_Click);
            // 
            // Button_COM_Close
            // 
            this.Button_COM_Close.Location = new System.Drawing.Point(290, 180);
            this.Button_COM_Close.Name = "Button_COM_Close";
            this.Button_COM_Close.Size = new System.Drawing.Size(75, 23);
            this.Button_COM_Close.TabIndex = 2;
            this.Button_COM_Close.Text = "关闭";
            this.Button_COM_Close.UseVisualStyleBackColor = true;
            this.Button_COM_Close.Click += new System.EventHandler(this.Button_COM_Close_Click);
            // 
            // Serial_Status
            // 
            this.Serial_Status.AutoSize = true;
            this.Serial_Status.Location = new System.Drawing.Point(288, 49);
            this.Serial_Status.Name = "Serial_Status";
            this.Serial_Status.Size = new System.Drawing.Size(29, 12);
            this.Serial_Status.TabIndex = 3;
            this.Serial_Status.Text = "状态";
            // 
            // HGIO_SerialPortFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(409, 233);
            this.Controls.Add(this.Serial_Status);
            this.Controls.Add(this.Button_COM_Close);
            this.Controls.Add(this.Button_Open);
            this.Controls.Add(this.Combox_Bandrate);
            this.Controls.Add(this.Combox_Port);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "SerialPortFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "串口配置";
            this.Load += new System.EventHandler(this.SerialPortFrm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox Combox_Port;
        private System.Windows.Forms.ComboBox Combox_Bandrate;
        private System.Windows.Forms.Button Button_Open;
        private System.Windows.Forms.Button Button_COM_Close;
        private System.Windows.Forms.Label Serial_Status;
    }
}
