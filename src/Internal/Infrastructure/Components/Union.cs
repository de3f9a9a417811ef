using System;

namespace Talrotrolp.Bravelor.Internal.Infrastructure.Components
{
    /// <summary>
    /// Holds exactly one value, of either the first or the second type. Reading the item it does
    /// not hold throws.
    /// </summary>
    internal sealed class Union<T1, T2>
    {
        private readonly T1 item1;
        private readonly T2 item2;

        private Union(T1 item1, T2 item2, bool hasItem1)
        {
            this.item1 = item1;
            this.item2 = item2;
            HasItem1 = hasItem1;
        }

        public static Union<T1, T2> Create(T1 item1)
        {
            return new Union<T1, T2>(item1, default(T2), true);
        }

        public static Union<T1, T2> Create(T2 item2)
        {
            return new Union<T1, T2>(default(T1), item2, false);
        }

        public bool HasItem1 { get; }

        public bool HasItem2 => !HasItem1;

        public T1 Item1
        {
            get
            {
                if (!HasItem1)
                {
                    throw new InvalidOperationException("The union holds its second item.");
                }

                return this.item1;
            }
        }

        public T2 Item2
        {
            get
            {
                if (HasItem1)
                {
                    throw new InvalidOperationException("The union holds its first item.");
                }

                return this.item2;
            }
        }

        /// <summary>
        /// Calls the action for the item held, and only that one.
        /// </summary>
        public void Do(Action<T1> action1, Action<T2> action2)
        {
            if (HasItem1)
            {
                action1(this.item1);
            }
            else
            {
                action2(this.item2);
            }
        }
    }
}
