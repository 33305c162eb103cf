/*
 * Turns an intervention into a sales delivery note (BL). On construction it loads the intervention
 * and its part lines (typeid 0), copies the travel, delivery and labour fees into bindable
 * properties, and keeps the fee and sale totals in step through the property setters. The add
 * button runs createbl. In one transaction, createbl writes the BL header, an optional single fee
 * line and one line per part, then marks the intervention transferred with state 5. It then opens
 * the new BL in a tab and e-mails the state change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using Galvalia.ViewModels;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Mvvm.ViewModel;

namespace Galvalia.Views
{
    public partial class transfertinterventionView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Created on the first read of mycontext and reused for every later load and look-up in
        /// this view; createbl writes through its own separate context instead.
        /// </summary>
        private departmentContext? _context;
        protected departmentContext mycontext
        {
            get { return _context ??= new departmentContext(); }
            set
            {
                _context = value;
                RaisePropertyChanged(nameof(mycontext));
            }
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Key of the intervention to transfer; it is set in the constructor before remplir_det
        /// runs, which filters on it.
        /// </summary>
        private long Myid { get; set; }
        private string Mytitle { get; set; }
        /// <summary>
        /// Intervention loaded by remplir_det. Its site, client, description and number feed the BL
        /// and the e-mail, and the fee setters write back into it, so it must be loaded before any
        /// fee property is set.
        /// </summary>
        private intervention Entity { get; set; }
        /// <summary>
        /// DataContext is the control itself, so the XAML binds straight to the My* properties and
        /// Listedets. Any failure here, including a missing intervention, is swallowed and leaves
        /// the fields at their defaults.
        /// </summary>
        public transfertinterventionView(long idinterv)
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;
                Myid = idinterv;
                remplir_det();
                #region affichage si parent window ou detail
                // The close button is visible only when the control's Parent is a Window at this
                // point; Hidden, unlike Collapsed, keeps its layout space.
                btclose.Visibility = Parent is Window ? Visibility.Visible : Visibility.Hidden;
                #endregion
            }
            catch (Exception)
            {
            }
        }
        private string? _Mylibelle;
        /// <summary>
        /// Text used as the description of the BL's fee line.
        /// </summary>
        public string? Mylibelle
        {
            get { return _Mylibelle; }
            set
            {
                if (_Mylibelle == value)
                    return;
                _Mylibelle = value;
                RaisePropertyChanged(nameof(Mylibelle));
            }
        }

        private decimal _Mytotalvente;
        public decimal Mytotalvente
        {
            get { return _Mytotalvente; }
            set
            {
                if (_Mytotalvente == value)
                    return;
                _Mytotalvente = value;
                RaisePropertyChanged(nameof(Mytotalvente));
            }
        }

        private decimal _Mytotalfrais;
        public decimal Mytotalfrais
        {
            get { return _Mytotalfrais; }
            set
            {
                if (_Mytotalfrais == value)
                    return;
                _Mytotalfrais = value;
                RaisePropertyChanged(nameof(Mytotalfrais));
                // Recomputes the sale total from the new fee sum and the current parts total; for
                // example, fees of 80 and parts of 200 give 280.
                Mytotalvente = Mytotalfrais + Mytotalpiece;

            }
        }

        private decimal _Mytotalpiece;
        public decimal Mytotalpiece
        {
            get { return _Mytotalpiece; }
            set
            {
                if (_Mytotalpiece == value)
                    return;
                _Mytotalpiece = value;
                RaisePropertyChanged(nameof(Mytotalpiece));
                // A new parts total re-runs calcultotal so that both totals include it.
                calcultotal();
            }
        }

        private decimal _Myfraismo;
        public decimal Myfraismo
        {
            get { return _Myfraismo; }
            set
            {
                if (_Myfraismo == value)
                    return;
                _Myfraismo = value;
                RaisePropertyChanged(nameof(Myfraismo));
                // Writes the edit straight onto the loaded intervention; nothing in this view
                // saves mycontext, so the change goes no further than that object.
                Entity.fraismo = Myfraismo;
                calcultotal();
            }
        }

        private decimal _Myfraisdeplacement;
        public decimal Myfraisdeplacement
        {
            get { return _Myfraisdeplacement; }
            set
            {
                if (_Myfraisdeplacement == value)
                    return;
                _Myfraisdeplacement = value;
                RaisePropertyChanged(nameof(Myfraisdeplacement));
                Entity.fraisdeplacement = Myfraisdeplacement;
                calcultotal();
            }
        }

        private decimal _Myfraislivraison;
        public decimal Myfraislivraison
        {
            get { return _Myfraislivraison; }
            set
            {
                if (_Myfraislivraison == value)
                    return;
                _Myfraislivraison = value;
                RaisePropertyChanged(nameof(Myfraislivraison));
                Entity.fraislivraison = Myfraislivraison;
                calcultotal();
            }
        }
        /// <summary>
        /// Derives both totals from the three fees and the parts total. Travel 20, delivery 10 and
        /// labour 50 give Mytotalfrais 80, and with parts at 200, Mytotalvente becomes 280. Setting
        /// Mytotalfrais already updates Mytotalvente, so the second assignment usually finds the
        /// value unchanged and returns early.
        /// </summary>
        private void calcultotal()
        {
            try
            {
                Mytotalfrais=Myfraisdeplacement + Myfraislivraison + Myfraismo;
                Mytotalvente=Myfraisdeplacement + Myfraislivraison + Myfraismo + Mytotalpiece ;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Takes the first intervention matching Myid. With no match, Entity is null and the title
        /// line throws; the catch swallows this, leaving the title and totals empty. Only detail
        /// lines with typeid 0 are listed, and they are read without tracking.
        /// </summary>
        private void remplir_det()
        {
            try
            {
                Entity = intervention.GetInfo(mycontext.interventions.Where(x => x.interventionid == Myid)).FirstOrDefault();
                txttitle.Text = "Transfert Intervention N° : " + Entity.interventionnumero.ToString() + " ---> BL";
                Mylibelle = Entity.libelle;
                // Each fee setter runs calcultotal, so the totals are complete only after the last
                // fee is set; each setter also writes the same value back into Entity.
                Myfraisdeplacement = Entity.fraisdeplacement;
                Myfraislivraison = Entity.fraislivraison;
                Myfraismo = Entity.fraismo;
                Listedets = detintervention.GetInfo(mycontext.detinterventions.AsNoTracking().Where(x => x.interventionid == Myid && x.typeid==0)).ToList();
                // This is the parts total excluding tax (each line's totalvht), like the fees and
                // the delivery note's totalht.
                Mytotalpiece = Listedets.Sum(x => x.totalvht);


            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Builds the BL in its own context so that the whole write can be rolled back as one unit.
        /// The method runs synchronously up to its only await. When btadd_Click calls it without
        /// awaiting, the BL is therefore saved and its tab opened before the window closes, while
        /// the e-mail finishes later.
        /// </summary>
        private async void createbl()
        {
            // These are filled inside the transaction and read after it to decide whether the
            // state-change e-mail is sent and what it says.
            bool change = false;
            int nouvelEtatFiche = 0;
            int anicuenEtatFiche = 0;
            try
            {

                long mynewid = 0;
                long mynumerobl = 0;
                // The next BL number for the current year and the intervention's site is read
                // through mycontext, outside ctx's transaction.
                long newnumero = cbl.Getnumber(mycontext.cbls.AsNoTracking(), DateTime.Now.Year, Entity.siteid);
                var list = Listedets;
                using (departmentContext ctx = new departmentContext())
                {
                    try
                    {
                        // Every write below, up to the commit, happens inside this transaction.
                        ctx.Database.BeginTransaction();
                        cbl entity = new cbl
                        {
                            cblnumero = newnumero,
                            siteid = Entity.siteid,
                            cbldate = DateTime.Now,
                            datecreation = DateTime.Now.Date,
                            clientid = Entity.clientid,
                            etatblid = 1,
                            description = Entity.description
                        };
                        ctx.cbls.Add(entity);
                        // Saved at once so that the generated cblid exists before any detail line
                        // refers to it.
                        ctx.SaveChanges();
                        // A fee line is added only when the fee total is positive; a zero total
                        // produces no fee line.
                        if (Mytotalfrais > 0)
                        {
                            // All fees share one product with reference frais. If none exists, it
                            // is created here with a placeholder label and saved to get its id.
                            var prod = ctx.produits.Where(x => x.reference == "frais").FirstOrDefault();
                            if (prod is null )
                            {
                                var def = ctx.produits.Add(new produit { reference="frais", produitcode="frais", produitlibelle="." });
                                ctx.SaveChanges();
                                if (def is not null)
                                {
                                    prod = def.Entity;
                                }
                            }
                            decimal totalhtgc = Mytotalfrais;
                            decimal prixhtgc = Mytotalfrais;
                            // Worked example: fees of 80 with dcvente 1, fodecvente 1 and tvavente
                            // 19 give TTC 80 × 1.02 × 1.19 = 97.104. Each of the two taxes is 0.8,
                            // and VAT is 80 × 1.02 × 0.19 = 15.504, so 80 + 0.8 + 0.8 + 15.504 =
                            // 97.104. VAT is charged on the amount after both taxes.
                            decimal totalttcgc = prixhtgc * (1 + (prod.dcvente + prod.fodecvente) / 100) * (1 + (prod.tvavente) / 100);
                            decimal taxe = Mytotalfrais * (prod.dcvente / 100);
                            decimal taxe2 = Mytotalfrais * (prod.fodecvente / 100);
                            decimal tva = Mytotalfrais * (1 + ((prod.dcvente + prod.fodecvente) / 100)) * (prod.tvavente / 100);

                            // The fee line has quantity 1, order 1 and the intervention's libelle
                            // as its description, and takes its purchase costs from the fee
                            // product.
                            ctx.detcbls.Add(new detcbl
                            {
                                cblid = entity.cblid,
                                produitid = prod.produitid,
                                taxefamilleid = prod.taxefamilleid,
                                qte = 1,
                                ht = prixhtgc,
                                ttc = totalttcgc,
                                totalht = totalhtgc,
                                totalhtnet = totalhtgc,
                                totalttc = totalttcgc,
                                totalttcnet = totalttcgc,
                                remise = 0,
                                remise2 = 0,
                                tva = prod.tvavente,
                                vtva = tva,
                                taxe1 = prod.dcvente,
                                vtaxe1 = taxe,
                                taxe2 = prod.fodecvente,
                                vtaxe2 = taxe2,
                                siteid = Entity.siteid,
                                date = entity.cbldate,
                                ordre = 1,
                                description = Mylibelle,
                                htachat = prod.prix_revient,
                                ttcachat = prod.ttc_achat
                            });
                            ctx.SaveChanges();

                        }
                        // Each part line copies its product, quantity, order (priorite),
                        // description and source detinterventionid; the unit purchase price
                        // prixuht fills both purchase fields.
                        foreach (detintervention det in list)
                        {
                            produit prod = det.produit;
                            var totalqte=det.qte;
                            // Unit TTC comes from the product's catalog ht_vente, while the HT
                            // fields and the tax amounts come from the line's own totalvht and
                            // prixuvht. For example, a part at ht_vente 100 and quantity 3, with
                            // the rates above, gets a unit TTC of 121.38 and a total TTC of
                            // 364.14.
                            decimal prixhtgc = det.produit.ht_vente;
                            decimal totalttcgc = prixhtgc * (1 + (prod.dcvente + prod.fodecvente) / 100) * (1 + (prod.tvavente) / 100);
                            var totalhtc = det.totalvht;
                            var totalttcc = totalttcgc * det.qte;
                            decimal taxe = totalhtc * (prod.dcvente / 100);
                            decimal taxe2 = totalhtc * (prod.fodecvente / 100);
                            decimal tva = totalhtc * (1 + ((prod.dcvente + prod.fodecvente) / 100)) * (prod.tvavente / 100);

                            ctx.detcbls.Add(new detcbl
                            {
                                cblid = entity.cblid,
                                produitid = det.produitid,
                                taxefamilleid = prod.taxefamilleid,
                                qte = totalqte,
                                ht = det.prixuvht,
                                ttc = totalttcgc,
                                totalht = totalhtc,
                                totalhtnet = totalhtc,
                                totalttc = totalttcc,
                                totalttcnet = totalttcc,
                                remise = 0,
                                remise2 = 0,
                                tva = prod.tvavente,
                                vtva = tva,
                                taxe1 = prod.dcvente,
                                vtaxe1 = taxe,
                                taxe2 = prod.fodecvente,
                                vtaxe2 = taxe2,
                                siteid = Entity.siteid,
                                date = entity.cbldate,
                                ordre = det.priorite,
                                description = det.description,
                                htachat = det.prixuht,
                                ttcachat = det.prixuht,
                                detinterventionid=det.detinterventionid
                            });


                        }
                        // One save writes all the part lines together.
                        ctx.SaveChanges();
                        // The intervention is reloaded in ctx so that its update joins the
                        // transaction. Its old state is kept for the e-mail before it is set to 5
                        // and flagged as transferred. If the intervention is missing, the BL still
                        // commits and no e-mail is sent.
                        var ent = ctx.interventions.Where(x => x.interventionid == Entity.interventionid).FirstOrDefault();
                        if (ent is not null)
                        {
                            anicuenEtatFiche = ent.etatficheprodid;
                            nouvelEtatFiche = 5;
                            change = true;
                            ent.transfere = true;
                            ent.etatficheprodid = 5;
                            ctx.interventions.Attach(ent);
                            ctx.Entry(ent).State = EntityState.Modified;
                            ctx.SaveChanges();
                        }
                        // These are copied just before the commit. An exception earlier in the
                        // block lands in the catch with mynewid still 0, so no tab opens and no
                        // e-mail is sent.
                        mynumerobl = entity.cblnumero;
                        mynewid = entity.cblid;
                        ctx.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        ctx.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message);
                    }

                }
                // The new BL opens in a tab with its own unit of work keyed on the new cblid, and
                // mydbinit.saisiegridrow chooses cblwindowView over cblView. The tab header shows
                // the BL number, while the view-model title shows the id.
                if (mynewid > 0)
                {
                    //ouvrir
                    string mytitle = string.Format("BL Vente {0}", mynewid);
                    var msInit = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        PrimaryKey = mynewid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    var fm = cblViewModel.Create(null, msInit,mytitle);
                    fm.ParentViewModel = this;
                    if (mydbinit.saisiegridrow)
                    {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cblwindowView(fm) { DataContext = fm }, string.Format("BL Vente N° {0}", mynumerobl), mytitle));
                    }
                    else
                    {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cblView() { DataContext = fm }, string.Format("BL Vente N° {0}", mynumerobl), mytitle));
                    }
                    //envoyer mail
                    if (change)
                    {
                        // Sent only after the intervention state has changed.
                        // EnvoyerEmailEtatChange reports its own failures, and they do not affect
                        // the saved BL.
                        await EnvoyerEmailEtatChange(nouvelEtatFiche,anicuenEtatFiche);
                    }


                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Looks up the labels of the new and old states, leaving either empty when its row is
        /// missing, and mails the change using the company's configured sender and SMTP settings.
        /// The recipient is mydbinit.mailinterventionto, or the company e-mail when that is empty.
        /// Any error is shown in a message box rather than thrown.
        /// </summary>
        private async Task EnvoyerEmailEtatChange(int nouvelEtatid,int ancienetatid)
        {
            string mynouveletat = "";
            string mynancienetat = "";
            try
            {
                var etatf = mycontext.etatficheprods.Where(x=>x.etatficheprodid==nouvelEtatid).FirstOrDefault();
                if (etatf is not null)
                {
                    mynouveletat = etatf.libelle;
                }
                var etatpanc = mycontext.etatficheprods.Where(x => x.etatficheprodid == ancienetatid).FirstOrDefault();
                if (etatpanc is not null)
                {
                    mynancienetat = etatpanc.libelle;
                }
                string filtrePassword = mydbinit.mysociete.emailpassword;

                string sujet = "Changement Etat intervention N° " + Entity.interventionnumero.ToString();
                string corpMessage = string.Format("L'intervention N° {0} est passée de l'état {1} vers  l'état {2}",
                        Entity.interventionnumero, mynancienetat, mynouveletat);

                string destinataire = mydbinit.mailinterventionto;
                if (string.IsNullOrEmpty(destinataire))
                {
                    destinataire = mydbinit.mysociete.email;
                }
                // adresse expediteur - identfiant pour serveur smtp - destinataire interne
                await EmailService.SendEmailAsync(mydbinit.mysociete.emailadresse,
                    destinataire, sujet, corpMessage, mydbinit.mysociete.emailhost,
                    mydbinit.mysociete.emailport,mydbinit.mysociete.emailusername, filtrePassword);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erreur lors de l’envoi de l’e-mail : {ex.Message}");

            }
        }
        /// <summary>
        /// Disables the button while createbl's synchronous part runs, then closes the window
        /// whether or not a BL was created.
        /// </summary>
        private  async void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btadd.IsEnabled = false;
                createbl();
                Myclose();
                btadd.IsEnabled =true;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "Error");
            }
        }
        // Fermer
        private void Myclose()
        {
            try
            {
                // Closes only when the control is hosted directly as a Window's content; inside a
                // tab, nothing happens.
                if (Parent is Window window)
                {
                    window.Close();
                }
            }
            catch (Exception)
            {
            }
        }
        //-------------------Fermer ------------------
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Myclose();
            }
            catch (Exception)
            {
            }
        }
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        /// <summary>
        /// Loads the list through remplir_det on the first read while it is still null. remplir_det
        /// assigns through the setter, so later reads find it set; if loading fails, the getter
        /// returns null.
        /// </summary>
        public List<detintervention> Listedets
        {
            get
            {
                try
                {
                    if (_Listedets is null)
                        remplir_det();

                }
                catch (Exception)
                {
                }
                return _Listedets;
            }
            set
            {
                if (_Listedets != value)
                {
                    _Listedets = value; RaisePropertyChanged(nameof(Listedets));
                }
            }
        }
        private List<detintervention>? _Listedets;
        private void TableViewdet_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
        }
    }
}
