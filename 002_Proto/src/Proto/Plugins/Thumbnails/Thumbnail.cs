/*
 * Pairs a thumbnail image with its drive item and a selection flag, unselected by default.
 */
using Proto.Core.Utilities;
using System.Drawing;

namespace Proto.Plugins.Thumbnails
{
	class Thumbnail
	{
		public Image ThumbnailImage { get; set; }
		public DriveElement Item { get; set; }
		public bool Selected { get; set; }

		public Thumbnail()
		{
			Selected = false;
		}
	}
}
