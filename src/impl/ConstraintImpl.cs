/*
 * Holds a constraint as a type name paired with a constants list and renders it as text. Stream,
 * TextWriter and ToString output all go through printProxy, using a ProxyWriter built with the
 * value 4. printProxy writes the indent, the type name and a space, then prints the constants one
 * level further in.
 */
namespace Talrotrolp.Bravelor.impl {
using System.IO;

using Talrotrolp.Bravelor.impl.infr.io;

//@CLASS: ConstraintImpl

internal sealed class ConstraintImpl : Constraint

{      
    private Name d_type;
    private ConstantsListImpl d_constantsList;

    public ConstraintImpl (Name type, ConstantsListImpl list)  
    {
        d_type = type;
        d_constantsList = list;
    }

    public override Name ConstraintType
    { get { return d_type; } }

    public override ConstantsList Values
    { get { return d_constantsList; } }
    
    public override string ToString()
    {
        try
        {
            // Output goes to an in-memory buffer, and an IOException while printing yields an
            // empty string instead of propagating.
            StringWriter stringWriter = new StringWriter ();
            printProxy(new ProxyWriter(stringWriter, 4));
            return stringWriter.ToString ();
        }
        catch (IOException)
        {
            return "";
        }
    }
    public override void Print (Stream output)
    {
        // The StreamWriter is flushed but not disposed here, so the caller's stream stays open.
        StreamWriter streamWriter = new StreamWriter (output);
        Print (streamWriter);
        streamWriter.Flush ();
    }

    public override void Print (TextWriter writer)
    {
        printProxy(new ProxyWriter(writer, 4));
    }

    internal void printProxy (ProxyWriter writer)
    {
        writer.indent ();
        writer.TextWriter.Write (d_type + " ");
        writer.nextLevel ();
        d_constantsList.printProxy (writer);
        writer.prevLevel ();
    }

}}
