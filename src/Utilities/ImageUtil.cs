/*
 * Fits a bitmap inside a target size while keeping its aspect ratio: it shrinks images that are
 * too large, never enlarges small ones, and centres the result on a white background, optionally
 * inside a gray frame. The shorter overloads default to no frame and to an output of exactly the
 * target size.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Connectivity.Library.Common.Utilities
{
	/// <summary>
	/// Utility functions around images
	/// One of the methods is a fit image to size, similar to the 
	/// Image.GetThumbnailImage which keeps the aspect ratio. The 
	/// Image.GetThumbnailImage really wasn't sufficient for our needs.
	/// </summary>
	public class ImageUtil
	{
		private ImageUtil()
		{
		}

		public static Bitmap GetResizedBitmap(Bitmap inputBitmap, 
					Size targetSize)
		{
			return GetResizedBitmap(inputBitmap, targetSize, false);
		}
		public static Bitmap GetResizedBitmap(Bitmap inputBitmap, 
					Size targetSize, bool box)
		{
			return GetResizedBitmap(inputBitmap, targetSize, box, true);
		}
		/// <summary>
		/// Returns the input instance itself when its size already matches; in every other case it
		/// returns a new Bitmap that the caller owns, and the input is never disposed.
		/// </summary>
		public static Bitmap GetResizedBitmap(Bitmap inputBitmap, 
					Size targetSize, bool box, bool resize)
		{
			Size source = inputBitmap.Size;

			//if already target size just return inputBitmap
			if (source == targetSize)
				return inputBitmap;
			
			//target size to draw inputBitmap in
			Size size;

			//if source image smaller then just center draw 
			//in target
			if ((source.Width <= targetSize.Width) 
				&& 
				(source.Height <= targetSize.Height)) 
			{
				// Small images keep their own size; a 50x30 image in a 100x100 target is drawn at
				// 25,35.
				size = source;
			}
			//otherwise scale first
			else 
			{
				// The smaller ratio makes both sides fit: a 400x200 source in a 100x100 target
				// gives ratios 0.25 and 0.5, so 0.25 is used and the drawn size is 100x50.
				float ratiox = (float)targetSize.Width/(float)source.Width;
                float ratioy = (float)targetSize.Height/(float)source.Height;
                float ratio = Math.Min(ratiox, ratioy);
				size = Size.Round(new SizeF(source.Width * ratio,
					source.Height * ratio));
            }

			//size the output image to be exactly 
			//the target size
			if (!resize)
				targetSize = size;

			Bitmap bitmap = new Bitmap(targetSize.Width, targetSize.Height);

			using (Graphics graphics = Graphics.FromImage(bitmap)) 
			{
				//first fill entire image with white brush
				graphics.FillRectangle(Brushes.White, 
					0, 
					0, 
					targetSize.Width, 
					targetSize.Height);

				//draw rectangle borders
				if (box)
				{
					// An outline of width by height touches width + 1 pixels, so this dark-gray
					// pass shows only the top and left edges; the light-gray pass shifted by -1
					// shows only the right and bottom edges.
					graphics.DrawRectangle(Pens.DarkGray, 
						0, 
						0, 
						targetSize.Width, 
						targetSize.Height);

					graphics.DrawRectangle(Pens.LightGray, 
						-1, 
						-1, 
						targetSize.Width, 
						targetSize.Height);
				}

				//calculate left and top positions to center 
				//the inputBitmap
				int left = (targetSize.Width - size.Width) / 2;
				int top = (targetSize.Height - size.Height) / 2;

				//set desired interpolation mode
				graphics.InterpolationMode = 
							InterpolationMode.HighQualityBicubic;

				//draw inputBitmap centered to target size
				graphics.DrawImage(inputBitmap, 
					left,
					top,
					size.Width, 
					size.Height);
			}
			return bitmap;
		}
	}

}
