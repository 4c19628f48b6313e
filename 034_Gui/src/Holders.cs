using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

// The call holders that RegistrationForm.InitializeComponent goes through: each one makes one control or sets one property.
internal static class Holder129 { internal static void Invoke(Control c) => c.SuspendLayout(); }
internal static class Holder131 { internal static void Invoke(ContainerControl c, SizeF v) => c.AutoScaleDimensions = v; }
internal static class Holder132 { internal static void Invoke(Form c, Size v) => c.ClientSize = v; }
internal static class Holder134 { internal static void Invoke(Control c, string v) => c.Name = v; }
internal static class Holder135 { internal static void Invoke(Control c, bool v) => c.ResumeLayout(v); }
internal static class Holder149 { internal static void Invoke(Control c, string v) => c.Text = v; }
internal static class Holder154 { internal static Label Invoke() => new Label(); }
internal static class Holder157 { internal static void Invoke(Control c, System.EventHandler h) => c.Click += h; }
internal static class Holder158 { internal static void Invoke(Control c, Point v) => c.Location = v; }
internal static class Holder160 { internal static void Invoke(Control c, string v) => c.Name = v; }
internal static class Holder161 { internal static void Invoke(Control c, Size v) => c.Size = v; }
internal static class Holder162 { internal static void Invoke(Control c, int v) => c.TabIndex = v; }
internal static class Holder163 { internal static Control.ControlCollection Invoke(Control c) => c.Controls; }
internal static class Holder164 { internal static void Invoke(Control.ControlCollection c, Control v) => c.Add(v); }
internal static class Holder165 { internal static void Invoke(Control.ControlCollection c, Control v, int i) => c.SetChildIndex(v, i); }
internal static class Holder186 { internal static void Invoke(Control c, Color v) => c.BackColor = v; }
internal static class Holder215 { internal static void Invoke(Control c, Font v) => c.Font = v; }
internal static class Holder216 { internal static void Invoke(Label c, ContentAlignment v) => c.TextAlign = v; }
internal static class Holder245 { internal static Button Invoke() => new Button(); }
internal static class Holder246 { internal static LogoPictureBox Invoke() => new LogoPictureBox(); }
internal static class Holder247 { internal static void Invoke(Control c, AnchorStyles v) => c.Anchor = v; }
internal static class Holder248 { internal static Font Invoke(string family, float size, FontStyle style, GraphicsUnit unit, byte charSet) => new Font(family, size, style, unit, charSet); }
internal static class Holder249 { internal static void Invoke(ButtonBase c, bool v) => c.UseVisualStyleBackColor = v; }
internal static class Holder250 { internal static void Invoke(Control c, bool v) => c.AutoSize = v; }
internal static class Holder251 { internal static void Invoke(Control c, bool v) => c.TabStop = v; }
internal static class Holder252 { internal static void Invoke(Control c) => c.PerformLayout(); }
internal static class Holder308 { internal static void Invoke(TextBox c, char v) => c.PasswordChar = v; }
internal static class Holder310 { internal static void Invoke(Control c, Image v) => c.BackgroundImage = v; }
internal static class Holder311 { internal static Image Invoke() => new Bitmap(16, 16); }
internal static class Holder312 { internal static IContainer Invoke() => new Container(); }
internal static class Holder313 { internal static TextBox Invoke() => new TextBox(); }
internal static class Holder314 { internal static LinkLabel Invoke() => new LinkLabel(); }
internal static class Holder315 { internal static ToolTip Invoke(IContainer c) => new ToolTip(c); }
internal static class Holder316 { internal static void Invoke(Control c, System.EventHandler h) => c.TextChanged += h; }
internal static class Holder317 { internal static Color Invoke() => SystemColors.Control; }
internal static class Holder318 { internal static void Invoke(Control c, bool v) => c.Enabled = v; }
internal static class Holder319 { internal static Color Invoke() => SystemColors.ControlText; }
internal static class Holder320 { internal static void Invoke(Control c, Color v) => c.ForeColor = v; }
internal static class Holder321 { internal static void Invoke(LinkLabel c, bool v) => c.TabStop = v; }
internal static class Holder322 { internal static void Invoke(LinkLabel c, LinkLabelLinkClickedEventHandler h) => c.LinkClicked += h; }
internal static class Holder323 { internal static void Invoke(Control c, ImageLayout v) => c.BackgroundImageLayout = v; }
internal static class Holder324 { internal static FlatButtonAppearance Invoke(ButtonBase c) => c.FlatAppearance; }
internal static class Holder325 { internal static void Invoke(FlatButtonAppearance c, int v) => c.BorderSize = v; }
internal static class Holder326 { internal static void Invoke(ButtonBase c, FlatStyle v) => c.FlatStyle = v; }
internal static class Holder327 { internal static void Invoke(Control c, System.EventHandler h) => c.MouseEnter += h; }
internal static class Holder328 { internal static void Invoke(Control c, System.EventHandler h) => c.MouseLeave += h; }
internal static class Holder329 { internal static void Invoke(TextBoxBase c, BorderStyle v) => c.BorderStyle = v; }
internal static class Holder330 { internal static Color Invoke() => SystemColors.ControlText; }
internal static class Holder331 { internal static void Invoke(TextBoxBase c, bool v) => c.ReadOnly = v; }
internal static class Holder332 { internal static void Invoke(TextBox c, HorizontalAlignment v) => c.TextAlign = v; }
