namespace OnlineBooking.SDK
{
    /// <summary>
    /// Length extension method to eliminate exceptions when syaing "string.Length" on a null string.
    /// Just do "string.LengthNullable()" and youre good to go
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// Returns 0 for null and the character count otherwise, so null and "" are treated alike.
        /// </summary>
        public static int LengthNullable(this string str)
        {
            if (str == null)
            {
                return 0;
            }
            return str.Length;
        }
    }
}
