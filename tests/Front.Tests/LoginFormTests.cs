using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Front.login;
using Front.merchant;
using Front.utils;
using Front.utils.entity;
using Xunit;

namespace Front.Tests
{
    /// <summary>
    /// LoginForm's Login button against the cloud stand-in on https://127.0.0.1:5443/ (account
    /// demo/demo123, stores 11 and 12), and SelectMerchant's select button, without showing the
    /// dialogs. Mono's Windows Forms must not be used from two threads at once, hence the
    /// collection.
    /// </summary>
    [Collection("WinForms")]
    public class LoginFormTests : IDisposable
    {
        // A sign-in writes [login] of program_set.ini beside the test host (other tests use the
        // same file); each test puts those keys back as they were.
        private static readonly string[] iniKeys = { "remember_account", "account", "remember_password", "password" };
        private readonly LoginDataHost.IniFile _ini = new LoginDataHost.IniFile(Application.StartupPath + "/program_set.ini");
        private readonly string[] _savedIni = new string[iniKeys.Length];

        public LoginFormTests()
        {
            RemoteApiService.serverHost = "https://127.0.0.1:5443/";
            for (int i = 0; i < iniKeys.Length; i++)
            {
                _savedIni[i] = _ini.IniReadvalue("login", iniKeys[i]);
            }
        }

        public void Dispose()
        {
            for (int i = 0; i < iniKeys.Length; i++)
            {
                _ini.IniWritevalue("login", iniKeys[i], _savedIni[i]);
            }
        }

        [Fact]
        public void WrongPasswordStaysOpenRightOneGivesOkAndTheStores()
        {
            using (LoginForm form = new LoginForm())
            {
                clickLogin(form, "demo", "wrong-password");
                Assert.Equal(DialogResult.None, form.DialogResult);

                UserConfig.merchantList = new List<MerchantEntity>();
                clickLogin(form, "demo", "demo123");
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Contains(UserConfig.merchantList, m => m.merchantId == 11);
                Assert.Contains(UserConfig.merchantList, m => m.merchantId == 12);
            }
        }

        [Fact]
        public void EmptyPasswordIsAskedForWithoutSigningIn()
        {
            using (LoginForm form = new LoginForm())
            {
                clickLogin(form, "demo", "");
                Assert.Equal(DialogResult.None, form.DialogResult);
                // The tip names the missing field; a refused sign-in would show the server's message.
                string password = UserConfig.langRes.GetString("LoginForm_Password_Text");
                Assert.Contains(Application.OpenForms.OfType<EmicroBobForm.Tip>(), t => t.Controls[0].Text == password);
            }
        }

        [Fact]
        public void RememberedAccountIsFilledInButAnUntickedPasswordIsNot()
        {
            using (LoginForm form = new LoginForm())
            {
                control<CheckBox>(form, "checkBox1").Checked = true;
                control<CheckBox>(form, "checkBox2").Checked = false;
                clickLogin(form, "demo", "demo123");
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            using (LoginForm next = new LoginForm())
            {
                Assert.True(control<CheckBox>(next, "checkBox1").Checked);
                Assert.Equal("demo", control<TextBox>(next, "textBox1").Text);
                Assert.False(control<CheckBox>(next, "checkBox2").Checked);
                Assert.Equal("", control<TextBox>(next, "textBox2").Text);
            }
        }

        [Fact]
        public void SelectGivesTheChosenStoreAndOkOnlyWhenOneIsChosen()
        {
            UserConfig.merchantList = new List<MerchantEntity>
            {
                new MerchantEntity { merchantId = 11, merchantName = "A" },
                new MerchantEntity { merchantId = 12, merchantName = "B" }
            };
            using (SelectMerchant form = new SelectMerchant())
            {
                click(form, "button1");
                Assert.Equal(DialogResult.None, form.DialogResult);
                Assert.Null(form.SelectMerchantItem);

                ListView list = control<ListView>(form, "listView1");
                // The list keeps a selection only once its window exists.
                Assert.NotEqual(IntPtr.Zero, list.Handle);
                list.Items[1].Selected = true;
                click(form, "button1");
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal(12, form.SelectMerchantItem.merchantId);
            }
        }

        private static void clickLogin(LoginForm form, string account, string password)
        {
            control<TextBox>(form, "textBox1").Text = account;
            control<TextBox>(form, "textBox2").Text = password;
            click(form, "button1");
        }

        /// <summary>
        /// Raises the button's Click (PerformClick does nothing on a form that is not shown).
        /// </summary>
        private static void click(Form form, string button)
        {
            typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control<Button>(form, button), new object[] { EventArgs.Empty });
        }

        private static T control<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }
    }
}
