/*
 * Shows a draggable window whose DataContext is a freglementaffectViewModel built from the type
 * id, the reglement id and the window itself. The button handler closes the window, and a
 * left-button press anywhere on it starts a drag.
 */
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Dapper;
using Galvalia.Model;
using Galvalia.ViewModels;

namespace Galvalia.Views
{	
	public partial class freglementaffect : Window
	{
		public freglementaffect(int typeid,long reglementid)
		{
			this.InitializeComponent();
            this.DataContext = new freglementaffectViewModel(typeid, reglementid, this);
        }
		
		void Button_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
		
		void Window_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Both checks are needed because DragMove throws InvalidOperationException unless the
			// left mouse button is down at the moment of the call.
			if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
				this.DragMove();
		}

        void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void buttonbuscar_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void buttonbuscar_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void buttonbuscar_Click(object sender, RoutedEventArgs e)
        {

        }
	}
}
