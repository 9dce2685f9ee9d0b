using System;
using System.Windows;
using System.Windows.Controls;

using TorbeRo.Shared.WPF;

using CYRORIO.TrayApp.Controls;
using CYRORIO.TrayApp.Dialogs;

namespace CYRORIO.TrayApp.ViewModel
{
	/// <summary>
	/// Represents the ViewModel for a custom message box dialog window in the CYRORIO Tray Application.
	/// </summary>
	/// <remarks>
	/// This class extends <c>DialogWindowVM</c> and provides functionality for configuring and displaying
	/// a message box with customizable buttons, text, and an icon. It supports standard message box types such as
	/// OK, OKCancel, and YesNoCancel, along with custom image and message text.
	/// </remarks>
	public class MessageBoxVM : DialogWindowVM
	{
		private readonly MessageBoxParameters m_parameters;
		private string m_messageText;
		/// <summary>
		/// An empty or null caption falls back to the base title.
		/// </summary>
		public override string Title => !string.IsNullOrEmpty(m_parameters.Caption) ? m_parameters.Caption : base.Title;
		public override Visibility BottomPanelVisibility => Visibility.Visible;
		public string MessageText
		{
			get => m_messageText;
			set
			{
				m_messageText = value;
				OnPropertyChanged(nameof(MessageText));
			}
		}
		public MessageBoxResult MessageBoxResult { get; set; }
		private object m_image;
		public object Image
		{
			get => m_image;
			set
			{
				m_image = value;
				OnPropertyChanged(nameof(Image));
			}
		}

		public MessageBoxVM(MessageBoxParameters parameters)
		{
			m_parameters = parameters;
			MessageText = m_parameters.MessageText;
			// The standard button set is built only while Button1 is still Collapsed. Assigning
			// Button1 at all forces it Visible, so a custom first button suppresses every standard
			// button and command below.
			if (m_parameters.Button1.Visibility == Visibility.Collapsed)
			{
				// The OK button is shown for every standard set; Cancel and Apply are switched on
				// per case.
				OkButtonVisibility = Visibility.Visible;
				switch (m_parameters.MessageBoxButton)
				{
					case MessageBoxButton.OK:
						OkButtonCommand = new CustomCommand(parameter =>
						{
							// The result goes to both the parameters object and this ViewModel, so
							// a caller holding only the parameters can read the pressed button
							// after closing.
							parameters.MessageBoxResult = MessageBoxResult = MessageBoxResult.OK;
							CloseMessage();
						});
						CancelButtonCommand = new CustomCommand(parameter =>
						{
							parameters.MessageBoxResult = MessageBoxResult = MessageBoxResult.No;
							CloseMessage();
						});
						break;
					case MessageBoxButton.OKCancel:
						OkButtonCommand = new CustomCommand(parameter =>
						{
							parameters.MessageBoxResult = MessageBoxResult = MessageBoxResult.OK;
							CloseMessage();
						});
						CancelButtonVisibility = Visibility.Visible;
						CancelButtonCommand = new CustomCommand(parameter =>
						{
							parameters.MessageBoxResult = MessageBoxResult = MessageBoxResult.Cancel;
							CloseMessage();
						});
						break;
					case MessageBoxButton.YesNo:
						CancelButtonVisibility = Visibility.Visible;
						// Yes/No reuses the OK and Cancel buttons with new labels; the underscore
						// marks the access key.
						OkButtonText = "_Yes";
						CancelButtonText = "_No";
						OkButtonCommand = new CustomCommand(parameter =>
						{
							parameters.MessageBoxResult = MessageBoxResult = MessageBoxResult.Yes;
							CloseMessage();
						});
						CancelButtonCommand = new CustomCommand(parameter =>
						{
							parameters.MessageBoxResult = MessageBoxResult = MessageBoxResult.No;
							CloseMessage();
						});
						break;
					// The three buttons map in order: OK shows Yes, Cancel shows No, and Apply
					// shows Cancel.
					case MessageBoxButton.YesNoCancel:
						CancelButtonVisibility = Visibility.Visible;
						ApplyButtonVisibility = Visibility.Visible;
						OkButtonText = "_Yes";
						CancelButtonText = "_No";
						ApplyButtonText = "_Cancel";
						OkButtonCommand = new CustomCommand(parameter =>
						{
							parameters.MessageBoxResult = MessageBoxResult = MessageBoxResult.Yes;
							CloseMessage();
						});
						CancelButtonCommand = new CustomCommand(parameter =>
						{
							parameters.MessageBoxResult = MessageBoxResult = MessageBoxResult.No;
							CloseMessage();
						});
						ApplyButtonCommand = new CustomCommand((object parameter) =>
						{
							parameters.MessageBoxResult = MessageBoxResult = MessageBoxResult.Cancel;
							CloseMessage();
						});
						break;
				}
			}

			// The MessageBoxImage icon is used only when no ImageName is given. Otherwise Image
			// was already resolved by the ImageName setter.
			if (string.IsNullOrEmpty(m_parameters.ImageName))
			{
				switch (m_parameters.MessageBoxImage)
				{
					case MessageBoxImage.Error:
						Image = BaseDialog.ResourceDictionary["messageBoxErrorPicture"];
						// Only Error also switches the colour style; Warning and the default keep
						// the base style.
						ModalControlColorStyle = "ErrorMessageBoxStyle.xaml";
						break;
					case MessageBoxImage.Warning:
						Image = BaseDialog.ResourceDictionary["messageBoxWarningPicture"];
						break;
					default:
						Image = BaseDialog.ResourceDictionary["messageBoxInfoPicture"];
						break;
				}
			}
			else
				Image = m_parameters.Image;
			// ActionOnClose always gets null, not the result, so the callback has to read
			// MessageBoxResult from the parameters.
			Closed += (sender, args) =>
			{
				m_parameters.ActionOnClose?.Invoke(null);
			};
		}

		/// <summary>
		/// Closes the hosting window if there is one. Otherwise it raises Closed directly, which is
		/// what removes an embedded panel from the modal stack.
		/// </summary>
		private void CloseMessage()
		{
			if (OwnerWindow != null)
				OwnerWindow.Close();
			else
				OnClosed();
		}
	}

	[System.Reflection.Obfuscation]
	public class MessageBoxParameters
	{
		private string m_imageName;

		public string ImageName
		{
			get => m_imageName;
			set
			{
				m_imageName = value;
				// The resource is looked up at assignment, so the key must already exist in
				// BaseDialog.ResourceDictionary. Setting Image afterwards replaces it.
				Image = BaseDialog.ResourceDictionary[m_imageName];
			}
		}
		private object m_image;

		public object Image
		{
			get => m_image;
			set => m_image = value;
		}

		private string m_messageText;

		/// <summary>
		/// Gets or sets the text to display in the message box.
		/// </summary>
		public string MessageText
		{
			get => m_messageText;
			set => m_messageText = value;
		}

		ButtonParameters m_button1 = new ButtonParameters();

		/// <summary>
		/// gets or sets the first button parameter defining text and command
		/// </summary>
		public ButtonParameters Button1
		{
			get => m_button1;
			set
			{
				m_button1 = value;
				// Forcing Visible is the signal MessageBoxVM uses to skip its standard buttons.
				m_button1.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Gets or sets the ViewModel of the window owning the message box.
		/// </summary>
		public DialogWindowVM OwnerWindowVM { get; set; }

		/// <summary>
		/// Gets or sets the action to execute when the message box is closed.
		/// </summary>
		public Action<object> ActionOnClose { get; set; }

		/// <summary>
		/// Gets or sets the window owning the message box.
		/// </summary>
		public Window OwnerWindow { get; set; }

		/// <summary>
		/// Gets or sets the text to display in the title bar of the message box.
		/// </summary>
		public string Caption { get; set; }

		/// <summary>
		/// Gets or sets a value that indicates which button or buttons to display.
		/// </summary>
		public MessageBoxButton MessageBoxButton { get; set; }

		/// <summary>
		/// Gets or sets a value that indicates the icon to display.
		/// </summary>
		public MessageBoxImage MessageBoxImage { get; set; }

		/// <summary>
		/// Gets or sets a value that indicates which button was pressed by the user to close the message box.
		/// </summary>
		public MessageBoxResult MessageBoxResult { get; set; }
	}

	[System.Reflection.Obfuscation]
	public class ButtonParameters
	{
		/// <summary>
		/// Collapsed is the default and means the standard buttons are used.
		/// </summary>
		private Visibility m_visibility = Visibility.Collapsed;

		/// <summary>
		/// gets or sets visibility to show button or not (default is Collapsed).
		/// </summary>
		public Visibility Visibility
		{
			get => m_visibility;
			set => m_visibility = value;
		}

		/// <summary>
		/// gets or sets digit and letter that defines access key for button (example: Test - "_T")
		/// </summary>
		private string m_text;
		public string Text
		{
			get => m_text;
			set => m_text = value;
		}

		/// <summary>
		/// gets or sets command assigned to the button.
		/// </summary>
		public System.Windows.Input.ICommand Command { get; set; }
	}


}
