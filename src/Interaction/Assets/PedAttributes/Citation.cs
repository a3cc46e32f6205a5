/*
 * Holds one citation for a ped and formats it as colour-coded game text, caching the formatted
 * string after the first ToString call.
 */
using System.Data;

namespace PolicingRedefined.Interaction.Assets.PedAttributes
{
    public struct Citation
    {
        /// <summary>
        /// Cached result of ToString, null until the first call. Because Citation is a struct, a
        /// copy taken before that call formats again on its own.
        /// </summary>
        private string _asString;
        public readonly Rage.Ped Ped;
        public readonly string Infraction;
        public readonly int Fine;
        public readonly string CurrencySymbol;
        public readonly bool IsCurrencyInfront;
        public readonly bool IsArrestable;
        public Citation(Rage.Ped ped, string infraction, int fine, bool isArrestable = false)
        {
            _asString = null;
            Ped = ped;
            Infraction = infraction;
            Fine = fine;
            CurrencySymbol = "$";
            IsCurrencyInfront = true;
            IsArrestable = isArrestable;
        }
        public Citation(Rage.Ped ped, string infraction, int fine, string currencySymbol, bool isCurrencyInfront = true, bool isArrestable = false)
        {
            _asString = null;
            Ped = ped;
            Infraction = infraction;
            Fine = fine;
            CurrencySymbol = currencySymbol;
            IsCurrencyInfront = isCurrencyInfront;
            IsArrestable = isArrestable;
        }
        public override string ToString()
        {
            // default(Citation) also lands here, since its Infraction is null.
            if (Infraction == null)
            {
                throw new NoNullAllowedException("'<Citation>.Infraction' has not been assigned.");
            }
            if (!(_asString is null))
            {
                return _asString;
            }
            // For example, Fine 150 with "$" in front gives "$150", and with "€" behind it gives
            // "150€".
            string fine = IsCurrencyInfront ? CurrencySymbol + Fine : Fine + CurrencySymbol;
            // Arrestable infractions get the ~r~ token and others ~y~, so "Speeding" at $150
            // yields "~y~Speeding~s~ (~b~$150~s~)".
            _asString = $"~{(IsArrestable ? "r" : "y")}~{Infraction}~s~ (~b~{fine}~s~)";
            return _asString;
        }
    }
}
