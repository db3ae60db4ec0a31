/*
 * Edits four table settings. Each time the panel becomes visible it loads them from
 * SettingsUser.Current, OK writes them back and saves, and Cancel only hides the panel, so unsaved
 * choices are dropped at the next opening.
 */
using System.Windows;
using System.Windows.Controls;

namespace PokerGame.uc
{
    /// <summary>
    /// The table's options panel: table image, background, racetrack shape and folded cards.
    /// Saving the user settings makes the table window redraw itself (SettingsSaving).
    /// </summary>
    public partial class ucOptions : UserControl
    {
        public ucOptions()
        {
            InitializeComponent();
            lblTitle.Text = Dic.Get("TableOptions");
            cmdOk.Content = Dic.Get("GlobalOk");
            cmdCancel.Content = Dic.Get("GlobalCancel");
            cbTableImage.ItemsSource = SettingsProgram.TableImagesFileName;
            cbTableBackground.ItemsSource = SettingsProgram.TableBackgroundsFileName;
        }

        /// <summary>
        /// Each opening shows the saved settings.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
                return;
            cbTableImage.SelectedItem = SettingsUser.Current.TableImage;
            cbTableBackground.SelectedItem = SettingsUser.Current.TableBackground;
            // A null setting counts as unchecked.
            chkRacetrack.IsChecked = SettingsUser.Current.IsRacetrackTable == true;
            chkHideFoldedCards.IsChecked = SettingsUser.Current.HideFoldedCards == true;
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            // A combo box with no selection stores null.
            SettingsUser.Current.TableImage = cbTableImage.SelectedItem as string;
            SettingsUser.Current.TableBackground = cbTableBackground.SelectedItem as string;
            // IsChecked is a nullable bool and is stored as it is.
            SettingsUser.Current.IsRacetrackTable = chkRacetrack.IsChecked;
            SettingsUser.Current.HideFoldedCards = chkHideFoldedCards.IsChecked;
            SettingsUser.Current.Save();
            Visibility = Visibility.Hidden;
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }
    }
}
