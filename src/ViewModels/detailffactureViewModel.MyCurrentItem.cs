/*
 * Drives the line editor of a document detail view from the grid's current row. A null selection
 * puts the editor into add mode with a fresh, empty detail object whose class depends on Mytypeid.
 * A non-null selection loads that row into Selecteddet for editing. Each step raises
 * property-changed notifications for the flags and captions the view binds to.
 */
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;

using Syncfusion.XlsIO;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.ViewModels
{
    public partial class  detailffactureViewModel:ViewModelBase
    {
        public object MyCurrentItem
        {
            get { return this.myCurrentItem; }
            set
            {
                // The add-mode reset runs before the equality check below, so it repeats even when
                // the current item was already null. If Mytypeid matches no case, Selecteddet
                // keeps its previous object.
                if (value == null)
                {
                    switch (Mytypeid)
                    {
                        case (int)DocType.DEVIS:
                            Selecteddet = new detfdevis();
                            break;
                        case (int)DocType.FACTURE_CLIENT:
                            Selecteddet = new detfc();
                            break;
                        case (int)DocType.BON_LIVRAISON_CLIENT:
                            Selecteddet = new detfbl();
                            break;
                        case (int)DocType.FACTURE_AU_CLIENT:
                            Selecteddet = new detffacture();
                            break;
                        case (int)DocType.BON_RETOUR_FOURNISSEUR:
                            Selecteddet = new detfbr();
                            break;
                        case (int)DocType.AVOIR:
                            Selecteddet = new detfavoir();
                            break;
                        case (int)DocType.BON_SORTIE:
                            Selecteddet = new detbonsortie();
                            break;
                        case (int)DocType.BON_ENTREE:
                            Selecteddet = new detbonentree();
                            break;
                }
                    // ISADD true marks add mode, and the import label, code and reference fields
                    // are cleared so the new line starts blank.
                    ISADD = true;
                    Mylibelleimport = "";
                    Mycode = "";
                    Myreference = "";
                    RaisePropertyChanged(nameof(ISADD));

                    SelectedProduct = null;
                    RaisePropertyChanged(nameof(SelectedProduct));
                    TileEdit = "Nouveau Ligne ";
                    RaisePropertyChanged(nameof(TileEdit));
                    Couleurtaille = "";
                    RaisePropertyChanged(nameof(Couleurtaille));




                }
                // On an object-typed property, == compares references, so reselecting the same row
                // changes nothing and keeps any edits already in progress.
                if (this.myCurrentItem == value) return;
                this.myCurrentItem = value;
                RaisePropertyChanged(nameof(MyCurrentItem));

                if (this.myCurrentItem != null)
                {
                    Selecteddet = this.myCurrentItem;
                    ISADD = false;
                    RaisePropertyChanged(nameof(ISADD));
                    string type = "produit";
                    // The product is read by property name through reflection, so every detail
                    // type loaded here must expose a property named "produit". Without one,
                    // GetProperty returns null and the GetValue call throws.
                    object obj = Selecteddet.GetType().GetProperty(type).GetValue(Selecteddet, null);
                    SelectedProduct = obj as produit;
                    Myproduitid = Selecteddet.produitid;
                    // The caption shows the row's "ordre" value: ordre 3 gives "Ligne  N°: 3".
                    TileEdit= "Ligne  N°: " +getmyvalue3(Selecteddet, "ordre");
                    RaisePropertyChanged(nameof(TileEdit));
                    Couleurtaille = "";
                    // The colour and size text is built only for products with declinaison set.
                    // The size is appended only when a colour exists, separated by four spaces.
                    if (SelectedProduct.declinaison==true)
                    {
                        Couleurtaille = getmyvalue2(this.Selecteddet, "couleurlibelle");
                        if(Couleurtaille != "")
                        {
                        Couleurtaille += "    " + getmyvalue2(Selecteddet, "taillelibelle");
                        }

                    }

                    RaisePropertyChanged(nameof(Couleurtaille));
                    ISNEWARTICLE = false;
                    RaisePropertyChanged(nameof(ISNEWARTICLE));

                }
            }
        }
        /// <summary>
        /// These plain auto-properties raise no property-changed notification when set.
        /// </summary>
        public decimal Mylastachatht { get; set; }
        public string Mylastdate { get; set; }
        bool Showjournalinit { get; set; }
       
    }
}
