namespace Talrotrolp.Bravelor.impl.intf
{
    using System;

    /// <summary>Interface for time sources for Bravelor</summary>
    public interface ITimeSource
    {
        /// <summary>Date and time in ticks of the source clock in ms resolution.</summary>
        /// <returns>Ticks of the source clock in ms resolution.</returns>
        long currentTimeMillis();

        /// <summary>Date and time of the source clock.</summary>
        /// <returns>source clock's date</returns>
        DateTime getDateTime();
    }
}
