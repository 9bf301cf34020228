namespace cad
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Summary description for wellcom.
    /// </summary>
    public class wellcom : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;

        private System.Windows.Forms.Label label2;

        private System.Windows.Forms.Label label3;

        private System.Windows.Forms.Label label4;

        private System.Windows.Forms.Label label5;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public wellcom()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.label1.Font = new System.Drawing.Font(Protection.ProtectionGuard.DecodeBase64Text("TlOHZbBlT5s="), 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.ForeColor = System.Drawing.Color.AliceBlue;
            this.label1.Location = new System.Drawing.Point(80, 89);
            this.label1.Name = Protection.ProtectionGuard.DecodeBase64Text("bABhAGIAZQBsADEA");
            this.label1.Size = new System.Drawing.Size(412, 33);
            this.label1.TabIndex = 0;
            this.label1.Text = Protection.ProtectionGuard.DecodeBase64Text("RAByAGEAdwBNAGEAcABGAG8AcgBBAHUAdABvAEMAQQBEADIAMAAwADgA");
            this.label1.Click += new System.EventHandler(this.CloseForm);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.label2.Font = new System.Drawing.Font(Protection.ProtectionGuard.DecodeBase64Text("d2lTT18ARwBCADIAMwAxADIA"), 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label2.ForeColor = System.Drawing.Color.DarkTurquoise;
            this.label2.Location = new System.Drawing.Point(286, 293);
            this.label2.Name = Protection.ProtectionGuard.DecodeBase64Text("bABhAGIAZQBsADIA");
            this.label2.Size = new System.Drawing.Size(206, 20);
            this.label2.TabIndex = 1;
            this.label2.Text = Protection.ProtectionGuard.DecodeBase64Text("k3YgADIAMAAwADkALgAwADcALQAyADAAMAA5AC4AMAA4AA==");
            this.label2.Click += new System.EventHandler(this.CloseForm);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.label3.Font = new System.Drawing.Font(Protection.ProtectionGuard.DecodeBase64Text("d2lTT18ARwBCADIAMwAxADIA"), 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label3.ForeColor = System.Drawing.Color.Cyan;
            this.label3.Location = new System.Drawing.Point(168, 209);
            this.label3.Name = Protection.ProtectionGuard.DecodeBase64Text("bABhAGIAZQBsADMA");
            this.label3.Size = new System.Drawing.Size(219, 20);
            this.label3.TabIndex = 2;
            this.label3.Text = Protection.ProtectionGuard.DecodeBase64Text("2FLfW4tOGk7okOVdC3pLbdh+pFs=");
            this.label3.Click += new System.EventHandler(this.CloseForm);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.label4.Font = new System.Drawing.Font(Protection.ProtectionGuard.DecodeBase64Text("d2lTT18ARwBCADIAMwAxADIA"), 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label4.ForeColor = System.Drawing.Color.Cyan;
            this.label4.Location = new System.Drawing.Point(63, 174);
            this.label4.Name = Protection.ProtectionGuard.DecodeBase64Text("bABhAGIAZQBsADQA");
            this.label4.Size = new System.Drawing.Size(429, 20);
            this.label4.TabIndex = 3;
            this.label4.Text = Protection.ProtectionGuard.DecodeBase64Text("LU79VvN3uWwpWTZxFGyhe1OQ5V0LeglnUJZsUfhTKVklbQZSbFH4Uw==");
            this.label4.Click += new System.EventHandler(this.CloseForm);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.label5.Font = new System.Drawing.Font(Protection.ProtectionGuard.DecodeBase64Text("i1tTTw=="), 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label5.ForeColor = System.Drawing.Color.DarkTurquoise;
            this.label5.Location = new System.Drawing.Point(12, 9);
            this.label5.Name = Protection.ProtectionGuard.DecodeBase64Text("bABhAGIAZQBsADUA");
            this.label5.Size = new System.Drawing.Size(280, 16);
            this.label5.TabIndex = 4;
            this.label5.Text = Protection.ProtectionGuard.DecodeBase64Text("L2UBY1MAQwBTAAEwQwBTAFMAUwAhag9f2H7+Vgz/x5EodVMAQwBTAP5Wk14=");
            // 
            // wellcom
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(64)))));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.ClientSize = new System.Drawing.Size(565, 336);
            this.ControlBox = false;
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = Protection.ProtectionGuard.DecodeBase64Text("dwBlAGwAbABjAG8AbQA=");
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = Protection.ProtectionGuard.DecodeBase64Text("dwBlAGwAbABjAG8AbQA=");
            this.Load += new System.EventHandler(this.wellcom_Load);
            this.Click += new System.EventHandler(this.CloseForm);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private void wellcom_Load(object sender, System.EventArgs e)
        {
        }

        private void CloseForm(object sender, System.EventArgs e)
        {
            this.Close();
        }
    }
}
