/*
 * Which list SoloPartnerPage shows: Main shows the partner's costumes, and PartnerPage shows the
 * partners.
 */
namespace Sifas.EnumDefine
{
    public enum SoloPartnerPageDisplayType
    {
        Main,
        PartnerPage,
    }
}
