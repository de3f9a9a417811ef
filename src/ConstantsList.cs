using System.Collections.Generic;
using System.IO;

namespace Talrotrolp.Bravelor
{
    /// <summary>
    /// Both string keys and Name keys look up constants.
    /// </summary>
    public interface ConstantsList : IDictionary<string, Constant>
    {
        /// <summary>
        /// The user-defined data object.
        /// </summary>
        /// <inheritdoc cref="Constant.UserData"/>
        object UserData { get; set; }
        /// <summary>
        /// Returns the <see cref="Name"/> on this <see cref="ConstantsList"/>.
        /// </summary>
        /// <inheritdoc cref="Constant.Name"/>
        Name Name { get; }
        /// <summary>
        /// Returns the description on this <see cref="ConstantsList"/>.
        /// </summary>
        /// <inheritdoc cref="Constant.Description"/>
        string Description { get; }
        /// <summary>
        /// Returns the <see cref="Status"/> on this <see cref="ConstantsList"/>.
        /// </summary>
        /// <inheritdoc cref="Constant.Status"/>
        Schema.Status Status { get; }
        /// <summary>
        /// Returns the <see cref="Datatype"/> on this <see cref="ConstantsList"/>.
        /// </summary>
        /// <inheritdoc cref="Constant.Datatype"/>
        Schema.Datatype Datatype { get; }

        /// <summary>
        /// Name overload of the indexer; the string indexer comes from IDictionary.
        /// </summary>
        Constant this[Name name] { get; }
        /// <summary>
        /// Name overload of ContainsKey.
        /// </summary>
        bool ContainsKey(Name key);
        /// <summary>
        /// Name overload; the constant is default when the key is missing.
        /// </summary>
        bool TryGetValue(Name key, out Constant constant);

        /// <summary>
        /// Print a string representation of this <see cref="ConstantsList"/> to the specified
        /// <paramref name="output"/>.
        /// </summary>
        void Print(Stream output);

        /// <summary>
        /// Print a string representation of this <see cref="ConstantsList"/> to the specified
        /// <paramref name="writer"/>.
        /// </summary>
        void Print(TextWriter writer);
    }
}
