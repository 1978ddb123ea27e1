using System;

namespace Assets.intern.scripts.security
{
		/// <summary>
		/// Improved gradient noise (Perlin) in three dimensions, with values from 0 to 1.
		/// </summary>
		public class Perlin
		{
				/// <summary>
				/// A fixed shuffle of 0..255, written twice so corner lookups need no wrapping.
				/// </summary>
				private static readonly int[] p = permutation ();

				/// <summary>
				/// Sums noise over octaves, each at double the frequency and persistence times the
				/// amplitude of the one before, divided by the summed amplitudes.
				/// </summary>
				public static double OctavePerlin (double x, double y, double z, int octaves, double persistence)
				{
						double total = 0;
						double frequency = 1;
						double amplitude = 1;
						double maxValue = 0;
						for (var i = 0; i < octaves; ++i) {
								total += noise (x * frequency, y * frequency, z * frequency) * amplitude;
								maxValue += amplitude;
								amplitude *= persistence;
								frequency *= 2;
						}
						return total / maxValue;
				}

				private static double noise (double x, double y, double z)
				{
						int xi = (int)Math.Floor (x) & 255;
						int yi = (int)Math.Floor (y) & 255;
						int zi = (int)Math.Floor (z) & 255;
						x -= Math.Floor (x);
						y -= Math.Floor (y);
						z -= Math.Floor (z);
						double u = fade (x);
						double v = fade (y);
						double w = fade (z);

						// Hashes of the eight corners of the unit cube around the point.
						int a = p [xi] + yi, aa = p [a] + zi, ab = p [a + 1] + zi;
						int b = p [xi + 1] + yi, ba = p [b] + zi, bb = p [b + 1] + zi;

						double result = lerp (w,
								lerp (v, lerp (u, grad (p [aa], x, y, z), grad (p [ba], x - 1, y, z)),
										lerp (u, grad (p [ab], x, y - 1, z), grad (p [bb], x - 1, y - 1, z))),
								lerp (v, lerp (u, grad (p [aa + 1], x, y, z - 1), grad (p [ba + 1], x - 1, y, z - 1)),
										lerp (u, grad (p [ab + 1], x, y - 1, z - 1), grad (p [bb + 1], x - 1, y - 1, z - 1))));
						// From -1..1 to 0..1.
						return (result + 1) / 2;
				}

				private static double fade (double t)
				{
						// 6t^5 - 15t^4 + 10t^3: flat at 0 and 1, so the cells join smoothly.
						return t * t * t * (t * (t * 6 - 15) + 10);
				}

				private static double lerp (double t, double a, double b)
				{
						return a + t * (b - a);
				}

				/// <summary>
				/// Dot product of the offset with one of twelve cube-edge directions picked by the hash.
				/// </summary>
				private static double grad (int hash, double x, double y, double z)
				{
						int h = hash & 15;
						double u = h < 8 ? x : y;
						double v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
						return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
				}

				private static int[] permutation ()
				{
						var perm = new int[256];
						for (var i = 0; i < 256; ++i) {
								perm [i] = i;
						}
						// Fisher-Yates with a fixed linear congruential sequence, so every run gets the
						// same table.
						uint seed = 1013904223;
						for (var i = 255; i > 0; --i) {
								seed = seed * 1664525 + 1013904223;
								var j = (int)((seed >> 8) % (uint)(i + 1));
								var t = perm [i];
								perm [i] = perm [j];
								perm [j] = t;
						}
						var result = new int[512];
						for (var i = 0; i < 512; ++i) {
								result [i] = perm [i & 255];
						}
						return result;
				}
		}
}
