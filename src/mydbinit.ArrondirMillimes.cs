/*
 * Rounds a decimal up to the next multiple of a step; a non-positive step or an arithmetic
 * overflow returns the input unchanged.
 */
using Galvalia;
using Syncfusion.XlsIO;
using System;

namespace Galvalia {
    public static partial class mydbinit {
        /// <summary>
        /// Arrondit un nombre au multiple supérieur
        /// </summary>
        public static decimal ArrondirMillimes(decimal nombre, decimal multiple) {
            try {
                if (multiple > 0) {
                    // 12.341 with multiple 0.01 gives Ceiling(1234.1) = 1235, so 12.35; negatives
                    // move toward zero, so -12.341 gives -12.34.
                    return Math.Ceiling(nombre / multiple) * multiple;
                }
            }
            catch (Exception) { }
            return nombre;
        }
    }
}
