/*
 * A POCO view model, built through ViewModelSource, that drives two popups: a discount editor
 * (MyRemiseEditor) and a unit-price editor (MyPrixEditor) for one ticket line or the whole ticket.
 * Setting one of the mode flags clears the other mode flags and loads labels, a title and starting
 * amounts from MyCurrentArticle or MyCurrentTicket. Keypad commands build the Entry string, which
 * parses into MyRemise. ValueChanged then previews the new net totals in memory through
 * calculeremiseArticle or calculeremiseglobal. ValiderPU and Valider write the result to the
 * database inside a transaction, refresh the caisse view model and close the price popup.
 * MyCurrentTicket, MyCurrentArticle and Mydetctickets must be assigned before ViewLoaded or
 * Valider runs.
 */
using System;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels;

public class MyPopupRemiseViewModel
{
    /// <summary>
    /// Backing field for mycontext. It stays null until the first read creates the context.
    /// </summary>
    private Galvalia.Model.departmentContext _context;

    /// <summary>
    /// Long-lived context, created on first use and kept for the life of this view model. It serves
    /// the line reloads in the mode setters and the tarifclientdets lookups in Valider. ValiderPU
    /// and Valider open their own short-lived departmentContext for the writes.
    /// </summary>
    protected Galvalia.Model.departmentContext mycontext => _context ?? (_context = new Galvalia.Model.departmentContext());

    public bool IsModeCalculator { get; set; }

    public bool IsSelection { get; set; }

    /// <summary>
    /// Article percentage mode. Switching it on loads the line's stored percentage into MyRemise,
    /// so the keypad edits a percentage. Switching it off only stores false. Assigning true while
    /// it is already true returns early, so picking the same mode twice does not reload values.
    /// </summary>
    public virtual bool IsRemiseArt
    {
        get
        {
            return _isRemiseArt;
        }
        set
        {
            // The early return when the value is unchanged stops the cross-clearing below from
            // recursing. A cleared setter receives false, stores it and does nothing more.
            if (_isRemiseArt == value) return;
            _isRemiseArt = value;
            // Each of these setters clears the other five flags but not IsRemisePUTTCNet. Only the
            // IsRemisePUTTCNet setter clears all six.
            if (_isRemiseArt == true)
            {
                IsRemiseGlobal = false;
                IsVRemiseGlobal = false;
                IsVRemiseArt = false;
                IsRemiseTTC = false;
                IsRemiseTTCLigne = false;

                // Re-reads the line with the same detcticketid from mycontext through
                // GetProduitInfo. If no row matches, FirstOrDefault yields null and the next
                // property access throws, which the calling command's catch reports.
                MyCurrentArticle = Galvalia.Model.detcticket.GetProduitInfo(mycontext.detctickets.Where(x => x.detcticketid == MyCurrentArticle.detcticketid)).FirstOrDefault();

                this.Mylibelle = @"%Remise Article";
                this.Mylibelle2 = @"% Remise Article";
                this.Mylibelle1 = @"Total TTC";
                this.RaisePropertyChanged(x => x.Mylibelle);
                this.mytitle = "% Remise Article " +
                    MyCurrentArticle.produitid.ToString() + "  " + MyCurrentArticle.produit.produitlibelle;
                // Myttc holds the stored unit TTC and MyNetttc the stored net line total. The
                // dialog shows both next to the percentage being edited.
                this.Myttc = MyCurrentArticle.ttc;
                this.MyRemise = MyCurrentArticle.remise;
                this.MyNetttc = MyCurrentArticle.totalttcnet;

                this.RaisePropertyChanged(x => x.IsRemiseArt);
                this.RaisePropertyChanged(x => x.MyRemise);
                this.RaisePropertyChanged(x => x.Myttc);
                this.RaisePropertyChanged(x => x.MyNetttc);
                this.RaisePropertyChanged(x => x.Mylibelle2);
                this.RaisePropertyChanged(x => x.Mylibelle1);
                this.Mytotalttc = MyCurrentArticle.totalttcnet;
                this.RaisePropertyChanged(x => x.Mytotalttc);
            }
        }
    }

    /// <summary>
    /// Article amount mode. MyRemise holds a currency amount of discount on the line instead of a
    /// percentage.
    /// </summary>
    public virtual bool IsVRemiseArt
    {
        get
        {
            return _isvRemiseArt;
        }
        set
        {
            if (_isvRemiseArt == value) return;
            _isvRemiseArt = value;
            if (_isvRemiseArt == true)
            {
                IsRemiseArt = false;
                IsRemiseGlobal = false;
                IsVRemiseGlobal = false;
                IsRemiseTTC = false;
                IsRemiseTTCLigne = false;

                this.Mylibelle = @" ($) Remise Article";
                this.Mylibelle2 = @"% Remise Article";
                this.Mylibelle1 = @"Total TTC";
                this.RaisePropertyChanged(x => x.Mylibelle);
                // This local variable shadows the MyRemise property. calculeremiseArticle(0, true)
                // resets the in-memory line to zero discount and returns its undiscounted TTC.
                // Only this.MyRemise below refers to the property.
                decimal MyRemise=calculeremiseArticle(0, true);
                // The title and amounts below come from this re-read line, not from the object
                // that calculeremiseArticle just reset.
                MyCurrentArticle = Galvalia.Model.detcticket.GetProduitInfo(mycontext.detctickets.Where(x => x.detcticketid == MyCurrentArticle.detcticketid)).FirstOrDefault();
                this.mytitle = "($) Montant Remise Article " +
                    MyCurrentArticle.produitid.ToString() + "  " + MyCurrentArticle.produit.produitlibelle;
                this.Myttc = MyCurrentArticle.ttc;
                // Turns the stored percentage into an amount. Example: undiscounted TTC 120 and
                // stored remise 10 give 120 * 10 / 100 = 12. When the stored remise is 0, MyRemise
                // keeps whatever value it held before.
                if (MyCurrentArticle.remise>0)
                    this.MyRemise = (MyRemise * MyCurrentArticle.remise)/100;
                this.MyNetttc = MyCurrentArticle.totalttcnet;

                this.RaisePropertyChanged(x => x.IsVRemiseArt);
                this.RaisePropertyChanged(x => x.MyRemise);
                this.RaisePropertyChanged(x => x.Myttc);
                this.RaisePropertyChanged(x => x.MyNetttc);
                this.RaisePropertyChanged(x => x.Mylibelle2);
                this.RaisePropertyChanged(x => x.Mylibelle1);
                this.Mytotalttc = MyCurrentArticle.totalttcnet;
                this.RaisePropertyChanged(x => x.Mytotalttc);
            }
        }
    }
    /// <summary>
    /// Ticket-wide percentage mode. MyRemise starts from the ticket's stored remise and Myttc from
    /// the undiscounted ticket total.
    /// </summary>
    public bool IsRemiseGlobal
    {
        get
        {
            return _isRemiseGlobal;
        }
        set
        {
            if (_isRemiseGlobal == value) return;
            _isRemiseGlobal = value;
            if (_isRemiseGlobal == true)
            {
                IsRemiseArt = false;
                IsRemiseTTC = false;
                IsVRemiseGlobal = false;
                IsVRemiseArt = false;
                IsRemiseTTCLigne = false;

                this.Mylibelle = @"%Remise Global";
                this.Mylibelle2 = @"% Remise Global";
                this.Mylibelle1 = @"Total TTC";
                this.RaisePropertyChanged(x => x.Mylibelle);
                this.mytitle = "% Remise Global   Ticket N° " + MyCurrentTicket.cticketnumero.ToString();
                // IsRemiseTTC has just been set to false, so this runs the percentage path with 0.
                // Every line in Mydetctickets is reset in memory, and the call returns the
                // undiscounted TTC sum.
                this.Myttc = calculeremiseglobal(0, IsRemiseTTC);
                this.MyRemise = MyCurrentTicket.remise;
                this.MyNetttc = MyCurrentTicket.totalttc;
                this.RaisePropertyChanged(x => x.Myttc);
                this.RaisePropertyChanged(x => x.MyRemise);
                this.RaisePropertyChanged(x => x.Mylibelle2);
                this.RaisePropertyChanged(x => x.Mylibelle1);
                this.RaisePropertyChanged(x => x.mytitle);
                this.RaisePropertyChanged(x => x.IsRemiseGlobal);
                this.Mytotalttc = MyCurrentTicket.totalttc;
                this.RaisePropertyChanged(x => x.Mytotalttc);
            }
        }
    }

    /// <summary>
    /// Ticket-wide amount mode. MyRemise starts from the ticket's vremise, and MyRemise2 shows the
    /// stored percentage rounded to three places.
    /// </summary>
    public bool IsVRemiseGlobal
    {
        get
        {
            return _isvRemiseGlobal;
        }
        set
        {
            if (_isvRemiseGlobal == value) return;
            _isvRemiseGlobal = value;
            if (_isvRemiseGlobal == true)
            {
                IsRemiseArt = false;
                IsVRemiseArt = false;
                IsRemiseTTC = false;
                IsRemiseGlobal = false;
                IsRemiseTTCLigne = false;
                this.Mylibelle = @" ($) Remise Global";
                this.RaisePropertyChanged(x => x.Mylibelle);
                this.Mylibelle2 = @"% Remise Global";
                this.Mylibelle1 = @"Total TTC";

                this.mytitle = "($) Montant Remise Global   Ticket N° " + MyCurrentTicket.cticketnumero.ToString();
                // MyRemise is assigned before Myttc here. The amount-to-percentage step in
                // ValueChanged later divides by Myttc.
                this.MyRemise = MyCurrentTicket.vremise;
                // IsVRemiseGlobal is already true, so the amount path runs. An amount of 0 still
                // gives 0 % per line, so this returns the undiscounted ticket TTC, as in the
                // percentage mode.
                this.Myttc = calculeremiseglobal(0, IsVRemiseGlobal);
                this.MyRemise2 = decimal.Round(MyCurrentTicket.remise, 3);
                this.MyNetttc = MyCurrentTicket.totalttc;
                this.RaisePropertyChanged(x => x.Myttc);
                this.RaisePropertyChanged(x => x.MyRemise);
                this.RaisePropertyChanged(x => x.Mylibelle2);
                this.RaisePropertyChanged(x => x.Mylibelle1);
                this.RaisePropertyChanged(x => x.mytitle);
                this.RaisePropertyChanged(x => x.IsVRemiseGlobal);
                this.Mytotalttc = MyCurrentTicket.totalttc;
                this.RaisePropertyChanged(x => x.Mytotalttc);
            }
        }
    }

    /// <summary>
    /// Line-total mode. The keypad value is the desired net TTC for the current line, and
    /// ValueChanged turns it into a percentage against Myttc.
    /// </summary>
    public bool IsRemiseTTCLigne
    {
        get
        {
            return _isRemiseTTCligne;
        }
        set
        {
            if (_isRemiseTTCligne == value) return;
            _isRemiseTTCligne = value;
            if (_isRemiseTTCligne == true)
            {
                IsRemiseGlobal = false;
                IsRemiseArt = false;
                IsVRemiseGlobal = false;
                IsVRemiseArt = false;
                IsRemiseTTC=false;
                this.Mylibelle = @"($) Total Ligne";
                this.Mylibelle2 = @"% Remise Ligne";
                this.Mylibelle1 = @"Total TTC";
                this.RaisePropertyChanged(x => x.Mylibelle);
                this.mytitle = "Total TTC Article " +
                    MyCurrentArticle.produitid.ToString() + "  " + MyCurrentArticle.produit.produitlibelle;
                // Resets the current line to zero discount in memory and keeps its undiscounted
                // TTC as the reference. The title on the line above is built before the reload
                // that follows.
                this.Myttc = calculeremiseArticle(0,false);
                MyCurrentArticle = Galvalia.Model.detcticket.GetProduitInfo(mycontext.detctickets.Where(x => x.detcticketid == MyCurrentArticle.detcticketid)).FirstOrDefault();
                // The editable value starts at the line's current net total, while MyRemise2 shows
                // its stored percentage.
                this.MyRemise = MyCurrentArticle.totalttcnet;
                this.MyRemise2 = MyCurrentArticle.remise;
                this.MyNetttc = MyCurrentArticle.totalttcnet;
                this.RaisePropertyChanged(x => x.Myttc);
                this.RaisePropertyChanged(x => x.MyRemise);
                this.RaisePropertyChanged(x => x.Mylibelle2);
                this.RaisePropertyChanged(x => x.Mylibelle1);
                this.RaisePropertyChanged(x => x.mytitle);
                this.RaisePropertyChanged(x => x.IsRemiseTTC);
                this.Mytotalttc = MyCurrentArticle.totalttcnet;
                this.RaisePropertyChanged(x => x.Mytotalttc);
            }
        }
    }
    /// <summary>
    /// Ticket-total mode. The keypad value is the desired net TTC of the whole ticket, and
    /// ValueChanged derives one percentage for every line from it.
    /// </summary>
    public bool IsRemiseTTC
    {
        get
        {
            return _isRemiseTTC;
        }
        set
        {
            if (_isRemiseTTC == value) return;
            _isRemiseTTC = value;
            if (_isRemiseTTC == true)
            {
                IsRemiseGlobal = false;
                IsRemiseArt = false;
                IsVRemiseGlobal = false;
                IsVRemiseArt = false;
                IsRemiseTTCLigne = false;
                this.Mylibelle = @"($) Total Ticket";
                this.Mylibelle2 = @"% Remise Ticket";
                this.Mylibelle1 = @"Total TTC";
                this.RaisePropertyChanged(x => x.Mylibelle);
                this.mytitle = "Total Ticket  Ticket N° " + MyCurrentTicket.cticketnumero.ToString();
                // Undiscounted ticket TTC, kept as the reference against which the target total is
                // compared.
                this.Myttc = calculeremiseglobal(0, false);
                // The editable value starts at the ticket's current total TTC.
                this.MyRemise = MyCurrentTicket.totalttc;
                this.MyRemise2 = decimal.Round(MyCurrentTicket.remise, 3);
                this.MyNetttc = MyCurrentTicket.totalttc;
                this.RaisePropertyChanged(x => x.Myttc);
                this.RaisePropertyChanged(x => x.MyRemise);
                this.RaisePropertyChanged(x => x.Mylibelle2);
                this.RaisePropertyChanged(x => x.Mylibelle1);
                this.RaisePropertyChanged(x => x.mytitle);
                this.RaisePropertyChanged(x => x.IsRemiseTTC);
                this.Mytotalttc = MyCurrentTicket.totalttc;
                this.RaisePropertyChanged(x => x.Mytotalttc);
            }
        }
    }

    /// <summary>
    /// Net unit price mode. The keypad value is the desired net TTC per unit, and Myttc is the
    /// product's list unit price ttc_vente.
    /// </summary>
    public bool IsRemisePUTTCNet
    {
        get
        {
            return _isRemisePUTTCNet;
        }
        set
        {
            if (_isRemisePUTTCNet == value) return;
            _isRemisePUTTCNet = value;
            if (_isRemisePUTTCNet == true)
            {
                IsRemiseGlobal = false;
                IsRemiseArt = false;
                IsVRemiseGlobal = false;
                IsVRemiseArt = false;
                IsRemiseTTC = false;
                IsRemiseTTCLigne = false;
                this.Mylibelle = @"($) PU.TTC.NET";
                this.Mylibelle2 = @"% Remise Ligne";
                this.Mylibelle1 = @"PU.TTC";
                this.RaisePropertyChanged(x => x.Mylibelle);
                this.mytitle = "PU.TTC.NET Article " +
                    MyCurrentArticle.produitid.ToString() + "  " + MyCurrentArticle.produit.produitlibelle;
                // Myttc is read from the product before the line is reloaded. In ValueChanged it
                // serves as the undiscounted unit price.
                this.Myttc = MyCurrentArticle.produit.ttc_vente;
                MyCurrentArticle = Galvalia.Model.detcticket.GetProduitInfo(mycontext.detctickets.Where(x => x.detcticketid == MyCurrentArticle.detcticketid)).FirstOrDefault();
                // Net unit price is the net line total divided by the quantity, rounded to three
                // places. Example: 24 / 3 = 8.000. A quantity of 0 throws here, and the calling
                // command's catch reports it.
                this.MyRemise = decimal.Round(MyCurrentArticle.totalttcnet / MyCurrentArticle.qte,3);
                this.MyRemise2 = decimal.Round(MyCurrentArticle.remise, 3);
                this.MyNetttc =  decimal.Round(MyCurrentArticle.totalttcnet/MyCurrentArticle.qte, 3);
                this.RaisePropertyChanged(x => x.Myttc);
                this.RaisePropertyChanged(x => x.MyRemise);
                this.RaisePropertyChanged(x => x.Mylibelle2);
                this.RaisePropertyChanged(x => x.Mylibelle1);
                this.RaisePropertyChanged(x => x.mytitle);
                this.RaisePropertyChanged(x => x.IsRemisePUTTCNet);
                this.Mytotalttc = MyCurrentArticle.totalttcnet;
                this.RaisePropertyChanged(x => x.Mytotalttc);
            }
        }
    }

    /// <summary>
    /// Dialog title. The mode setters compose it from the line's product or the ticket number.
    /// </summary>
    public virtual string mytitle { get; set; }

    /// <summary>
    /// Caption of the edited field. Mylibelle1 and Mylibelle2 caption the reference total and the
    /// percentage.
    /// </summary>
    public virtual string Mylibelle { get; set; }

    public virtual string Mylibelle2 { get; set; }

    public virtual string Mylibelle1 { get; set; }
    private decimal _myremise;
    /// <summary>
    /// The value being typed. Its meaning depends on the active mode: a percentage, an amount, a
    /// target line or ticket total, or a unit price.
    /// </summary>
    public decimal MyRemise { get { return _myremise; } set
        {
            if (_myremise == value) return;
            _myremise = value;
            this.RaisePropertyChanged(x => x.MyRemise);
            // MyRemise and Entry set each other. The loop ends because each setter returns or
            // settles once the round trip yields the same value. Example: MyRemise = 12.5 sets
            // Entry to "12.5", which parses back to 12.5, and the unchanged-value check stops.
            Entry = MyRemise.ToString();
        } }
    /// <summary>
    /// The percentage shown beside the typed value. ValueChanged recomputes it for the amount and
    /// target-total modes.
    /// </summary>
    public virtual decimal MyRemise2 { get; set; }

    public virtual decimal Myttc { get; set; }

    public virtual decimal Myrem { get; set; }

    public virtual decimal MyNetttc { get; set; }

    public virtual decimal Mytotalttc { get; set; }

    /// <summary>
    /// The ticket being edited. It is read for its number, remise, vremise, totalttc, totalbrutht,
    /// totalavremise and its client's plafonremise.
    /// </summary>
    public Galvalia.Model.cticket MyCurrentTicket { get; set; }

    /// <summary>
    /// The ticket line being edited. The mode setters replace it with the reloaded row, and
    /// calculeremiseArticle mutates it in memory.
    /// </summary>
    public Galvalia.Model.detcticket MyCurrentArticle { get; set; }

    /// <summary>
    /// A one-item collection holding MyCurrentTicket, filled by ViewLoaded.
    /// </summary>
    private System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.cticket> CopyMyCurrentTicket { get; set; }

    public Galvalia.Model.detcticket _copyMyCurrentArticle;
    /// <summary>
    /// Keeps the first value assigned while the field is still null; later assignments are ignored.
    /// The change notification is raised on every assignment.
    /// </summary>
    public Galvalia.Model.detcticket CopyMyCurrentArticle
    {
        get
        {
            return _copyMyCurrentArticle;
        }
        set
        {
            if (_copyMyCurrentArticle == null)
                _copyMyCurrentArticle = value;
            this.RaisePropertyChanged(x => x.CopyMyCurrentArticle);
        }
    }

    /// <summary>
    /// The ticket's lines. The ticket-wide previews and Valider's ticket-wide branches enumerate
    /// it, so it must be set before those run.
    /// </summary>
    public System.Linq.IQueryable<Galvalia.Model.detcticket> Mydetctickets { get; set; }

    public virtual decimal Mytotalttcinit { get; set; }

    /// <summary>
    /// Registers the numeric text box. On first registration the next keypad press replaces the
    /// entry. Afterwards IsSelection follows whether the box reports an active selection.
    /// Exceptions are swallowed.
    /// </summary>
    public void SelectionChanged(Syncfusion.Windows.Shared.DoubleTextBox myspin2)
    {
        try
        {
            if (myspin2 == null) return;
            if (myspinedit == null)
            {
                myspinedit = myspin2;
                IsSelection = true;
            }
            else
            {
                myspinedit = myspin2;
                IsSelection = myspin2.IsSelectionActive;
            }
        }
        catch (Exception ex)
        { }
    }


    /// <summary>
    /// Runs when a popup view loads. A MyRemiseEditor starts in article percentage mode. Any other
    /// object is kept as the price popup, and stays null if it is not a MyPrixEditor.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void ViewLoaded(object obj)
    {
        try
        {
            if (obj == null) return;
            if (obj is Galvalia.Views.MyRemiseEditor)
            {
                // MyPopupRemise is kept so that Annuler can close it.
                MyPopupRemise = obj as Galvalia.Views.MyRemiseEditor;
                CopyMyCurrentTicket = new System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.cticket>();
                CopyMyCurrentTicket.Add(MyCurrentTicket);
                this.RaisePropertyChanged(x => x.CopyMyCurrentTicket);

                // CopyMyCurrentArticle keeps only the first non-null line it is given, so a later
                // ViewLoaded does not overwrite it.
                CopyMyCurrentArticle = MyPopupRemise.MyCurrentArticle;
                this.RaisePropertyChanged(x => x.CopyMyCurrentArticle);
                // Seeds the editor with the line's stored percentage before the mode switch below
                // reloads the line.
                MyRemise = MyCurrentArticle.remise;
                this.RaisePropertyChanged(x => x.MyRemise);
                MyRemise2 = MyRemise;
                this.RaisePropertyChanged(x => x.MyRemise2);

                // The same parameter object that the view's buttons send to TypeRemise. Here it
                // requests the article percentage mode, with the second value passed on to the
                // rights check.
                FindCommandParametersMultibleConverter.FindCommandParametersMultible paramm = new FindCommandParametersMultibleConverter.FindCommandParametersMultible();
                paramm.parametre1 = "remiseart";
                paramm.parametre2 = "003";

                // TypeRemise ends by focusing myspinedit. A text box must already be registered
                // through SelectionChanged or GetZoneRemise, or that call throws inside
                // TypeRemise's catch.
                TypeRemise(paramm);
                IsSelection = true;
                this.RaisePropertyChanged(x => x.IsSelection);
            }
            else
                MyPopupPrix = obj as Galvalia.Views.MyPrixEditor;
        }
        catch (Exception ex)
        { }
    }

    /// <summary>
    /// Closes whichever popups this view model holds. Both are closed when both were set.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void Annuler()
    {
        try
        {
            if (MyPopupRemise != null)
                MyPopupRemise.Close();
            if (MyPopupPrix != null)
                MyPopupPrix.Close();
        }
        catch (Exception ex)
        { DXMessageBox.Show(@"Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error); }
    }

    /// <summary>
    /// Switches the editing mode from a button. The first parameter is the mode tag and the second
    /// is passed to mydbinit.verifdroitcaisse; a false result ends the command silently.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void TypeRemise(object arg)
    {
        try
        {
            string _mytag = null;
            string _mytitle = null;
            if (arg == null) return;
            // The as-cast yields null for any other argument type. The next line then throws, and
            // the catch shows the error.
            FindCommandParametersMultibleConverter.FindCommandParametersMultible param = arg as FindCommandParametersMultibleConverter.FindCommandParametersMultible;
            if (param.parametre1 != null)
            {
                _mytag = param.parametre1.ToString();
            }
            if (param.parametre2 != null)
            {
                _mytitle = param.parametre2.ToString();
            }
            // This rights check runs before the switch, so it covers every tag.
            if (mydbinit.verifdroitcaisse(_mytitle) == false) return;
            // An unknown tag matches no case. The mode stays as it was, but Entry is still
            // refreshed below.
            switch (_mytag.ToString())
            {
                case @"remiseart":
                    if (MyCurrentArticle == null)
                    {
                        DXMessageBox.Show(@"Information", "Aucun article sélectionné !!", MessageBoxButton.OK, MessageBoxImage.Error); return;
                    }
                    IsRemiseArt = true;
                    break;
                // The article amount mode runs a second rights check with a fixed value, besides
                // the one above.
                case @"vremiseart":
                    // The second rights check must pass before the line is tested.
                    if (mydbinit.verifdroitcaisse(@"003") == false) return;
                    if (MyCurrentArticle == null)
                    {
                        DXMessageBox.Show(@"Information", "Aucun article sélectionné !!", MessageBoxButton.OK, MessageBoxImage.Error); return;
                    }
                    IsVRemiseArt = true;
                    break;
                case @"remiseglobal":
                    IsRemiseGlobal = true;
                    break;

                case @"vremiseglobal":
                    IsVRemiseGlobal = true;
                    break;
                case @"montantttc":
                    IsRemiseTTC = true;
                    break;

                case @"montantttcligne":
                    IsRemiseTTCLigne = true;
                    break;
                case @"puttcnet":
                    if (MyCurrentArticle == null)
                    {
                        DXMessageBox.Show(@"Information", "Aucun article sélectionné !!", MessageBoxButton.OK, MessageBoxImage.Error); return;
                    }
                    IsRemisePUTTCNet = true;
                    break;
            }
            // Entry is rebuilt from MyRemise, rounded to three places, so the keypad starts from
            // the value the mode loaded. Zero becomes "0", so the first digit typed replaces it
            // rather than appending.
            if (MyRemise == 0)
                Entry = "0";
            else
                Entry = decimal.Round(MyRemise, 3).ToString();
            this.RaisePropertyChanged(x => x.Entry);
            // Focusing and selecting all lets the next typed value replace the whole field.
            myspinedit.Focus();
            myspinedit.SelectAll();
        }
        catch (Exception ex)
        { DXMessageBox.Show(@"Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error); }

    }

    /// <summary>
    /// Registers and focuses the numeric text box without changing IsSelection.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void GetZoneRemise(Syncfusion.Windows.Shared.DoubleTextBox _myspinedit)
    {
        try
        {
            if (_myspinedit == null) return;
            myspinedit = _myspinedit;
            myspinedit.Focus();
        }
        catch (Exception ex)
        { DXMessageBox.Show(@"Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error); }
    }

    /// <summary>
    /// Forwards an editor value change to ValueChanged.
    /// </summary>
    private void Myspinedit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    { ValueChanged(); }

    /// <summary>
    /// Previews the result of the typed value in memory for the active mode; nothing is saved.
    /// Branches are tested in order, so if more than one flag is true the earlier branch wins. The
    /// text box is focused again afterwards in every case.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void ValueChanged()
    {
        try
        {
            // Article percentage or amount: the discount is recomputed on the current line only.
            if (IsRemiseArt == true || IsVRemiseArt == true)
            {
                // Resets the line to zero discount first, so totalttcnet below holds the
                // undiscounted line TTC.
                calculeremiseArticle(0, false);
                mydetcticket = MyCurrentArticle;
                MyRemise2 = MyRemise;
                this.RaisePropertyChanged(x => x.MyRemise2);
                decimal _qte = MyCurrentArticle.qte;
                // A zero or negative quantity ends the preview before any division by qte.
                if (_qte <= 0) return;
                decimal _totalht = MyCurrentArticle.totalht;
                if (IsRemiseArt == true)
                {
                    decimal _amontant = MyCurrentArticle.totalttcnet * MyRemise / 100;
                }
                decimal _totalhtnetligne = _totalht;
                decimal _htvente = MyCurrentArticle.produit.ht_vente;
                decimal _prcremise = MyRemise;
                // Amount mode converts the amount to a percentage of the undiscounted TTC.
                // Example: totalht 100 and tva 20 give totalttcnet 120, and an amount of 12 gives
                // 10 %.
                if (IsVRemiseArt == true)
                {
                    // decimal.Divide throws on a zero total, and the catch reports it.
                    _prcremise = decimal.Divide(MyRemise, MyCurrentArticle.totalttcnet) * 100;
                }
                MyRemise2 = decimal.Round(_prcremise,4);
                // Continuing the example: net HT = 100 * (1 − 10 / 100) = 90. Net TTC = 90 * 1.2 =
                // 108, and puttcnet = 108 / qte. This preview applies only tva, not taxe1 or
                // taxe2.
                decimal _hm = _totalht * (1 - _prcremise / 100);
                mydetcticket.remise = decimal.Round(_prcremise, 4);
                mydetcticket.totalhtnet = _hm;
                decimal _tauxtva = 0;
                decimal _nvTotalLig = _hm;
                if (MyCurrentArticle.tva > 0)
                {
                    _tauxtva = decimal.Divide(MyCurrentArticle.tva, 100);
                    decimal _tva = _nvTotalLig * _tauxtva;
                    _nvTotalLig = _nvTotalLig * (1 + _tauxtva);
                }
                MyNetttc = _nvTotalLig;
                mydetcticket.totalttcnet = MyNetttc;
                mydetcticket.puttcnet = MyNetttc / _qte;
            }
            else if(IsRemiseGlobal == true || IsVRemiseGlobal == true)
            {
                // Resets every line to zero discount in memory before the new rate is applied.
                calculeremiseglobal(0, false);
                MyRemise2 = MyRemise;
                this.RaisePropertyChanged(x => x.MyRemise2);
                // Percentage mode applies the typed rate to all lines and shows the resulting
                // ticket TTC.
                if (IsRemiseGlobal == true)
                {
                    decimal _montant = MyCurrentTicket.totalbrutht * MyRemise / 100;
                    MyNetttc = calculeremiseglobal(MyRemise2, false);
                }
                else
                {
                      // Amount mode turns the amount into a rate over the undiscounted total kept
                      // in Myttc. Example: 30 on 200 gives 15 %. A Myttc of 0 throws, and the
                      // catch reports it.
                      MyRemise2 = decimal.Round((MyRemise*100) / Myttc,4);
                    this.RaisePropertyChanged(x => x.MyRemise2);
                    MyNetttc = calculeremiseglobal(MyRemise2, false);
                    
                   
                }
            }
            else if(IsRemiseTTCLigne==true)
            {
                // Line-total mode: the typed value is the desired net line TTC. A zero reference
                // total ends the preview.
                if (Myttc == 0) return;
                MyNetttc = MyRemise;
                this.RaisePropertyChanged(x => x.MyNetttc);
                // Example: Myttc 120 and target 90 give 30, so MyRemise2 = 30 * 100 / 120 = 25. A
                // target above Myttc is clamped to a discount of 0.
                decimal remise = Myttc-MyNetttc;
                if (remise < 0) remise = 0;
                MyRemise2 = decimal.Round((remise * 100) / Myttc, 4);
                this.RaisePropertyChanged(x => x.MyRemise2);
                MyNetttc = calculeremiseArticle(MyRemise2, false);
            }
            else if (IsRemisePUTTCNet == true)
            {
                if (Myttc == 0) return;
                MyNetttc = MyRemise;
                this.RaisePropertyChanged(x => x.MyNetttc);
                // The quantity cancels out, so this is the unit-price gap scaled by qte. Example:
                // list price 10, target 8, qte 3 give 6 over 30, which is 20 %.
                decimal remise = (Myttc *MyCurrentArticle.qte)-(MyNetttc* MyCurrentArticle.qte);
                if (remise < 0) remise = 0;
                MyRemise2 = decimal.Round((remise * 100) / (Myttc * MyCurrentArticle.qte), 4);
                this.RaisePropertyChanged(x => x.MyRemise2);
                // With IsRemisePUTTCNet set, calculeremiseArticle returns the net unit price
                // instead of the line total, so MyNetttc shows a unit price here.
                MyNetttc = calculeremiseArticle(MyRemise2, false);
            }
            else
            {
                // Ticket-total mode, or no flag set: the typed value is the desired net ticket
                // TTC. One percentage is derived from it against Myttc and applied to every line.
                if (Myttc == 0) return;
                MyNetttc = MyRemise;
                this.RaisePropertyChanged(x => x.MyNetttc);
                decimal remise = Myttc - MyNetttc;
                if (remise < 0) remise = 0;
                MyRemise2 = decimal.Round((remise * 100) / Myttc, 4);
                this.RaisePropertyChanged(x => x.MyRemise2);
                MyNetttc = calculeremiseglobal(MyRemise2, false);
            }
        }
        catch (Exception ex)
        { DXMessageBox.Show(@"Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error); }
        finally
        {
            // Returning focus keeps the keypad and the text box in step after each preview.
            if (myspinedit != null)
                myspinedit.Focus();
        }
    }

    /// <summary>
    /// Applies one percentage (or, with IsVRemiseG, an amount per line) to every line in
    /// Mydetctickets in memory and returns the sum of the new net TTC values. Lines with zero HT
    /// are skipped. VAT comes from each row. Nothing is
    /// saved to the database here.
    /// </summary>
    private decimal calculeremiseglobal(decimal MyRemise, bool IsVRemiseG)
    {
        // Running sum of the new net TTC values. If an exception stops the loop, the sum so far is
        // returned.
        decimal _prix = 0;
        try
        {
            // Snapshot of Mydetctickets. Valider uses the same field.
            mycollectdetctickets = Mydetctickets;
            mycopy = new System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.detcticket>();

            foreach (Galvalia.Model.detcticket mycurrentrow in mycollectdetctickets)
            {
                decimal _totalht = mycurrentrow.totalht;
                // Example: totalht 50, tva 10 and rate 20 give net HT 40 and net TTC 44, which is
                // added to _prix.
                if (_totalht == 0) continue;
                decimal _prcremise = MyRemise;
                if (IsVRemiseG == true)
                {
                    // In amount mode each line converts the same amount against its own HT.
                    // Example: an amount of 10 gives 20 % on a line with HT 50 and 5 % on a line
                    // with HT 200.
                    _prcremise = decimal.Divide(MyRemise, _totalht) * 100;
                }
                decimal _hmligne = _totalht * (1 - _prcremise / 100);
                mycurrentrow.remise = _prcremise;
                mycurrentrow.totalhtnet = _hmligne;
                decimal _tauxtva = 0;
                decimal _nvTotalLig = _hmligne;
                if (mycurrentrow.tva > 0)
                {
                    _tauxtva = decimal.Divide(mycurrentrow.tva, 100);
                    decimal _tva = _nvTotalLig * _tauxtva;
                    _nvTotalLig = _nvTotalLig * (1 + _tauxtva);
                }
                _prix += _nvTotalLig;
                mycurrentrow.totalttcnet = _nvTotalLig;
                // mycopy collects the rows processed in this call. It is recreated at the top of
                // each call.
                mycopy.Add(mycurrentrow);
            }
        }
        catch (Exception ex)
        { }
        return _prix;
    }

    /// <summary>
    /// Recomputes the current line's net totals in memory for a rate, or for an amount when the
    /// flag is true, and returns the net TTC. Amount mode divides by the line's HT. Example:
    /// totalht 100, tva 20 and rate 25 give net HT 75 and net TTC 90.
    /// </summary>
    private decimal calculeremiseArticle(decimal MyRemise, bool IsVRemiseG)
    {
        decimal _return = 0;
        try
        {
            mydetcticket = MyCurrentArticle;

            mydetcticket = MyCurrentArticle;
            decimal _totalht = mydetcticket.totalht;
            // A line with zero HT returns 0 and is left untouched.
            if (_totalht == 0) return 0;
            decimal _prcremise = MyRemise;
            if (IsVRemiseG == true)
            {
                // A zero amount gives 0 %, which is how the amount-mode setter resets the line.
                _prcremise = decimal.Divide(MyRemise, _totalht) * 100;
            }
            decimal _hm = _totalht * (1 - _prcremise / 100);
            mydetcticket.remise = _prcremise;
            mydetcticket.totalhtnet = _hm;

            decimal _tauxtva = 0;
            decimal _nvTotalLig = _hm;
            if (MyCurrentArticle.tva > 0)
            {
                _tauxtva = decimal.Divide(MyCurrentArticle.tva, 100);
                decimal _tva = _nvTotalLig * _tauxtva;
                _nvTotalLig = _nvTotalLig * (1 + _tauxtva);
            }
            _return = _nvTotalLig;
            mydetcticket.totalttcnet = _nvTotalLig;
            // A quantity of 0 throws here after totalttcnet is already written. The catch then
            // returns the line total computed above.
            mydetcticket.puttcnet = _nvTotalLig / mydetcticket.qte;
            // In net unit price mode the caller receives the unit price rather than the line
            // total.
            if (IsRemisePUTTCNet == true) _return = mydetcticket.puttcnet;
        }
        catch (Exception ex)
        { }
        return _return;
    }

    #region Saisie

    /// <summary>
    /// Backing text of the keypad entry.
    /// </summary>
    private string _entry;
    /// <summary>
    /// Each assignment parses the text into MyRemise. An empty string gives 0, and text that does
    /// not parse in the current culture throws to the calling command.
    /// </summary>
    public virtual string Entry
    {
        get { return this._entry; }
        set
        {
            this._entry = value;
            // Clearing MyRemise to 0 makes its setter write "0" back, unless MyRemise was already
            // 0. Example: deleting the last digit of "7" leaves Entry as "0", not "".
            if (this._entry == "")
                MyRemise = 0;
            else
                MyRemise = (decimal)Convert.ToDouble(this._entry);
            this.RaisePropertyChanged(x => x.MyRemise);
        }
    }

    double _value;
    #region CurrentResultat
    /// <summary>
    /// Reads Entry as a double, with an empty entry as 0, and caches it in _value.
    /// </summary>
    public double CurrentResultat
    {
        get
        {
            if (Entry == "")
                _value = 0;
            else
                _value = Convert.ToDouble(Entry);
            return _value;
        }
    }
    #endregion // CurrentResultat

    /// <summary>
    /// Keypad digit. When IsSelection or Isfirst is set, the entry is first reset to "0". A "0"
    /// entry is replaced by the digit and any other entry gets it appended. Example: "12" plus "5"
    /// gives "125".
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void Button_Click(object obj)
    {
        try
        {
            // Resetting to "0" first means the next line replaces the whole value rather than
            // appending to a selected one.
            if (IsSelection == true || Isfirst == true)
                Entry = "0";
            string number = null;
            if (obj != null)
                number = obj as string;
            // This replacement stops a leading zero from sticking. Example: "0" then "7" gives
            // "7", not "07".
            if (Entry == "0")
                Entry = number;
            else
                Entry = Entry + number;
            _value = Convert.ToDouble(Entry);
            IsSelection = false;
            Isfirst = false;
        }
        catch (Exception)
        {
        }
    }


    /// <summary>
    /// Flips the sign of the entry. Example: "5" becomes "-5".
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void CalculateNegate_Click()
    {
        try
        {
            _value = Convert.ToDouble(Entry);
            _value = -_value;
            Entry = Convert.ToString(_value);
        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// Taken from the current culture when the view model is built. Entry parsing and
    /// decimal.ToString also follow the current culture, so they agree.
    /// </summary>
    string _decimalDelimiter = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

    /// <summary>
    /// Appends the decimal separator once. Example: "7" becomes "7." and parses to 7. MyRemise is
    /// unchanged, so its setter returns early and the trailing separator survives for the next
    /// digit.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void NumberDecimalDot_Click()
    {
        try
        {
            // A null Entry throws here, and the catch reports it.
            if (!this.Entry.Contains(this._decimalDelimiter))
            {
                this.Entry += this._decimalDelimiter;
            }
        }
        catch (Exception ex)
        { DXMessageBox.Show(@"Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error); }
    }

    /// <summary>
    /// Removes the last character. Example: "125" becomes "12". An empty entry throws inside
    /// Substring, and the catch swallows it.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void EditDeleteLast_Click()
    {
        try
        {
            // Assigning the shortened text re-runs the parse, so MyRemise follows the edit.
            Entry = Entry.Substring(0, Entry.Length - 1);

            if (string.IsNullOrEmpty(Entry))
            {
                Entry = "";
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Clears the entry. If MyRemise was not already 0, its setter writes "0" back into Entry.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void Del_Click()
    {
        try
        {
            Entry = "";
            _value = 0;
        }
        catch (Exception)
        {
        }
    }

    #endregion

    public decimal MyValeur { get; set; }

    /// <summary>
    /// Unit TTC price read from the price text box in ValiderPU, and from MyValeur in Valider's
    /// puttcnet branch.
    /// </summary>
    public decimal MyPrixU { get; set; }

    /// <summary>
    /// Saves a new unit TTC price for the current line with a direct SQL update, sets remise to 0,
    /// then refreshes the caisse and closes the price popup.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void ValiderPU(object arg)
    {
        try
        {
            if (arg == null) return;
            if (arg is Syncfusion.Windows.Shared.DoubleTextBox)
                this.MyPrixU = Convert.ToDecimal((arg as Syncfusion.Windows.Shared.DoubleTextBox).Value);
            else
                this.MyPrixU = 0;
            // A zero or negative price is rejected, and the popup stays open.
            if (this.MyPrixU <= 0)
            { DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, "Montant non valide !!", MessageBoxButton.OK, MessageBoxImage.Error); return; }
            using (var db = new Galvalia.Model.departmentContext())
            {
                try
                {
                    // Derives HT with tva only. Example: price 12 and tva 20 give ht 10; qte 3
                    // gives totalht 30 and total TTC 36.
                    decimal _ht = MyPrixU / ( 1+ MyCurrentArticle.tva / 100);
                    decimal _nHt = _ht * MyCurrentArticle.qte;
                    decimal _ttc =  MyPrixU * MyCurrentArticle.qte;
                   

                    db.Database.BeginTransaction();
                    // ExecuteSqlRaw turns the {0}…{7} placeholders into command parameters, so the
                    // values are not spliced into the SQL text.
                    db.Database.ExecuteSqlRaw("update detctickets set puttcnet={0}" +
                        ",ttc={1},ht={2},remise=0,totalht={3},totalhtnet={4}" +
                        ",totalttc={5},totalttcnet={6}" +
                        " where detcticketid={7}",
                        MyPrixU, MyPrixU, _ht, _nHt, _nHt, _ttc, _ttc, MyCurrentArticle.detcticketid);

                    db.Database.CommitTransaction();
                }
                catch (Exception ex)
                {

                    // Failures are rolled back while a transaction is open, and reported, and the popup stays open.
                    if (db.Database.CurrentTransaction != null)
                        db.Database.RollbackTransaction();
                    DXMessageBox.Show(@"Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            // The refresh and close run only after a successful commit; the inner catch returns
            // before them.
            caisseViewModel.DefaultCaisse.MyrefreshCaisse(@"myrefresh");
            MyPopupPrix.Close();
        }
        catch (Exception ex)
        { DXMessageBox.Show(@"Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error); }
    }

    /// <summary>
    /// Mode tag that selects the branch in Valider. A value matching no case writes nothing, but
    /// refresh and close still run.
    /// </summary>
    public string Mytype { get; set; }

    /// <summary>
    /// Validates the typed value against the caps, cost control and loyalty rules, then writes the
    /// new discount or price to the database in one transaction. The guarded returns leave the
    /// popup open. A cost-control failure in a ticket-wide loop skips the save, but the popup still
    /// closes.
    /// </summary>
    [DevExpress.Mvvm.DataAnnotations.Command]
    public void Valider(object arg)
    {
        // Holds the cost-control message raised inside a loop. The finally block shows it once the
        // switch has been left.
        string _message="";
        try
        {
            if (arg == null) return;
            decimal _nHt = 0;
            decimal _ttc = 0;
            // The ticket-wide branches below enumerate this snapshot of Mydetctickets.
            mycollectdetctickets = Mydetctickets;
            mycopy = new System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.detcticket>();


            if (arg is Syncfusion.Windows.Shared.DoubleTextBox)
                this.MyValeur = Convert.ToDecimal((arg as Syncfusion.Windows.Shared.DoubleTextBox).Value);
            else
                this.MyValeur = 0;
            // The percentage modes accept 0, which removes a discount. Every other mode needs a
            // value above zero.
            if (Mytype == @"remiseart" || Mytype == @"remiseglobal")
            {
                if (this.MyValeur < 0)
                {
                    DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption,"Montant non valide !!", MessageBoxButton.OK, MessageBoxImage.Error); return;
                }
            }
            if (Mytype != @"remiseart" && Mytype != @"remiseglobal")
            {
                if (this.MyValeur <= 0)
                {
                    DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, "Montant non valide !!", MessageBoxButton.OK, MessageBoxImage.Error); return;
                }
            }
            decimal _netht1 = 0;
            decimal _netttc1 = 0;
            decimal _fidelite = 0;

            Galvalia.Model.detcticket mdetcticket = null;
            using (var db = new Galvalia.Model.departmentContext())
            {
                try
                {
                    //récupérer le plafond de remise du client
                    decimal _calcul = 0;
                    // The client's cap is the starting point for the maximum discount percentage.
                    var plafonremisecasier = this.MyCurrentTicket.client.plafonremise;
                    var plafonremiseproduit = caisseViewModel.DefaultCaisse.SelectedProduct.remise_max;
                    // The product's remise_max replaces the client's cap when the client has none
                    // or the product's is positive and lower. Example: client 15 and product 10
                    // give 10; client 0 and product 8 give 8; both 0 means no cap, since the
                    // checks require a cap above 0.
                    if (plafonremisecasier ==0 || (plafonremiseproduit >0 && plafonremiseproduit <plafonremisecasier)) plafonremisecasier=plafonremiseproduit;
                    // Reads the current line from this call's own context. If no row matches, the
                    // next line throws into the catch below, which reports the error.
                    Galvalia.Model.detcticket currentrow = db.detctickets.Where(x => x.cticketid == MyCurrentArticle.cticketid &&
                    x.detcticketid == MyCurrentArticle.detcticketid).FirstOrDefault();
                    // The product rules below are read from MyCurrentArticle's product.
                    currentrow.produit = MyCurrentArticle.produit;
                    switch (Mytype)
                    {
                        case @"remiseart":
                        case @"vremiseart":
                        case @"montantttcligne":
                            // A product with isbloqueremvente cannot be discounted per line.
                            if (currentrow.produit.isbloqueremvente == true)
                            {
                                DXMessageBox.Show("Operation non autorisé");
                                return;
                            }
                            _nHt = currentrow.totalht;
                            // A zero-HT line ends the command without a message.
                            if (_nHt == 0) return;
                            // When a discount already exists, the row's net totals are recomputed
                            // in memory with tva only. The write below sets them again.
                            if (currentrow.remise > 0)
                            {
                                _netht1 = _nHt * (1 - currentrow.remise / 100);
                                currentrow.totalhtnet = _netht1;
                                _netttc1 = _netht1;
                                decimal _tauxtva = 0;
                                if (currentrow.tva > 0)
                                {
                                    _tauxtva = currentrow.tva;
                                    decimal _tva = _netttc1 * _tauxtva / 100;
                                    _netttc1 = _netttc1 * (1 + _tauxtva / 100);
                                }
                                currentrow.totalttcnet = _netttc1;
                            }
                            // Converts the typed value to a percentage. remiseart takes it as is.
                            // vremiseart divides the amount by the line's totalttc; example: 12 on
                            // 120 gives 10 %. montantttcligne is handled in the branch below.
                            if (Mytype == @"remiseart")
                                _calcul = this.MyValeur;
                            else if (Mytype == @"montantttcligne")
                            {
                                // Gross line TTC includes taxe1 and taxe2 on HT, then tva on that
                                // taxed base. Example: HT 100, no taxes and tva 20 give 120; a
                                // target of 90 gives 25 %.
                                decimal _myttc = _nHt * (1 + ((currentrow.taxe1 + currentrow.taxe2) / 100)) * (1 + currentrow.tva / 100);
                                decimal _prcremise1 = _myttc - this.MyValeur;
                                if (_prcremise1 < 0) _prcremise1 = 0;
                                if (_prcremise1 < 0) _prcremise1 = 0;
                                 _calcul = decimal.Round((_prcremise1 * 100) / _myttc, 4);
                            }
                            else
                                _calcul = this.MyValeur / currentrow.totalttc * 100;
                            // Example: cap 10 and a computed 12 % show the cap and stop without
                            // writing.
                            if (plafonremisecasier > 0 && _calcul > plafonremisecasier)
                            {
                                DXMessageBox.Show(@"Plafon Remise = " + plafonremisecasier.ToString("0.000")); return;
                            }
                            // Net HT after the discount.
                            _netht1 = _nHt * (1 - _calcul / 100);
                            // Net TTC compounds the taxes and tva the same way as the gross
                            // figure. Example: net HT 90, taxes totalling 5 and tva 20 give 90 *
                            // 1.05 * 1.2 = 113.4.
                            _netttc1 = _netht1 * (1 + ((currentrow.taxe1 + currentrow.taxe2) / 100)) * (1 + currentrow.tva / 100);
                            // With controlprixvente on and a positive ttc_achat, the net line TTC
                            // must stay at least ttc_achat * qte. Example: ttc_achat 30 and qte 3
                            // require at least 90.
                            if (mydbinit.controlprixvente == true && currentrow.produit.ttc_achat > 0 && _netttc1 < currentrow.produit.ttc_achat * currentrow.qte)
                            {
                                DXMessageBox.Show("Prix non Valide ,dépassement de cout");return;
                            }
                            // Loyalty points are the net TTC times nbrpoints / montant_achat. In
                            // these line branches the bloque flag is not consulted.
                            if (mydbinit.myconfigfidelite != null && mydbinit.myconfigfidelite.nbrpoints > 0)
                            {
                                Galvalia.Model.client myclt;
                                // The product checked for isfidelite is the caisse's
                                // SelectedProduct.
                                Galvalia.Model.produit myprod = caisseViewModel.DefaultCaisse.SelectedProduct;
                                if (myprod.isfidelite == false) _fidelite = 0;
                                else
                                {
                                    myclt = caisseViewModel.DefaultCaisse.Selectedclient;
                                    // Example: 1 point per 10 of purchase gives 0.1, so a net TTC
                                    // of 113.4 earns 11.34 points.
                                    decimal _coef = mydbinit.myconfigfidelite.nbrpoints / mydbinit.myconfigfidelite.montant_achat;
                                    if (mydbinit.myconfigfidelite.inclue_tarifclient == false)
                                    {
                                        // With inclue_tarifclient off, a client-specific price for
                                        // this product earns no points.
                                        if (mycontext.tarifclientdets.Where(x => x.clientid == myclt.clientid
                                            && x.produitid == myprod.produitid).FirstOrDefault() != null) _fidelite = 0;
                                        else
                                            _fidelite = _netttc1 * _coef;
                                    }
                                    else
                                    {
                                        // With inclue_remiseclient off, a client who has their own
                                        // remise earns no points.
                                        if (mydbinit.myconfigfidelite.inclue_remiseclient == false && myclt.remise > 0) _fidelite = 0;
                                        else
                                            _fidelite = _netttc1 * _coef;
                                    }

                                }
                            }

                            // The transaction opens only after every check has passed.
                            db.Database.BeginTransaction();

                            // Re-reads the row by line and ticket ids so the values below are
                            // written to the tracked entity.
                            mdetcticket = db.detctickets.Where(x => x.detcticketid == currentrow.detcticketid && x.cticketid ==
                            currentrow.cticketid).FirstOrDefault();
                            if (mdetcticket != null)
                            {
                                mdetcticket.remise = _calcul;
                                mdetcticket.totalhtnet = _netht1;
                                mdetcticket.vtaxe1 = _netht1 * mdetcticket.taxe1 / 100;
                                mdetcticket.vtaxe2 = _netht1 * mdetcticket.taxe2 / 100;
                                // vtva is tva on the base that already includes taxe1 and taxe2,
                                // matching the net TTC formula below.
                                mdetcticket.vtva = _netht1 * (1 + ((mdetcticket.taxe1 + mdetcticket.taxe2) / 100)) * mdetcticket.tva / 100;
                                mdetcticket.totalttcnet = _netht1 * (1 + ((mdetcticket.taxe1 + mdetcticket.taxe2) / 100)) * (1 + mdetcticket.tva / 100);
                                mdetcticket.puttcnet = mdetcticket.totalttcnet / mdetcticket.qte;
                                mdetcticket.totalfidelite = _fidelite;
                                // Marking the entity Modified makes SaveChanges update all of its
                                // columns.
                                db.detctickets.Attach(mdetcticket);
                                db.Entry(mdetcticket).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            }
                            db.SaveChanges();
                            db.Database.CommitTransaction();
                            break;

                        // Ticket-wide branches derive one percentage from the typed value and
                        // apply it to every line whose product is not blocked.
                        case @"montantttc":
                        case @"remiseglobal":
                        case @"vremiseglobal":
                            _nHt = this.MyCurrentTicket.totalbrutht;
                            // When some products are blocked, the rate is rescaled over the TTC of
                            // the other lines only, with return lines subtracted.
                            if (mycollectdetctickets.Where(x => x.produit.isbloqueremvente == true).FirstOrDefault() != null)
                            {
                                // Example: sales of 300 and returns of −50 on unblocked lines give
                                // a base of 300 − 50 = 250.
                                decimal _totalttcnotax = mycollectdetctickets.Where(x => x.produit.isbloqueremvente == false && x.retour == false).Sum(x => x.totalttc);
                                decimal _totalretourttcnotax = Math.Abs(
                                    mycollectdetctickets.Where(x => x.produit.isbloqueremvente == false && x.retour == true).Sum(x => x.totalttc));
                                _totalttcnotax = _totalttcnotax - _totalretourttcnotax;
                                if (_totalttcnotax <= 0)
                                {
                                    DXMessageBox.Show(@"Plafon Remise = " + plafonremisecasier.ToString("0.000")); return;
                                }
                                // Percentage mode turns the rate into an amount of totalavremise,
                                // then expresses it over the base. Example: totalavremise 400 at
                                // 10 % gives 40, and 40 * 100 / 250 = 16 % on unblocked lines.
                                if (Mytype == @"remiseglobal")
                                {
                                    _calcul = this.MyValeur;
                                    if (this.MyValeur > 0)
                                        _calcul = decimal.Round((decimal.Round((this.MyCurrentTicket.totalavremise *_calcul/100),6) * 100) / _totalttcnotax,6);
                                }
                                else if (Mytype == @"vremiseglobal")
                                {
                                    if (this.MyValeur > 0)
                                        _calcul = decimal.Round((this.MyValeur * 100) / _totalttcnotax, 6);
                                    else
                                        _calcul = 0;
                                }
                                else
                                {
                                    // Target-total mode: the gap between totalavremise and the
                                    // typed total, as a share of the base.
                                    if (this.MyValeur > 0)
                                        _calcul = decimal.Round(((this.MyCurrentTicket.totalavremise - this.MyValeur) * 100) / _totalttcnotax, 6);
                                    else
                                        _calcul = 0;
                                }
                            }
                            else if (Mytype == @"remiseglobal")
                                _calcul = this.MyValeur;
                            else if (Mytype == @"vremiseglobal")
                                _calcul = decimal.Round((this.MyValeur * 100) / this.MyCurrentTicket.totalavremise, 6);
                            else
                                _calcul = decimal.Round(((this.MyCurrentTicket.totalavremise - this.MyValeur) * 100) / this.MyCurrentTicket.totalavremise, 6);
                            // The ticket-wide cap check works like the line branch's, but it
                            // compares the derived rate.
                            if (plafonremisecasier > 0 && _calcul > plafonremisecasier)
                            {
                                DXMessageBox.Show(@"Plafon Remise = " + plafonremisecasier.ToString("0.000")); return;
                            }
                            // When no product is blocked, the rates above use totalavremise
                            // directly. Example: 200 with a target of 170 gives 15 %.
                            db.Database.BeginTransaction();
                            foreach (Galvalia.Model.detcticket myrow in mycollectdetctickets.Where(x => x.produit.isbloqueremvente == false))
                            {
                                // Math.Abs keeps net HT positive even for lines with a negative
                                // totalht.
                                _netht1 = Math.Abs(myrow.totalht) * (1 - _calcul / 100);
                                _netttc1 = _netht1 * (1 + ((myrow.taxe1 + myrow.taxe2) / 100)) * (1 + myrow.tva / 100);
                                // Here cost control compares the net unit TTC with ttc_achat.
                                if (mydbinit.controlprixvente == true && myrow.produit.ttc_achat > 0 && _netttc1 / myrow.qte < myrow.produit.ttc_achat)
                                {
                                    // Stops the loop. The break after the loop then skips
                                    // SaveChanges and the commit, so none of the rows changed so
                                    // far is saved.
                                    _message = $"Prix non Valide ,dépassement de cout {myrow.produit.produitlibelle}"; break;
                                }
                                // In the ticket-wide branches the points are also suppressed when
                                // myconfigfidelite.bloque is set.
                                if (mydbinit.myconfigfidelite != null && mydbinit.myconfigfidelite.bloque == false && mydbinit.myconfigfidelite.nbrpoints > 0)
                                {
                                    Galvalia.Model.client myclt;
                                    Galvalia.Model.produit myprod = myrow.produit;
                                    if (myprod.isfidelite == false) _fidelite = 0;
                                    else
                                    {
                                        myclt = caisseViewModel.DefaultCaisse.Selectedclient;
                                        decimal _coef = mydbinit.myconfigfidelite.nbrpoints / mydbinit.myconfigfidelite.montant_achat;
                                        if (mydbinit.myconfigfidelite.inclue_tarifclient == false)
                                        {
                                            if (mycontext.tarifclientdets.Where(x => x.clientid == myclt.clientid
                                            && x.produitid == myprod.produitid).FirstOrDefault() != null) _fidelite = 0;
                                            else
                                                _fidelite = _netttc1 * _coef;
                                        }
                                        else
                                        {
                                            if (mydbinit.myconfigfidelite.inclue_remiseclient == false && myclt.remise > 0) _fidelite = 0;
                                            else
                                                _fidelite = _netttc1 * _coef;
                                        }

                                    }
                                }

                                mdetcticket = db.detctickets.Where(x => x.detcticketid == myrow.detcticketid && x.cticketid ==
                              myrow.cticketid).FirstOrDefault();
                                if (mdetcticket != null)
                                {
                                    mdetcticket.remise = _calcul;
                                    mdetcticket.totalhtnet = _netht1;
                                    mdetcticket.vtaxe1 = _netht1 * mdetcticket.taxe1 / 100;
                                    mdetcticket.vtaxe2 = _netht1 * mdetcticket.taxe2 / 100;
                                    mdetcticket.vtva = _netht1 * (1 + ((mdetcticket.taxe1 + mdetcticket.taxe2) / 100)) * mdetcticket.tva / 100;
                                    mdetcticket.totalttcnet = _netht1 * (1 + ((mdetcticket.taxe1 + mdetcticket.taxe2) / 100)) * (1 + mdetcticket.tva / 100);
                                    mdetcticket.puttcnet = mdetcticket.totalttcnet / mdetcticket.qte;
                                    mdetcticket.totalfidelite = _fidelite;
                                    db.detctickets.Attach(mdetcticket);
                                    db.Entry(mdetcticket).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                }
                            }
                            // On a cost failure the transaction is neither saved nor committed. It
                            // ends when db is disposed.
                            if (_message != "") break;
                            db.SaveChanges();
                            db.Database.CommitTransaction();
                            break;
                        // Uses the same rate derivation as montantttc, but writes the discounted
                        // values as the new prices and totals with remise 0.
                        case @"montantttcsansremise":
                            _nHt = this.MyCurrentTicket.totalbrutht;
                            _calcul = 0;
                            if (mycollectdetctickets.Where(x => x.produit.isbloqueremvente == true).FirstOrDefault() != null)
                            {
                                decimal _totalttcnotax = mycollectdetctickets.Where(x => x.produit.isbloqueremvente == false && x.retour==false).Sum(x => x.totalttc);
                                decimal _totalretourttcnotax = Math.Abs(
                                mycollectdetctickets.Where(x => x.produit.isbloqueremvente == false && x.retour == true).Sum(x => x.totalttc));
                                _totalttcnotax = _totalttcnotax - _totalretourttcnotax;
                                if (_totalttcnotax <= 0)
                                {
                                    DXMessageBox.Show(@"Plafon Remise = " + plafonremisecasier.ToString("0.000")); return;
                                }
                                // Example: totalavremise 400, a target of 350 and a base of 250
                                // give 50 * 100 / 250 = 20 %.
                                _calcul = decimal.Round(((this.MyCurrentTicket.totalavremise - this.MyValeur) * 100) / _totalttcnotax, 6);
                            }
                            else
                                _calcul = decimal.Round(((this.MyCurrentTicket.totalavremise - this.MyValeur) * 100) / this.MyCurrentTicket.totalavremise, 6);

                            if (plafonremisecasier > 0 && _calcul > plafonremisecasier)
                            {
                                DXMessageBox.Show(@"Plafon Remise = " + plafonremisecasier.ToString("0.000")); return;
                            }
                            db.Database.BeginTransaction();
                            // Only lines whose product is not blocked are rewritten.
                            foreach (Galvalia.Model.detcticket myrow in mycollectdetctickets.Where(x => x.produit.isbloqueremvente == false))
                            {
                                _netht1 = Math.Abs(myrow.totalht) * (1 - _calcul / 100);
                                decimal _netht2 = _netht1;

                                _netttc1 = _netht1 * (1 + ((myrow.taxe1 + myrow.taxe2) / 100)) * (1 + myrow.tva / 100);
                                // Net unit values become the line's new ht and ttc. A quantity of
                                // 0 throws, and the catch reports it.
                                decimal _nhtunitaire_net = _netht2 / myrow.qte;
                                decimal _nttcunitaire_net = _netttc1 / myrow.qte;

                                if (mydbinit.controlprixvente == true && myrow.produit.ttc_achat > 0 && _nttcunitaire_net <
                                    myrow.produit.ttc_achat)
                                {
                                    _message = $"Prix non Valide ,dépassement de cout {myrow.produit.produitlibelle}"; break;
                                }
                                if (mydbinit.myconfigfidelite != null && mydbinit.myconfigfidelite.bloque == false && mydbinit.myconfigfidelite.nbrpoints > 0)
                                {
                                    Galvalia.Model.client myclt;
                                    Galvalia.Model.produit myprod = myrow.produit;
                                    if (myprod.isfidelite == false) _fidelite = 0;
                                    else
                                    {
                                        myclt = caisseViewModel.DefaultCaisse.Selectedclient;
                                        decimal _coef = mydbinit.myconfigfidelite.nbrpoints / mydbinit.myconfigfidelite.montant_achat;
                                        if (mydbinit.myconfigfidelite.inclue_tarifclient == false)
                                        {
                                            if (mycontext.tarifclientdets.Where(x => x.clientid == myclt.clientid
                                            && x.produitid == myprod.produitid).FirstOrDefault() != null) _fidelite = 0;
                                            else
                                                _fidelite = _netttc1 * _coef;
                                        }
                                        else
                                        {
                                            if (mydbinit.myconfigfidelite.inclue_remiseclient == false && myclt.remise > 0) _fidelite = 0;
                                            else
                                                _fidelite = _netttc1 * _coef;
                                        }

                                    }
                                }

                                mdetcticket = db.detctickets.Where(x => x.detcticketid == myrow.detcticketid && x.cticketid ==
                              myrow.cticketid).FirstOrDefault();
                                if (mdetcticket != null)
                                {
                                    // remise 0 with the reduced prices means the discount is
                                    // stored as the new price.
                                    mdetcticket.remise = 0;
                                    mdetcticket.ht = _nhtunitaire_net;
                                    mdetcticket.ttc = _nttcunitaire_net;
                                    mdetcticket.totalht = _netht1;
                                    mdetcticket.totalhtnet = _netht2;
                                    mdetcticket.vtaxe1 = _netht2 * mdetcticket.taxe1 / 100;
                                    mdetcticket.vtaxe2 = _netht2 * mdetcticket.taxe2 / 100;
                                    mdetcticket.vtva = _netht2 * (1 + ((mdetcticket.taxe1 + mdetcticket.taxe2) / 100)) * mdetcticket.tva / 100;
                                    mdetcticket.totalttcnet = _netht2 * (1 + ((mdetcticket.taxe1 + mdetcticket.taxe2) / 100)) * (1 + mdetcticket.tva / 100);
                                    // totalttc and totalttcnet end up equal because no discount
                                    // remains on the line.
                                    mdetcticket.totalttc = mdetcticket.totalttcnet;
                                    mdetcticket.puttcnet = mdetcticket.totalttcnet /mdetcticket.qte;
                                    mdetcticket.totalfidelite = _fidelite;
                                    db.detctickets.Attach(mdetcticket);
                                    db.Entry(mdetcticket).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                }
                            }
                            if (_message != "") break; ;
                            db.SaveChanges();
                            db.Database.CommitTransaction();
                            break;
                        // Sets the typed value as the net unit TTC price of the current line, with
                        // no remaining discount.
                        case @"puttcnet":
                            if (currentrow.produit.isbloqueremvente == true)
                            {
                                DXMessageBox.Show("Operation non autorisé");
                                return;
                            }
                            MyPrixU = this.MyValeur;
                            // Removes the taxes and tva from the unit price. Example: 12.6 with
                            // taxes totalling 5 and tva 20 gives 12.6 / (1.05 * 1.2) = 10.
                            _nHt = MyPrixU / ((1 + (currentrow.taxe1+currentrow.taxe2)/100)*(1+ currentrow.tva / 100));
                            // Math.Abs makes both totals positive whatever the sign of qte.
                            _netht1 = _nHt * Math.Abs(currentrow.qte);
                            _netttc1 = MyPrixU * Math.Abs(currentrow.qte);
                            // Cost control here compares the unit price directly with ttc_achat.
                            if (mydbinit.controlprixvente == true && currentrow.produit.ttc_achat > 0 && MyPrixU <
                                 currentrow.produit.ttc_achat)
                            {
                                DXMessageBox.Show("Prix non Valide ,dépassement de cout");
                                return;
                            }

                            if (mydbinit.myconfigfidelite != null && mydbinit.myconfigfidelite.nbrpoints > 0)
                            {
                                Galvalia.Model.client myclt;
                                // The loyalty rules use the caisse's SelectedProduct here as well.
                                Galvalia.Model.produit myprod = caisseViewModel.DefaultCaisse.SelectedProduct;
                                if (myprod.isfidelite == false) _fidelite = 0;
                                else
                                {
                                    myclt = caisseViewModel.DefaultCaisse.Selectedclient;
                                    decimal _coef = mydbinit.myconfigfidelite.nbrpoints / mydbinit.myconfigfidelite.montant_achat;
                                    if (mydbinit.myconfigfidelite.inclue_tarifclient == false)
                                    {
                                        if (mycontext.tarifclientdets.Where(x => x.clientid == myclt.clientid
                                            && x.produitid == myprod.produitid).FirstOrDefault() != null) _fidelite = 0;
                                        else
                                            _fidelite = _netttc1 * _coef;
                                    }
                                    else
                                    {
                                        if (mydbinit.myconfigfidelite.inclue_remiseclient == false && myclt.remise > 0) _fidelite = 0;
                                        else
                                            _fidelite = _netttc1 * _coef;
                                    }

                                }
                            }

                            // The write matches the one in ValiderPU, but it also fills vtaxe1,
                            // vtaxe2, vtva and totalfidelite.
                            db.Database.BeginTransaction();
                            mdetcticket = db.detctickets.Where(x => x.detcticketid == currentrow.detcticketid && x.cticketid ==
                            currentrow.cticketid).FirstOrDefault();
                            if (mdetcticket != null)
                            {
                                mdetcticket.remise = 0;
                                mdetcticket.ht = _nHt;
                                mdetcticket.ttc = MyPrixU;
                                mdetcticket.totalht = _netht1;
                                mdetcticket.totalhtnet = _netht1;
                                mdetcticket.vtaxe1 = _netht1 * mdetcticket.taxe1 / 100;
                                mdetcticket.vtaxe2 = _netht1 * mdetcticket.taxe2 / 100;
                                mdetcticket.vtva = _netht1 * (1 + ((mdetcticket.taxe1 + mdetcticket.taxe2) / 100)) * mdetcticket.tva / 100;
                                mdetcticket.totalttcnet = _netttc1;
                                mdetcticket.totalttc = _netttc1;
                                mdetcticket.puttcnet = MyPrixU;
                                mdetcticket.totalfidelite = _fidelite;
                                db.detctickets.Attach(mdetcticket);
                                db.Entry(mdetcticket).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            }
                            db.SaveChanges();
                            db.Database.CommitTransaction();
                            break;


                    }
                }
                catch (Exception ex)
                {
                    // The rollback runs only while a transaction is open and the database is
                    // reachable; the error is shown in every case.
                    if (db.Database.CurrentTransaction != null && db.Database.CanConnect() == true)
                        db.Database.RollbackTransaction();
                    DXMessageBox.Show(ex.Message);
                }
                finally
                {
                    if(_message !="")DXMessageBox.Show(_message);
                }
            }
           
            // Refreshes the caisse and closes the price popup. This needs ViewLoaded to have
            // stored a MyPrixEditor; otherwise the close throws into the outer catch.
            caisseViewModel.DefaultCaisse.MyrefreshCaisse(@"myrefresh");
            MyPopupPrix.Close();
        }
        catch (Exception ex)
        {
            if(ex !=null)
            {
                // This one transaction message is not shown; every other error is.
                if (ex.Message != "The connection does not have any active transactions.")
                    DXMessageBox.Show(@"Erreur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);}
        }
    }
    /// <summary>
    /// Rows touched by the latest calculeremiseglobal or Valider call.
    /// </summary>
    private System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.detcticket> mycopy = new System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.detcticket>();

    #region Fields

    /// <summary>
    /// Popups captured by ViewLoaded and closed by Annuler, ValiderPU and Valider.
    /// </summary>
    private Galvalia.Views.MyRemiseEditor MyPopupRemise;
    private Galvalia.Views.MyPrixEditor MyPopupPrix;
    /// <summary>
    /// Numeric text box registered by SelectionChanged or GetZoneRemise. TypeRemise and
    /// ValueChanged focus it.
    /// </summary>
    private Syncfusion.Windows.Shared.DoubleTextBox myspinedit;

    #endregion // Fields


    #region Construction

    /// <summary>
    /// ViewModelSource builds the generated subclass. The RaisePropertyChanged calls in this class
    /// rely on an instance created this way.
    /// </summary>
    public static MyPopupRemiseViewModel Create()
    {
        return DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new MyPopupRemiseViewModel());
    }

    public MyPopupRemiseViewModel()
    {
    }

    #endregion // Construction

    /// <summary>
    /// The mode flags' backing fields are public. Assigning them directly bypasses the setters and
    /// their cross-clearing and loading.
    /// </summary>
    public Galvalia.Model.cticket _copyMyCurrentTicket;
    public bool _isRemiseArt;
    /// <summary>
    /// True until the first keypad digit, so that digit replaces the starting value instead of
    /// being appended.
    /// </summary>
    public bool Isfirst = true;

    public bool _isvRemiseArt;

    public bool _isRemiseGlobal;

    public bool _isvRemiseGlobal;

    public bool _isRemiseTTCligne;

    public bool _isRemisePUTTCNet;

    public bool _isRemiseTTC;

    /// <summary>
    /// The line that calculeremiseArticle and ValueChanged last worked on.
    /// </summary>
    Galvalia.Model.detcticket mydetcticket = null;

    /// <summary>
    /// Snapshot of Mydetctickets taken by calculeremiseglobal and Valider.
    /// </summary>
    private System.Linq.IQueryable<Galvalia.Model.detcticket> mycollectdetctickets = null;
};
