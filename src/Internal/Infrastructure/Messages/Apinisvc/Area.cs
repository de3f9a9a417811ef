/*
 * Fixed integer codes 0 to 12 for areas; UNKNOWN is 0, so an uninitialized Area reads as unknown.
 */
namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc
{
  internal enum Area
  {
    UNKNOWN = 0,
    AREA1 = 1,
    AREA2 = 2,
    AREA3 = 3,
    AREA4 = 4,
    AREA5 = 5,
    AREA6 = 6,
    AREA7 = 7,
    APIDM = 8,
    APIBET = 9,
    APIALP = 10,
    AREAA = 11,
    DEV = 12,
  }
}
