namespace Talrotrolp.Bravelor.Internal.ServiceManagement.Implementation
{
    /// <summary>
    /// The registration part bits of ServiceRegistrationOptions.RegistrationParts under the names
    /// the service manager uses. PartsAll is the default part, which stands for every part the
    /// service definition supports.
    /// </summary>
    internal static class RegistrationPartsValues
    {
        public const int PartsAll = ServiceRegistrationOptions.RegistrationParts.PART_DEFAULT;
        public const int Publishing = ServiceRegistrationOptions.RegistrationParts.PART_PUBLISHING;
        public const int Operations = ServiceRegistrationOptions.RegistrationParts.PART_OPERATIONS;
        public const int Subscribing = ServiceRegistrationOptions.RegistrationParts.PART_SUBSCRIBER_RESOLUTION;
        public const int Publishresolution = ServiceRegistrationOptions.RegistrationParts.PART_PUBLISHER_RESOLUTION;
    }
}
