using System;
using System.Globalization;
using Humanizer;

namespace Galvalia
{
    /// <summary>
    /// Writes an amount in English words for the English document layouts: the whole part in
    /// words and the three decimals as thousandths, e.g. 12.500 -> "Twelve and 500/1000".
    /// </summary>
    public static class NumberToWordsConverter
    {
        public static string ConvertAmountToWords(decimal montant)
        {
            montant = Math.Abs(montant);
            long entier = (long)decimal.Truncate(montant);
            long decimales = (long)decimal.Round((montant - entier) * 1000);
            string texte = ConvertisseurNombreEnLettre.ToUpperFirstLetter(entier.ToWords(new CultureInfo("en")));
            return decimales > 0 ? texte + " and " + decimales.ToString("000") + "/1000" : texte;
        }
    }
}
