/*
 * Tests for the add-in's login commands. Each test runs a command through Ui.Run, answers its
 * dialogs in order, and then checks the signed-in user in the static
 * BritezaBaseLoginInfo.m_strUser and whether the login cache file exists. ValidateLoginState signs
 * in from that cache when it can and opens the login dialog when it cannot.
 */
using System.IO;
using Briteza.Base.CommonDataInfo;
using Briteza.Base.FunctionAssistant;
using Briteza.Pdm.Addin.Creo;
using Xunit;

namespace Addin.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts signed out and without a
        /// cache file.
        /// </summary>
        public LoginTests()
        {
            new LoginMgr().Logout();
            File.Delete(Ui.LoginCache);
        }

        [Fact]
        public void Login_signs_in_and_saves_the_cache_with_the_password_protected()
        {
            Ui.SignedIn("designer");

            string cache = File.ReadAllText(Ui.LoginCache);
            Assert.Contains("\"User\":\"designer\"", cache);
            // The cache must not store the password "designer" as plain text in its Pwd field.
            Assert.DoesNotContain("\"Pwd\":\"designer\"", cache);
        }

        [Fact]
        public void Login_refuses_a_wrong_password_and_keeps_the_dialog_open_until_cancelled()
        {
            // The answers are a wrong login, the expected error message and then Cancel, so the
            // command returns 1 only after the dialog is cancelled.
            int result = Ui.Run(CreoMain.Login, Ui.Login("designer", "wrong"), Ui.Message("密码错误"), Ui.Press("FormLogin", "btnCancel"));

            Assert.Equal(1, result);
            Assert.Equal("", BritezaBaseLoginInfo.m_strUser);
            Assert.False(File.Exists(Ui.LoginCache));
        }

        [Fact]
        public void Logout_signs_out_and_deletes_the_cache()
        {
            Ui.SignedIn("designer");

            Assert.Equal(1, Ui.Run(CreoMain.Logout));
            Assert.Equal("", BritezaBaseLoginInfo.m_strUser);
            Assert.False(File.Exists(Ui.LoginCache));
        }

        [Fact]
        public void ValidateLoginState_signs_in_from_the_cache_without_a_dialog()
        {
            Ui.SignedIn("designer");
            // LoginMgr.Logout ends the session but leaves the cache file in place. The next call
            // passes no answers, so any dialog it opened would fail the test.
            new LoginMgr().Logout();

            Assert.Equal(1, Ui.Run(CreoMain.ValidateLoginState));
            Assert.Equal("designer", BritezaBaseLoginInfo.m_strUser);
        }

        [Fact]
        public void ValidateLoginState_opens_the_login_dialog_without_a_cache()
        {
            Assert.Equal(1, Ui.Run(CreoMain.ValidateLoginState, Ui.Login("designer", "designer")));
            Assert.True(File.Exists(Ui.LoginCache));
        }

        [Fact]
        public void ValidateLoginState_opens_the_login_dialog_for_a_person_without_the_right_to_the_addin()
        {
            Ui.SignedIn("guest");

            // "guest" can sign in, but ValidateLoginState still opens the login dialog for it.
            // After Cancel, the cache is expected to be gone.
            Assert.Equal(1, Ui.Run(CreoMain.ValidateLoginState, Ui.Press("FormLogin", "btnCancel")));
            Assert.False(File.Exists(Ui.LoginCache));
        }
    }
}
