namespace CYRORIO.Plugins.Shared.Printer
{
	/// <summary>
	/// The members are numbered implicitly from 0, so Unknown is 0, NoError is 2 and OutputBinFull
	/// is 11. Inserting or reordering members shifts every later value wherever these numbers are
	/// stored or compared.
	/// </summary>
	public enum DetectedErrorState
	{
		/// <summary>
		/// As the zero value, this is also what default(DetectedErrorState) and an unset field
		/// hold.
		/// </summary>
		Unknown,
		Other,
		NoError,
		LowPaper,
		NoPaper,
		LowToner,
		NoToner,
		DoorOpen,
		Jammed,
		Offline,
		ServiceRequested,
		OutputBinFull
	}
}
