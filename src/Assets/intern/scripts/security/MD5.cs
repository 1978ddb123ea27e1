/*
 * Returns the MD5 digest of a string as 32 lowercase hex characters, or an empty string for null
 * or empty text. Inside this namespace the name MD5 resolves to this class rather than the
 * framework type.
 */
using System;
using System.Security.Cryptography;
using System.Text;


namespace Assets.intern.scripts.security
{
		public class MD5
		{
				public static string Get (string TextToHash)
				{
						if (TextToHash == null || TextToHash.Length == 0) {
								return string.Empty;
						}

						var md5Obj = new MD5CryptoServiceProvider ();
						var bytesToHash = Encoding.Default.GetBytes (TextToHash);
						
						var result = md5Obj.ComputeHash (bytesToHash);
						var hex = BitConverter.ToString (result);
						return hex.Replace ("-", string.Empty).ToLower ();
				}
		}
}
