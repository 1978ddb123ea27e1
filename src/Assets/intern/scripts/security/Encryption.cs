/*
 * Derives a key string from the server clock and an array of input strings. The server time is cut
 * into 200-unit windows, and that window seeds a Perlin.OctavePerlin value. The value's digits,
 * together with MD5 digests of the value, the time and each input, form a grid. 31 characters
 * picked from that grid are hashed once more into the result. split turns the time text into the
 * three seeds, and md5 hands off to the MD5 helper.
 */
using Assets.intern.scripts.backend;

using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Globalization;
using System;


namespace Assets.intern.scripts.security
{
		public class Encryption
		{
				/// <summary>
				/// Within one 200-unit window of server time, the same inputs give the same key. An
				/// input longer than 32 characters counts only by its first 32.
				/// </summary>
				public static string GetKey (string[] input)
				{
						var startTime = Math.Floor (Root.I.Backend.ServerTime);

						startTime = Math.Floor (startTime / 200.0);

						var time = startTime.ToString ();
						// For the time text "8000000", chunks of three characters give "800",
						// "000" and "0". Only the first three parts are read.
						var split = Encryption.split (time, 3);
						var v = Perlin.OctavePerlin (Convert.ToSingle (split [2]) + 5, Convert.ToSingle (split [0]) + 2, Convert.ToSingle (split [1]) + 6, 22, 4);

						var fixedValue = v.ToString ().Replace (".", string.Empty).Replace (",", string.Empty);
						if (fixedValue.Length > 13) {
								fixedValue = fixedValue.Substring (0, 13);
						}

						var fixedChars = fixedValue.ToCharArray ();

						var md5s = new char[input.Length + 2][];
						md5s [0] = md5 (fixedValue).ToCharArray ();
						md5s [1] = md5 (time).ToCharArray ();
						for (var i = 0; i < input.Length; ++i) {
								var value = input [i] as string;
								if (value.Length > 32) {
										value = value.Substring (0, 32);
								}
								var h = md5 (value);
								md5s [i + 2] = h.ToCharArray ();
						}

						// Row order is reversed for the odd picks, so neighbouring characters are
						// taken from the grid in opposite directions.
						var rMd5s = md5s.Reverse ().ToArray ();
						var hash = string.Empty;
						for (var i = 0; i < 31; ++i) {
								var line = md5s;
								if (i % 2 != 0) {
										line = rMd5s;
								}

								// The digits are rotated to start at position i, a point is put
								// after the first digit and the result is divided by 10. For
								// example, "4837" at i=1 becomes "8.374", which is 0.8374. With
								// four rows that picks row floor(4 × 0.8374) = floor(3.3496) = 3,
								// and the character in column i of that row is appended.
								var start = i % fixedChars.Length;
						
								var sVal = fixedChars [start] + ".";

								for (var a = start + 1; a < fixedChars.Length; ++a) {
										sVal += fixedChars [a];
								}
								for (var a = 0; a <start; ++a) {
										sVal += fixedChars [a];
								}
								var val = Convert.ToDouble (sVal, CultureInfo.InvariantCulture) / 10;

								var ind = (int)Math.Floor (md5s.Length * val);
								// An empty value has an empty digest, which adds no character.
								if (i < line [ind].Length) {
										hash += line [ind] [i];
								}
						}

						return md5 (hash);
				}

				private static string[] split (string str, int chunks)
				{
						
						var chunkLength = str.Length / chunks;

						var chars = str.ToCharArray ();
						var parts = new List<string> ();
						var chunk = string.Empty;
						for (var i = 0; i < chars.Length; ++i) {
								chunk += chars [i];
								if (chunk.Length > chunkLength) {
										parts.Add (chunk);
										chunk = string.Empty;
								}
						}
						parts.Add (chunk);

						return parts.ToArray ();
				}

				private static string md5 (string TextToHash)
				{
						return MD5.Get (TextToHash);
				}
		}
}
