namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// One operation of a <see cref="Service"/>: the definition of its request and of the
    /// responses it can give.
    /// </summary>
    public abstract class Operation
    {
        public abstract Name Name { get; }

        /// <summary>
        /// Description of this operation; empty if there is none.
        /// </summary>
        public abstract string Description { get; }

        public abstract Schema.Status Status { get; }

        public abstract SchemaElementDefinition RequestDefinition { get; }

        public abstract SchemaTypeDefinition RequestType { get; }

        public abstract SchemaTypeDefinition[] ResponseType { get; }

        /// <summary>
        /// The number of response definitions of this operation.
        /// </summary>
        public abstract int NumResponseDefinition { get; }

        public abstract SchemaElementDefinition GetResponseDefinition(int index);

        /// <summary>
        /// The response definition of the given name.
        /// </summary>
        public abstract SchemaElementDefinition ResponseDefinition(Name name);
    }
}
