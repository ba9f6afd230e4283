/*
 * Control whose contact button, wired in the constructor, opens the phone's email composer with a
 * preset recipient and subject, and then hands over to the system compose screen.
 */
using System.Windows.Controls;
using System.Windows;
using Microsoft.Phone.Tasks;


namespace CopyCat
{
    public partial class About : UserControl
    {
        public About()
        {
            InitializeComponent();
            contactBtn.Click += new RoutedEventHandler(contactBtn_Click);
        }

        void contactBtn_Click(object sender, RoutedEventArgs e)
        {
            EmailComposeTask email = new EmailComposeTask();
            email.To = "contact@gamestudio.example";
            email.Subject = "Rappin Cat Contact";
            email.Show();
        }
    }
}
