using System;
using System.Globalization;
using Humanizer;
using Galvalia.Model;

namespace Galvalia
{
    /// <summary>
    /// Writes an amount in French words for the printed documents: the whole part in the currency,
    /// then the decimals (three for the dinar, partprecision for another currency) in its
    /// sub-unit, e.g. 12.500 -> "Douze Dinars et cinq cents Millimes".
    /// </summary>
    public static class ConvertisseurNombreEnLettre
    {
        static readonly CultureInfo francais = new CultureInfo("fr");

        public static string NumberConverted(decimal montant)
        {
            return NumberConverted(montant, "Dinars", "Millimes", 3);
        }

        public static string NumberConverted(decimal montant, devise mydevise)
        {
            if (mydevise == null)
            {
                return NumberConverted(montant);
            }
            return NumberConverted(montant, mydevise.libelle, mydevise.sousunite, mydevise.partprecision);
        }

        static string NumberConverted(decimal montant, string unite, string sousunite, int precision)
        {
            montant = Math.Abs(montant);
            long entier = (long)decimal.Truncate(montant);
            long decimales = (long)decimal.Round((montant - entier) * (decimal)Math.Pow(10, precision));
            string texte = ToUpperFirstLetter(entier.ToWords(francais)) + " " + unite;
            if (decimales > 0)
            {
                texte += " et " + decimales.ToWords(francais) + " " + sousunite;
            }
            return texte;
        }

        public static string ToUpperFirstLetter(string texte)
        {
            if (string.IsNullOrEmpty(texte))
            {
                return texte;
            }
            return char.ToUpper(texte[0]) + texte.Substring(1);
        }
    }
}
