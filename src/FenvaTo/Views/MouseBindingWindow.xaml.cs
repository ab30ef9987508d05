/*
 * Modal dialog that receives a JoystickBinding through its ShowDialog overload and reports confirm
 * or cancel as the DialogResult; it opens with both screen-size boxes already filled from the
 * primary screen.
 */
using FenvaTo.Models;
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Forms = System.Windows.Forms;

namespace FenvaTo.Views
{
    /// <summary>
    /// Interaction logic for MouseBindingWindow.xaml
    /// </summary>
    public partial class MouseBindingWindow : Window
    {
        public JoystickBinding binding;
        public MouseBindingWindow()
        {
            InitializeComponent();

            // Both boxes get the shorter side of the primary screen's bounds; a 1920 by 1080
            // screen fills each with "1080".
            System.Drawing.Rectangle bounds = Forms.Screen.PrimaryScreen.Bounds;
            ScreenSizeTextBox.Text = Math.Min(bounds.Width,bounds.Height).ToString();
            SecondScreenSizeTextBox.Text = Math.Min(bounds.Width, bounds.Height).ToString();
        }

        /// <summary>
        /// This overload stores the binding before the modal loop starts.
        /// </summary>
        public bool? ShowDialog(JoystickBinding binding)
        {
            this.binding = binding;
            return base.ShowDialog();
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // This value becomes the result returned by ShowDialog: true here and false from
            // Cancel_Click.
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
