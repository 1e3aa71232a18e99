/*
 * Formats a file size with two decimals and a unit suffix, dividing by powers of 1024.
 */
using System;

namespace NormeTix.Extras
{
    public static class FileUtility
    {
        public enum SizeUnit
        {
            Byte,
            KB,
            MB,
            GB,
            TB
        }

        public static string GetFileSizeString( long value, SizeUnit unit )
        {
            // The enum's ordinal is the power of 1024: MB is 2, so 3,145,728 bytes gives "3.00
            // MB".
            return ( value / Math.Pow( 1024, (long)unit ) ).ToString( "0.00" ) + string.Format( " {0}", unit );
        }

        public static string GetFileSizeString( long bytes )
        {
            var counter = 0;
            // Counts the powers of 1024 the size exceeds: 2048 exceeds 1024 but not 1048576, so
            // counter is 1 and the result is "2.00 KB".
            for ( double num = 1024; bytes > num && counter <= 4; counter++, num *= 1024 ) { }
            return GetFileSizeString( bytes, (SizeUnit)counter );
        }
    }
}
