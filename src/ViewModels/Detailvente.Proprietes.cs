/*
 * Declares the fields of a sale line view model. Members written with GetProperty and SetProperty
 * keep their values in BindableBase's own storage, keyed by the name taken from the lambda, and
 * raise PropertyChanged when set; produitid does the same through SetValue over the _produitid
 * field. All the others are plain auto-properties that raise no change event, so a bound view
 * refreshes them only when something else makes it read them again.
 */
using DevExpress.Mvvm;
using System;

namespace Galvalia.ViewModels
{
    public partial class Detailvente : BindableBase
    {
        public bool ispromo { get; set; }
        public string action { get; set; }
        public string actioncancel { get; set; }
        public Nullable<long> id { get; set; }
        public Nullable<long> produit2id { get; set; }
        public bool isnewrow { get; set; }
        public int prodid { get; set; }
        public int taxefamilleid { get; set; }
        public string taillelibelle { get; set; }
        public string couleurlibelle { get; set; }

        /// <summary>
        /// SetValue compares the old and new values and raises the event under the name given here
        /// only when they differ.
        /// </summary>
        public Nullable<long> produitid
        {
            get { return _produitid; }
            set { SetValue(ref _produitid, value, "produitid"); }
        }
        public int ordre { get; set; }

        /// <summary>
        /// The property name comes from the lambda, so a rename keeps storage and notification in
        /// step.
        /// </summary>
        public string reference
        {
            get { return GetProperty(() => reference); }
            set { SetProperty(() => reference, value); }
        }

        public string code
        {
            get { return GetProperty(() => code); }
            set { SetProperty(() => code, value); }
        }
        public string barcode { get; set; }
        public string description { get; set; }

        public string descriptiontechnique { get; set; }
        public string libelle { get; set; }
        public string libelletiers { get; set; }
        public string lotproduit { get; set; }

        /// <summary>
        /// qte notifies bindings on change, while qtenet, qtetrans, qteenvoi and qterecu further
        /// down are plain.
        /// </summary>
        public decimal qte
        {
            get { return GetProperty(() => qte); }
            set { SetProperty(() => qte, value); }
        }

        /// <summary>
        /// A plain auto-property: changing qtestockmin raises nothing, unlike qtestock next to it.
        /// </summary>
        public decimal qtestockmin { get; set; }

        public decimal qtestock
        {
            get { return GetProperty(() => qtestock); }
            set { SetProperty(() => qtestock, value); }

        }

        public decimal qtestock2
        {
            get { return GetProperty(() => qtestock2); }
            set { SetProperty(() => qtestock2, value); }

        }
        public decimal prixht
        {
            get { return GetProperty(() => prixht); }
            set { SetProperty(() => prixht, value); }
        }

        public decimal prixttc
        {
            get { return GetProperty(() => prixttc); }
            set { SetProperty(() => prixttc, value); }
        }
        /// <summary>
        /// remise, remise2, remise3 and remiseg are separate stored values; nothing in these
        /// declarations derives one from another or from the prices.
        /// </summary>
        public decimal remise
        {
            get { return GetProperty(() => remise); }
            set { SetProperty(() => remise, value); }
        }

        public decimal remise2
        {
            get { return GetProperty(() => remise2); }
            set { SetProperty(() => remise2, value); }
        }

        public decimal remise3
        {
            get { return GetProperty(() => remise3); }
            set { SetProperty(() => remise3, value); }
        }

        public decimal remiseg
        {
            get { return GetProperty(() => remiseg); }
            set { SetProperty(() => remiseg, value); }
        }

        /// <summary>
        /// The totals are stored and notified, not computed here from qte and the prices, so they
        /// change only when something assigns them.
        /// </summary>
        public decimal totalttc
        {
            get { return GetProperty(() => totalttc); }
            set { SetProperty(() => totalttc, value); }
        }
        public decimal totalttcnet
        {
            get { return GetProperty(() => totalttcnet); }
            set { SetProperty(() => totalttcnet, value); }
        }


        public decimal totalht
        {
            get { return GetProperty(() => totalht); }
            set { SetProperty(() => totalht, value); }
        }

        public decimal totalhtnet
        {
            get { return GetProperty(() => totalhtnet); }
            set { SetProperty(() => totalhtnet, value); }
        }

        /// <summary>
        /// fodec, dc and tva notify bindings in the same way as the prices.
        /// </summary>
        public decimal fodec
        {
            get { return GetProperty(() => fodec); }
            set { SetProperty(() => fodec, value); }

        }

        public decimal dc
        {
            get { return GetProperty(() => dc); }
            set { SetProperty(() => dc, value); }

        }

        public decimal tva
        {
            get { return GetProperty(() => tva); }
            set { SetProperty(() => tva, value); }
        }

        public decimal qtetrans { get; set; }

        public decimal prixttcnet
        {
            get { return GetProperty(() => prixttcnet); }
            set { SetProperty(() => prixttcnet, value); }
        }
        /// <summary>
        /// The purchase cost and margin fields are plain and hold whatever is assigned; no margin
        /// is worked out from htachat in these declarations.
        /// </summary>
        public decimal htachat { get; set; }

        public decimal ttcachat { get; set; }
        public decimal margeht { get; set; }
        public decimal margettc { get; set; }
        public decimal margeuht { get; set; }
        public decimal margeuttc { get; set; }
        public decimal pmargeht { get; set; }
        public decimal pmargettc { get; set; }
        /// <summary>
        /// docorigine through docorigine4 are five independent strings with no link kept between
        /// them here.
        /// </summary>
        public string docorigine4 { get; set; }
        public string docorigine3 { get; set; }
        public string docorigine2 { get; set; }
        public string docorigine1 { get; set; }
        public string docorigine { get; set; }
        public int codesimilaire { get; set; }
        public string lot { get; set; }
        /// <summary>
        /// Nullable, so a line with no dlc holds null.
        /// </summary>
        public Nullable<System.DateTime> dlc { get; set; }

        public decimal qtenet { get; set; }
        /// <summary>
        /// datedocument and datesaisie are not nullable, so an unset one holds DateTime.MinValue.
        /// </summary>
        public DateTime datedocument { get; set; }

        public DateTime datesaisie { get; set; }

        public long documentid { get; set; }
        public long documentnumero { get; set; }
        public decimal qteenvoi { get; set; }
        public decimal qterecu { get; set; }
        public decimal qteecart { get; set; }
        public int etatbontransfertid { get; set; }
        public decimal largeur { get; set; }
        public decimal longueur { get; set; }
        public decimal poids { get; set; }
        /// <summary>
        /// The nullable ids are not tied to the matching libelle strings below; one can be null
        /// while the other is set.
        /// </summary>
        public Nullable<int> typematiereid { get; set; }
        public Nullable<int> fabriquantid { get; set; }
        public Nullable<int> emplacementid { get; set; }

        public long stockorigineid { get; set; }

        public string typematierelibelle { get; set; }
        public string emplacementlibelle { get; set; }

        public string fabriquantlibelle { get; set; }

        public string sitelibelle { get; set; }

        /// <summary>
        /// grammagegr, largeurmm and longueurm sit beside largeur, longueur and poids as separate
        /// stored values, with no conversion between them here.
        /// </summary>
        public decimal grammagegr { get; set; }
        public decimal largeurmm { get; set; }
        public decimal longueurm { get; set; }
    }




}
