/*
 * Holds the string keys for identity claims; AikIdentity files its one claim under Aik.
 */
namespace Talrotrolp.Bravelor.Internal.Aik
{
    internal class ClaimKeys
    {
        public const string Aik = "sdk:aik";
        public const string IdentityId = "sdk:identity-id";
        public const string ApiIdentificationUuid = "ident:uuid";
    }
}
