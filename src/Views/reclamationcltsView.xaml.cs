/*
 * A window listing the complaints of the one client whose client code is passed to the
 * constructor, with that client's name as the title.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Galvalia.Model;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for reclamationcltsView.xaml

    public partial class reclamationcltsView : Window
    {
        departmentContext _context;
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; }
        }
        /// <summary>
        /// ToList runs the query inside the using block, so the results exist before the context is
        /// disposed. If no client has the code, reading nom on null throws, the grid is left
        /// unfilled, and the error appears in a message box.
        /// </summary>
        public reclamationcltsView(string code)
        {
            try
            {
                InitializeComponent();
                using (var ctx = new departmentContext())
                {
                    var reclamations = reclamationclt.GetInfo(ctx.reclamationclts.Where(x => x.client.clientcode == code), 0, 0, 0).ToList();
                    Title = ctx.clients.Where(x => x.clientcode == code).FirstOrDefault().nom;
                    grid.ItemsSource = reclamations;
                }


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
  }
}
