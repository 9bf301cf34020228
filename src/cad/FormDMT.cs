/*
 * Dialog inside AutoCAD that collects settings for drawing profiles along a route polyline and
 * hands them to a ProfilePlotter. On load it fills the type list from a text file next to the
 * assembly. button2_Click can set the plotter's profile points, either from the route or from a
 * comma-separated file. button1_Click picks the route if none is cached, then an insertion point,
 * copies the form's options onto the plotter and calls DrawProfile. Both handlers hide the form
 * while the user works in the drawing, and both share the plotter and the cached route held in
 * fields.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ProfilePlot;
using Protection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
namespace cad
{
    public class FormDMT : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TextBox textBoxScale1;
        private System.Windows.Forms.TextBox textBoxScale2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton radioButtonSaveToNew;
        private System.Windows.Forms.CheckedListBox checkedListBoxType;
        private System.Windows.Forms.RadioButton radioButtonSaveToThis;
        private System.Windows.Forms.RadioButton radioButtonLaZhi;
        private System.Windows.Forms.RadioButton radioButtonLaZhiNot;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.TextBox textBoxSavePath;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.RadioButton radioButtonDrawMid;
        private System.Windows.Forms.RadioButton radioButtonDrawLast;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.RadioButton radioButtonDrawSingle;
        private System.Windows.Forms.RadioButton radioButtonDrawAll;
        private System.Windows.Forms.TextBox textBoxEndLiChen;
        private System.Windows.Forms.TextBox textBoxStartLiChen;
        private System.Windows.Forms.TextBox textBoxMidLiChang;
        private System.Windows.Forms.RadioButton radioButtonDrawRange;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.RadioButton radioButtonSubWang;
        private System.Windows.Forms.RadioButton radioButtonMoreWang;
        /// <summary>
        /// Holds designer components; InitializeComponent never assigns it, so it stays null and
        /// Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        //断面绘制对象
        ProfilePlot.ProfilePlotter geneDMT = new ProfilePlotter();
        //路线线类型
        Autodesk.AutoCAD.DatabaseServices.Polyline line_route=null;

        #region 构造函数
        /// <summary>
        /// 进行初始化函数
        /// </summary>
        public FormDMT()
        {
            // Builds and lays out the controls and wires the Load, Click, CheckedChanged and
            // SelectedIndexChanged handlers; the type list itself is filled later, in
            // FormDMT_Load.
            this.InitializeComponent();
        }
        #endregion

        #region 内部函数
        /// <summary>
        /// 表示 Microsoft .NET Framework 使用的释放非托管资源
        /// </summary>
        /// <param name="disposing">true 则释放托管资源和非托管资源，false 则只释放非托管资源</param>
        protected override void Dispose(bool disposing)
        {
            // Only managed disposal releases the container; the base call runs in both cases.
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
            this.textBoxScale1 = new System.Windows.Forms.TextBox();
            this.textBoxScale2 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.textBoxSavePath = new System.Windows.Forms.TextBox();
            this.radioButtonSaveToThis = new System.Windows.Forms.RadioButton();
            this.radioButtonSaveToNew = new System.Windows.Forms.RadioButton();
            this.checkedListBoxType = new System.Windows.Forms.CheckedListBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.radioButtonLaZhi = new System.Windows.Forms.RadioButton();
            this.radioButtonLaZhiNot = new System.Windows.Forms.RadioButton();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.button2 = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.radioButtonDrawMid = new System.Windows.Forms.RadioButton();
            this.radioButtonDrawLast = new System.Windows.Forms.RadioButton();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.radioButtonDrawAll = new System.Windows.Forms.RadioButton();
            this.radioButtonDrawSingle = new System.Windows.Forms.RadioButton();
            this.radioButtonDrawRange = new System.Windows.Forms.RadioButton();
            this.textBoxMidLiChang = new System.Windows.Forms.TextBox();
            this.textBoxStartLiChen = new System.Windows.Forms.TextBox();
            this.textBoxEndLiChen = new System.Windows.Forms.TextBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.radioButtonMoreWang = new System.Windows.Forms.RadioButton();
            this.radioButtonSubWang = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.SuspendLayout();
            this.textBoxScale1.Location = new System.Drawing.Point(113, 47);
            this.textBoxScale1.Name = ProtectionGuard.DecodeBase64Text("cwBjAGEAbABlAEcA");
            this.textBoxScale1.Size = new System.Drawing.Size(45, 21);
            this.textBoxScale1.TabIndex = 0;
            this.textBoxScale1.Text = ProtectionGuard.DecodeBase64Text("MgAwADAA");
            this.textBoxScale2.Location = new System.Drawing.Point(113, 17);
            this.textBoxScale2.Name = ProtectionGuard.DecodeBase64Text("cwBjAGEAbABlAFMA");
            this.textBoxScale2.Size = new System.Drawing.Size(45, 21);
            this.textBoxScale2.TabIndex = 1;
            this.textBoxScale2.Text = ProtectionGuard.DecodeBase64Text("MQAwADAAMAA=");
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 20);
            this.label1.Name = ProtectionGuard.DecodeBase64Text("bABhAGIAZQBsADEA");
            this.label1.Size = new System.Drawing.Size(101, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = ProtectionGuard.DecodeBase64Text("KmoRVNRri08oAMyRC3opADEAOgA=");
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 47);
            this.label2.Name = ProtectionGuard.DecodeBase64Text("bABhAGIAZQBsADIA");
            this.label2.Size = new System.Drawing.Size(101, 12);
            this.label2.TabIndex = 3;
            this.label2.Text = ProtectionGuard.DecodeBase64Text("tX4RVNRri08oANiaC3opADEAOgA=");
            this.button1.ForeColor = System.Drawing.Color.FromArgb(0, 0, 192);
            this.button1.Location = new System.Drawing.Point(379, 355);
            this.button1.Name = ProtectionGuard.DecodeBase64Text("YgB1AHQAdABvAG4AUwB0AGEAcgB0AA==");
            this.button1.Size = new System.Drawing.Size(80, 25);
            this.button1.TabIndex = 4;
            this.button1.Text = ProtectionGuard.DecodeBase64Text("MgAgANh+NlI=");
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.textBoxScale1);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.textBoxScale2);
            this.groupBox1.Location = new System.Drawing.Point(8, 192);
            this.groupBox1.Name = ProtectionGuard.DecodeBase64Text("ZwByAG8AdQBwAEIAbwB4ADEA");
            this.groupBox1.Size = new System.Drawing.Size(165, 73);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = ProtectionGuard.DecodeBase64Text("1GuLTzpcvotufw==");
            this.groupBox3.Controls.Add(this.textBoxSavePath);
            this.groupBox3.Controls.Add(this.radioButtonSaveToThis);
            this.groupBox3.Controls.Add(this.radioButtonSaveToNew);
            this.groupBox3.Location = new System.Drawing.Point(179, 197);
            this.groupBox3.Name = ProtectionGuard.DecodeBase64Text("ZwByAG8AdQBwAEIAbwB4ADMA");
            this.groupBox3.Size = new System.Drawing.Size(280, 68);
            this.groupBox3.TabIndex = 8;
            this.groupBox3.TabStop = false;
            this.textBoxSavePath.Location = new System.Drawing.Point(6, 38);
            this.textBoxSavePath.Name = ProtectionGuard.DecodeBase64Text("dABlAHgAdABCAG8AeABTAGEAdgBlAFAAYQB0AGgA");
            this.textBoxSavePath.Size = new System.Drawing.Size(268, 21);
            this.textBoxSavePath.TabIndex = 4;
            this.textBoxSavePath.Text = ProtectionGuard.DecodeBase64Text("lpkqTodl9k7vjYRfylNNUgB/DVQ=");
            this.radioButtonSaveToThis.AutoSize = true;
            this.radioButtonSaveToThis.Checked = true;
            this.radioButtonSaveToThis.Location = new System.Drawing.Point(5, 16);
            this.radioButtonSaveToThis.Name = ProtectionGuard.DecodeBase64Text("cgBhAGQAaQBvAEIAdQB0AHQAbwBuAFMAYQB2AGUAVABvAFQAaABpAHMA");
            this.radioButtonSaveToThis.Size = new System.Drawing.Size(71, 16);
            this.radioButtonSaveToThis.TabIndex = 2;
            this.radioButtonSaveToThis.TabStop = true;
            this.radioButtonSaveToThis.Text = ProtectionGuard.DecodeBase64Text("WFvzgSxn/lY=");
            this.radioButtonSaveToThis.UseVisualStyleBackColor = true;
            this.radioButtonSaveToNew.AutoSize = true;
            this.radioButtonSaveToNew.Location = new System.Drawing.Point(84, 16);
            this.radioButtonSaveToNew.Name = ProtectionGuard.DecodeBase64Text("cgBhAGQAaQBvAEIAdQB0AHQAbwBuAFMAYQB2AGUAVABvAE4AZQB3AA==");
            this.radioButtonSaveToNew.Size = new System.Drawing.Size(71, 16);
            this.radioButtonSaveToNew.TabIndex = 3;
            this.radioButtonSaveToNew.Text = ProtectionGuard.DecodeBase64Text("WFvzgbBl/lY=");
            this.radioButtonSaveToNew.UseVisualStyleBackColor = true;
            this.radioButtonSaveToNew.CheckedChanged += new System.EventHandler(this.radioButtonGSAVETONEW_CheckedChanged);
            this.checkedListBoxType.CheckOnClick = true;
            this.checkedListBoxType.FormattingEnabled = true;
            this.checkedListBoxType.Location = new System.Drawing.Point(8, 21);
            this.checkedListBoxType.Name = ProtectionGuard.DecodeBase64Text("YwBoAGUAYwBrAGUAZABMAGkAcwB0AEIAbwB4AEQAcgBhAHcAUwB0AHkAbABlAA==");
            this.checkedListBoxType.Size = new System.Drawing.Size(451, 164);
            this.checkedListBoxType.TabIndex = 7;
            this.checkedListBoxType.SelectedIndexChanged += new System.EventHandler(this.checkedListBoxType_SelectedIndexChanged);
            this.groupBox2.Controls.Add(this.radioButtonLaZhi);
            this.groupBox2.Controls.Add(this.radioButtonLaZhiNot);
            this.groupBox2.Location = new System.Drawing.Point(8, 266);
            this.groupBox2.Name = ProtectionGuard.DecodeBase64Text("ZwByAG8AdQBwAEIAbwB4ADIA");
            this.groupBox2.Size = new System.Drawing.Size(165, 35);
            this.groupBox2.TabIndex = 6;
            this.groupBox2.TabStop = false;
            this.radioButtonLaZhi.AutoSize = true;
            this.radioButtonLaZhi.Location = new System.Drawing.Point(58, 13);
            this.radioButtonLaZhi.Name = ProtectionGuard.DecodeBase64Text("cgBhAGQAaQBvAEIAdQB0AHQAbwBuAEYAZQBuAEYAdQA=");
            this.radioButtonLaZhi.Size = new System.Drawing.Size(107, 16);
            this.radioButtonLaZhi.TabIndex = 1;
            this.radioButtonLaZhi.Text = ProtectionGuard.DecodeBase64Text("CWP+VkZo6oGoUgZSRV4=");
            this.radioButtonLaZhi.UseVisualStyleBackColor = true;
            this.radioButtonLaZhiNot.AutoSize = true;
            this.radioButtonLaZhiNot.Checked = true;
            this.radioButtonLaZhiNot.Location = new System.Drawing.Point(4, 13);
            this.radioButtonLaZhiNot.Name = ProtectionGuard.DecodeBase64Text("cgBhAGQAaQBvAEIAdQB0AHQAbwBuAEYAZQBuAEYAdQBOAG8AdAA=");
            this.radioButtonLaZhiNot.Size = new System.Drawing.Size(59, 16);
            this.radioButtonLaZhiNot.TabIndex = 0;
            this.radioButtonLaZhiNot.TabStop = true;
            this.radioButtonLaZhiNot.Text = ProtectionGuard.DecodeBase64Text("DU4GUkVe");
            this.radioButtonLaZhiNot.UseVisualStyleBackColor = true;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 4);
            this.label3.Name = ProtectionGuard.DecodeBase64Text("bABhAGIAZQBsADMA");
            this.label3.Size = new System.Drawing.Size(65, 12);
            this.label3.TabIndex = 9;
            this.label3.Text = ProtectionGuard.DecodeBase64Text("CZDpYnt8K1Ia/w==");
            this.label4.AutoSize = true;
            this.label4.ForeColor = System.Drawing.Color.Blue;
            this.label4.Location = new System.Drawing.Point(-9, 343);
            this.label4.Name = ProtectionGuard.DecodeBase64Text("bABhAGIAZQBsADQA");
            this.label4.Size = new System.Drawing.Size(479, 12);
            this.label4.TabIndex = 11;
            this.label4.Text = ProtectionGuard.DecodeBase64Text("LQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQAtAC0ALQA=");
            this.button2.Location = new System.Drawing.Point(217, 355);
            this.button2.Name = ProtectionGuard.DecodeBase64Text("YgB1AHQAdABvAG4ARwBlAHQARABNAFQARABhAHQAYQBzAA==");
            this.button2.Size = new System.Drawing.Size(141, 25);
            this.button2.TabIndex = 12;
            this.button2.Text = ProtectionGuard.DecodeBase64Text("MQAgAK1lYpdwZW5jvotufy4ALgAuAA==");
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            this.groupBox4.Controls.Add(this.radioButtonDrawMid);
            this.groupBox4.Controls.Add(this.radioButtonDrawLast);
            this.groupBox4.Location = new System.Drawing.Point(179, 266);
            this.groupBox4.Name = ProtectionGuard.DecodeBase64Text("ZwByAG8AdQBwAEIAbwB4ADUA");
            this.groupBox4.Size = new System.Drawing.Size(115, 34);
            this.groupBox4.TabIndex = 13;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = ProtectionGuard.DecodeBase64Text("wYjPUbllD18=");
            this.radioButtonDrawMid.AutoSize = true;
            this.radioButtonDrawMid.Location = new System.Drawing.Point(53, 16);
            this.radioButtonDrawMid.Name = ProtectionGuard.DecodeBase64Text("cgBhAGQAaQBvAEIAdQB0AHQAbwBuAEwAYQBaAGgAaQBOAG8AdAA=");
            this.radioButtonDrawMid.Size = new System.Drawing.Size(59, 16);
            this.radioButtonDrawMid.TabIndex = 1;
            this.radioButtonDrawMid.Text = ProtectionGuard.DecodeBase64Text("XpfJYvR2");
            this.radioButtonDrawMid.UseVisualStyleBackColor = true;
            this.radioButtonDrawLast.AutoSize = true;
            this.radioButtonDrawLast.Checked = true;
            this.radioButtonDrawLast.Location = new System.Drawing.Point(7, 17);
            this.radioButtonDrawLast.Name = ProtectionGuard.DecodeBase64Text("cgBhAGQAaQBvAEIAdQB0AHQAbwBuAEwAYQBaAGgAaQA=");
            this.radioButtonDrawLast.Size = new System.Drawing.Size(47, 16);
            this.radioButtonDrawLast.TabIndex = 0;
            this.radioButtonDrawLast.TabStop = true;
            this.radioButtonDrawLast.Text = ProtectionGuard.DecodeBase64Text("yWL0dg==");
            this.radioButtonDrawLast.UseVisualStyleBackColor = true;
            this.groupBox5.Controls.Add(this.textBoxEndLiChen);
            this.groupBox5.Controls.Add(this.textBoxStartLiChen);
            this.groupBox5.Controls.Add(this.textBoxMidLiChang);
            this.groupBox5.Controls.Add(this.radioButtonDrawRange);
            this.groupBox5.Controls.Add(this.radioButtonDrawSingle);
            this.groupBox5.Controls.Add(this.radioButtonDrawAll);
            this.groupBox5.Location = new System.Drawing.Point(8, 307);
            this.groupBox5.Name = ProtectionGuard.DecodeBase64Text("ZwByAG8AdQBwAEIAbwB4ADQA");
            this.groupBox5.Size = new System.Drawing.Size(451, 35);
            this.groupBox5.TabIndex = 14;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = ProtectionGuard.DecodeBase64Text("2H42UqdjNlI=");
            this.radioButtonDrawAll.AutoSize = true;
            this.radioButtonDrawAll.Checked = true;
            this.radioButtonDrawAll.Location = new System.Drawing.Point(12, 17);
            this.radioButtonDrawAll.Name = ProtectionGuard.DecodeBase64Text("cgBhAGQAaQBvAEIAdQB0AHQAbwBuAEQAcgBhAHcAQQBsAGwA");
            this.radioButtonDrawAll.Size = new System.Drawing.Size(71, 16);
            this.radioButtonDrawAll.TabIndex = 0;
            this.radioButtonDrawAll.TabStop = true;
            this.radioButtonDrawAll.Text = ProtectionGuard.DecodeBase64Text("2H42UmhR6JA=");
            this.radioButtonDrawAll.UseVisualStyleBackColor = true;
            this.radioButtonDrawSingle.AutoSize = true;
            this.radioButtonDrawSingle.Location = new System.Drawing.Point(89, 16);
            this.radioButtonDrawSingle.Name = ProtectionGuard.DecodeBase64Text("cgBhAGQAaQBvAEIAdQB0AHQAbwBuAEQAcgBhAHcAQgB5AFoAaABhAG4AZwBTAGgAdQA=");
            this.radioButtonDrawSingle.Size = new System.Drawing.Size(107, 16);
            this.radioButtonDrawSingle.TabIndex = 1;
            this.radioButtonDrawSingle.Text = ProtectionGuard.DecodeBase64Text("B2OaWyBfcGXYfjZSLHs=");
            this.radioButtonDrawSingle.UseVisualStyleBackColor = true;
            this.radioButtonDrawRange.AutoSize = true;
            this.radioButtonDrawRange.Location = new System.Drawing.Point(255, 17);
            this.radioButtonDrawRange.Name = ProtectionGuard.DecodeBase64Text("cgBhAGQAaQBvAEIAdQB0AHQAbwBuAEQAcgBhAHcAQgB5AEwAaQBDAGgAZQBuAGcA");
            this.radioButtonDrawRange.Size = new System.Drawing.Size(95, 16);
            this.radioButtonDrawRange.TabIndex = 2;
            this.radioButtonDrawRange.TabStop = true;
            this.radioButtonDrawRange.Text = ProtectionGuard.DecodeBase64Text("B2OaW8yRC3rYfjZS");
            this.radioButtonDrawRange.UseVisualStyleBackColor = true;
            this.textBoxMidLiChang.Location = new System.Drawing.Point(192, 12);
            this.textBoxMidLiChang.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
            this.textBoxMidLiChang.Name = ProtectionGuard.DecodeBase64Text("dABlAHgAdABCAG8AeABaAGgAYQBuAGcAUwBoAHUA");
            this.textBoxMidLiChang.Size = new System.Drawing.Size(33, 21);
            this.textBoxMidLiChang.TabIndex = 3;
            this.textBoxMidLiChang.Text = ProtectionGuard.DecodeBase64Text("MQA=");
            this.textBoxStartLiChen.Location = new System.Drawing.Point(356, 11);
            this.textBoxStartLiChen.Name = ProtectionGuard.DecodeBase64Text("dABlAHgAdABCAG8AeABTAHQAYQByAHQATABpAEMAaABlAG4AZwA=");
            this.textBoxStartLiChen.Size = new System.Drawing.Size(41, 21);
            this.textBoxStartLiChen.TabIndex = 4;
            this.textBoxStartLiChen.Text = ProtectionGuard.DecodeBase64Text("MAA=");
            this.textBoxEndLiChen.Location = new System.Drawing.Point(403, 11);
            this.textBoxEndLiChen.Name = ProtectionGuard.DecodeBase64Text("dABlAHgAdABCAG8AeABFAG4AZABMAGkAQwBoAGUAbgBnAA==");
            this.textBoxEndLiChen.Size = new System.Drawing.Size(41, 21);
            this.textBoxEndLiChen.TabIndex = 5;
            this.textBoxEndLiChen.Text = ProtectionGuard.DecodeBase64Text("NQAwADAA");
            this.groupBox6.Controls.Add(this.radioButtonSubWang);
            this.groupBox6.Controls.Add(this.radioButtonMoreWang);
            this.groupBox6.Location = new System.Drawing.Point(310, 266);
            this.groupBox6.Name = ProtectionGuard.DecodeBase64Text("ZwByAG8AdQBwAEIAbwB4ADYA");
            this.groupBox6.Size = new System.Drawing.Size(149, 35);
            this.groupBox6.TabIndex = 15;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = ProtectionGuard.DecodeBase64Text("PGhRf76Lbn8=");
            this.radioButtonMoreWang.AutoSize = true;
            this.radioButtonMoreWang.Checked = true;
            this.radioButtonMoreWang.Location = new System.Drawing.Point(14, 17);
            this.radioButtonMoreWang.Name = ProtectionGuard.DecodeBase64Text("cgBhAGQAaQBvAEIAdQB0AHQAbwBuAEcAZQBXAGEAbgBnAE4AbwB0AA==");
            this.radioButtonMoreWang.Size = new System.Drawing.Size(41, 16);
            this.radioButtonMoreWang.TabIndex = 0;
            this.radioButtonMoreWang.TabStop = true;
            this.radioButtonMoreWang.Text = ProtectionGuard.DecodeBase64Text("IADgZQ==");
            this.radioButtonMoreWang.UseVisualStyleBackColor = true;
            this.radioButtonSubWang.AutoSize = true;
            this.radioButtonSubWang.Location = new System.Drawing.Point(83, 17);
            this.radioButtonSubWang.Name = ProtectionGuard.DecodeBase64Text("cgBhAGQAaQBvAEIAdQB0AHQAbwBuAEcAZQBXAGEAbgBnAEYAYQBuAGcA");
            this.radioButtonSubWang.Size = new System.Drawing.Size(59, 16);
            this.radioButtonSubWang.TabIndex = 1;
            this.radioButtonSubWang.TabStop = true;
            this.radioButtonSubWang.Text = ProtectionGuard.DecodeBase64Text("uWU8aFF/");
            this.radioButtonSubWang.UseVisualStyleBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(464, 388);
            this.Controls.Add(this.groupBox6);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.checkedListBoxType);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label4);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = ProtectionGuard.DecodeBase64Text("RgBvAHIAbQBEAE0AVAA=");
            this.ShowInTaskbar = false;
            this.Text = ProtectionGuard.DecodeBase64Text("RgBvAHIAbQBEAE0AVAA=");
            this.Load += new System.EventHandler(this.FormDMT_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        /// <summary>
        /// Draws with the current settings. The form hides so the user can pick in the drawing, and
        /// each cancel closes it. The route is picked only when line_route is still null, so later
        /// clicks or an earlier button2_Click reuse it. Every plotter property is set before
        /// DrawProfile, which receives the route, the chosen type, the point, the range text and
        /// the grid mode.
        /// </summary>
        private void button1_Click( object sender, System.EventArgs e )
        {
            this.Hide();
            Autodesk.AutoCAD.DatabaseServices.Entity entity;
            if( line_route == null )
            {
                entity = Tools.GetXX.PickEntity( ProtectionGuard.DecodeBase64Text( "CgAJkOliLU6/flAAbABpAG4AZQA6AA==" ), typeof( Autodesk.AutoCAD.DatabaseServices.Polyline ),
                typeof( Autodesk.AutoCAD.DatabaseServices.Polyline2d ) );
                if( entity == null )
                {
                    this.Close();
                    return;
                }
                // A Polyline is used as picked; a Polyline2d is converted through its ObjectId, so
                // line_route holds a Polyline in both cases.
                if( entity is Autodesk.AutoCAD.DatabaseServices.Polyline )
                    line_route = entity as Autodesk.AutoCAD.DatabaseServices.Polyline;
                if( entity is Autodesk.AutoCAD.DatabaseServices.Polyline2d )
                    line_route = PolylineTools.PolylineUtilities.ConvertToPolyline( ( entity as Autodesk.AutoCAD.DatabaseServices.Polyline2d ).ObjectId );
            }

            Autodesk.AutoCAD.Geometry.Point3d insertpoint = Tools.GetXX.PickPoint( ProtectionGuard.DecodeBase64Text( "PmW5cA==" ) );
            // A point equal to Tools.GetXX.Pcancer ends the command and closes the form.
            if( insertpoint == Tools.GetXX.Pcancer )
            {
                this.Close();
                return;
            }
            // Both scale boxes must hold integers; int.Parse throws on anything else, including an
            // empty box. Ratio comes from the upper box, Scale from the lower one.
            geneDMT.Ratio = int.Parse( textBoxScale2.Text );
            geneDMT.Scale = int.Parse( textBoxScale1.Text );
            // Without a chosen type the form comes back, so the user can choose one and draw.
            if( checkedListBoxType.SelectedItems.Count == 0 )
            {
                this.Show();
                return;
            }
            // The selected item's text is split on single spaces and the third word becomes the
            // type, e.g. "a b c" gives "c".
            string type = checkedListBoxType.SelectedItem.ToString();
            string dmtType = type.Split( ' ' )[2];
            // Each pair of radio buttons shares its own group box, so one branch of each pair
            // runs.
            if( radioButtonLaZhiNot.Checked )
                geneDMT.IsSegmented = false;
            if( radioButtonLaZhi.Checked )
                geneDMT.IsSegmented = true;
            if( radioButtonSaveToThis.Checked )
                geneDMT.KeepOrigin = false;
            if( radioButtonSaveToNew.Checked )
            {
                geneDMT.KeepOrigin = true;
                // n is the index of the last separator character. With none it is -1, so
                // LabelPrefix becomes empty and the whole text is taken as the file name.
                // Otherwise LabelPrefix keeps the folder part up to and including the separator.
                int n = textBoxSavePath.Text.LastIndexOfAny( ProtectionGuard.DecodeBase64Text( "XAA=" ).ToCharArray() );
                geneDMT.LabelPrefix = textBoxSavePath.Text.Substring( 0, n + 1 );
                string fileName = textBoxSavePath.Text.Substring( n + 1 );
                // The last four characters are dropped as the extension, e.g. "road.dwg" gives
                // "road". A shorter name, as when the save dialog was cancelled, gives "".
                geneDMT.Suffix = fileName.Substring( 0, System.Math.Max( 0, fileName.Length - 4 ) );
            }
            if( radioButtonDrawLast.Checked )
                geneDMT.UseCurveStyle = true;
            if( radioButtonDrawMid.Checked )
                geneDMT.UseCurveStyle = false;
            // rangeText stays empty only if none of the three range buttons is checked. The range
            // form joins the start and end box texts with a separator, without parsing them.
            string rangeText = "";
            ///设置桩广断面图的绘制形式
            if( radioButtonDrawAll.Checked )
                rangeText = ProtectionGuard.DecodeBase64Text( "QQBsAGwA" );
            if( radioButtonDrawRange.Checked )
                rangeText = textBoxStartLiChen.Text + ProtectionGuard.DecodeBase64Text( "LQA=" ) + textBoxEndLiChen.Text;//区间里程
            if( radioButtonDrawSingle.Checked )
                rangeText = textBoxMidLiChang.Text;
            // gridMode likewise gets one of two fixed texts from the grid button pair.
            string gridMode = "";
            if( radioButtonMoreWang.Checked ) gridMode = ProtectionGuard.DecodeBase64Text( "TgBvAHQA" );
            if( radioButtonSubWang.Checked ) gridMode = ProtectionGuard.DecodeBase64Text( "RgBHAFcA" );
            geneDMT.DrawProfile( line_route, dmtType, insertpoint, rangeText, gridMode );
            this.Close();
        }

        /// <summary>
        /// Chooses where the plotter's profile points come from. The entered number is compared as
        /// a double: 1 picks the route if none is cached, and 2 reads a file chosen in an open
        /// dialog. The Dcancer value closes the form. Profile is first built from line_route with
        /// BuildProfile and, for 2, then replaced by the file's points. The form is shown again at
        /// the end so button1_Click can draw.
        /// </summary>
        private void button2_Click( object sender, System.EventArgs e )
        {
            this.Hide();
            double source = Tools.GetXX.GetDouble( new object[] { ProtectionGuard.DecodeBase64Text( "CZDpYhr/MQA9AP5WYpfQY9ZTcGVuYxv/MgA9AFNiAF+wcwlncGVuYyAAPAAxAD4A" ), 1 } );
            if( source == Tools.GetXX.Dcancer )
            {
                this.Close();
                return;
            }
            if( source == 1 )
            {
                if( line_route == null )
                {
                    Autodesk.AutoCAD.DatabaseServices.Entity entity;
                    entity = Tools.GetXX.PickEntity( ProtectionGuard.DecodeBase64Text( "CgAJkOliLU6/flAAbABpAG4AZQA6AA==" ), typeof( Autodesk.AutoCAD.DatabaseServices.Polyline ),
                    typeof( Autodesk.AutoCAD.DatabaseServices.Polyline2d ) );
                    if( entity == null )
                    {
                        this.Close();
                        return;
                    }
                    if( entity is Autodesk.AutoCAD.DatabaseServices.Polyline )
                        line_route = entity as Autodesk.AutoCAD.DatabaseServices.Polyline;
                    if( entity is Autodesk.AutoCAD.DatabaseServices.Polyline2d )
                        line_route = PolylineTools.PolylineUtilities.ConvertToPolyline( ( entity as Autodesk.AutoCAD.DatabaseServices.Polyline2d ).ObjectId );
                }
            }
            geneDMT.Profile = geneDMT.BuildProfile( line_route, 1 );
            if( source == 2 )
            {
                TableExport.FileDialogHelper dialog = new TableExport.FileDialogHelper();
                string fileName = dialog.PromptForFilePath( ProtectionGuard.DecodeBase64Text( "TwBwAGUAbgA=" ), ProtectionGuard.DecodeBase64Text( "dAB4AHQAOwBkAGEAdAA7ACoA" ) );
                if( fileName == "" )
                {
                    this.Close();
                    return;
                }
                // The file is read twice: the first pass only counts lines to size the array, and
                // the second parses them.
                System.IO.StreamReader theReader = new System.IO.StreamReader( fileName );
                int size = 0;
                while( theReader.ReadLine() != null ) size++;
                theReader.Close();
                // The reader is closed even when a line does not parse.
                using( System.IO.StreamReader theReader1 = new System.IO.StreamReader( fileName ) )
                {
                    DoubleTypes.Point2d2[] points = new DoubleTypes.Point2d2[size];
                    for( int i = 0; i < size; i++ )
                    {
                        string line = theReader1.ReadLine();
                        // Each line must hold at least two comma-separated numbers, X then Y; e.g.
                        // "12.5,3" gives X 12.5 and Y 3. Further fields are ignored, and
                        // double.Parse uses the current culture.
                        string[] fields = line.Split( ',' );
                        points[i].X = double.Parse( fields[0] );
                        points[i].Y = double.Parse( fields[1] );

                    }
                    geneDMT.Profile = points;
                }
            }
            this.Show();
        }

        /// <summary>
        /// CheckedChanged fires on both check and uncheck, so the save dialog opens only when the
        /// new-file button becomes checked. Its result replaces the path text that button1_Click
        /// later splits.
        /// </summary>
        private void radioButtonGSAVETONEW_CheckedChanged( object sender, System.EventArgs e )
        {
            if( radioButtonSaveToNew.Checked )
            {
                TableExport.FileDialogHelper dialog = new TableExport.FileDialogHelper();
                textBoxSavePath.Text = dialog.PromptForFilePath( ProtectionGuard.DecodeBase64Text( "UwBhAHYAZQA=" ), ProtectionGuard.DecodeBase64Text( "ZAB3AGcA" ) );
            }
        }

        /// <summary>
        /// Fills the type list from a file whose path is built from the executing assembly's
        /// folder. Lines are counted with a default-encoding reader, then that many lines are read
        /// with a Unicode reader and added as items.
        /// </summary>
        private void FormDMT_Load( object sender, System.EventArgs e )
        {
            checkedListBoxType.Items.Clear();
            string typeFile = new System.IO.FileInfo( System.Reflection.Assembly.GetExecutingAssembly().Location ).DirectoryName;
            typeFile += ProtectionGuard.DecodeBase64Text( "XABkAG0AdABcAGQAbQB0AC4AaQBuAGkA" );
            System.IO.StreamReader ReadStream = new System.IO.StreamReader( typeFile );
            int textLineCount = 0;
            while( ReadStream.ReadLine() != null ) textLineCount++;
            ReadStream.Close();
            System.IO.StreamReader ReadStreamU = new System.IO.StreamReader( typeFile, System.Text.Encoding.Unicode );
            for( int i = 0; i < textLineCount; i++ )
            {
                checkedListBoxType.Items.Add( ReadStreamU.ReadLine() );
            }
            ReadStreamU.Close();
        }

        /// <summary>
        /// Keeps at most one item checked. When a second item gets checked, every item except the
        /// selected one is unchecked; e.g. with items 0 and 3 checked and 3 selected, item 0 is
        /// cleared.
        /// </summary>
        private void checkedListBoxType_SelectedIndexChanged( object sender, System.EventArgs e )
        {
            if( checkedListBoxType.CheckedItems.Count > 1 )
            {
                for( int i = 0; i < checkedListBoxType.Items.Count; i++ )
                {
                    if( i != checkedListBoxType.SelectedIndex )
                        checkedListBoxType.SetItemCheckState( i, CheckState.Unchecked );
                }
            }
        }
        #endregion
    }
}
