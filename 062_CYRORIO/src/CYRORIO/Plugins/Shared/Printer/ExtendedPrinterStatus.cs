namespace CYRORIO.Plugins.Shared.Printer
{
	/// <summary>
	/// The numbering starts at 1 and runs up to ManualFeed at 18. Inserting or reordering members
	/// shifts every later value.
	/// </summary>
	public enum ExtendedPrinterStatus
	{
		/// <summary>
		/// Zero names no member here. So default(ExtendedPrinterStatus) and an unset field hold a
		/// value that matches none of these states, not Other or Unknown.
		/// </summary>
		Other = 1,
		Unknown,
		Idle,
		Printing,
		WarmingUp,
		StoppedPrinting,
		Offline,
		Paused,
		Error,
		Busy,
		NotAvailable,
		Waiting,
		Processing,
		Initialization,
		PowerSave,
		PendingDeletion,
		IOActive,
		ManualFeed
	}
}
