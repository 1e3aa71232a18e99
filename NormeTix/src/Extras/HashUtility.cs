/*
 * Hashes text with MD5 over its ASCII bytes and returns the 16-byte digest as a Base64 string,
 * hashing null as empty text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace NormeTix.Extras
{
    public abstract class HashUtility
    {
        public static string ConvertStringToMD5( string plainText )
        {
            var ascii = Encoding.ASCII.GetBytes( plainText ?? string.Empty );

            using ( var md5 = MD5.Create() )
            {
                var hash = md5.ComputeHash( ascii );
                return Convert.ToBase64String( hash );
            }
        }
    }
}
