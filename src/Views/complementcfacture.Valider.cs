/*
 * Writes the edits made in this window back onto one stored document row, then closes the window.
 * The click handler opens a new departmentContext for each click. It picks the table from Mytypeid
 * and the row from Mydocumentid. It copies the current control values and the My-prefixed
 * identifier members onto that row, then saves. Each table gets its own subset of fields. If
 * anything throws, the message is shown, nothing is closed, and the user can try again.
 */
using System;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views;
/// <summary>
/// Logique d'interaction pour complementcfacture.xaml
/// </summary>
public partial class complementcfacture : Window
{
    private void bvalider_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Typed dynamic because each case assigns a different entity type. Every property
            // write below is therefore bound at run time. A property the entity lacks throws at
            // click time instead of failing to compile, and that exception lands in the catch
            // below.
            dynamic p;
            // The context lives only for this click, so the entity is tracked and saved within
            // this block and disposed before the window closes.
            using (var dep = new departmentContext())
            {
                // A Mytypeid that matches no case saves nothing, but execution still reaches
                // Close, so the window shuts without any message.
                switch (Mytypeid)
                {
                    case 3:
                        // FirstOrDefault yields null when no row has this id. The null check then
                        // skips the save, and the window still closes silently.
                        p = dep.cfactures.Where(x => x.cfactureid == Mydocumentid).FirstOrDefault();
                        if (p != null)
                        {
                            p.description = txtdescription.Text;
                            p.modalitereglementid = Mymodaliteid;
                            p.agencebid = Mybanqueid;
                            p.chauffeurid = Mychauffeurid;
                            p.vehiculeid = Myvehiculeid;
                            p.deviseid = Mydeviseid;
                            // Only the cfactures case writes tauxrs, retenuevalide and
                            // commandevise. The other tables never receive these three control
                            // values.
                            p.tauxrs = txttauxrs.Value;
                            p.trajet = txttrajet.Text;
                            p.chauffeurlibelle = txtchauffeurlibelle.Text;
                            p.vehiculelibelle = txtvehiculelibelle.Text;
                            p.numerointerne = txtnuminterne.Text;
                            // IsChecked is a nullable bool, and .Value throws
                            // InvalidOperationException when it is null. In that case the catch
                            // shows the message and the row is not saved.
                            p.retenuevalide = txtretenuevalide.IsChecked.Value;
                            p.commandevise = txtcommandevise.IsChecked.Value;
                            // Stores the combo's position, not an item value. Nothing selected
                            // gives -1. Only this case and the cdeviss case write langueid.
                            p.langueid = combolangue.SelectedIndex;
                            // The row is already tracked from the query. Setting Modified flags
                            // every property, so the update writes all columns, not just the ones
                            // assigned above.
                            dep.Entry(p).State = EntityState.Modified;
                            // Any database failure here propagates to the catch before Close runs,
                            // leaving the window open with the entered values intact.
                            dep.SaveChanges();
                        }
                        break;
                    case 2:
                        // cbls, cblts, ccommandes, ctickets, cbrs and cavoirs all receive the same
                        // ten fields: description, payment mode, bank agency, driver, vehicle,
                        // currency, route, the two label texts and the internal number.
                        p = dep.cbls.Where(x => x.cblid == Mydocumentid).FirstOrDefault();
                        if (p != null)
                        {
                            p.description = txtdescription.Text;
                            p.modalitereglementid = Mymodaliteid;
                            p.agencebid = Mybanqueid;
                            p.chauffeurid = Mychauffeurid;
                            p.vehiculeid = Myvehiculeid;
                            p.deviseid = Mydeviseid;
                            p.trajet = txttrajet.Text;
                            p.chauffeurlibelle = txtchauffeurlibelle.Text;
                            p.vehiculelibelle = txtvehiculelibelle.Text;
                            p.numerointerne = txtnuminterne.Text;
                            dep.Entry(p).State = EntityState.Modified;
                            dep.SaveChanges();
                        }
                        break;
                    // Same field set as the cbls case, applied to cblts rows keyed by cbltid.
                    case 22:
                        p = dep.cblts.Where(x => x.cbltid == Mydocumentid).FirstOrDefault();
                        if (p != null)
                        {
                            p.description = txtdescription.Text;
                            p.modalitereglementid = Mymodaliteid;
                            p.agencebid = Mybanqueid;
                            p.chauffeurid = Mychauffeurid;
                            p.vehiculeid = Myvehiculeid;
                            p.deviseid = Mydeviseid;
                            p.trajet = txttrajet.Text;
                            p.chauffeurlibelle = txtchauffeurlibelle.Text;
                            p.vehiculelibelle = txtvehiculelibelle.Text;
                            p.numerointerne = txtnuminterne.Text;
                            dep.Entry(p).State = EntityState.Modified;
                            dep.SaveChanges();
                        }
                        break;
                    case 1:
                        p = dep.ccommandes.Where(x => x.ccommandeid == Mydocumentid).FirstOrDefault();
                        if (p != null)
                        {
                            p.description = txtdescription.Text;
                            p.modalitereglementid = Mymodaliteid;
                            p.agencebid = Mybanqueid;
                            p.chauffeurid = Mychauffeurid;
                            p.vehiculeid = Myvehiculeid;
                            p.deviseid = Mydeviseid;
                            p.trajet = txttrajet.Text;
                            p.chauffeurlibelle = txtchauffeurlibelle.Text;
                            p.vehiculelibelle = txtvehiculelibelle.Text;
                            p.numerointerne = txtnuminterne.Text;
                            dep.Entry(p).State = EntityState.Modified;
                            dep.SaveChanges();
                        }
                        break;
                    // The cdeviss case is the only one that writes delaioption, delailivraison,
                    // objetrevision and nb. It also sets langueid, like the cfactures case.
                    case 0:
                        p = dep.cdeviss.Where(x => x.cdevisid == Mydocumentid).FirstOrDefault();
                        if (p != null)
                        {
                            // Each of these four fields takes the raw text of its control, so an
                            // empty box stores an empty string rather than leaving the old value.
                            p.delaioption = txtdelaioption.Text;
                            p.delailivraison = txtdelailivraison.Text;
                            p.objetrevision = txtobjrevision.Text;
                            p.nb = txtnb.Text;
                            p.agencebid = Mybanqueid;
                            p.description = txtdescription.Text;
                            p.modalitereglementid = Mymodaliteid;
                            p.chauffeurid = Mychauffeurid;
                            p.vehiculeid = Myvehiculeid;
                            p.deviseid = Mydeviseid;
                            p.trajet = txttrajet.Text;
                            p.chauffeurlibelle = txtchauffeurlibelle.Text;
                            p.vehiculelibelle = txtvehiculelibelle.Text;
                            p.numerointerne = txtnuminterne.Text;
                            p.langueid = combolangue.SelectedIndex;
                            dep.Entry(p).State = EntityState.Modified;
                            dep.SaveChanges();
                        }
                        break;
                    // The ctickets, cbrs and cavoirs cases assign agencebid after chauffeurid.
                    // Order does not matter here, since nothing is read back before SaveChanges.
                    case 4:
                        p = dep.ctickets.Where(x => x.cticketid == Mydocumentid).FirstOrDefault();
                        if (p != null)
                        {
                            p.description = txtdescription.Text;
                            p.modalitereglementid = Mymodaliteid;
                            p.chauffeurid = Mychauffeurid;
                            p.agencebid = Mybanqueid;
                            p.vehiculeid = Myvehiculeid;
                            p.deviseid = Mydeviseid;
                            p.trajet = txttrajet.Text;
                            p.chauffeurlibelle = txtchauffeurlibelle.Text;
                            p.vehiculelibelle = txtvehiculelibelle.Text;
                            p.numerointerne = txtnuminterne.Text;
                            dep.Entry(p).State = EntityState.Modified;
                            dep.SaveChanges();
                        }
                        break;
                    case 5:
                        p = dep.cbrs.Where(x => x.cbrid == Mydocumentid).FirstOrDefault();
                        if (p != null)
                        {
                            p.description = txtdescription.Text;
                            p.modalitereglementid = Mymodaliteid;
                            p.chauffeurid = Mychauffeurid;
                            p.agencebid = Mybanqueid;
                            p.vehiculeid = Myvehiculeid;
                            p.deviseid = Mydeviseid;
                            p.trajet = txttrajet.Text;
                            p.chauffeurlibelle = txtchauffeurlibelle.Text;
                            p.vehiculelibelle = txtvehiculelibelle.Text;
                            p.numerointerne = txtnuminterne.Text;
                            dep.Entry(p).State = EntityState.Modified;
                            dep.SaveChanges();
                        }
                        break;
                    case 6:
                        p = dep.cavoirs.Where(x => x.cavoirid == Mydocumentid).FirstOrDefault();
                        if (p != null)
                        {
                            p.description = txtdescription.Text;
                            p.modalitereglementid = Mymodaliteid;
                            p.chauffeurid = Mychauffeurid;
                            p.agencebid = Mybanqueid;
                            p.vehiculeid = Myvehiculeid;
                            p.deviseid = Mydeviseid;
                            p.trajet = txttrajet.Text;
                            p.chauffeurlibelle = txtchauffeurlibelle.Text;
                            p.vehiculelibelle = txtvehiculelibelle.Text;
                            p.numerointerne = txtnuminterne.Text;
                            dep.Entry(p).State = EntityState.Modified;
                            dep.SaveChanges();
                        }
                        break;
                    // bonsorties rows get no payment mode, bank agency or currency. Only
                    // description, driver, vehicle, route, labels and internal number are written.
                    case 7:
                        p = dep.bonsorties.Where(x => x.bonsortieid == Mydocumentid).FirstOrDefault();
                        if (p != null)
                        {
                            p.description = txtdescription.Text;
                            p.chauffeurid = Mychauffeurid;
                            p.vehiculeid = Myvehiculeid;
                            p.trajet = txttrajet.Text;
                            p.chauffeurlibelle = txtchauffeurlibelle.Text;
                            p.vehiculelibelle = txtvehiculelibelle.Text;
                            p.numerointerne = txtnuminterne.Text;
                            dep.Entry(p).State = EntityState.Modified;
                            dep.SaveChanges();
                        }
                        break;
                    // bonentrees rows are the narrowest case: only description and the internal
                    // number change.
                    case 8:
                        p = dep.bonentrees.Where(x => x.bonentreeid == Mydocumentid).FirstOrDefault();
                        if (p != null)
                        {
                            p.description = txtdescription.Text;
                            p.numerointerne = txtnuminterne.Text;
                            dep.Entry(p).State = EntityState.Modified;
                            dep.SaveChanges();
                        }
                        break;
                }

            }
            // Reached after every completed case, including a missing row or an unknown Mytypeid,
            // because none of them throws.
            Close();
        }
        catch (Exception ex)
        {
            // Only the exception message is shown. The window stays open, and the context has
            // already been disposed by the using block.
            DXMessageBox.Show(ex.Message);
        }
    }
}
