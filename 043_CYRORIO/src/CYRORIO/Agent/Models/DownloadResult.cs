/*
 * Holds a download's outcome in settable properties with no logic; Path and FilePath are typed
 * non-null but return null until assigned.
 */
namespace CYRORIO.Agent.Models
{
	public class DownloadResult
    {
		private string? _path;
		private string? _filePath;
		private bool _temporary;
		/// <summary>
		/// IsWhiteList and Valid stay null until set, which keeps them separate from false.
		/// </summary>
		private bool? _isWhiteList;
		private string? _hash;
		private bool? _valid;

		public string Path { get => _path!; set => _path = value; }
		public string FilePath { get => _filePath!; set => _filePath = value; }
		public bool Temporary { get => _temporary; set => _temporary = value; }
		public bool? IsWhiteList { get => _isWhiteList; set => _isWhiteList = value; }
		public string? Hash { get => _hash; set => _hash = value; }
		public bool? Valid { get => _valid; set => _valid = value; }
	}
}
