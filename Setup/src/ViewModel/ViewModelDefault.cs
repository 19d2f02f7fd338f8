/*
 * A plain bindable model with a visibility flag that starts collapsed and a message string; each
 * setter raises a change notification under the property's name.
 */
using Setup.Common;
using Setup.ControlService.CoreViewModel;
using System.Windows;

namespace Setup.ViewModel
{
	internal class ViewModelDefault : ViewModelBase
	{
		private Visibility _show = Visibility.Collapsed;

		public Visibility Show
		{
			get
			{
				return _show;
			}
			set
			{
				_show = value;
				OnPropertyChanged("Show");
			}
		}
		private string _message;
		public string Message
		{
			get
			{
				return _message;
			}
			set
			{
				_message = value;
				OnPropertyChanged("Message");
			}
		}
	}
}
