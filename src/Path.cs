using System;
using System.Collections;
using System.Text;
using Talrotrolp.Bravelor;
namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// Represents a path within a Directory Service, such as
    /// "site01/services/example".
    /// </summary>
    [Serializable]
    internal class Path
    {
        /// <summary>
        /// The separator character used between elements of a path.
        /// </summary>
        public const char SEPARATOR = '/';

        /// <summary>
        /// Create an empty Path.
        /// </summary>
        public Path() 
        {
        }

        /// <summary>
        /// Create a Path from the specified string path
        /// </summary>
        public Path(string path) 
        {
            // Splits on '/' and skips one trailing separator, so "a/b/" yields two elements. Empty
            // segments from "a//b" or a leading '/' are still passed to Name.GetName.
            int index = path.IndexOf(SEPARATOR);
            int start = 0;

            while (index != -1) { 
                d_path.Add(Name.GetName(path.Substring(start, index - start)));
                start = index + 1;
                if (start == path.Length) {
                    break;
                }
                index = path.IndexOf(SEPARATOR, start);
            }

            if (start != path.Length) {
                // The last element goes through new Name while earlier ones use Name.GetName. An
                // empty string yields an empty path.
                d_path.Add(new Name(path.Substring(start)));
            }
        }

        /// <summary>
        /// Create a new Path from the specified Name.
        /// </summary>
        public Path(Name from)
        {
            d_path.Add(from);
        }

        /// <summary>
        /// Create a new Path from the specified Path.
        /// </summary>
        public Path(Path from)
        {
            // Copies the source's list, so a later Add on either Path does not show up in the
            // other.
            d_path = new System.Collections.ArrayList(from.d_path);
        }

        /// <summary>
        /// Add the specified Name to this path.
        /// </summary>
        public void Add(Name name) 
        {
            d_path.Add(name);
        }

        /// <summary>
        /// Add the specified path elements to this path.
        /// </summary>
        public void Add(Path path) 
        {
            // Appends the other path's elements in order; the argument is not modified.
            d_path.AddRange(path.d_path);
        }

        /// <summary>
        /// Query the number of elements of the path.
        /// </summary>
        public int Size
        {
            get {
                return d_path.Count;
            }
        }

        /// <summary>
        /// Query the element at the specified index.
        /// </summary>
        public Name this[int index]
        {
            get {
                return (Name)d_path[index];
            }
        }
		

        /// <summary>
        /// Query a string representation of this Path object.
        /// </summary>
        public override string ToString()
        {
            // Puts the separator only between elements: ["a","b"] gives "a/b", and an empty path
            // gives "".
            bool bFirstEntry = true;
            StringBuilder result = new StringBuilder();
            int count = d_path.Count;
            for (int i = 0; i < count; i++) {
                if (bFirstEntry) {
                    result.Append(((Name)d_path[i]).ToString());
                    bFirstEntry = false;
                }
                else {
                    result.Append(SEPARATOR);
                    result.Append(((Name)d_path[i]).ToString());
                }
            }
            return result.ToString();
        }
        
        private System.Collections.ArrayList d_path = new System.Collections.ArrayList();
    };
}
