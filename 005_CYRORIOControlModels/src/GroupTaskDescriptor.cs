/*
 * Cropped group task with an added SourceMode field.
 */
using CYRORIO.Control.Models.Enums;

namespace CYRORIO.Control.Models
{
	public class GroupTaskDescriptor : GroupTaskCropped
	{
		public SourceMode SourceMode { get; set; }
	}
}
