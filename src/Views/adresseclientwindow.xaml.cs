/*
 * Lets the user list, add, edit and delete the addresses of one client, whose id is passed to the
 * constructor. LoadAdresses reads that client's rows without tracking into AdresseList, then puts
 * a fresh unsaved address in SelectedAdresse. Each save or delete opens its own short-lived
 * context and ends by calling LoadAdresses again. IsEditMode, ModeTexte and ModeCouleur are
 * derived from SelectedAdresse; the class raises no change notifications, so RefreshContext
 * rebinds the whole DataContext to make those values be read again.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Media;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Galvalia.Model;
using Galvalia.Views;
using SortDescription = System.ComponentModel.SortDescription;
using DockState = Syncfusion.Windows.Tools.Controls.DockState;
using DevExpress.Mvvm.Native;
using System.Data.Common;
using MimeKit;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;

#pragma warning disable 1591

namespace Galvalia.Views;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;
using System.Net.Http;
using System.Net.Http.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.Windows.Tools.Controls;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;




public partial class AdresseClientWindow : UserControl
{
    /// <summary>
    /// Used only to read the list; every write goes through a separate context created for that
    /// operation.
    /// </summary>
    private departmentContext _db = new();
    private long _clientId;
    public ObservableCollection<Model.adresseclientdet> AdresseList { get; set; } = new();

    /// <summary>
    /// Starts as an empty object whose id is 0, so the control opens in add mode.
    /// </summary>
    public Model.adresseclientdet SelectedAdresse { get; set; } = new();

    public AdresseClientWindow(long clientId)
    {
        try
        {
            InitializeComponent();
          
            _clientId = clientId;
            DataContext = this;

            LoadAdresses();
        }
        catch (Exception ex)
        {
        }
    }
    /// <summary>
    /// An id of 0 marks an address not yet saved. For example, the object made by LoadAdresses
    /// gives false, shows "➕ Mode Ajout" in green and makes Valider_Click insert it. An address
    /// read from the database with id 12 gives true and leads to an update.
    /// </summary>
    public bool IsEditMode =>
    SelectedAdresse != null && SelectedAdresse.adresseclientdetid > 0;

    public string ModeTexte =>
        IsEditMode ? "✏️ Mode Modification" : "➕ Mode Ajout";

    public Brush ModeCouleur =>
        IsEditMode ? Brushes.DarkOrange : Brushes.Green;

    private void LoadAdresses()
    {
        try
        {

            // AsNoTracking keeps these objects detached from _db, so the update path loads a
            // tracked copy by id in a new context instead of saving them directly.
            var list = _db.adresseclientdets
                .AsNoTracking()
                .Where(x => x.clientid == _clientId)
                .ToList();

            // The same collection instance is emptied and refilled, so anything bound to it keeps
            // its reference.
            AdresseList.Clear();

            foreach (var a in list)
                AdresseList.Add(a);

            // 🔥 GARDE UN OBJET DISPONIBLE POUR NOUVELLE SAISIE
            SelectedAdresse = new Model.adresseclientdet
            {
                clientid = _clientId
            };

            // Without this rebind the form and the mode label would keep showing the previous
            // SelectedAdresse.
            RefreshContext();
        }   catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    private void Valider_Click(object sender, RoutedEventArgs e)
    {
        try

        {
            if (IsEditMode)
            {
                // Only the seven editable fields are copied onto the tracked entity, so clientid
                // and the key stay as stored. If the row was deleted meanwhile, Find returns null
                // and nothing is written.
                using (Model.departmentContext ctx = new Model.departmentContext())
                {
                    // 🔥 Recharger l'objet en tracking

                    var entity =
                        ctx.adresseclientdets.Find(SelectedAdresse.adresseclientdetid);

                    if (entity != null)
                    {
                        entity.libelle = SelectedAdresse.libelle;
                        entity.adresse = SelectedAdresse.adresse;
                        entity.ville = SelectedAdresse.ville;
                        entity.tel = SelectedAdresse.tel;
                        entity.email = SelectedAdresse.email;
                        entity.latitude = SelectedAdresse.latitude;
                        entity.longitude = SelectedAdresse.longitude;

                        ctx.SaveChanges();
                    }
                }
            }
            else
            {
                // Ties the new row to this window's client whatever clientid the bound object
                // carries.
                SelectedAdresse.clientid = _clientId;

                using (Model.departmentContext ctx = new Model.departmentContext())
                {
                    ctx.adresseclientdets.Add(SelectedAdresse);
                    ctx.SaveChanges();
                }
            }

        }catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        // Runs only after a successful save; on error the message is shown and the typed values
        // are kept.
        LoadAdresses(); // 🔁 Recharge
    }
    private void NouvelleAdresse_Click(object sender, RoutedEventArgs e)
    {
        try

        {
            // 🔥 Crée une nouvelle entité
            SelectedAdresse = new Model.adresseclientdet
            {
                clientid = _clientId
            };

            RefreshContext();

        }catch (Exception ex)
        {
        }
    }
   
    private void RefreshContext()
    {
        // Setting null first forces every binding to re-evaluate; assigning the same object again
        // would not refresh them.
        DataContext = null;
        DataContext = this;
    }

    private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the grid's focused row, not SelectedAdresse, so the deleted row is the one
                // focused in the grid.
                var MyCurrentItem = gridAdresses.CurrentItem as Model.adresseclientdet;
                if ((MyCurrentItem == null))
                {
                    return;
                }
                if ((DevExpress.Xpf.Core.DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No))
                {
                    return;
                }
                using (Model.departmentContext ctx = new Model.departmentContext())
                {
                    // Looked up again by id in a fresh context because the grid row is untracked.
                    // If the row is already gone, nothing is removed, but the list is still
                    // reloaded.
                    var item = ctx.adresseclientdets.Where(x => x.adresseclientdetid == MyCurrentItem.adresseclientdetid).FirstOrDefault();
                    if ((item != null))
                    {
                        ctx.adresseclientdets.Remove(item);
                        ctx.SaveChanges();
                    }
                }
                LoadAdresses();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
}
