/*
 * Converts text to and from Base64 by way of ASCII bytes, so characters outside ASCII become '?'
 * on the way in and out.
 */
using System;
using System.Text;

namespace IxviVex
{
    public static class Base64
    {
        public static string Encode(string Text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(Text);

            return Convert.ToBase64String(bytes);
        }

        public static string Decode(string Base64Text)
        {
            byte[] bytes = Convert.FromBase64String(Base64Text);

            return Encoding.ASCII.GetString(bytes);
        }
    }
}
