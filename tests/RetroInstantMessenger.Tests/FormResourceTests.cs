/*
 * Checks that forms load their designer resources: the texts, icons, image and layout of the
 * sign-on window, and the icons of the buddy list, setup and IM windows. Each test runs in Ui.Run
 * after Accounts.FreshStart, and controls are found by designer name, so a renamed control or a
 * missing resource fails here.
 */
using System.Windows.Forms;
using Xunit;

namespace RetroInstantMessenger.Tests
{
    public class FormResourceTests
    {
        [Fact]
        public void SignOnWindowOpensWithItsControlsAndTexts()
        {
            Ui.Run(() =>
            {
                Accounts.FreshStart();
                var login = new LoginForm();
                login.Show();
                // Lets the shown form finish loading before it is inspected.
                Ui.Pump(100);

                Assert.Equal("Sign On", login.Text);
                Assert.NotNull(login.Icon);
                Assert.NotNull(Ui.Find<PictureBox>(login, "pictureBox1").Image);
                Assert.Equal("Sign On", Ui.Find<Button>(login, "SignOnButton").Text);
                Assert.Equal("Setup", Ui.Find<Button>(login, "SetupButton").Text);
                Assert.Equal("Help", Ui.Find<Button>(login, "HelpButton").Text);
                Assert.Equal("Get a Screen Name", Ui.Find<LinkLabel>(login, "ScreenNameLink").Text);
                Assert.Equal("Forgot Password?", Ui.Find<LinkLabel>(login, "ForgotPasswordLink").Text);
                Assert.Equal("Save password", Ui.Find<CheckBox>(login, "SavePasswordCheckBox").Text);
                Assert.Equal("Auto-login", Ui.Find<CheckBox>(login, "AutoLoginCheckBox").Text);
                var screenName = Ui.Find<ComboBox>(login, "ScreenNameComboBox");
                var password = Ui.Find<MaskedTextBox>(login, "LoginPasswordField");
                // Layout order: the screen name box sits above the password box, which ends above
                // the Sign On button.
                Assert.True(screenName.Top < password.Top && password.Bottom < Ui.Find<Button>(login, "SignOnButton").Top);
            });
        }

        [Fact]
        public void OtherWindowsLoadTheirResources()
        {
            Ui.Run(() =>
            {
                Accounts.FreshStart();
                Assert.NotNull(BuddyListForm.GetInstance().Icon);
                using (var setup = new SetupForm())
                {
                    Assert.NotNull(setup.Icon);
                }
                using (var window = new MessageWindowForm(Accounts.PixelPal))
                {
                    Assert.NotNull(window.Icon);
                }
                using (var away = new AwayMessageForm())
                {
                    // The away window only has to construct; its icon is not checked.
                    Assert.NotNull(away);
                }
            });
        }
    }
}
