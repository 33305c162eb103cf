  /*
   * Rolls the rows of summarydata up into synthesevente rows along one dimension per method:
   * supplier within a point of sale, type, year, day, week, month, article, elements of one
   * article, category or colour. Each method sums qte, totalttc, totalttcnet and totalhtnet per
   * group. It also computes a percentage share, read against totalqte when libperformance is "qte"
   * and against totalttc otherwise. The grouping runs on the calling thread. The finished list is
   * then posted through Dispatcher.BeginInvoke to replace the contents of syntheses on the UI
   * thread. So summarydata, libperformance, totalqte and totalttc must already be set before any
   * of these methods is called.
   */
  using System;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Net.Mail;
  using System.Net.Mime;
  using System.Windows.Threading;
  using Galvalia.Model;
  using System.Windows.Controls.Primitives;
  using System.Security.RightsManagement;
  using DevExpress.Xpf.Core.Native;
  using System.Windows.Media.Media3D;
  using System.Windows.Media.Animation;
  using System.Security.Policy;
  
  namespace Galvalia.Views
  {
      /// <summary>
      /// Logique d'interaction pour syntheseventeView.xaml
      /// </summary>
      public partial class syntheseventeView : UserControl, INotifyPropertyChanged
      {
          #region declarations
  
          #endregion
     
      
  
  
  
          #region manage
  
          /// <summary>
          /// Keeps every row of the current pointventeid, whatever its savendudossierticket flag,
          /// and gives one line per supplier of that point of sale.
          /// </summary>
          private void loadpointvente()
          {
              var z = summarydata.Where(i => i.pointventeid == pointventeid).ToList();
              // fournisseurid is nullable here, so rows without a supplier fall into one group
              // whose id becomes 0. Its label is the fournisseurlibelle of the group's first row.
              var grouped = z.AsEnumerable().GroupBy(x => x.fournisseurid).Select(x =>
                                                                                   new synthesevente
                                                                                   {
                                                                                       indicateurid = x.Key == null ? 0 : (long)x.Key,
                                                                                       indicateurlibelle = x.FirstOrDefault().fournisseurlibelle,
                                                                                       qte = x.Sum(j => j.qte),
                                                                                       totalttc = x.Sum(j => j.totalttc),
                                                                                       totalttcnet = x.Sum(j => j.totalttcnet),
                                                                                       totalhtnet = x.Sum(j => j.totalhtnet),
                                                                                       pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : x.Sum(j => j.qte) / totalqte * 100) : (totalttc == 0 ? 0 : x.Sum(j => j.totalttcnet) / totalttc * 100)
                                                                                   }).ToList();
              // grouped is already a materialised list, so the queued action only copies finished
              // objects. BeginInvoke returns at once, so syntheses changes later, once the UI
              // thread runs the action.
              this.Dispatcher.BeginInvoke(new Action(() =>
              {
                  // Clearing first makes the list a full replacement, not an append to the
                  // previous dimension's rows.
                  syntheses.Clear();
                  foreach (var item in grouped) syntheses.Add(item);
              }));
  
          }
          /// <summary>
          /// Only rows whose savendudossierticket is false are counted, and there is one line per
          /// distinct type value.
          /// </summary>
          private void loadtype()
          {
              var z = summarydata.Where(i => i.savendudossierticket == false).ToList();
              // The type key serves as both id and label, so the label is just its ToString text.
              var grouped = z.AsEnumerable().GroupBy(x => x.type).Select(x =>
             new synthesevente
             {
                 indicateurid = x.Key,
                 indicateurlibelle = x.Key.ToString(),
                 qte = x.Sum(j => j.qte),
                 totalttc = x.Sum(j => j.totalttc),
                 totalttcnet = x.Sum(j => j.totalttcnet),
                 totalhtnet = x.Sum(j => j.totalhtnet),
                 pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : x.Sum(j => j.qte) / totalqte * 100) : (totalttc == 0 ? 0 : x.Sum(j => j.totalttcnet) / totalttc * 100)
             }
             ).ToList();
              this.Dispatcher.BeginInvoke(new Action(() =>
              {
                  syntheses.Clear();
                  foreach (var item in grouped) syntheses.Add(item);
              }));
  
          }
          /// <summary>
          /// Groups every row of summarydata by calendar year, with no savendudossierticket filter.
          /// The year number is both the id and the label.
          /// </summary>
          private void loadannee()
          {
              var grouped = summarydata.AsEnumerable().GroupBy(x => x.datevente.Year).Select(x =>
           new synthesevente
           {
               indicateurid = x.Key,
               indicateurlibelle = x.Key.ToString(),
               qte = x.Sum(j => j.qte),
               totalttc = x.Sum(j => j.totalttc),
               totalttcnet = x.Sum(j => j.totalttcnet),
               totalhtnet = x.Sum(j => j.totalhtnet),
               pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : x.Sum(j => j.qte) / totalqte * 100) : (totalttc == 0 ? 0 : x.Sum(j => j.totalttcnet) / totalttc * 100)
           }
           ).ToList();
              this.Dispatcher.BeginInvoke(new Action(() =>
              {
                  syntheses.Clear();
                  foreach (var item in grouped) syntheses.Add(item);
              }));
          }
          /// <summary>
          /// Groups every row by the date part of datevente, so sales at different times on the
          /// same day share one line.
          /// </summary>
          private void loadjour()
          {
  
              var grouped = summarydata.AsEnumerable().GroupBy(x => x.datevente.Date).Select(x =>
                        new synthesevente
                        {
                            indicateurid = Convert.ToInt64(String.Format("{0}{1}{2}", x.Key.Year, x.Key.Month.ToString("00"), x.Key.Day.ToString("00"))),
                            indicateurlibelle = x.Key.ToString("dd/MM/yyyy"),
                            qte = x.Sum(j => j.qte),
                            totalttc = x.Sum(j => j.totalttc),
                            totalttcnet = x.Sum(j => j.totalttcnet),
                            totalhtnet = x.Sum(j => j.totalhtnet),
                            pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : x.Sum(j => j.qte) / totalqte * 100) : (totalttc == 0 ? 0 : x.Sum(j => j.totalttcnet) / totalttc * 100)
                        }
                        ).ToList();
              this.Dispatcher.BeginInvoke(new Action(() =>
              {
                  syntheses.Clear();
                  foreach (var item in grouped) syntheses.Add(item);
              }));
          }
          /// <summary>
          /// Groups every row by its precomputed semaine value, which serves as the id. The label
          /// puts the week number after the word Semaine.
          /// </summary>
          private void loadsemaine()
          {
  
              var grouped = summarydata.AsEnumerable().GroupBy(x => x.semaine).Select(x =>
                             new synthesevente
                             {
                                 indicateurid = x.Key,
                                 indicateurlibelle = String.Format("{0} {1}", "Semaine ", x.Key),
                                 qte = x.Sum(j => j.qte),
                                 totalttc = x.Sum(j => j.totalttc),
                                 totalttcnet = x.Sum(j => j.totalttcnet),
                                 totalhtnet = x.Sum(j => j.totalhtnet),
                                 pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : x.Sum(j => j.qte) / totalqte * 100) : (totalttc == 0 ? 0 : x.Sum(j => j.totalttcnet) / totalttc * 100)
                             }
                             ).ToList();
              this.Dispatcher.BeginInvoke(new Action(() =>
              {
                  syntheses.Clear();
                  foreach (var item in grouped) syntheses.Add(item);
              }));
          }
          /// <summary>
          /// Groups by year and month together, so the same month in two different years gives two
          /// separate lines.
          /// </summary>
          private void loadmois()
          {
              var grouped = summarydata.AsEnumerable().GroupBy(x => new { x.datevente.Year, x.datevente.Month }).Select(x =>
                          new synthesevente
                          {
                              indicateurid = Convert.ToInt64(String.Format("{1}{0}", x.Key.Year, x.Key.Month.ToString("00"))),
                              indicateurlibelle = String.Format("{1}-{0}", x.Key.Year, x.Key.Month.ToString("00")),
                              qte = x.Sum(j => j.qte),
                              totalttc = x.Sum(j => j.totalttc),
                              totalttcnet = x.Sum(j => j.totalttcnet),
                              totalhtnet = x.Sum(j => j.totalhtnet),
                              pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : x.Sum(j => j.qte) / totalqte * 100) : (totalttc == 0 ? 0 : x.Sum(j => j.totalttcnet) / totalttc * 100)
                          }
                          ).ToList();
              this.Dispatcher.BeginInvoke(new Action(() =>
              {
                 syntheses.Clear();
                  foreach (var item in grouped) syntheses.Add(item);
              }));
          }
  
          /// <summary>
          /// articles is cleared right away on the calling thread, not inside the dispatched
          /// action. Only rows whose savendudossierticket is false are grouped, one line per
          /// articleid.
          /// </summary>
          private void loadarticle()
          {
              articles.Clear();
              var z = summarydata.Where(i => i.savendudossierticket == false).ToList();
              var grouped = z.AsEnumerable().GroupBy(x => x.articleid).Select(x =>
             new synthesevente
             {
                 indicateurid = x.Key,
                 indicateurlibelle = x.FirstOrDefault().libelle,
                 reference = $"{x.FirstOrDefault().reference} {x.FirstOrDefault().couleurlibelle} {x.FirstOrDefault().taillelibelle}",
                 taillelibelle = x.FirstOrDefault().taillelibelle,
                 couleurlibelle = x.FirstOrDefault().couleurlibelle,
                 tailleid = x.FirstOrDefault().tailleid,
                 couleurid = x.FirstOrDefault().couleurid,
                 qte = x.Sum(j => j.qte),
                 totalttc = x.Sum(j => j.totalttc),
                 totalttcnet = x.Sum(j => j.totalttcnet),
                 totalhtnet = x.Sum(j => j.totalhtnet),
                 pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : x.Sum(j => j.qte) / totalqte * 100) : (totalttc == 0 ? 0 : x.Sum(j => j.totalttcnet) / totalttc * 100)
             }
             ).ToList();
              this.Dispatcher.BeginInvoke(new Action(() =>
              {
                 syntheses.Clear();
                  foreach (var item in grouped) syntheses.Add(item);
              }));
          }
  
          /// <summary>
          /// Narrows the data to one articleid and to rows whose savendudossierticket is false. It
          /// then splits them by savelementid, one line per element, with label and reference taken
          /// from each group's first row.
          /// </summary>
          private void loadgroupearticle(long articleid)
          {
              // Like loadarticle, this empties articles immediately, before the new rows reach
              // syntheses through the dispatcher.
              articles.Clear();
              var z = summarydata.Where(i => i.articleid == articleid && i.savendudossierticket == false).ToList();
              var grouped = z.AsEnumerable().GroupBy(x => x.savelementid).Select(x =>
              new synthesevente
              {
                  indicateurid = x.Key,
                  indicateurlibelle = x.FirstOrDefault().libelle,
                  reference = x.FirstOrDefault().reference,
                  qte = x.Sum(j => j.qte),
                  totalttc = x.Sum(j => j.totalttc),
                  totalttcnet = x.Sum(j => j.totalttcnet),
                  totalhtnet = x.Sum(j => j.totalhtnet),
                  pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : x.Sum(j => j.qte) / totalqte * 100) : (totalttc == 0 ? 0 : x.Sum(j => j.totalttcnet) / totalttc * 100)
              }
              ).ToList();
              this.Dispatcher.BeginInvoke(new Action(() =>
              {
                 syntheses.Clear();
                  foreach (var item in grouped) syntheses.Add(item);
              }));
          }
          /// <summary>
          /// categories is emptied on the calling thread before grouping. Only rows whose
          /// savendudossierticket is false count.
          /// </summary>
          private void loadcategory()
          {
              categories.Clear();
              var z = summarydata.Where(i => i.savendudossierticket == false).ToList();
              var grouped = z.AsEnumerable().GroupBy(x => x.categoryid).Select(x =>
             new synthesevente
             {
                 indicateurid = x.Key == null ? 0 : (long)x.Key,
                 indicateurlibelle = x.FirstOrDefault().categorylibelle,
                 qte = x.Sum(j => j.qte),
                 totalttc = x.Sum(j => j.totalttc),
                 totalttcnet = x.Sum(j => j.totalttcnet),
                 totalhtnet = x.Sum(j => j.totalhtnet),
                 pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : x.Sum(j => j.qte) / totalqte * 100) : (totalttc == 0 ? 0 : x.Sum(j => j.totalttcnet) / totalttc * 100)
             }
             ).ToList();
              this.Dispatcher.BeginInvoke(new Action(() =>
              {
                 syntheses.Clear();
                  foreach (var item in grouped) syntheses.Add(item);
              }));
          }
          /// <summary>
          /// couleurs is emptied on the calling thread before grouping. One line is produced per
          /// couleurid among rows whose savendudossierticket is false.
          /// </summary>
          private void loadcouleur()
          {
              couleurs.Clear();
              var z = summarydata.Where(i => i.savendudossierticket == false).ToList();
              var grouped = z.AsEnumerable().GroupBy(x => x.couleurid).Select(x =>
              new synthesevente
              {
                  indicateurid = x.Key,
                  indicateurlibelle = x.FirstOrDefault().couleurlibelle,
                  qte = x.Sum(j => j.qte),
                  totalttc = x.Sum(j => (j.totalttc)),
                  totalttcnet = x.Sum(j => j.totalttcnet),
                  totalhtnet = x.Sum(j => j.totalhtnet),
                  pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : x.Sum(j => j.qte) / totalqte * 100) : (totalttc == 0 ? 0 : x.Sum(j => j.totalttcnet) / totalttc * 100)
              }
              ).ToList();
              // If several load methods run in a row, each queues its own replacement. The action
              // posted last decides what syntheses finally shows, because the dispatcher runs
              // actions of equal priority in the order they were posted.
              this.Dispatcher.BeginInvoke(new Action(() =>
              {
                  syntheses.Clear();
                  foreach (var item in grouped) syntheses.Add(item);
              }));
          }
  
  
          #endregion
      }
  
  }
