using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace kitlogpro
{
	/// <summary>
	/// Abstracts all image read/write/copy/insert tasks.
	/// 
	/// At the moment it should not be used to
	/// manipulate database images.
	/// </summary>
	public class ImageTools
	{
		public ImageTools()
		{
			// Nothing special goes on in the ctor at this point
		}

		/***
		 * This method is useful for shrinking a larger picture
		 * down to smaller preview.  It should not be used
		 * when we want to actually shrink the size of the picture.
		 *
		 * The aspect ratio is maintained during resize.
		 */
		public static Bitmap imageResize(ref Stream ms, int max_w, int max_h)
		{
			// The stream must be positioned at the start of the image data; a stream that does not
			// hold an image makes FromStream throw.
			Image i = Image.FromStream(ms);

			// Setup some defaults for the new picture size
			int n_width = i.Width;
			int n_height = i.Height;

			// Only do a resize if the image is greater than
			// the max_width and max_height variables
			if(i.Width > max_w || i.Height > max_h)
			{
				// The flat out case > is because most jpegs
				// are taken in landscape mode so it works
				// well most of the time.
				if(i.Width > i.Height)
				{
					n_width = max_w;
					// Integer division truncates. For example, 1600x1200 into 200x150 gives a
					// width of 200 and a height of 1200*200/1600 = 150.
					n_height = (i.Height * max_w) / i.Width;
				}
				else
				{
					// Square images take this branch and are sized by height.
					n_width = (i.Width * max_h) / i.Height;
					n_height = max_h;
				}
			}

			return new Bitmap(i, n_width, n_height);
		}
	}
}
