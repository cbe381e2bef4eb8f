/*
 * A separable two-dimensional convolution of a height map: one kernel run along the rows and then
 * along the columns. MakeGaussian builds the Gaussian blur of a radius. Apply writes only the pixels
 * inside the given bounds, reads beyond the map's edge as the edge pixel repeated, and stops early
 * when its worker is asked to cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace HeightMapTweak
{
	class Convolution2D
	{
		/// <summary>
		/// One-dimensional weights summing to 1, centred on the middle entry.
		/// </summary>
		double[] _kernel;

		Convolution2D(double[] kernel)
		{
			_kernel = kernel;
		}

		/// <summary>
		/// Makes a Gaussian blur whose standard deviation is half the radius, cut off at three
		/// deviations.
		/// </summary>
		public static Convolution2D MakeGaussian(double radius)
		{
			double sigma = radius / 2.0;
			int half = (int)Math.Ceiling(sigma * 3.0);
			double[] kernel = new double[half * 2 + 1];
			double sum = 0.0;
			for (int i = -half; i <= half; ++i)
			{
				kernel[i + half] = Math.Exp(-(i * i) / (2.0 * sigma * sigma));
				sum += kernel[i + half];
			}
			for (int i = 0; i < kernel.Length; ++i)
			{
				kernel[i] /= sum;
			}
			return new Convolution2D(kernel);
		}

		/// <summary>
		/// Convolves source into dest, size being the map's size, for the pixels inside bounds.
		/// A null worker never cancels.
		/// </summary>
		public void Apply(ushort[] source, ushort[] dest, Size size, Rectangle bounds, BackgroundWorker worker)
		{
			int width = size.Width;
			int height = size.Height;
			int half = _kernel.Length / 2;
			bounds.Intersect(new Rectangle(0, 0, width, height));

			// Rows blurred along x, for the columns of bounds and every row the second pass reads
			int top = Math.Max(0, bounds.Top - half);
			int bottom = Math.Min(height, bounds.Bottom + half);
			double[] rows = new double[width * height];
			for (int y = top; y < bottom; ++y)
			{
				if (worker != null && worker.CancellationPending)
				{
					return;
				}
				for (int x = bounds.Left; x < bounds.Right; ++x)
				{
					double sum = 0.0;
					for (int k = -half; k <= half; ++k)
					{
						int sx = Math.Min(width - 1, Math.Max(0, x + k));
						sum += source[y * width + sx] * _kernel[k + half];
					}
					rows[y * width + x] = sum;
				}
			}

			for (int y = bounds.Top; y < bounds.Bottom; ++y)
			{
				if (worker != null && worker.CancellationPending)
				{
					return;
				}
				for (int x = bounds.Left; x < bounds.Right; ++x)
				{
					double sum = 0.0;
					for (int k = -half; k <= half; ++k)
					{
						int sy = Math.Min(height - 1, Math.Max(0, y + k));
						sum += rows[sy * width + x] * _kernel[k + half];
					}
					dest[y * width + x] = (ushort)Math.Min(65535.0, Math.Round(sum));
				}
			}
		}
	}
}
