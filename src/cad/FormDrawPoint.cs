using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Protection;
using PolylineMarking;
using RegexTools;
using TableExport;
using LayerMapping;
using Autodesk.AutoCAD.Geometry;
namespace cad
{
    /// <summary>
    /// Dialog behind the zd command: plots the points of a coordinate file in the format makexyz
    /// writes (a header line, then "name,X,Y,H" with X north and Y east) as labelled blocks.
    /// </summary>
    public class FormDrawPoint : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxBlockName;
        private System.Windows.Forms.Button buttonDraw;
        private System.Windows.Forms.Button buttonCancel;
        private System.ComponentModel.IContainer components = null;

        public FormDrawPoint()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 设计器绘制函数
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxBlockName = new System.Windows.Forms.TextBox();
            this.buttonDraw = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = ProtectionGuard.DecodeBase64Text("bABhAGIAZQBsADEA");
            this.label1.Size = new System.Drawing.Size(29, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = ProtectionGuard.DecodeBase64Text("V1cNVA==");
            this.textBoxBlockName.Location = new System.Drawing.Point(60, 12);
            this.textBoxBlockName.Name = ProtectionGuard.DecodeBase64Text("dABlAHgAdABCAG8AeABCAGwAbwBjAGsATgBhAG0AZQA=");
            this.textBoxBlockName.Size = new System.Drawing.Size(138, 21);
            this.textBoxBlockName.TabIndex = 1;
            this.buttonDraw.Location = new System.Drawing.Point(12, 45);
            this.buttonDraw.Name = ProtectionGuard.DecodeBase64Text("YgB1AHQAdABvAG4ARAByAGEAdwA=");
            this.buttonDraw.Size = new System.Drawing.Size(80, 25);
            this.buttonDraw.TabIndex = 2;
            this.buttonDraw.Text = ProtectionGuard.DecodeBase64Text("2H42Ug==");
            this.buttonDraw.UseVisualStyleBackColor = true;
            this.buttonDraw.Click += new System.EventHandler(this.buttonDraw_Click);
            this.buttonCancel.Location = new System.Drawing.Point(118, 45);
            this.buttonCancel.Name = ProtectionGuard.DecodeBase64Text("YgB1AHQAdABvAG4AQwBhAG4AYwBlAGwA");
            this.buttonCancel.Size = new System.Drawing.Size(80, 25);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = ProtectionGuard.DecodeBase64Text("1lOIbQ==");
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(210, 82);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxBlockName);
            this.Controls.Add(this.buttonDraw);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = ProtectionGuard.DecodeBase64Text("RgBvAHIAbQBEAHIAYQB3AFAAbwBpAG4AdAA=");
            this.ShowInTaskbar = false;
            this.Text = ProtectionGuard.DecodeBase64Text("VVy5cA==");
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The form is hidden while the file dialog is open. Cancelling it closes the dialog
        /// without drawing. An empty block name keeps the dialog open.
        /// </summary>
        private void buttonDraw_Click(object sender, System.EventArgs e)
        {
            string blockName = textBoxBlockName.Text.Trim();
            if (blockName == "") return;
            this.Hide();
            FileDialogHelper dialog = new FileDialogHelper();
            string fileName = dialog.PromptForFilePath(ProtectionGuard.DecodeBase64Text("TwBwAGUAbgA="), ProtectionGuard.DecodeBase64Text("dAB4AHQAOwBkAGEAdAA7ACoA"));
            if (fileName == "")
            {
                this.Close();
                return;
            }
            // makexyz multiplies the coordinates by ScaleFactor/1000 in unit mode 1, so they are
            // divided back here. The elevation is never scaled.
            double xs = 1;
            if ((short)Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBJADQA")) == 1) xs = LayerMapper.ScaleFactor / 1000;
            string[] lines = System.IO.File.ReadAllLines(fileName);
            PolylineMarker marker = new PolylineMarker();
            // Line 0 is the header that makexyz writes.
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line == "") continue;
                string[] fields = line.Split(',');
                // A line needs exactly four fields, the last three numbers; any other line is
                // reported and left out.
                if (RegexHelper.CountMatches(ProtectionGuard.DecodeBase64Text("LAA="), line) != 3
                    || !RegexHelper.IsValidNumber(fields[1].Trim())
                    || !RegexHelper.IsValidNumber(fields[2].Trim())
                    || !RegexHelper.IsValidNumber(fields[3].Trim()))
                {
                    Tools.GetXX.WriteMessage(ProtectionGuard.DecodeBase64Text("CgBQVwdoTIg8aA9fGZXvizoAIAA=") + line);
                    continue;
                }
                // X is north and Y east, so the drawing point is (Y, X).
                double north = double.Parse(fields[1].Trim()) / xs;
                double east = double.Parse(fields[2].Trim()) / xs;
                double elevation = double.Parse(fields[3].Trim());
                marker.InsertLabeledBlock(ProtectionGuard.DecodeBase64Text("awB6AGQA"), blockName, new Point3d(east, north, elevation), 3, fields[0].Trim(), elevation);
            }
            this.Close();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
    }
}
