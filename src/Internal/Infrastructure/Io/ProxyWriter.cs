namespace Talrotrolp.Bravelor.Internal.Infrastructure.Io
{
    using System;
    using System.IO;

    /// <summary>
    /// Convenience wrapper around a TextWriter to provide for the
    /// writing and indentation of strings
    /// </summary>
    internal class ProxyWriter
    {
        private TextWriter d_writer;
        private int d_indentSpaces;
        private int d_indentLevel;

        // PRIVATE CLASS DATA
        private const int NUM_STATIC_SPACES = 256;

        // PRIVATE STATIC DATA
        private static readonly char[] s_spaces = InitializeSpaces();

        // PRIVATE CLASS METHODS

        /// <summary>
        /// Initialize an array of Spaces for Class
        /// </summary>
        /// <returns>Array of NUM_SATIC_SPACES number of characters</returns>
        private static char[] InitializeSpaces()
        {
            // One shared run of spaces, so indents up to 256 need no allocation.
            char[] space = new char[NUM_STATIC_SPACES];

            for (int i = 0; i < NUM_STATIC_SPACES; i++)
                space[i] = ' ';

            return space;
        }

        /// <summary>
        /// Construct a new ProxyWriter wrapping the specified TextWriter,
        /// and configured to indent to the specified level.  The TextWriter
        /// must be non-null and initially open.  The ProxyWriter does not
        /// assume ownership of the TextWriter; it will neither close nor
        /// destroy it.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="indentSpaces"></param>
        public ProxyWriter(TextWriter writer, int indentSpaces)
        {
            d_writer = writer;
            d_indentSpaces = indentSpaces;
            d_indentLevel = 0;
        }

        /// <summary>
        /// Retrieves the TextWriter that is being used to create the output.
        /// </summary>
        public TextWriter TextWriter
        {
            get { return d_writer; }
        }

        /// <summary>
        /// Writes the amount of indent space to the stream.
        /// </summary>
        public void indent()
        {
            // Example: indent level 3 with 4 spaces per level gives 12 spaces.
            int numSpaces = d_indentLevel * d_indentSpaces;

            // Up to 256 spaces are written in one call. Larger indents are written one space at a
            // time.
            if (numSpaces <= NUM_STATIC_SPACES)
                d_writer.Write(s_spaces, 0, numSpaces);
            else
            {
                for (int i = 0; i < numSpaces; i++)
                    d_writer.Write(s_spaces, 0, 1);
            }
        }

        /// <summary>
        /// Increments the indentation level and generates a newline.
        /// </summary>
        public void nextLevel()
        {
            d_indentLevel++;
            newLine();
        }

        /// <summary>
        /// Decrements the indentation level.
        /// </summary>
        public void prevLevel()
        {
            d_indentLevel--;
        }

        /// <summary>
        /// Writes a new line or a single space to the stream, depeding on the
        /// indent settings.
        /// </summary>
        public void newLine()
        {
            // With indentSpaces 0 the output stays on one line, with entries separated by single
            // spaces.
            if (d_indentSpaces > 0)
                d_writer.Write(Environment.NewLine);
            else
                d_writer.Write(' ');
        }
    }
}
