using System.Collections.Generic;
using System.ComponentModel;
using System;

using CYRORIO.TrayApp.Controls;
using CYRORIO.TrayApp.Dialogs;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using TorbeRo.Shared;
using System.Windows;

namespace CYRORIO.TrayApp.ViewModel
{
	/// <summary>
	/// Represents the ViewModel for managing modal controls in the CYRORIO Tray Application.
	/// </summary>
	/// <remarks>
	/// The <c>ModalControlsVM</c> class provides functionality for handling modal dialogs and user controls,
	/// including showing, hiding, and tracking modal controls in the application.
	/// </remarks>
	public class ModalControlsVM : INotifyPropertyChanged
	{
		public DialogWindowVM DialogWindowVM { get; set; }
		public bool IsShowAsDialog { get; set; }

		private bool m_isMainControlEnabled = true;
		public event CancelEventHandler BeforeShow;
		public event EventHandler AfterHide;

		/// <summary>
		/// Disables main form controls.
		/// </summary>
		public bool IsMainControlEnabled
		{
			get => m_isMainControlEnabled;
			set
			{
				m_isMainControlEnabled = value;
				OnPropertyChanged(nameof(IsMainControlEnabled));
			}
		}

		private int m_count;
		// ReSharper disable once MemberCanBePrivate.Global
		public int Count
		{
			get => m_count;
			set
			{
				m_count = value;
				OnPropertyChanged(nameof(Count));
			}
		}

		private readonly ModalControlsCollection m_collection = new ModalControlsCollection();
		public ModalControlsCollection Collection => m_collection;

		/// <summary>
		/// Shows user control as dialog window or as modal user control. If property IsShowAsDialog is true then user control will alway shows as dialog window.
		/// </summary>
		public void Show(ModalControlItem controlItem)
		{
			// UserControl.DataContext must be a DialogWindowVM on both paths, or the cast throws.
			// The dialog path skips BeforeShow, the stack and IsMainControlEnabled.
			if (IsShowAsDialog)
			{
				// OwnerWindow is set before ShowDialog, so the control's close logic closes this
				// dialog window.
				var dlg = new BaseDialog()
				{
					UserControl = controlItem.UserControl,
					Owner = DialogWindowVM.OwnerWindow
				};

				((DialogWindowVM)controlItem.UserControl.DataContext).OwnerWindow = dlg;
				// Blocks until the dialog window is closed.
				dlg.ShowDialog();
			}
			else
			{
				// A subscriber can veto the panel; when cancelled, nothing has been changed yet.
				if (BeforeShow != null)
				{
					var cancelArgs = new CancelEventArgs();
					BeforeShow(this, cancelArgs);
					if (cancelArgs.Cancel)
						return;
				}

				IsMainControlEnabled = false;
				// Only the topmost panel stays enabled, so the previous top is disabled.
				if (m_collection.Count > 0)
				{
					WpfHelper.FindParent<ModalControl>(m_collection[^1].UserControl).IsEnabled =
						false;
				}
				((DialogWindowVM)controlItem.UserControl.DataContext).Closed += (sender, args) =>
				{
					// Removes this item wherever it sits, then re-enables whichever panel is now
					// last. The main control is re-enabled only when the stack is empty.
					m_collection.Remove(controlItem);
					Count = Collection.Count;
					if (m_collection.Count > 0)
					{
						WpfHelper.FindParent<ModalControl>(m_collection[^1].UserControl).IsEnabled =
							true;
					}
					else
					{
						IsMainControlEnabled = true;
					}

					AfterHide?.Invoke(this, EventArgs.Empty);
				};

				// The handler is attached before the item is added, so a close raised during load
				// still cleans up. The embedded control gets OnLoaded by hand, with the host
				// ViewModel as sender.
				m_collection.Add(controlItem);
				Count = Collection.Count;
				((DialogWindowVM)controlItem.UserControl.DataContext).OnLoaded(DialogWindowVM, new RoutedEventArgs());
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	/// <summary>
	/// Represents a collection of modal controls in the CYRORIO Tray Application.
	/// </summary>
	/// <remarks>
	/// The <c>ModalControlsCollection</c> class inherits from <see cref="ObservableCollection{T}"/> and is used
	/// to manage instances of <see cref="ModalControlItem"/> that represent individual modal controls.
	/// </remarks>
	[System.Reflection.Obfuscation]
	public class ModalControlsCollection : ObservableCollection<ModalControlItem>
	{
	}

	/// <summary>
	/// Represents a single item in a collection of modal controls for the CYRORIO Tray Application.
	/// </summary>
	/// <remarks>
	/// The <c>ModalControlItem</c> class encapsulates a modal user control and its associated display name.
	/// It is used in the modal controls management system to handle dynamic and customizable modal dialogs.
	/// </remarks>
	/// <seealso cref="System.Windows.Controls.UserControl"/>
	[System.Reflection.Obfuscation]
	public class ModalControlItem
	{
		/// <summary>
		/// Gets or sets the display name of the modal control.
		/// </summary>
		public string DisplayName { get; set; }

		/// <summary>
		/// Gets or sets the user control in this collection item.
		/// </summary>
		public UserControl UserControl { get; set; }
	}
}
