namespace Ixdalin.Intrusion.Api.Application.Services.Cursor
{
    #region Using Directives

    using System;
    using System.Globalization;
    using System.Text;

    #endregion Using Directives

    /// <summary>
    /// The base64 cursor transform.
    /// </summary>
    internal class Base64CursorTransform : ICursorTransform
    {
        /// <summary>
        /// Encode a string value as a cursor string value.
        /// </summary>
        /// <param name="cursorObject">
        /// The cursor object.
        /// </param>
        /// <returns>
        /// The base64 encoded cursor string value.
        /// </returns>
        public string EncodeString(string cursorObject)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(cursorObject));
        }

        /// <summary>
        /// Decode a cursor string value to a string value.
        /// </summary>
        /// <param name="cursorValue">
        /// The cursor string value.
        /// </param>
        /// <returns>
        /// The decoded string value.
        /// </returns>
        public string DecodeString(string cursorValue)
        {
            // Input that is not valid base64 throws FormatException. Bytes that are not valid
            // UTF-8 are replaced with U+FFFD rather than throwing.
            return Encoding.UTF8.GetString(Convert.FromBase64String(cursorValue));
        }

        /// <summary>
        /// Encode an integer value as a cursor string value.
        /// </summary>
        /// <param name="cursorObject">
        /// The cursor object.
        /// </param>
        /// <returns>
        /// The base64 encoded cursor string value.
        /// </returns>
        public string EncodeInt(int cursorObject)
        {
            // Invariant culture keeps the digits the same on every server, so the text decodes
            // back to the same value; 42 becomes "42", then "NDI=".
            return EncodeString(cursorObject.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Decode a cursor string value to an integer value.
        /// </summary>
        /// <param name="cursorValue">
        /// The cursor string value.
        /// </param>
        /// <returns>
        /// The decoded integer value.
        /// </returns>
        public int DecodeInt(string cursorValue)
        {
            var cursorString = DecodeString(cursorValue);
            // NumberStyles.None accepts digits only, with no sign or surrounding whitespace, so
            // "-5" or " 5" throws FormatException and anything above int.MaxValue throws
            // OverflowException.
            return int.Parse(cursorString, NumberStyles.None);
        }
    }
}
