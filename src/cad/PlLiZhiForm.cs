using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Protection;
using OffsetDrafting;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
namespace cad
{
    /// <summary>
    /// Dialog behind the lz command: straightens the strip of a route polyline between two picked
    /// points and draws it at a picked insertion point, through OffsetDrawer.DrawOffsetSegment.
    /// </summary>
    public class PlLiZhiForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxHalfWidth;
        private System.Windows.Forms.TextBox textBoxExtend;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton radioButtonClip;
        private System.Windows.Forms.RadioButton radioButtonTrim;
        private System.Windows.Forms.Button buttonDraw;
        private System.Windows.Forms.Button buttonCancel;
        private System.ComponentModel.IContainer components = null;

        public PlLiZhiForm()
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
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxHalfWidth = new System.Windows.Forms.TextBox();
            this.textBoxExtend = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioButtonClip = new System.Windows.Forms.RadioButton();
            this.radioButtonTrim = new System.Windows.Forms.RadioButton();
            this.buttonDraw = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = ProtectionGuard.DecodeBase64Text("bABhAGIAZQBsADEA");
            this.label1.Size = new System.Drawing.Size(41, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = ProtectionGuard.DecodeBase64Text("SlO9WzoA");
            this.textBoxHalfWidth.Location = new System.Drawing.Point(70, 12);
            this.textBoxHalfWidth.Name = ProtectionGuard.DecodeBase64Text("dABlAHgAdABCAG8AeABIAGEAbABmAFcAaQBkAHQAaAA=");
            this.textBoxHalfWidth.Size = new System.Drawing.Size(80, 21);
            this.textBoxHalfWidth.TabIndex = 1;
            this.textBoxHalfWidth.Text = ProtectionGuard.DecodeBase64Text("MQAwAA==");
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 44);
            this.label2.Name = ProtectionGuard.DecodeBase64Text("bABhAGIAZQBsADIA");
            this.label2.Size = new System.Drawing.Size(41, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = ProtectionGuard.DecodeBase64Text("9l5/lToA");
            this.textBoxExtend.Location = new System.Drawing.Point(70, 41);
            this.textBoxExtend.Name = ProtectionGuard.DecodeBase64Text("dABlAHgAdABCAG8AeABFAHgAdABlAG4AZAA=");
            this.textBoxExtend.Size = new System.Drawing.Size(80, 21);
            this.textBoxExtend.TabIndex = 3;
            this.textBoxExtend.Text = ProtectionGuard.DecodeBase64Text("MAA=");
            this.groupBox1.Controls.Add(this.radioButtonClip);
            this.groupBox1.Controls.Add(this.radioButtonTrim);
            this.groupBox1.Location = new System.Drawing.Point(12, 70);
            this.groupBox1.Name = ProtectionGuard.DecodeBase64Text("ZwByAG8AdQBwAEIAbwB4ADEA");
            this.groupBox1.Size = new System.Drawing.Size(186, 40);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.radioButtonClip.AutoSize = true;
            this.radioButtonClip.Checked = true;
            this.radioButtonClip.Location = new System.Drawing.Point(10, 16);
            this.radioButtonClip.Name = ProtectionGuard.DecodeBase64Text("cgBhAGQAaQBvAEIAdQB0AHQAbwBuAEMAbABpAHAA");
            this.radioButtonClip.Size = new System.Drawing.Size(47, 16);
            this.radioButtonClip.TabIndex = 0;
            this.radioButtonClip.TabStop = true;
            this.radioButtonClip.Text = ProtectionGuard.DecodeBase64Text("alLBiA==");
            this.radioButtonClip.UseVisualStyleBackColor = true;
            this.radioButtonTrim.AutoSize = true;
            this.radioButtonTrim.Location = new System.Drawing.Point(96, 16);
            this.radioButtonTrim.Name = ProtectionGuard.DecodeBase64Text("cgBhAGQAaQBvAEIAdQB0AHQAbwBuAFQAcgBpAG0A");
            this.radioButtonTrim.Size = new System.Drawing.Size(47, 16);
            this.radioButtonTrim.TabIndex = 1;
            this.radioButtonTrim.Text = ProtectionGuard.DecodeBase64Text("7k9qUg==");
            this.radioButtonTrim.UseVisualStyleBackColor = true;
            this.buttonDraw.Location = new System.Drawing.Point(12, 120);
            this.buttonDraw.Name = ProtectionGuard.DecodeBase64Text("YgB1AHQAdABvAG4ARAByAGEAdwA=");
            this.buttonDraw.Size = new System.Drawing.Size(80, 25);
            this.buttonDraw.TabIndex = 5;
            this.buttonDraw.Text = ProtectionGuard.DecodeBase64Text("2H42Ug==");
            this.buttonDraw.UseVisualStyleBackColor = true;
            this.buttonDraw.Click += new System.EventHandler(this.buttonDraw_Click);
            this.buttonCancel.Location = new System.Drawing.Point(118, 120);
            this.buttonCancel.Name = ProtectionGuard.DecodeBase64Text("YgB1AHQAdABvAG4AQwBhAG4AYwBlAGwA");
            this.buttonCancel.Size = new System.Drawing.Size(80, 25);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = ProtectionGuard.DecodeBase64Text("1lOIbQ==");
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(210, 157);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBoxHalfWidth);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxExtend);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonDraw);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = ProtectionGuard.DecodeBase64Text("UABsAEwAaQBaAGgAaQBGAG8AcgBtAA==");
            this.ShowInTaskbar = false;
            this.Text = ProtectionGuard.DecodeBase64Text("742/fsli9HY=");
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The form is hidden while the user picks the route, the two points on it and the
        /// insertion point. Cancelling any pick closes the dialog without drawing.
        /// </summary>
        private void buttonDraw_Click(object sender, System.EventArgs e)
        {
            this.Hide();
            // double.Parse throws on empty or non-numeric text.
            double halfWidth = double.Parse(textBoxHalfWidth.Text);
            double extend = double.Parse(textBoxExtend.Text);
            Entity entity = Tools.GetXX.PickEntity(ProtectionGuard.DecodeBase64Text("CgAJkOliLU6/flAAbABpAG4AZQA6AA=="), typeof(Autodesk.AutoCAD.DatabaseServices.Polyline),
                typeof(Autodesk.AutoCAD.DatabaseServices.Polyline2d));
            if (entity == null)
            {
                this.Close();
                return;
            }
            Autodesk.AutoCAD.DatabaseServices.Polyline route = entity as Autodesk.AutoCAD.DatabaseServices.Polyline;
            // A 2D polyline is converted so the drawer always receives a lightweight Polyline.
            if (entity is Autodesk.AutoCAD.DatabaseServices.Polyline2d)
                route = PolylineTools.PolylineUtilities.ConvertToPolyline((entity as Autodesk.AutoCAD.DatabaseServices.Polyline2d).ObjectId);
            Point3d p1 = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("CgAJkOlid425cDoA"));
            if (p1 == Tools.GetXX.Pcancer)
            {
                this.Close();
                return;
            }
            Point3d p2 = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("CgAJkOliyH65cDoA"));
            if (p2 == Tools.GetXX.Pcancer)
            {
                this.Close();
                return;
            }
            Point3d insertPoint = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("PmW5cA=="));
            if (insertPoint == Tools.GetXX.Pcancer)
            {
                this.Close();
                return;
            }
            // The drawer measures both points along the route, so they are moved onto it, and
            // taken in route order whichever was picked first.
            p1 = route.GetClosestPointTo(p1, false);
            p2 = route.GetClosestPointTo(p2, false);
            if (route.GetDistAtPoint(p1) > route.GetDistAtPoint(p2))
            {
                Point3d swap = p1;
                p1 = p2;
                p2 = swap;
            }
            OffsetDrawer drawer = new OffsetDrawer();
            drawer.ExtendDistance = extend;
            // The two modes are the names that OffsetDrawer.DrawSegmentStrip knows.
            string mode = radioButtonClip.Checked ? ProtectionGuard.DecodeBase64Text("WABDAGwAaQBwAA==") : ProtectionGuard.DecodeBase64Text("VAByAGkAbQA=");
            drawer.DrawOffsetSegment(mode, route, p1, p2, halfWidth, insertPoint);
            this.Close();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
    }
}
