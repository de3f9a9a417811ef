/*
 * Writes indentation and line breaks to a wrapped TextWriter while tracking a nesting level.
 * nextLevel raises the level and starts a new line, prevLevel lowers it, and indent writes the
 * level times indentSpaces spaces.
 */
using System.IO;

using Talrotrolp.Bravelor.impl.infr.util;

namespace Talrotrolp.Bravelor.impl.infr.io {
    internal class ProxyWriter {
        private const int NUM_STATIC_SPACES = 256;
        private TextWriter d_writer;
        private int d_indentSpaces;
        private int d_indentLevel;

        /// <summary>
        /// Shared buffer of 256 spaces, filled once by the static constructor.
        /// </summary>
        private static char[] s_spaces;
        private static string s_lineSeparator;

        static ProxyWriter()
        {
            s_spaces = new char[NUM_STATIC_SPACES];
            for (int i = 0; i < NUM_STATIC_SPACES; ++i) {
                s_spaces[i] = ' ';
            }
            s_lineSeparator = "\r\n";
        }

        public ProxyWriter(TextWriter writer, int indentSpaces)
        {
            d_writer = writer;
            d_indentSpaces = indentSpaces;
            d_indentLevel = 0;
        }

        public TextWriter TextWriter { get { return d_writer; } }

        public void indent()
        {
            // Level 3 with 4 spaces per level gives 12 spaces, written in one call. Counts above
            // 256 are written one space at a time.
            int indent = d_indentLevel * d_indentSpaces;
            if (indent <= NUM_STATIC_SPACES) {
                d_writer.Write(s_spaces, 0, indent);
            } else {
                for (int i = 0; i < indent; ++i) {
                    d_writer.Write(s_spaces, 0, 1);
                }
            }
        }
        public void nextLevel()
        {
            ++d_indentLevel;
            newLine();
        }
        public void prevLevel()
        {
            --d_indentLevel;
        }
        public void newLine()
        {
            // With indentSpaces 0, a single space takes the place of the line break, so the output
            // stays on one line.
            if (d_indentSpaces > 0) {
                d_writer.Write(s_lineSeparator);
            } else {
                d_writer.Write(' ');
            }
        }
    }
}
