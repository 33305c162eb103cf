/*
 * Gathers the filter state, lookup lists and command handlers for a sales journal screen, along
 * with the mappers that turn one sales document line, its product and its document header into a
 * flat journalproduit row. The commands either start the background worker or call
 * Consulternegatif. MyReset first clears the selections. Refresch swaps in a new mycontext before
 * refilling the grid, and every lookup getter after that reads from the new context. Each lookup
 * getter builds a new collection from mycontext on every read and returns null if anything throws.
 * Every command swallows its exceptions, so a failure leaves the screen unchanged without any
 * message.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Galvalia.Model;
using Galvalia.Common;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;

namespace Galvalia.ViewModels
{
    public partial class journalventenegatifViewModel : ViewModelBase
    {
        #region [Propriétés Mytotstock]  
        /// <summary>
        /// Running totals with plain auto-properties. Assigning one raises no property-changed
        /// notification, so a bound view only shows a new value if some other code raises the
        /// notification.
        /// </summary>
        public decimal Mytotstock { get; set; }
        #endregion
        #region [Propriétés Mytotstocksortie]  
        public decimal Mytotstocksortie { get; set; }
        #endregion
        #region [Propriétés Mytotachat]  
        public decimal Mytotachat { get; set; }
        #endregion
        #region [Propriétés Mytotvente]  
        public decimal Mytotvente { get; set; }
        #endregion
        #region [Propriétés Mytotreste]  
        public decimal Mytotreste { get; set; }
        #endregion

        #region [Methodes COMMANDS]  
        /// <summary>
        /// Starts the background worker with the current filters. An exception from the start call
        /// is caught and dropped, so a second click while a run is in progress has no visible
        /// effect.
        /// </summary>
        [Command]
        public void MyValider()
        {

            try
            {

                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Runs Consulternegatif synchronously on the calling thread, unlike MyValider, which goes
        /// through the worker. Any exception it throws is swallowed.
        /// </summary>
        [Command] 
        public void Validernegatif()
        {
            try
            {
                Consulternegatif();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Does exactly the same thing as Validernegatif: both commands call Consulternegatif and
        /// ignore any failure.
        /// </summary>
        [Command]
        public void Valider()
        {
            try
            {
                Consulternegatif();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Clears every filter selection and then reruns the query through the worker, so the
        /// reload sees the empty filters. It is virtual, so a derived view model can replace the
        /// whole reset sequence.
        /// </summary>
        [Command]
        public virtual void MyReset()
        {
            try
            {
                // Nulls the single-value selections. The multi-select collections below are
                // cleared in place instead, so any binding that holds the same collection instance
                // sees them empty.
                SelectedClient = null;
                SelectedProduct = null;
                if (selectedsites != null)
                {
                    selectedsites.Clear();
                }
                if (Selectedfamilles != null)
                {
                    Selectedfamilles.Clear();
                }
                if (Selectedsousfamilles != null)
                {
                    Selectedsousfamilles.Clear();
                }
                if (Selectedcategorys != null)
                {
                    Selectedcategorys.Clear();
                }
                // Clear() on the collections changes their contents, not the property references,
                // so these notifications make the bound editors read the selection properties
                // again. The names are strings, so renaming a property without changing its string
                // here silently stops the notification.
                RaisePropertyChanged("selectedsites");
                RaisePropertyChanged("Selectedfamilles");
                RaisePropertyChanged("Selectedsousfamilles");
                RaisePropertyChanged("Selectedcategorys");
                RaisePropertyChanged("SelectedClient");
                RaisePropertyChanged("SelectedProduct");
                // The worker starts only after all selections are cleared and announced, so the
                // query it runs uses the reset filters.
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Reloads the grid against a fresh context. Every getter and mapper in this class that
        /// reads mycontext uses the new instance from then on.
        /// </summary>
        [Command]
        public void Refresch()
        {
            try
            {
                // The previous context is replaced but not disposed here.
                mycontext = new Model.departmentContext();
                // The grid is refilled synchronously on the calling thread, not through the
                // worker.
                remplir_griddet();
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Removes the menu entry registered under "journalventenegatifView" (this screen's tab) and disposes the context.
        /// After this, any getter that reads mycontext will throw, and that exception is swallowed
        /// into a null result.
        /// </summary>
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("journalventenegatifView");
                mycontext.Dispose();
            }
            catch (Exception ex)
            {

            }
        }

        #endregion

        #region [Propriétés datedebut]  
        /// <summary>
        /// Date and time filter bounds. Null means no value has been chosen.
        /// </summary>
        public virtual Nullable<DateTime> datedebut { get; set;  }
        #endregion  
        #region [Propriétés datefin]  
        public virtual Nullable<DateTime> datefin { get; set;  }
        #endregion  
        #region [Propriétés heuredebut]  
        public virtual Nullable<DateTime> heuredebut { get; set;  }
        #endregion  
        #region [Propriétés heurefin]  
        public virtual Nullable<DateTime> heurefin { get; set;  }
        #endregion
        #region [Propriétés ventes]  
        /// <summary>
        /// Static, so every instance of this view model shares this lock object and progress dialog
        /// slot.
        /// </summary>
        private static object SyncRoot = new object();
        private static ProgressDialog pb = null;
        /// <summary>
        /// Offers the document types that can be chosen for sales: Devis, Commande, Livraison,
        /// Facture, Ticket, Retour and Avoir.
        /// </summary>
        public ObservableCollection<TypeDoc> ventes
        {
            get
            {
                try
                {
                    // A new collection is built on every read, so a binding that reads the
                    // property twice gets two distinct instances with equal content.
                    ObservableCollection<TypeDoc> col = new ObservableCollection<TypeDoc>
                    {
                        new TypeDoc((int)Typedocuments.Devis, Typedocuments.Devis),
                        new TypeDoc((int)Typedocuments.Commande, Typedocuments.Commande),
                        new TypeDoc((int)Typedocuments.Livraison, Typedocuments.Livraison),
                        new TypeDoc((int)Typedocuments.Facture, Typedocuments.Facture),
                        new TypeDoc((int)Typedocuments.Ticket, Typedocuments.Ticket),
                        new TypeDoc((int)Typedocuments.Retour, Typedocuments.Retour),
                        new TypeDoc((int)Typedocuments.Avoir, Typedocuments.Avoir),
                    };
                    // The backing field is overwritten on each read, so a value assigned through
                    // the setter lasts only until the next get.
                    _ventes = col;
                    return _ventes;
                }
                catch (System.Exception ex)
                {
                }
                // This is reached only if building the list throws, and the binding then receives
                // null.
                return null;
            }   
          // Stores the value and notifies, but the getter ignores _ventes and rebuilds its fixed
          // list.
          set 
            {
                _ventes = value;
                RaisePropertyChanged("ventes");
            }
        }
        #endregion

        #region [Propriétés achats]  

        /// <summary>
        /// Offers the document types for purchases: the same list as ventes without Ticket, so six
        /// entries.
        /// </summary>
        public ObservableCollection<TypeDoc> achats
        {
            get
            {
                try
                {
                    // Rebuilt on every read, and the result overwrites _achats, just as in ventes.
                    ObservableCollection<TypeDoc> col = new ObservableCollection<TypeDoc>
                    {
                        new TypeDoc((int)Typedocuments.Devis, Typedocuments.Devis),
                        new TypeDoc((int)Typedocuments.Commande, Typedocuments.Commande),
                        new TypeDoc((int)Typedocuments.Livraison, Typedocuments.Livraison),
                        new TypeDoc((int)Typedocuments.Facture, Typedocuments.Facture),
                        new TypeDoc((int)Typedocuments.Retour, Typedocuments.Retour),
                        new TypeDoc((int)Typedocuments.Avoir, Typedocuments.Avoir),
                    };
                    _achats = col;
                    return _achats;
                }
                catch (System.Exception ex)
                {
                }
                return null;
            }
          set
            {
                _achats = value;
                RaisePropertyChanged("achats");
            }
        }
        #endregion

        #region [Propriétés stocks]  
        /// <summary>
        /// Offers the stock movement document types: Sortie, Entree, Transfert, Inventaire and
        /// Production.
        /// </summary>
        public ObservableCollection<TypeDoc> stocks
        {
            get
            {
                try
                {
                    // Rebuilt on every read. A value set through the setter is replaced by the
                    // next get.
                    ObservableCollection<TypeDoc> col = new ObservableCollection<TypeDoc>
                    {
                        new TypeDoc((int)Typedocuments.Sortie, Typedocuments.Sortie),
                        new TypeDoc((int)Typedocuments.Entree, Typedocuments.Entree),
                        new TypeDoc((int)Typedocuments.Transfert, Typedocuments.Transfert),
                        new TypeDoc((int)Typedocuments.Inventaire, Typedocuments.Inventaire),
                        new TypeDoc((int)Typedocuments.Production, Typedocuments.Production),
                    };
                    _stocks = col;
                    return _stocks;
                }
                catch (System.Exception ex)
                {
                }
                return null;
            }
          set
            {
                _stocks = value;
                RaisePropertyChanged("stocks");
            }
        }
        #endregion

        #region [Propriétés sites]  
        /// <summary>
        /// Lists all sites read from mycontext. This getter is also called by every journal mapper
        /// below to resolve a site label.
        /// </summary>
        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    // Enumerating mycontext.sites reads the site set each time the property is
                    // read, so each mapped journal row triggers another read.
                    ObservableCollection<site> col = new ObservableCollection<site>(mycontext.sites);
                    _sites = col;
                    return _sites;
                }
                catch (System.Exception ex)
                {
                }
                // Reached when the context is disposed or the read fails. The mappers then call
                // Where on null and throw.
                return null;
            }
            set
            {
                _sites = value;
                RaisePropertyChanged("sites");
            }
        }
        #endregion

        #region [Propriétés categorys]  
        /// <summary>
        /// Lists every category in the context, rebuilt on each read. Any failure returns null.
        /// </summary>
        public ObservableCollection<category> categorys
        {
            get
            {
                try
                {
                    // Copies the whole category set, so later changes to the collection do not
                    // flow back to the context.
                    ObservableCollection<category> col = new ObservableCollection<category>(mycontext.categories);
                    _categorys = col;
                    return _categorys;
                }
                catch (System.Exception ex)
                {
                }
                return null;
            }
            set
            {
                _categorys = value;
                RaisePropertyChanged("categorys");
            }
        }

        #endregion

        #region [Propriétés sousfamilles]  
        /// <summary>
        /// Lists every sous-famille in the context, rebuilt on each read and null on failure.
        /// </summary>
        public ObservableCollection<sousfamille> sousfamilles
        {
            get
            {
                try
                {
                    ObservableCollection<sousfamille> col = new ObservableCollection<sousfamille>(mycontext.sousfamilles);
                    _sousfamilles = col;
                    return _sousfamilles;
                }
                catch (System.Exception ex)
                {
                }
                return null;
            }
            set
            {
                _sousfamilles = value;
                RaisePropertyChanged("sousfamilles");
            }
        }

        #endregion

        #region [Propriétés familles]  
        /// <summary>
        /// Lists every famille in the context, rebuilt on each read and null on failure.
        /// </summary>
        public ObservableCollection<famille> familles
        {
            get
            {
                try
                {
                    ObservableCollection<famille> col = new ObservableCollection<famille>(mycontext.familles);
                    _familles = col;
                    return _familles;
                }
                catch (System.Exception ex)
                {
                }
                return null;
            }
            set
            {
                _familles = value;
                RaisePropertyChanged("familles");
            }
        }

        #endregion



        #region [Propriétés clients]  
        /// <summary>
        /// Client lookup list taken from Model.client.GetclientInfo over the context's clients. The
        /// getter returns a new collection and never reads _LookUpclients, so the setter's value is
        /// not returned.
        /// </summary>
        public ObservableCollection<client> LookUpclients
        {
            get
            {
                try
                {
                    // The second argument is passed as false, and its meaning is defined in
                    // GetclientInfo.
                    return new ObservableCollection<client>(Model.client.GetclientInfo(mycontext.clients, false));
                }
                catch (System.Exception ex)
                {
                }
                return null;
            }
            set
            {
                _LookUpclients = value;
                RaisePropertyChanged("LookUpclients");
            }
        }
        #endregion  

        #region [Propriétés fournisseurs]  
        /// <summary>
        /// Supplier lookup list taken from Model.fournisseur.GetfournisseurInfo. The getter ignores
        /// _LookUpfournisseurs, so assigning through the setter only raises the notification.
        /// </summary>
        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {
                    return new ObservableCollection<fournisseur>(Model.fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
                }
                catch (System.Exception ex)
                {
                }
                return null;
            }
            set
            {
                _LookUpfournisseurs = value;
                RaisePropertyChanged("LookUpfournisseurs");
            }
        }
        #endregion  

        #region [Propriétés produits]  
        /// <summary>
        /// Product lookup list taken from Model.produit.GetProduitInfo2. It is rebuilt on every
        /// read and is null if the context call throws.
        /// </summary>
        public ObservableCollection<produit> LookUpproduits
        {
            get
            {
                try
                {
                    return new ObservableCollection<produit>(Model.produit.GetProduitInfo2(mycontext.produits));
                }
                catch (System.Exception ex)
                {
                }
                return null;
            }
            set
            {
                _LookUpproduits = value;
                RaisePropertyChanged("LookUpproduits");
            }
        }
        #endregion

        /// <summary>
        /// Maps a quote line (ligne.l1) with its product (ligne.l2) and its quote header l3 to a
        /// journal row with typeid 0. The quantity goes to qte2, and transfere is true only when
        /// qtetrans equals qte. siteid and the site label both come from the header. l3.client must
        /// be loaded, and a site matching l3.siteid must exist, otherwise FirstOrDefault returns
        /// null and reading libelle throws. With no employee, commercial is an empty string.
        /// </summary>
        private journalproduit journalDevis(cp<Model.detcdevis, produit> ligne, Model.cdevis l3) =>
              new Model.journalproduit()
              {
                  produitid = ligne.l1.produitid,
                  produit = ligne.l2,
                  docnumero = l3.cdevisnumero,
                  description = ligne.l1.description,
                  docid = l3.cdevisid,
                  detid = ligne.l1.detcdevisid,
                  clientid = l3.clientid,
                  familleid = ligne.l2.familleid,
                  sousfamilleid = ligne.l2.sousfamilleid,
                  categoryid = ligne.l2.categoryid,
                  qte2 = ligne.l1.qte,
                  qtetrans = ligne.l1.qtetrans,
                  transfere = ligne.l1.qte == ligne.l1.qtetrans,
                  totalht = ligne.l1.totalht,
                  ht = ligne.l1.ht,
                  ttc = ligne.l1.ttc,
                  remise = ligne.l1.remise,
                  totalhtnet = ligne.l1.totalhtnet,
                  totalttc = ligne.l1.totalttcnet,
                  tva = ligne.l1.vtva,
                  siteid = l3.siteid,
                  sitelibelle = sites.Where(x => x.siteid == l3.siteid).FirstOrDefault().libelle,
                  date = l3.cdevisdate,
                  totalttcnet = ligne.l1.totalttcnet,
                  typeid = 0,
                  doclibelle = "Devis",
                  doctype = "Vente",
                  tiers = l3.client.nom,
                  commercial = l3.employee != null ? l3.employee.name : ""
              };



        /// <summary>
        /// Gives the same mapping as journalDevis, field for field, with typeid 0 and "Devis". A
        /// change to one leaves the other unchanged.
        /// </summary>
        private journalproduit journalDevis2(cp<Model.detcdevis, produit> ligne, Model.cdevis l3) =>
       new Model.journalproduit()
       {
           produitid = ligne.l1.produitid,
           produit = ligne.l2,
           docnumero = l3.cdevisnumero,
           description = ligne.l1.description,
           docid = l3.cdevisid,
           detid = ligne.l1.detcdevisid,
           clientid = l3.clientid,
           familleid = ligne.l2.familleid,
           sousfamilleid = ligne.l2.sousfamilleid,
           categoryid = ligne.l2.categoryid,
           qte2 = ligne.l1.qte,
           qtetrans = ligne.l1.qtetrans,
           transfere = ligne.l1.qte == ligne.l1.qtetrans,
           totalht = ligne.l1.totalht,
           ht = ligne.l1.ht,
           ttc = ligne.l1.ttc,
           remise = ligne.l1.remise,
           totalhtnet = ligne.l1.totalhtnet,
           totalttc = ligne.l1.totalttcnet,
           tva = ligne.l1.vtva,
           siteid = l3.siteid,
           sitelibelle = sites.Where(x => x.siteid == l3.siteid).FirstOrDefault().libelle,
           date = l3.cdevisdate,
           totalttcnet = ligne.l1.totalttcnet,
           typeid = 0,
           doclibelle = "Devis",
           doctype = "Vente",
           tiers = l3.client.nom,
           commercial = l3.employee != null ? l3.employee.name : ""
       };
        /// <summary>
        /// Maps an order line and its ccommande header to a row with typeid 1 and "Commande". Here
        /// siteid comes from the line while sitelibelle is looked up from the header's siteid, so
        /// the two can name different sites. transfere is true when qtetrans equals qte. For
        /// example, qte 5 and qtetrans 5 give true, and qte 5 and qtetrans 3 give false.
        /// </summary>
        private journalproduit journalCommande(cp<Model.detcc, produit> ligne, Model.ccommande l3) =>
new Model.journalproduit()
{
    produitid = ligne.l1.produitid,
    produit = ligne.l2,
    docnumero = l3.ccommandenumero,
    description = ligne.l1.description,
    docid = l3.ccommandeid,
    detid = ligne.l1.detccid,
    clientid = l3.clientid,
    familleid = ligne.l2.familleid,
    sousfamilleid = ligne.l2.sousfamilleid,
    categoryid = ligne.l2.categoryid,
    qte2 = ligne.l1.qte,
    qtetrans = ligne.l1.qtetrans,
    transfere = ligne.l1.qte == ligne.l1.qtetrans,
    totalht = ligne.l1.totalht,
    ht = ligne.l1.ht,
    ttc = ligne.l1.ttc,
    remise = ligne.l1.remise,
    totalhtnet = ligne.l1.totalhtnet,
    totalttc = ligne.l1.totalttcnet,
    tva = ligne.l1.vtva,
    siteid = ligne.l1.siteid,
    sitelibelle = sites.Where(x => x.siteid == l3.siteid).FirstOrDefault().libelle,
    date = l3.ccommandedate,
    totalttcnet = ligne.l1.totalttcnet,
    typeid = 1,
    doclibelle = "Commande",
    doctype = "Vente",
    tiers = l3.client.nom,
    commercial = l3.employee != null ? l3.employee.name : ""
};


        /// <summary>
        /// Gives the journalCommande mapping plus variant data from ligne.l1.produit2. When
        /// produit2 is null, Taille and Couleur are null. When it is set, its taille and couleur
        /// must both be non-null, or reading their labels throws.
        /// </summary>
        private journalproduit journalCommandeVariante(cp<Model.detcc, produit> ligne, Model.ccommande l3) =>
       new Model.journalproduit()
       {
           produitid = ligne.l1.produitid,
           produit = ligne.l2,
           docnumero = l3.ccommandenumero,
           description = ligne.l1.description,
           docid = l3.ccommandeid,
           detid = ligne.l1.detccid,
           clientid = l3.clientid,
           familleid = ligne.l2.familleid,
           sousfamilleid = ligne.l2.sousfamilleid,
           categoryid = ligne.l2.categoryid,
           qte2 = ligne.l1.qte,
           qtetrans = ligne.l1.qtetrans,
           transfere = ligne.l1.qte == ligne.l1.qtetrans,
           totalht = ligne.l1.totalht,
           ht = ligne.l1.ht,
           ttc = ligne.l1.ttc,
           remise = ligne.l1.remise,
           totalhtnet = ligne.l1.totalhtnet,
           totalttc = ligne.l1.totalttcnet,
           tva = ligne.l1.vtva,
           siteid = ligne.l1.siteid,
           sitelibelle = sites.Where(x => x.siteid == l3.siteid).FirstOrDefault().libelle,
           date = l3.ccommandedate,
           totalttcnet = ligne.l1.totalttcnet,
           typeid = 1,
           doclibelle = "Commande",
           doctype = "Vente",
           tiers = l3.client.nom,
           commercial = l3.employee != null ? l3.employee.name : "",
           produit2id = ligne.l1.produit2id,
           produit2 = ligne.l1.produit2,
           Taille = ligne.l1.produit2!=null? ligne.l1.produit2.taille.taillelibelle: null,
           Couleur = ligne.l1.produit2 != null ? ligne.l1.produit2.couleur.couleurlibelle : null
       };


        /// <summary>
        /// Maps a delivery line and its cbl header to a row with typeid 2 and "BL". The site id
        /// comes from the line and the label from the header, and transfere compares qte with
        /// qtetrans.
        /// </summary>
        private journalproduit journalBl(cp<Model.detcbl, produit> ligne, Model.cbl l3) =>
new Model.journalproduit()
{
    produitid = ligne.l1.produitid,
    produit = ligne.l2,
    docnumero = l3.cblnumero,
    description = ligne.l1.description,
    docid = l3.cblid,
    detid = ligne.l1.detcblid,
    clientid = l3.clientid,
    familleid = ligne.l2.familleid,
    sousfamilleid = ligne.l2.sousfamilleid,
    categoryid = ligne.l2.categoryid,
    qte2 = ligne.l1.qte,
    qtetrans = ligne.l1.qtetrans,
    transfere = ligne.l1.qte == ligne.l1.qtetrans,
    totalht = ligne.l1.totalht,
    ht = ligne.l1.ht,
    ttc = ligne.l1.ttc,
    remise = ligne.l1.remise,
    totalhtnet = ligne.l1.totalhtnet,
    totalttc = ligne.l1.totalttcnet,
    tva = ligne.l1.vtva,
    siteid = ligne.l1.siteid,
    sitelibelle = sites.Where(x => x.siteid == l3.siteid).FirstOrDefault().libelle,
    date = l3.cbldate,
    totalttcnet = ligne.l1.totalttcnet,
    typeid = 2,
    doclibelle = "BL",
    doctype = "Vente",
    tiers = l3.client.nom,
    commercial = l3.employee != null ? l3.employee.name : ""
};


        /// <summary>
        /// Gives the journalBl mapping plus the produit2 variant fields. As in the other variant
        /// mappers, a non-null produit2 requires both its taille and couleur to be loaded.
        /// </summary>
        private journalproduit journalBlVariante(cp<Model.detcbl, produit> ligne, Model.cbl l3) =>
       new Model.journalproduit()
       {
           produitid = ligne.l1.produitid,
           produit = ligne.l2,
           docnumero = l3.cblnumero,
           description = ligne.l1.description,
           docid = l3.cblid,
           detid = ligne.l1.detcblid,
           clientid = l3.clientid,
           familleid = ligne.l2.familleid,
           sousfamilleid = ligne.l2.sousfamilleid,
           categoryid = ligne.l2.categoryid,
           qte2 = ligne.l1.qte,
           qtetrans = ligne.l1.qtetrans,
           transfere = ligne.l1.qte == ligne.l1.qtetrans,
           totalht = ligne.l1.totalht,
           ht = ligne.l1.ht,
           ttc = ligne.l1.ttc,
           remise = ligne.l1.remise,
           totalhtnet = ligne.l1.totalhtnet,
           totalttc = ligne.l1.totalttcnet,
           tva = ligne.l1.vtva,
           siteid = ligne.l1.siteid,
           sitelibelle = sites.Where(x => x.siteid == l3.siteid).FirstOrDefault().libelle,
           date = l3.cbldate,
           totalttcnet = ligne.l1.totalttcnet,
           typeid = 2,
           doclibelle = "BL",
           doctype = "Vente",
           tiers = l3.client.nom,
           commercial = l3.employee != null ? l3.employee.name : "",
           produit2id = ligne.l1.produit2id,
           produit2 = ligne.l1.produit2,
           Taille = ligne.l1.produit2 != null ? ligne.l1.produit2.taille.taillelibelle : null,
           Couleur = ligne.l1.produit2 != null ? ligne.l1.produit2.couleur.couleurlibelle : null
       };

        /// <summary>
        /// Maps an invoice line and its cfacture header to a row with typeid 3 and "Facture".
        /// transfere is always false here, whatever qtetrans holds. piecetype takes the invoice
        /// type's libelle, or an empty string when typefacture is null.
        /// </summary>
        private journalproduit journalFacture(cp<Model.detcfacture, produit> ligne, Model.cfacture l3) =>
new Model.journalproduit()
{
    produitid = ligne.l1.produitid,
    produit = ligne.l2,
    docnumero = l3.cfacturenumero,
    description = ligne.l1.description,
    docid = l3.cfactureid,
    detid = ligne.l1.detcfactureid,
    clientid = l3.clientid,
    familleid = ligne.l2.familleid,
    sousfamilleid = ligne.l2.sousfamilleid,
    categoryid = ligne.l2.categoryid,
    qte2 = ligne.l1.qte,
    qtetrans = ligne.l1.qtetrans,
    transfere = false,
    totalht = ligne.l1.totalht,
    ht = ligne.l1.ht,
    ttc = ligne.l1.ttc,
    remise = ligne.l1.remise,
    totalhtnet = ligne.l1.totalhtnet,
    totalttc = ligne.l1.totalttcnet,
    tva = ligne.l1.vtva,
    siteid = ligne.l1.siteid,
    sitelibelle = sites.Where(x => x.siteid == l3.siteid).FirstOrDefault().libelle,
    date = l3.cfacturedate,
    totalttcnet = ligne.l1.totalttcnet,
    typeid = 3,
    doclibelle = "Facture",
    piecetype = l3.typefacture != null? l3.typefacture.libelle : "",
    doctype = "Vente",
    tiers = l3.client.nom,
    commercial = l3.employee != null ? l3.employee.name : ""
};


        /// <summary>
        /// Gives the journalFacture mapping, including piecetype and transfere false, plus
        /// produit2id, produit2, Taille and Couleur taken from the line's variant.
        /// </summary>
        private journalproduit journalFactureVariante(cp<Model.detcfacture, produit> ligne, Model.cfacture l3) =>
       new Model.journalproduit()
       {
           produitid = ligne.l1.produitid,
           produit = ligne.l2,
           docnumero = l3.cfacturenumero,
           description = ligne.l1.description,
           docid = l3.cfactureid,
           detid = ligne.l1.detcfactureid,
           clientid = l3.clientid,
           familleid = ligne.l2.familleid,
           sousfamilleid = ligne.l2.sousfamilleid,
           categoryid = ligne.l2.categoryid,
           qte2 = ligne.l1.qte,
           qtetrans = ligne.l1.qtetrans,
           transfere = false,
           totalht = ligne.l1.totalht,
           ht = ligne.l1.ht,
           ttc = ligne.l1.ttc,
           remise = ligne.l1.remise,
           totalhtnet = ligne.l1.totalhtnet,
           totalttc = ligne.l1.totalttcnet,
           tva = ligne.l1.vtva,
           siteid = ligne.l1.siteid,
           sitelibelle = sites.Where(x => x.siteid == l3.siteid).FirstOrDefault().libelle,
           date = l3.cfacturedate,
           totalttcnet = ligne.l1.totalttcnet,
           typeid = 3,
           doclibelle = "Facture",
           doctype = "Vente",
           piecetype = l3.typefacture != null ? l3.typefacture.libelle : "",
           tiers = l3.client.nom,
           commercial = l3.employee != null ? l3.employee.name : "",
           produit2id = ligne.l1.produit2id,
           produit2 = ligne.l1.produit2,
           Taille = ligne.l1.produit2 != null ? ligne.l1.produit2.taille.taillelibelle : null,
           Couleur = ligne.l1.produit2 != null ? ligne.l1.produit2.couleur.couleurlibelle : null
       };

        /// <summary>
        /// Maps a credit-note line and its cavoir header to a row with typeid 6 and "Avoir". Unlike
        /// the quote, order, delivery and invoice mappers, it puts the quantity in qte rather than
        /// qte2, and it always sets transfere to false. A non-null produit2 must have taille and
        /// couleur loaded.
        /// </summary>
        private journalproduit journalAvoirVariante(cp<Model.detcavoir, produit> ligne, Model.cavoir l3) =>
         new Model.journalproduit()
         {
             produitid = ligne.l1.produitid,
             produit = ligne.l2,
             docnumero = l3.cavoirnumero,
             description = ligne.l1.description,
             docid = l3.cavoirid,
             detid = ligne.l1.detcavoirid,
             clientid = l3.clientid,
             familleid = ligne.l2.familleid,
             sousfamilleid = ligne.l2.sousfamilleid,
             categoryid = ligne.l2.categoryid,
             qte = ligne.l1.qte,
             qtetrans = ligne.l1.qtetrans,
             transfere = false,
             totalht = ligne.l1.totalht,
             ht = ligne.l1.ht,
             ttc = ligne.l1.ttc,
             remise = ligne.l1.remise,
             totalhtnet = ligne.l1.totalhtnet,
             totalttc = ligne.l1.totalttcnet,
             tva = ligne.l1.vtva,
             siteid = ligne.l1.siteid,
             sitelibelle = sites.Where(x => x.siteid == l3.siteid).FirstOrDefault().libelle,
             date = l3.cavoirdate,
             totalttcnet = ligne.l1.totalttcnet,
             typeid = 6,
             doclibelle = "Avoir",
             doctype = "Vente",
             tiers = l3.client.nom,
             commercial = l3.employee != null ? l3.employee.name : "",
             produit2id = ligne.l1.produit2id,
             produit2 = ligne.l1.produit2,
             Taille = ligne.l1.produit2 != null ? ligne.l1.produit2.taille.taillelibelle : null,
             Couleur = ligne.l1.produit2 != null ? ligne.l1.produit2.couleur.couleurlibelle : null
         };

        /// <summary>
        /// Maps a return line and its cbr header to a row with typeid 5 and "Retour". Like the
        /// credit note, it writes the quantity to qte, not qte2. transfere is true when qtetrans
        /// equals qte. The label comes from the header's site while siteid comes from the line.
        /// </summary>
        private journalproduit journalRetour(cp<Model.detcbr, produit> ligne, Model.cbr l3) =>
new Model.journalproduit()
{
    produitid = ligne.l1.produitid,
    produit = ligne.l2,
    docnumero = l3.cbrnumero,
    description = ligne.l1.description,
    docid = l3.cbrid,
    detid = ligne.l1.detcbrid,
    clientid = l3.clientid,
    familleid = ligne.l2.familleid,
    sousfamilleid = ligne.l2.sousfamilleid,
    categoryid = ligne.l2.categoryid,
    qte = ligne.l1.qte,
    qtetrans = ligne.l1.qtetrans,
    transfere = ligne.l1.qte == ligne.l1.qtetrans,
    totalht = ligne.l1.totalht,
    ht = ligne.l1.ht,
    ttc = ligne.l1.ttc,
    remise = ligne.l1.remise,
    totalhtnet = ligne.l1.totalhtnet,
    totalttc = ligne.l1.totalttcnet,
    tva = ligne.l1.vtva,
    siteid = ligne.l1.siteid,
    sitelibelle = sites.Where(x => x.siteid == l3.siteid).FirstOrDefault().libelle,
    date = l3.cbrdate,
    totalttcnet = ligne.l1.totalttcnet,
    typeid = 5,
    doclibelle = "Retour",
    doctype = "Vente",
    tiers = l3.client.nom,
    commercial = l3.employee != null ? l3.employee.name : ""
};

        /// <summary>
        /// Gives the journalRetour mapping plus the produit2 variant fields. When produit2 is null,
        /// Taille and Couleur stay null. When it is set, its taille and couleur must both exist, or
        /// the mapping throws.
        /// </summary>
        private journalproduit journalRetourVariante(cp<Model.detcbr, produit> ligne, Model.cbr l3) =>
       new Model.journalproduit()
       {
           produitid = ligne.l1.produitid,
           produit = ligne.l2,
           docnumero = l3.cbrnumero,
           description = ligne.l1.description,
           docid = l3.cbrid,
           detid = ligne.l1.detcbrid,
           clientid = l3.clientid,
           familleid = ligne.l2.familleid,
           sousfamilleid = ligne.l2.sousfamilleid,
           categoryid = ligne.l2.categoryid,
           qte = ligne.l1.qte,
           qtetrans = ligne.l1.qtetrans,
           transfere = ligne.l1.qte == ligne.l1.qtetrans,
           totalht = ligne.l1.totalht,
           ht = ligne.l1.ht,
           ttc = ligne.l1.ttc,
           remise = ligne.l1.remise,
           totalhtnet = ligne.l1.totalhtnet,
           totalttc = ligne.l1.totalttcnet,
           tva = ligne.l1.vtva,
           siteid = ligne.l1.siteid,
           sitelibelle = sites.Where(x => x.siteid == l3.siteid).FirstOrDefault().libelle,
           date = l3.cbrdate,
           totalttcnet = ligne.l1.totalttcnet,
           typeid = 5,
           doclibelle = "Retour",
           doctype = "Vente",
           tiers = l3.client.nom,
           commercial = l3.employee != null ? l3.employee.name : "",
           produit2id = ligne.l1.produit2id,
           produit2 = ligne.l1.produit2,
           Taille = ligne.l1.produit2 != null ? ligne.l1.produit2.taille.taillelibelle : null,
           Couleur = ligne.l1.produit2 != null ? ligne.l1.produit2.couleur.couleurlibelle : null
       };


    }
}
