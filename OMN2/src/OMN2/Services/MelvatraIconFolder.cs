/*
 * View model for one named folder of icons. Its expanded flag raises a change notice, but
 * replacing Icons or FolderName raises none.
 */
using System.Collections.ObjectModel;

namespace OMN2.Services
{
	public class MelvatraIconFolder : ViewModels.BaseViewModel
	{
		public string FolderName { get; set; }

		private ObservableCollection<MelvatraIcon> _icons = new ObservableCollection<MelvatraIcon> ();

		public MelvatraIconFolder (string aFolderName)
		{
			FolderName = aFolderName;
		}

		public ObservableCollection<MelvatraIcon> Icons {
			get { return _icons; }
			set { _icons = value; }
		}

		private bool _isExpanded;

		public bool IsExpanded {
			get {
				return _isExpanded;
			}
			set {
				_isExpanded = value;
				OnPropertyChanged ("IsExpanded");
			}
		}
	}
}
