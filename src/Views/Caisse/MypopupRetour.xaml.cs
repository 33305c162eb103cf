using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views.Caisse
{
	/// <summary>
	/// Interaction logic for MypopupRetour.xaml
	/// </summary>
	public enum MypopupRetourButtons
	{
		YesNo,
        YesNoCancel,
		NoCancel

	}
    public enum MypopupRetourIcon
    {
        Information,
        Error,
        Question,
        Warning,

    }
    public partial class MypopupRetour : Window
	{
		public MypopupRetour()
		{ try {InitializeComponent(); }
				       catch (Exception ex) { throw; }


        }

		/// <summary>
		/// One static instance and one static result are shared, so only one return dialog can be
		/// open at a time.
		/// </summary>
		private static MypopupRetour _messageBox;
		private static MypopupRetourResult _result;
		/// <summary>
		/// Shows the dialog modally and returns the user's choice once it closes. Closing by the
		/// window frame counts as No.
		/// </summary>
		public static MypopupRetourResult Show(string caption)
		{
            _result = MypopupRetourResult.No;
            try
            {
                _messageBox = new MypopupRetour() { MessageTitle = { Text = caption } };
                _messageBox.ShowDialog();
            }
            catch (Exception ex) { }

            // Returns whatever Button_Click stored during this call, or No if nothing was chosen
            // or ShowDialog failed.
            return _result;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if (sender == btnavoir)
			{
				_result = MypopupRetourResult.avoir;
			}
			else if (sender == btnargent)
			{
				_result = MypopupRetourResult.retour_argent;
			}
			else
			{
				// The close button, and any button other than the two choices, counts as No.
				_result = MypopupRetourResult.No;
			}
			_messageBox.Close();
			// Clears the shared instance so the next Show call builds a fresh window.
			_messageBox = null;
		}
       
    }
}
