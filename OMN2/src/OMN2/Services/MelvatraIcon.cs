/*
 * Holds one named icon as a view model and moves its image between System.Drawing icons, PNG
 * bytes, database records and XNA textures. The name packs the folder, favourite flag and display
 * name into one string, and the setters keep the two forms in sync both ways. The image is fetched
 * lazily on first read, either from bytes preloaded by LoadBytes or straight from the database by
 * Id. Changing the favourite flag rewrites the stored record.
 */
using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using Microsoft.Xna.Framework.Graphics;
using OMN2.Utils;

namespace OMN2.Services
{
	/// <summary>
	/// LargeIcons, smallicons
	/// We need to convert Icons into objects which can be synced to the database..
	/// and draw on screen
	/// </summary>
	public class MelvatraIcon : ViewModels.BaseViewModel
	{
		/// <summary>
		/// Preloaded bytes are used once and then dropped. Otherwise the getter does a synchronous
		/// database read by Id, and repeats it on every read while the record has no image bytes.
		/// </summary>
		public System.Drawing.Icon Icon {
			get {
				//Pickup icon from bytes if it exists
				if (_icon == null) {
					if (_bytes != null) {
						_icon = LoadIconFromBytes (_bytes);
						_bytes = null;
					} else {
						//now if we really need the value of icon for drawing on screen, fetch it from db..
						var lIcon = new OMN2Core.DataObject.IconDb ();
						lIcon.LoadFromDb (Id);
						if (lIcon.IconBytes != null) {
							_icon = LoadIconFromBytes (lIcon.IconBytes);
						}
					}
				}
				return _icon;
			}
			set { _icon = value; }
		}

		public MelvatraIcon (string aIconName, System.Drawing.Icon aIcon)
		{
			IconName = aIconName;
			Icon = aIcon;
		}

		public MelvatraIcon (string aIconName, System.Drawing.Bitmap aBitmap)
		{
			IconName = aIconName;
			// Turns white pixels transparent on the caller's own bitmap before conversion.
			aBitmap.MakeTransparent (System.Drawing.Color.White);
			Icon = IconManager.BitmapToIcon (aBitmap);
		}

		public static System.Drawing.Icon LoadIconFromBytes (byte[] aBytes)
		{
			System.Drawing.Bitmap lBitmap = null;
			//Create new dispose-able memorystream..
			using (System.IO.MemoryStream lMS = new System.IO.MemoryStream (aBytes)) {
				lBitmap = new System.Drawing.Bitmap (lMS);
				try {
					//Convert Bitmap back to icon.
					return IconManager.BitmapToIcon (lBitmap);
				} finally {
					lBitmap.Dispose ();
				}
			}
		}

		public byte[] SaveIconToBytes ()
		{
			if (Icon == null) {
				return null;
			}
			// Convert icon to Bitmap and then convert his bitmap to bytes..
			using (System.IO.MemoryStream lMS = new System.IO.MemoryStream ()) {
				//Create new dispose-able memorystream..
				using (System.Drawing.Bitmap lBitmap = IconManager.IconToBitmap (Icon)) {
					lBitmap.Save (lMS, System.Drawing.Imaging.ImageFormat.Png);
				}
				return lMS.ToArray ();
			}
		}

		public Texture2D GetTexture2D (GraphicsDevice aGraphicsDevice)
		{
			// Round-trips the icon through PNG bytes; returns null when there is no icon to
			// encode.
			var lBytes = SaveIconToBytes ();
			if (lBytes == null) {
				return null;
			}
			Texture2D lTextureIcon = null;
			//Create new dispose-able memorystream..
			using (System.IO.MemoryStream lMS = new System.IO.MemoryStream (lBytes)) {
				lTextureIcon = Texture2D.FromStream (aGraphicsDevice, lMS);
			}
			return lTextureIcon;
		}

		public string Id { get; set; }

		public MelvatraIcon (OMN2Core.DataObject.IconDb tIconDb)
		{
			IconName = tIconDb.Name;
			Id = tIconDb.Id;
            if(tIconDb.IconBytes != null)
            {
    			Icon = LoadIconFromBytes (tIconDb.IconBytes);
            }
		}

		public MelvatraIcon (string aID, string aName)
		{
			IconName = aName;
			Id = aID;
		}

		public MelvatraIcon (string aIconName)
		{
			IconName = aIconName;
		}

		private string _IconName;

		public void SetIconName ()
		{
			// Example: folder Trips, favourite true and name Camp give Trips##True##Camp.
			_IconName = string.Format ("{0}##{1}##{2}", FolderName, Favourite, DisplayName);
		}

		public string DisplayName {
			get { return _displayName; }
			set {
				// An empty value is ignored, so an IconName with an empty last segment keeps the
				// previous display name.
				if (string.IsNullOrEmpty (value)) {
					return;
				}
				_displayName = value;
				SetIconName ();
			}
		}

		public string FolderName {
			get { return _folderName; }
			set {
				_folderName = value;
				SetIconName ();
			}
		}

		public bool IsSelected { get; set; }

		public string IconName {
			get { return _IconName; }
			set {
				// Each sub-setter calls SetIconName, so _IconName is rebuilt in packed form. A
				// changed favourite segment also runs the Favourite setter's database delete and
				// save.
				_IconName = value;                
				var lSplit = Utils.SplitIconName.SplitName (_IconName);
				FolderName = lSplit [0];
				if (string.IsNullOrEmpty (lSplit [1])) {
					Favourite = false;
				} else {
					// bool.Parse throws FormatException for any text other than true or false,
					// ignoring case.
					Favourite = bool.Parse (lSplit [1]);
				}
				DisplayName = lSplit [2];
			}
		}

		private bool _favourite;
		private string _displayName;
		private string _folderName;
		private System.Drawing.Icon _icon;
		private byte[] _bytes;

		public bool Favourite {
			get { return _favourite; }
			set {
				if (_favourite == value) {
					return;
				}
				_favourite = value;
				NotifyPropertyChanged ("Favourite");
				SetIconName ();
				//Load the picture before its stored record is removed.
				var lIcon = Icon;
				// The record is replaced rather than updated, so Id takes the new record's value
				// after SaveToDatabase.
				DeleteFromDatabase ();
				SaveToDatabase ();
			}
		}

		public void SaveToDatabase ()
		{
			if (Icon == null) {
				return;
			}
			var lIconBytes = SaveIconToBytes ();
			// Stores the packed name, so the folder and favourite flag travel inside Name.
			var lIconDb = new OMN2Core.DataObject.IconDb {
				UserId = (int)OMN2.Utils.StaticSettings.UserId,
				Name = _IconName,
				IconBytes = lIconBytes
			};
			
			Id = lIconDb.SaveToDb ();
		}

		public void DeleteFromDatabase ()
		{
			OMN2Core.DataObject.IconDb.DeleteFromDb (Id);
		}

		public async System.Threading.Tasks.Task LoadBytes ()
		{
			// Bytes already loaded are kept; the Icon getter clears them once it has built the
			// image.
			if (_bytes != null)
				return;
			OMN2Core.DataObject.IconDb lIconDb = new OMN2Core.DataObject.IconDb ();
			await lIconDb.LoadFromDbAsync (Id);
			_bytes = lIconDb.IconBytes;
		}
	}
}
