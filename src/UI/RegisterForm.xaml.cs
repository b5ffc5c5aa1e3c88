/*
 * Registration window bound to a RegisterViewModel: one button registers a serial number and the
 * other starts a trial, both through the Registrations service using the view model's email
 * address and product id. A response with a blank error counts as success: the returned token is
 * stored on the form and on the view model, the dialog result is set to true and the window
 * closes. Any other outcome shows the error and leaves the window open.
 */
using System.Windows;
using IxviVex.Models;
using IxviVex.Register;

namespace IxviVex.UI
{
    /// <summary>
    /// Interaction logic for RegisterForm.xaml
    /// </summary>
    public partial class RegisterForm : Window
    {
        /// <summary>
        /// Stays null until a registration or trial succeeds.
        /// </summary>
        public string newRegistrationToken = null;

        public RegisterForm(RegisterViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            if (vm.isInTrial)
                btnTrial.Visibility = Visibility.Visible;
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            Models.Registration response = await Registrations.RegisterSerialNumber(((RegisterViewModel)DataContext).emailAddress, ((RegisterViewModel)DataContext).newSerialNumber, ((RegisterViewModel)DataContext).productId);
            if (response != null && string.IsNullOrWhiteSpace(response.error))
            {
                ((RegisterViewModel)DataContext).newRegistrationToken = newRegistrationToken = response.token;
                // Setting DialogResult requires the window to have been opened with ShowDialog;
                // otherwise WPF throws InvalidOperationException.
                DialogResult = true;
                Close();
            }
            else
            {
                // A null response shows an empty error message.
                MessageBox.Show(response?.error ?? "", "IxviVex Registration", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void btnTrial_Click(object sender, RoutedEventArgs e)
        {
            Models.Registration response = await Registrations.StartTrial(((RegisterViewModel)DataContext).emailAddress, ((RegisterViewModel)DataContext).productId);
            if (response != null && string.IsNullOrWhiteSpace(response.error))
            {
                ((RegisterViewModel)DataContext).newRegistrationToken = newRegistrationToken = response.token;
                ((RegisterViewModel)DataContext).currentRegistration = Register.Token.DecryptToken(newRegistrationToken);
                MessageBox.Show(((RegisterViewModel)DataContext).registrationStatus, "Dynamic Backgrounds - Registration", MessageBoxButton.OK, MessageBoxImage.Information);
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show(response?.error ?? "", "IxviVex Registration!", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
