using System.Text;

namespace Obrotro.MetaInstaller.UI.Common.Converters
{
    /// <summary>
    /// Turns display text into the text a screen reader should read.
    /// </summary>
    public static class ScreenReaderTextConverter
    {
        /// <summary>
        /// Removes access-key underscores ("_Accept" reads "Accept", "__" stays one "_"), turns line breaks and tabs
        /// into spaces, collapses runs of white space and trims. A null text gives an empty string.
        /// </summary>
        public static string GetCleanText(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            var clean = new StringBuilder(text.Length);
            bool pendingSpace = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    pendingSpace = clean.Length > 0;
                    continue;
                }

                if (c == '_')
                {
                    if (i + 1 < text.Length && text[i + 1] == '_')
                    {
                        // "__" is a literal underscore.
                        i++;
                    }
                    else
                    {
                        // A single underscore marks the access key of the next character.
                        continue;
                    }
                }

                if (pendingSpace)
                {
                    clean.Append(' ');
                    pendingSpace = false;
                }

                clean.Append(c);
            }

            return clean.ToString();
        }
    }
}
