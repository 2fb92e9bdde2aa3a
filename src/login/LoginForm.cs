/*
 * Shows a fixed-size sign-in dialog whose texts come from UserConfig.langRes and whose fields are
 * pre-filled from the login section of program_set.ini. The Login button checks both fields and
 * asks ApiService.login for the account's stores. Only when that call returns does it store them
 * in UserConfig.merchantList, write the remember choices back to the file and close with OK. Enter
 * presses Login and Escape presses Cancel, through AcceptButton and CancelButton.
 */
using System;
using System.Windows.Forms;

namespace Front.login
{
    using Front.utils;

    /// <summary>
    /// Sign-in dialog shown by MainForm_Load. It closes with OK once the account is signed in and
    /// UserConfig.merchantList holds its stores; Cancel (or closing it) ends the program.
    /// </summary>
    public class LoginForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Keys used in section login: remember_account, account, remember_password and password.
        /// </summary>
        private LoginDataHost.IniFile _iniFile = new LoginDataHost.IniFile(Application.StartupPath + "/program_set.ini");
        private ApiService apiService = new ApiService();

        public LoginForm()
        {
            // The controls must exist before loadLang and loadRemembered set their text.
            InitializeComponent();
            this.loadLang();
            this.loadRemembered();
        }

        private void loadLang()
        {
            this.Text = UserConfig.langRes.GetString("LoginForm_Title");
            this.label1.Text = UserConfig.langRes.GetString("LoginForm_Account_Text");
            this.label2.Text = UserConfig.langRes.GetString("LoginForm_Password_Text");
            this.checkBox1.Text = UserConfig.langRes.GetString("LoginForm_Remeber_Account");
            this.checkBox2.Text = UserConfig.langRes.GetString("LoginForm_Remeber_Password");
            this.button1.Text = UserConfig.langRes.GetString("LoginForm_Button_login");
            this.button2.Text = UserConfig.langRes.GetString("LoginForm_Button_cancel");
        }

        /// <summary>
        /// Fills in what the last successful sign-in kept in program_set.ini [login].
        /// </summary>
        private void loadRemembered()
        {
            // A missing key reads as "False". bool.ToString writes True or False, and the
            // case-insensitive match accepts either case.
            this.checkBox1.Checked = isTrue(_iniFile.IniReadvalue("login", "remember_account", "False"));
            this.checkBox2.Checked = isTrue(_iniFile.IniReadvalue("login", "remember_password", "False"));
            if (this.checkBox1.Checked)
            {
                this.textBox1.Text = _iniFile.IniReadvalue("login", "account");
            }
            if (this.checkBox2.Checked)
            {
                this.textBox2.Text = _iniFile.IniReadvalue("login", "password");
            }
        }

        private static bool isTrue(string value)
        {
            return string.Equals(value, "True", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 登录
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {
            // The account is trimmed, while the password is sent exactly as typed.
            string account = this.textBox1.Text.Trim();
            string password = this.textBox2.Text;
            // There is no message of its own for an empty field; the field's label tells the user
            // what is missing.
            if (account.Length == 0)
            {
                EmicroBobForm.Tip.Alter.Show(UserConfig.langRes.GetString("LoginForm_Account_Text"), EmicroBobForm.Tip.ShowDock.Center);
                this.textBox1.Focus();
                return;
            }
            if (password.Length == 0)
            {
                EmicroBobForm.Tip.Alter.Show(UserConfig.langRes.GetString("LoginForm_Password_Text"), EmicroBobForm.Tip.ShowDock.Center);
                this.textBox2.Focus();
                return;
            }
            try
            {
                // The list is assigned only when login returns, so a failed try leaves
                // UserConfig.merchantList as it was.
                UserConfig.merchantList = apiService.login(account, password);
            }
            catch (Exception ex)
            {
                // A refused sign-in carries the server's message.
                EmicroBobForm.Tip.Alter.Show(ex.Message, EmicroBobForm.Tip.ShowDock.Center);
                return;
            }
            // Only what is ticked is kept; the rest is cleared so it is not filled in next time.
            _iniFile.IniWritevalue("login", "remember_account", this.checkBox1.Checked.ToString());
            _iniFile.IniWritevalue("login", "account", this.checkBox1.Checked ? account : "");
            _iniFile.IniWritevalue("login", "remember_password", this.checkBox2.Checked.ToString());
            _iniFile.IniWritevalue("login", "password", this.checkBox2.Checked ? password : "");

            // Setting DialogResult on a modal form closes it and makes ShowDialog return OK.
            this.DialogResult = DialogResult.OK;
        }

        #region Windows 窗体设计器生成的代码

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
        /// Label, checkbox and button texts are left empty here for loadLang to fill. button2 needs
        /// no handler, because its DialogResult of Cancel closes the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(20, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 20);
            this.label1.TabIndex = 0;
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(96, 24);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(200, 21);
            this.textBox1.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(20, 58);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 20);
            this.label2.TabIndex = 2;
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(96, 58);
            this.textBox2.Name = "textBox2";
            this.textBox2.PasswordChar = '*';
            this.textBox2.Size = new System.Drawing.Size(200, 21);
            this.textBox2.TabIndex = 3;
            // 
            // checkBox1
            // 
            this.checkBox1.Location = new System.Drawing.Point(96, 90);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(96, 20);
            this.checkBox1.TabIndex = 4;
            // 
            // checkBox2
            // 
            this.checkBox2.Location = new System.Drawing.Point(200, 90);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(96, 20);
            this.checkBox2.TabIndex = 5;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(96, 124);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(90, 28);
            this.button1.TabIndex = 6;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(206, 124);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(90, 28);
            this.button2.TabIndex = 7;
            // 
            // LoginForm
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button2;
            this.ClientSize = new System.Drawing.Size(330, 172);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.checkBox2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoginForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.CheckBox checkBox2;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        #endregion

    }
}
