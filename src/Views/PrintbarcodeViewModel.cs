namespace Galvalia.Views
{
    public class PrintbarcodeViewModel
    {
        /// <summary>
        /// Label print mode of a stock list (modeprintid): 10 prints the stock lines directly
        /// (PrintbarcodedirectView.printdirectbarcodestock), 11 opens the label preview of the stock
        /// lines (barcodesoldeView).
        /// </summary>
        public enum Printorigine
        {
            Regulation = 10,
            Stock = 11
        }
    }
}
