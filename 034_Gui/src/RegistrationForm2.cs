/*
 * Lays out a registration window. Three uppercase code boxes share the same text, key-press and
 * key-down handlers, and a read-only centred box shows a key pattern. The control names come from
 * the string table.
 */
using Dorvodor.Registration.Api;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

internal sealed partial class RegistrationForm2 : BaseForm
{
    private static readonly CodeEntryHelper _codeEntryHelper;
    private int _part1;
    private int _part2;
    private IContainer components;
    private Label label1;
    private TextBox P1;
    private TextBox P2;
    private TextBox P3;
    private Label label2;
    private Label label3;
    private LogoPictureBox logoPictureBox;
    private Button CancelButton;
    private Label label5;
    private TextBox RegCode;
    private TextBox DeviceSerialNumber;
    private Label label6;
    private Label label7;
    private TextBox RegCode2;
    private TextBox licenseKeyTextBox;


    private void InitializeComponent()
    {
      this.label1 = new Label();
      this.P1 = new TextBox();
      this.P2 = new TextBox();
      this.P3 = new TextBox();
      this.label2 = new Label();
      this.label3 = new Label();
      this.logoPictureBox = new LogoPictureBox();
      this.CancelButton = new Button();
      this.RegCode2 = new TextBox();
      this.label5 = new Label();
      this.RegCode = new TextBox();
      this.DeviceSerialNumber = new TextBox();
      this.label6 = new Label();
      this.label7 = new Label();
      this.licenseKeyTextBox = new TextBox();
      this.SuspendLayout();

      // Control headerControl
      this.headerControl.TabIndex = 5;
      this.headerControl.Text = StringTable.GetString(29875);
      this.headerControl.Click += new EventHandler(this.headerControl_Click);

      // Control label1
      this.label1.AutoSize = true;
      this.label1.Font = new Font("Arial", 11F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
      this.label1.Location = new Point(17, 7);
      this.label1.Margin = new Padding(0);
      this.label1.Name = StringTable.GetString(29800);
      this.label1.Size = new Size(88, 44);
      this.label1.TabIndex = 0;
      this.label1.Text = "ENTER CODE";

      // Control P1
      this.P1.CharacterCasing = CharacterCasing.Upper;
      this.P1.Font = new Font("Arial", 11F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
      this.P1.Location = new Point(35, 89);
      this.P1.Margin = new Padding(0);
      this.P1.MaxLength = 90;
      this.P1.Name = StringTable.GetString(29721);
      this.P1.Size = new Size(47, 32);
      this.P1.TabIndex = 2;
      this.P1.Text = "";
      this.P1.TextChanged += new EventHandler(this.P1_TextChanged);
      this.P1.KeyPress += new KeyPressEventHandler(this.CodePart_KeyPress);
      this.P1.KeyDown += new KeyEventHandler(this.CodePart_KeyDown);

      // Control P2
      this.P2.CharacterCasing = CharacterCasing.Upper;
      this.P2.Font = new Font("Arial", 11F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
      this.P2.Location = new Point(91, 89);
      this.P2.Margin = new Padding(0);
      this.P2.MaxLength = 90;
      this.P2.Name = StringTable.GetString(29746);
      this.P2.Size = new Size(47, 32);
      this.P2.TabIndex = 3;
      this.P2.Text = "";
      this.P2.TextChanged += new EventHandler(this.P1_TextChanged);
      this.P2.KeyPress += new KeyPressEventHandler(this.CodePart_KeyPress);
      this.P2.KeyDown += new KeyEventHandler(this.CodePart_KeyDown);

      // Control P3
      this.P3.CharacterCasing = CharacterCasing.Upper;
      this.P3.Font = new Font("Arial", 11F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
      this.P3.Location = new Point(92, 89);
      this.P3.Margin = new Padding(0);
      this.P3.MaxLength = 90;
      this.P3.Name = StringTable.GetString(30671);
      this.P3.Size = new Size(47, 32);
      this.P3.TabIndex = 11;
      this.P3.Text = "";
      this.P3.TextChanged += new EventHandler(this.P1_TextChanged);
      this.P3.KeyPress += new KeyPressEventHandler(this.CodePart_KeyPress);
      this.P3.KeyDown += new KeyEventHandler(this.CodePart_KeyDown);

      // Control label2
      this.label2.AutoSize = true;
      this.label2.Font = new Font("Arial", 11F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
      this.label2.Location = new Point(93, 56);
      this.label2.Margin = new Padding(0);
      this.label2.Name = StringTable.GetString(30680);
      this.label2.Padding = new Padding(1, 2, 1, 1);
      this.label2.Size = new Size(26, 94);
      this.label2.TabIndex = 3;
      this.label2.Text = "-";
      this.label2.TextAlign = ContentAlignment.MiddleCenter;

      // Control label3
      this.label3.AutoSize = true;
      this.label3.Font = new Font("Arial", 11F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
      this.label3.Location = new Point(96, 56);
      this.label3.Margin = new Padding(0);
      this.label3.Name = StringTable.GetString(30697);
      this.label3.Padding = new Padding(1, 2, 1, 1);
      this.label3.Size = new Size(26, 94);
      this.label3.TabIndex = 13;
      this.label3.Text = "-";

      // Control logoPictureBox
      this.logoPictureBox.Location = new Point(17, 97);
      this.logoPictureBox.Margin = new Padding(0);
      this.logoPictureBox.Name = StringTable.GetString(30713);
      this.logoPictureBox.Padding = new Padding(1, 2, 1, 1);
      this.logoPictureBox.Size = new Size(32, 32);
      this.logoPictureBox.TabIndex = 23;
      this.logoPictureBox.TabStop = false;
      this.logoPictureBox.Text = "OK";
      this.logoPictureBox.Visible = false;

      // Control CancelButton
      this.CancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this.CancelButton.Location = new Point(40, 41);
      this.CancelButton.Margin = new Padding(0);
      this.CancelButton.Name = StringTable.GetString(30636);
      this.CancelButton.Size = new Size(42, 29);
      this.CancelButton.TabIndex = 14;
      this.CancelButton.Text = "Cancel";
      this.CancelButton.UseVisualStyleBackColor = true;
      this.CancelButton.Click += new EventHandler(this.CancelButton_Click);

      // Control RegCode2
      this.RegCode2.BackColor = SystemColors.Control;
      this.RegCode2.BorderStyle = BorderStyle.None;
      this.RegCode2.Location = new Point(98, 99);
      this.RegCode2.Margin = new Padding(0);
      this.RegCode2.Name = StringTable.GetString(30650);
      this.RegCode2.Size = new Size(100, 44);
      this.RegCode2.TabIndex = 101;
      this.RegCode2.TabStop = false;

      // Control label5
      this.label5.AutoSize = true;
      this.label5.Font = new Font("Arial", 11F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
      this.label5.Location = new Point(17, 71);
      this.label5.Margin = new Padding(0);
      this.label5.Name = StringTable.GetString(30540);
      this.label5.Size = new Size(102, 44);
      this.label5.TabIndex = 103;
      this.label5.Text = "Your Code";

      // Control RegCode
      this.RegCode.Location = new Point(35, 104);
      this.RegCode.Margin = new Padding(0);
      this.RegCode.Name = StringTable.GetString(30578);
      this.RegCode.Size = new Size(105, 32);
      this.RegCode.TabIndex = 70;
      this.RegCode.TextChanged += new EventHandler(this.RegCode_TextChanged);

      // Control DeviceSerialNumber
      this.DeviceSerialNumber.Location = new Point(35, 106);
      this.DeviceSerialNumber.Margin = new Padding(0);
      this.DeviceSerialNumber.Name = StringTable.GetString(30464);
      this.DeviceSerialNumber.Size = new Size(107, 32);
      this.DeviceSerialNumber.TabIndex = 13;
      this.DeviceSerialNumber.TextChanged += new EventHandler(this.DeviceSerialNumber_TextChanged);

      // Control label6
      this.label6.AutoSize = true;
      this.label6.Font = new Font("Arial", 11F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
      this.label6.Location = new Point(17, 108);
      this.label6.Margin = new Padding(0);
      this.label6.Name = StringTable.GetString(30503);
      this.label6.Size = new Size(109, 44);
      this.label6.TabIndex = 110;
      this.label6.Text = "UG Server URL";

      // Control label7
      this.label7.BackColor = SystemColors.Control;
      this.label7.Location = new Point(17, 111);
      this.label7.Margin = new Padding(0);
      this.label7.Name = StringTable.GetString(30412);
      this.label7.Size = new Size(19, 112);
      this.label7.TabIndex = 10;

      // Control licenseKeyTextBox
      this.licenseKeyTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.licenseKeyTextBox.BorderStyle = BorderStyle.None;
      this.licenseKeyTextBox.ForeColor = SystemColors.ControlText;
      this.licenseKeyTextBox.Location = new Point(40, 83);
      this.licenseKeyTextBox.Name = StringTable.GetString(30416);
      this.licenseKeyTextBox.ReadOnly = true;
      this.licenseKeyTextBox.Size = new Size(84, 44);
      this.licenseKeyTextBox.TabIndex = 18;
      this.licenseKeyTextBox.TabStop = false;
      this.licenseKeyTextBox.Text = "ppppp-qqqqqqq-rrrrr-ssss-t";
      this.licenseKeyTextBox.TextAlign = HorizontalAlignment.Center;

      this.AutoScaleDimensions = new SizeF(96F, 96F);
      this.ClientSize = new Size(400, 300);
      this.Controls.Add(this.licenseKeyTextBox);
      this.Controls.Add(this.label7);
      this.Controls.Add(this.DeviceSerialNumber);
      this.Controls.Add(this.label6);
      this.Controls.Add(this.RegCode);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.P1);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.P2);
      this.Controls.Add(this.CancelButton);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.P3);
      this.Controls.Add(this.logoPictureBox);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.RegCode2);
      this.Margin = new Padding(0);
      this.Name = StringTable.GetString(30442);
      this.Load += new EventHandler(this.RegistrationForm2_Load);
      this.Controls.SetChildIndex(this.headerControl, 0);
      this.Controls.SetChildIndex(this.RegCode2, 0);
      this.Controls.SetChildIndex(this.label1, 0);
      this.Controls.SetChildIndex(this.logoPictureBox, 0);
      this.Controls.SetChildIndex(this.P3, 0);
      this.Controls.SetChildIndex(this.label3, 0);
      this.Controls.SetChildIndex(this.CancelButton, 0);
      this.Controls.SetChildIndex(this.P2, 0);
      this.Controls.SetChildIndex(this.label2, 0);
      this.Controls.SetChildIndex(this.P1, 0);
      this.Controls.SetChildIndex(this.label5, 0);
      this.Controls.SetChildIndex(this.RegCode, 0);
      this.Controls.SetChildIndex(this.label6, 0);
      this.Controls.SetChildIndex(this.DeviceSerialNumber, 0);
      this.Controls.SetChildIndex(this.label7, 0);
      this.Controls.SetChildIndex(this.licenseKeyTextBox, 0);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    /// <summary>
    /// Pairs the owning form with a registration result.
    /// </summary>
    internal sealed class RegistrationContext
    {
      public RegistrationForm2 OwnerForm;
      public RegistrationAccess.RegistrationResult Result;
    }
}
