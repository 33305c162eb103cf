/*
 * Backs a popup for changing the quantity of one ticket line and recomputing its discounted, taxed
 * total. ViewLoaded must run first: it takes the line from the popup window and fills the bindable
 * quantity, price and title, and the other commands read the fields it sets. Keypad commands build
 * the text in Entry, and its setter parses that text into Myqte. ValueChanged only refreshes
 * MyNetttc for display. Valider writes the new quantity and totals into the line and saves it,
 * asks the default caisse view model to refresh, then closes the popup.
 */
using System;
using System.Linq;
using System.Windows;
using Galvalia.Model;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Views;
using DevExpress.Xpf.Editors;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core;
using DevExpress.Mvvm.POCO;
using System.Globalization;

namespace Galvalia.ViewModels
{
    public class MyPopupQteViewModel
    {
        /// <summary>
        /// ViewModelSource builds a DevExpress POCO proxy, so the virtual properties raise change
        /// notifications and the [Command] methods are exposed as commands. Construct through this
        /// method rather than with new.
        /// </summary>
        public static MyPopupQteViewModel Create()
        {
            return ViewModelSource.Create(() => new MyPopupQteViewModel());
        }
        /// <summary>
        /// Created on first read and then kept for the life of the view model; the tax queries in
        /// ValueChanged and Mycalcul_prix both use this one context.
        /// </summary>
        protected  departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } }
        public virtual string mytitle { get; set; }
        public virtual decimal Myttc { get; set; }

        /// <summary>
        /// Read once when the view model is built, so the decimal key appends whatever separator
        /// the current culture uses, for example a comma under French settings.
        /// </summary>
        private string _decimalDelimiter = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        private decimal _myqte;
        public virtual decimal Myqte
        {
            get
            {
                return _myqte;
            }
            set
            {
                // Raises the notification only when the value actually changes, so reassigning the
                // same quantity from Entry causes no extra UI update.
                if (_myqte == value) return;
                _myqte = value;
                this.RaisePropertyChanged(x => x.Myqte);
            }
        }
        public virtual decimal MyNetttc { get; set; }
        public cticket MyCurrentTicket { get; set; }
        public detcticket MyCurrentArticle { get; set; }
        public IQueryable<detcticket> Mydetctickets { get; set; }
        private departmentContext _context;
        private MyPopupQte _myPopupQte;
        private SpinEdit myspinedit;
        [Command]
        public void ViewLoaded(object obj)
        {
            try
            {
                // The parameter is expected to be the MyPopupQte window. Its line supplies the
                // starting quantity, unit TTC and net TTC shown in the popup. Any exception here
                // is caught without a message, and the fields keep whatever values they already
                // had.
                if (obj != null)
                {
                    _myPopupQte = obj as MyPopupQte;
                    MyCurrentArticle = _myPopupQte.MyCurrentArticle;
                    Myqte = MyCurrentArticle.qte;
                    Myttc = MyCurrentArticle.ttc;
                    MyNetttc = MyCurrentArticle.totalttcnet;
                    mytitle = "Modification Quantité Article :" + MyCurrentArticle.produitid.ToString() + "  " + MyCurrentArticle.produit.produitlibelle;
                        // The title is set after construction, so its change is raised explicitly
                        // for the view to pick up the article id and label.
                        this.RaisePropertyChanged(x => x.mytitle);
                    this.RaisePropertyChanged(x => x.Myqte);
                }
            }
            catch (Exception ex)
            {

            }
        }
        [Command]
        public void Annuler()
        {
            try
            {
                // Requires ViewLoaded to have stored the window first; otherwise Close throws and
                // the error is shown in a message box.
                _myPopupQte.Close();
            }
            catch (Exception ex)
            {
                 DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, icon: MessageBoxImage.Error);
            }
        }
        [Command]

        public void GetZoneRemise(object obj)
        {
            try
            {
                if (obj == null) return;
                // Keeps the spin editor passed in by the view and subscribes the handler below to
                // its value changes.
                myspinedit = obj as SpinEdit;
                myspinedit.EditValueChanged += Myspinedit_EditValueChanged;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, icon: MessageBoxImage.Error);
            }
        }

        private void Myspinedit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
        }

        #region Methods
        public void ValueChanged()
        {
            try
            {
                // Example: Myqte 2, ht 10, remise 10 and remise2 5 give 20, then 18, then 17.1.
                // Discounts are percentages applied one after another, not added together.
                decimal baseht = Myqte * MyCurrentArticle.ht;
                decimal remise = MyCurrentArticle.remise;
                decimal resultremiseht = baseht * (1 - remise / 100);
                decimal remise2 = MyCurrentArticle.remise2;
                decimal resultremise2ht = resultremiseht * (1 - remise2 / 100);
                decimal mytaux = 0;
                decimal mybaseht = resultremise2ht;
                // Same layered tax calculation as used when saving, but this one only updates
                // MyNetttc for display, without touching the ticket line.
                var result = mycontext.taxeconfigs.Where(item => item.isvente == true && item.taxefamilleid == MyCurrentArticle.produit.taxefamilleid).OrderBy(item => item.priorite).Select(item => item.priorite).Distinct();
                var mytaxe = mycontext.taxeconfigs.Where(item => item.taxefamilleid == MyCurrentArticle.produit.taxefamilleid);
                // Each distinct priority is one tax layer. Rates that share a priority are summed
                // and applied together, then later priorities compound on the result. Continuing
                // 17.1 with 5% plus 2% at priority 1 and 10% at priority 2 gives 17.1 × 1.07 =
                // 18.297, then × 1.10 = 20.1267.
                foreach (var prio in result)
                {
                    mytaux = 0;
                    foreach (var item2 in mytaxe.Where(item => item.isvente == true && item.priorite == prio))
                    {
                        mytaux = mytaux + item2.taux;
                    }
                    mybaseht = mybaseht * (1 + mytaux / 100);
                }
                MyNetttc = mybaseht;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, icon: MessageBoxImage.Error);
            }
        }

        #endregion
        #region newCalcul
        private string _entry;
        public virtual string Entry
        {
            get
            {
                return _entry;
            }

            set
            {
                // Every keypad edit goes through here, so Myqte always follows the text. An empty
                // string maps to 0, and other text is parsed as a double in the current culture,
                // then converted to decimal.
                _entry = value;
                if (_entry == "")
                {
                    Myqte = 0;
                }
                else
                {
                    Myqte = (decimal)Convert.ToDouble(_entry);
                }
            }
        }
        private double _value = 0;
        public double CurrentResultat
        {
            get
            {
                // Recomputed from Entry on every read instead of returning a stored value.
                if (Entry == "") { _value = 0; } else { _value = Convert.ToDouble(Entry); }
                return _value;
            }
        }
        object _resultat;

        /// <summary>
        /// Event Click boutons
        /// </summary>
        /// <param name="obj"></param>
        [Command]
        public void Button_Click(object obj)
        {
            try
            {
                string par_Texte = null;

                if (obj != null)
                {
                    par_Texte = obj as string;
                }

                // A lone "0" is replaced rather than extended, so pressing 7 gives "7" and not
                // "07". When Entry is still null, concatenation treats it as empty, so the first
                // key becomes the whole entry.
                if (Entry == "0")
                {
                    Entry = par_Texte;
                }
                else
                {
                    Entry = Entry + par_Texte;
                }

                _value = Convert.ToDouble(this.Entry);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, icon: MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// bouton signe moins devant le nombre
        /// </summary>
        [Command]
        public void CalculateNegate_Click()
        {
            try
            {
                // Example: "12" becomes -12 and is written back as "-12", which also sets Myqte
                // through the Entry setter. An empty entry fails to parse and the error is shown.
                _value = Convert.ToDouble(this.Entry);
                _value = _value * -1;
                this.Entry = Convert.ToString(_value);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, icon: MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// bouton point décimal
        /// </summary>
        [Command]
        public void NumberDecimalDot_Click()
        {
            try
            {
                // Only appends the separator; the Entry setter then reparses the text.
                this.Entry = this.Entry + this._decimalDelimiter;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, icon: MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// bouton effacer le dernier caractére
        /// </summary>
        [Command]
        public void EditDeleteLast_Click()
        {
            try
            {
                // Removes the last character, so "12" becomes "1" and "1" becomes "". On an empty
                // or null entry, Substring throws and the error is shown instead.
                this.Entry = this.Entry.Substring(0, this.Entry.Length - 1);
                if (String.IsNullOrEmpty(this.Entry))
                {
                    Entry = "";
                }
            }
            catch (Exception ex)
            {

                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, icon: MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// bouton effacer les données
        /// </summary>
        [Command]
        public void Del_Click()
        {
            try
            {
                // Clearing Entry also sets Myqte to 0 through the setter.
                this.Entry = "";
                _value = 0;
            }
            catch (Exception ex)
            {

                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, icon: MessageBoxImage.Error);
            }
        }

        #endregion

        private void Mycalcul_prix(decimal valeur)
        {
            decimal mybaseht = 0;
            decimal taux = 0;
            decimal newqte =0;
            decimal ht = 0;
            decimal resultremiseht = 0;
            decimal mynettc = 0;
            try
            {
                newqte = valeur;
                if (MyCurrentArticle != null)
                {
                    // Mutates the bound line in place: quantity, gross HT, net HT after both
                    // discounts, then taxed net using the same priority layering as ValueChanged.
                    MyCurrentArticle.qte = newqte;
                }
                ht = MyCurrentArticle.ht;
                MyCurrentArticle.totalht = newqte * ht;
                decimal remise = MyCurrentArticle.remise;
                // Both discounts are applied in sequence; totalttcnet is built from totalhtnet,
                // so the taxed total follows this net.
                MyCurrentArticle.totalhtnet = MyCurrentArticle.totalht * (1 - remise / 100) * (1 - MyCurrentArticle.remise2 / 100);
                var result = mycontext.taxeconfigs.Where(item => item.isvente == true && item.taxefamilleid == MyCurrentArticle.produit.taxefamilleid).OrderBy(item => item.priorite).Select(item => item.priorite).Distinct();
                var mytaxe = mycontext.taxeconfigs.Where(item => item.taxefamilleid == MyCurrentArticle.produit.taxefamilleid);
                taux = 0;
                mybaseht = MyCurrentArticle.totalhtnet;
                foreach (var prio in result)
                {
                    taux = 0;
                    foreach (var item2 in mytaxe.Where(item => item.isvente == true && item.priorite == prio))
                    {
                        taux = taux + item2.taux;
                    }
                    mybaseht = mybaseht * (1 + taux / 100);
                }
                mynettc = mybaseht;
                MyCurrentArticle.totalttcnet = mynettc;
                // A short-lived context is used for the save. The line is attached and marked
                // Modified as a whole, so every column of the entity is written, not only the
                // totals changed here.
                using (departmentContext _context = new departmentContext())
                {
                    _context.detctickets.Attach(MyCurrentArticle);
                    _context.Entry(MyCurrentArticle).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                    _context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Rethrown so that Valider shows the message and skips the refresh and the close.
                throw;
            }
        }
       

        [Command]
        public void Valider()
        {
            try
            {
                // Order matters: the line is saved before the caisse refresh so the refresh sees
                // the new totals. If saving fails, the popup stays open with the error shown.
                Mycalcul_prix(Myqte);
                caisseViewModel.DefaultCaisse.MyrefreshCaisse("myrefresh");
                _myPopupQte.Close();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message, MessageBoxButton.OK, icon: MessageBoxImage.Error);
            }
        }

    }
   
}
