/*
 * Turns one journalcaisse closing into an email, either as an HTML body assembled here or as a PDF
 * produced by a FastReport report, then flags the journal as sent. One database context reads the
 * detail lines, ticket lines, products, sub-families, sections, site and cashier. Every deferred
 * query built from that context is evaluated inside it while the HTML is appended. Static settings
 * of mydbinit choose the path: SendCloturePDF picks the format, Showrecapcloture adds the payment,
 * sub-family and article tables, and Istaillecouleur loads produit2 rows. A second context runs
 * the flag update only after the send step returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using System.Net.Mail;
using System.Net;
using DevExpress.Xpf.Grid;
using System.Net.Security;

namespace Galvalia
{
	public static partial class mydbinit
	{

		//  pour envoyer la cloture par mail
		public static bool SendEmail(journalcaisse mycloture)
		{
			// Builds and sends the closing of one cash journal, then marks it as sent. Returns
			// true once the send step has run; any exception returns false
			// and leaves the journal unmarked.
			bool auSend = false;

			#region RequeteCloture
			// Any exception below ends in the outer catch and makes the method return false. This
			// includes a missing site or cashier row dereferenced while the subject and body are
			// built, a mail failure, or a rethrown PDF failure.
			try
			{
				// These are declared outside the using block, but the IQueryable ones are bound to
				// its context. They can only be enumerated or summed while that context is alive;
				// reading them after the block has disposed it would throw.
				IQueryable<journalcaissedet> mydetaillcloture;
				IQueryable<long> myticketcloture;
				IQueryable<detcticket> myProdInfo;
				List<produit> mydetprod;
				IQueryable<long> myprodid;
				IEnumerable<int> mysubfamid;
				List<produit2> myprodtailcoul;
				IQueryable<long?> myprodid2;
				using (departmentContext db = new departmentContext())
				{
					// Detail lines of this journal, enriched by GetjournalcaissedetInfo and
					// ordered by section. The query is deferred, so each later
					// Where/FirstOrDefault on it issues its own database query.
					mydetaillcloture = journalcaissedet.GetjournalcaissedetInfo(db.journalcaissedets.Where(x => x.journalcaisseid == mycloture.journalcaisseid)).OrderBy(x => x.sectionclotureid);
					List<Model.modereglement> mylstmode = db.modereglements.ToList();
					// The distinct ticket ids of the journal stay a query, so the Contains on the
					// next line is composed into the SQL of the ticket-line query instead of being
					// loaded first.
					myticketcloture = db.ctickets.Where(x => x.journalcaisseid == mycloture.journalcaisseid).Select(c => c.cticketid).Distinct();
					myProdInfo = detcticket.GetProduitInfo(db.detctickets.Where(x => myticketcloture.Contains(x.cticketid)));
					// These are the distinct product ids sold on those tickets. The matching
					// produit rows are loaded into memory as mydetprod, and the sub-family and
					// article tables iterate that list.
					myprodid = myProdInfo.Select(x => x.produitid).Distinct();
					mydetprod = db.produits.Where(x => myprodid.Contains(x.produitid)).ToList();
					// mysubfamid is a lazy projection over the in-memory list and may hold
					// repeats. The Contains on the next line only matches against its values, so
					// repeats do not produce duplicate sousfamille rows.
					mysubfamid = mydetprod.Select(x => x.sousfamilleid);
					List<sousfamille> mysfam = db.sousfamilles.Where(x => mysubfamid.Contains(x.sousfamilleid)).ToList();
					myprodtailcoul = new List<produit2>();
					// produit2 rows are fetched only when Istaillecouleur is set; otherwise
					// myprodtailcoul stays an empty list.
					if (Istaillecouleur)
					{
						myprodid2 = myProdInfo.Select(x => x.produit2id).Distinct();
						myprodtailcoul = db.produit2s.Where(x => myprodid2.Contains(x.produit2id)).ToList();
					}
					// Sections are ordered by priorite. This query is re-run each time it is
					// filtered below.
					IOrderedQueryable<sectioncloture> mysection = db.sectionclotures.OrderBy(x => x.priorite);
					site mysite = db.sites.Where(x => x.siteid == mycloture.siteid).FirstOrDefault();
					employee caissier = db.employees.Where(x => x.employeeid == mycloture.employeeid).FirstOrDefault();

					// The subject joins the company name from mysociete and the site label. A null
					// site from FirstOrDefault throws here, and the method returns false.
					string Subject = "Clôture de " + mysociete.raison + " " + mysite.libelle;
					string Body = "";

					// The HTML body is built only on the non-PDF path. With SendCloturePDF set,
					// Body stays empty and the PDF report carries the content.
					if (SendCloturePDF==false)
					{
						// This is the outer 800-wide layout table. The recap tables below are
						// opened inside it, and its closing tag is appended after the
						// Showrecapcloture block.
						Body = "<table border=" + 0 + " cellpadding=" + 0 + " cellspacing=" + 0 + " width = " + 800 + ">";
						Body += "<tr><th><h2><center>" + Subject + "</center></h2></th></tr>";
						Body += "<tr><td><b> Ouvert :" + mycloture.dateouverture.ToString() + "</b></td></tr>";
						Body += "<tr><td><b> Clôturé :" + mycloture.datecloture.ToString() + "</b></td></tr>";
						Body += "<tr><td><b> Caissier :" + caissier.name + "</b></td></tr>";
						Body += "</tr>";
						Body += "</tr>";
						// Section 5 is rendered first regardless of its priorite, and only when
						// the journal has at least one line in it. The loop below excludes it so
						// it is not printed twice.
						if (mydetaillcloture.Where(x => x.sectionclotureid == 5).FirstOrDefault()!= null)
						{
							Body += "<tr><h3>" + mysection.Where(x => x.sectionclotureid == 5).FirstOrDefault().libelle + "</h3></tr>";
							foreach (journalcaissedet dd in mydetaillcloture.Where(x => x.sectionclotureid == 5).OrderBy(x => x.priorite))
							{
								// Amounts use a space-grouped format with three decimals. A label
								// containing "Nombre" is shown as a count with no trailing zeros,
								// so 4 is printed as "4".
								var mm = dd.valeur.ToString("### ### ##0.000");
								if (dd.libelle.Contains("Nombre")) { mm = dd.valeur.ToString("0.###"); }
								Body += "<tr><td><b>" + dd.libelle + " :" + mm + " </b></td></tr>";

							}
						}
						// The remaining sections follow in priorite order. A section without any
						// detail line for this journal gets no heading.
						foreach (sectioncloture scc in mysection.Where(x => x.sectionclotureid != 5).OrderBy(x => x.priorite))
						{
							if (mydetaillcloture.Where(x => x.sectionclotureid == scc.sectionclotureid).FirstOrDefault()!= null)
							{
								Body += "<tr><h3>" + scc.libelle + "</h3></tr>";
								foreach (journalcaissedet dd in mydetaillcloture.Where(x => x.sectionclotureid == scc.sectionclotureid).OrderBy(x => x.priorite))
								{
									var mm = dd.valeur.ToString("### ### ##0.000");
									if (dd.libelle.Contains("Nombre")) { mm = dd.valeur.ToString("0.###"); }
									Body += "<tr><td><b>" + dd.libelle + " :" + mm + " </b></td></tr>";

								}
							}
						}

						Body += "<tr> </tr>";
						Body += "<tr>  </tr>";
						Body += "<tr> </tr>";
						Body += "<tr> </tr>";
						Body += "<tr> </tr>";
						Body += "<tr> </tr>";
						#endregion

						#region TableModeRgl

						// Showrecapcloture adds three tables to the HTML body: payment modes,
						// sales by sub-family and sales by article.
						if (Showrecapcloture == true)
						{
							Body += "<table width = " + 1000 + " border=" + 3 + ">";
							Body += "<tr><th colspan=" + 4 + " bgcolor=SandyBrown><h3><center> Moyen de règlement </center></h3></th></tr>";
							Body += "<tr bgcolor=LightSkyBlue><th> Mode </th>";
							Body += "<th> Théorique </th>";
							Body += "<th> Réel </th>";
							Body += "<th> Ecart </th></tr>";
							// These are the running totals for the payment table. myretourargent
							// holds the value of the section 3 line labelled exactly "Retour
							// Argent", or 0 when there is none.
							decimal totaltheo = 0, totalreel = 0, totalecart = 0, myretourargent = 0;
							journalcaissedet mydetaillRET = mydetaillcloture.Where(x => x.sectionclotureid == 3 && x.libelle == "Retour Argent" ).FirstOrDefault();
							if (mydetaillRET != null) { myretourargent = mydetaillRET.valeur; }
							// Each payment mode is matched against the detail lines by substring.
							// The first section 3 line whose label contains the mode's label gives
							// the Théorique value, and the first matching section 4 line gives
							// Réel.
							foreach (Model.modereglement mode in mylstmode)
							{ 
								if (mydetaillcloture.Where(x => x.sectionclotureid == 4 && x.libelle.Contains(mode.libelle)).FirstOrDefault() != null ||
									mydetaillcloture.Where(x => x.sectionclotureid == 3 && x.libelle.Contains(mode.libelle)).FirstOrDefault() != null)
								{
									// When the section 4 line is missing, the null-conditional
									// yields null, and null != 0 is true, so the mode passes this
									// test. A section 4 value of exactly 0 passes only if a
									// section 3 line also exists.
									if (mydetaillcloture.Where(x => x.sectionclotureid == 4 && x.libelle.Contains(mode.libelle)).FirstOrDefault()?.valeur != 0 ||
										mydetaillcloture.Where(x => x.sectionclotureid == 3 && x.libelle.Contains(mode.libelle)).FirstOrDefault() != null)
									{
										decimal mytheorique = 0, myreal = 0;
										journalcaissedet mydetaillTheo = mydetaillcloture.Where(x => x.sectionclotureid == 3 && x.libelle.Contains(mode.libelle)).FirstOrDefault();
										if (mydetaillTheo != null) { mytheorique = mydetaillTheo.valeur; }
										// For the mode whose id equals modereglement.espece, the
										// Retour Argent value is added to the theoretical amount.
										// For example, 500.000 theoretical plus 20.000 gives
										// 520.000; with 515.000 counted, Ecart shows real minus
										// theoretical, -5.000.
										if (mode.modereglementid == (int)mydbinit.modereglement.espece) { mytheorique = mytheorique + myretourargent; }

										journalcaissedet mydetaillReel = mydetaillcloture.Where(x => x.sectionclotureid == 4 && x.libelle.Contains(mode.libelle)).FirstOrDefault();
										if (mydetaillReel != null) { myreal = mydetaillReel.valeur; }
										// A mode whose theoretical and real amounts are both zero
										// adds no row and nothing to the totals.
										if (mytheorique != 0 || myreal != 0)
										{
											decimal myecart = myreal - mytheorique;
											Body += "<tr><td>" + mode.libelle + "</td>";
											Body += "<td><p align=center>" + mytheorique.ToString("### ### ##0.000") + " </p></td>";
											Body += "<td><p align=center>" + myreal.ToString("### ### ##0.000") + " </p></td>";
											Body += "<td><p align=center> " + myecart.ToString("### ### ##0.000") + " </p></td></tr>";
											totaltheo = totaltheo + mytheorique;
											totalreel = totalreel + myreal;
											totalecart = totalecart + myecart;
										}
									}
								}
							}
							Body += "<tr bgcolor=DarkOrange><td>  Total </td>";
							Body += "<td><p align=center>" + totaltheo.ToString("### ### ##0.000") + " </p></td>";
							Body += "<td><p align=center>" + totalreel.ToString("### ### ##0.000") + " </p></td>";
							Body += "<td><p align=center>" + totalecart.ToString("### ### ##0.000") + " </p></td></tr>";
							Body += "</table>";
							Body += "</tr>";
							Body += "</tr>";
							#endregion

							#region SousFamille
							//	Sous Famille
							Body += "<table width = " + 1000 + " border=" + 3 + ">";
							// In the sub-family table, each Sum over a sub-family's ticket lines
							// runs as its own database query.
							Body += "<thead><tr><th colspan=" + 7 + " bgcolor=SandyBrown ><h3><center> Récap Vente par  sous famille </center></h3></th></tr></thead>";
							Body += "<tr bgcolor=LightSkyBlue><th> Sous Famille </th>";
							Body += "<th  width = " + 80 + " > Qte </th>";
							Body += "<th  width = " + 100 + " > Tot ven TTC </th>";
							Body += "<th width = " + 100 + ">  %remise </th>";
							Body += "<th width = " + 100 + "> VEN Net TTC </th>";
							Body += "<th width = " + 100 + "> $Marge </th>";
							Body += "<th width = " + 100 + "> Ach TTC </th></tr>";
							decimal vvqte = 0, vvach = 0, vvremise = 0, vvven = 0, vvmarg = 0, vvpm = 0, vvtot = 0;
							foreach (sousfamille sfam in mysfam)
							{
								List<long> mydestprod = mydetprod.Where(e => e.sousfamilleid == sfam.sousfamilleid).Select(x => x.produitid).Distinct().ToList();
								IQueryable<detcticket> myinfocalc = myProdInfo.Where(x => mydestprod.Contains(x.produitid));
								// The purchase total is ttcachat × qte per line. The margin is the
								// sum of margettc as stored on each line.
								decimal mytotacht = myinfocalc.Sum(x => x.ttcachat * x.qte), mytotalmarg = myinfocalc.Sum(x => x.margettc);
								decimal myttc = 0;
								// When the summed remise is positive, the gross column uses the
								// undiscounted ttc × qte; otherwise it uses totalttcnet. Without
								// remise, both sales columns therefore show the same figure.
								if (myinfocalc.Sum(x => x.remise) > 0)
								{
									myttc = myinfocalc.Sum(x => x.ttc * x.qte);
								}
								else
								{
									myttc = myinfocalc.Sum(x => x.totalttcnet);
								}
								Body += "<tr><td>" + sfam.sousfamillelibelle + " </td>";
								Body += "<td><p align=center>" + myinfocalc.Sum(x => x.qte).ToString("0.###") + "</p> </td>";
								Body += "<td><p align=right>" + myttc.ToString("### ### ##0.000") + " </p></td>";
								Body += "<td><p align=center>" + myinfocalc.Sum(x => x.remise).ToString("0.###") + " </p></td>";
								Body += "<td><p align=right>" + myinfocalc.Sum(x => x.totalttcnet).ToString("### ### ##0.000") + " </p></td>";
								Body += "<td><p align=right>" + mytotalmarg.ToString("### ### ##0.000") + "</p> </td>";
								Body += "<td><p align=right>" + mytotacht.ToString("### ### ##0.000") + "</p> </td></tr>";
								// In this table vvach accumulates the margin and vvmarg the
								// purchase total, and the Total row prints them in that order
								// under $Marge and Ach TTC. vvpm carries the gross sales total.
								vvqte = vvqte + myinfocalc.Sum(x => x.qte);
								vvach = vvach + mytotalmarg;
								vvremise = vvremise + myinfocalc.Sum(x => x.remise);
								vvven = vvven + myinfocalc.Sum(x => x.totalttcnet);
								vvmarg = vvmarg + mytotacht;
								vvpm = vvpm + myttc;
							}
							Body += "<tr bgcolor=DarkOrange><td>  Total </td>";
							Body += "<td><p align=center>" + vvqte.ToString("0.###") + " </p></td>";
							Body += "<td><p align=right>" + vvpm.ToString("### ### ##0.000") + " </p></td>";
							Body += "<td><p align=center>" + vvremise.ToString("0.###") + "</p> </td>";
							Body += "<td><p align=right>" + vvven.ToString("### ### ##0.000") + "</p> </td>";
							Body += "<td><p align=right>" + vvach.ToString("### ### ##0.000") + " </p></td>";
							Body += "<td><p align=right>" + vvmarg.ToString("### ### ##0.000") + "</p> </td></tr>";
							Body += "</table>";
							Body += "</tr>";
							Body += "</tr>";
							Body += "</table>";
							#endregion

							#region DetArticle

							//	detail article
							Body += "<table width = " + 1000 + " border=" + 3 + ">";
							Body += "<tr><th colspan=" + 10 + " bgcolor=SandyBrown><h3><center> Détails Vente/Article </center></h3></th></tr>";
							// The same totals are reset and reused for the article table. Here
							// vvach holds gross sales, vvmarg the margin, vvtot purchases and vvpm
							// the margin rate.
							vvqte = 0; vvach = 0; vvremise = 0; vvven = 0; vvmarg = 0; vvpm = 0; vvtot = 0;
							foreach (sousfamille sfam in mysfam)
							{
								Body += "<tr bgcolor=MediumSeaGreen><th colspan=" + 10 + ">" + sfam.sousfamillelibelle + " </th></tr>";
								Body += "<tr bgcolor=LightSkyBlue><th  width = " + 80 + "> Code </th>";
								Body += "<th> Désignation </th>";
								Body += "<th width = " + 80 + " > Référence </th>";
								Body += "<th width = " + 40 + "> Qte </th>";
								Body += "<th width = " + 60 + "> Tot ven TTC </th>";
								Body += "<th width = " + 60 + ">  %remise </th>";
								Body += "<th width = " + 60 + "> VEN Net TTC </th>";
								Body += "<th width = " + 60 + "> $Marge </th>";
								Body += "<th width = " + 60 + "> %Marge </th>";
								Body += "<th width = " + 60 + "> Ach TTC </th></tr>";

								decimal qte = 0, ach = 0, remise = 0, ven = 0, pm = 0, txmarg = 0, tot = 0;
								// Each product of the sub-family gets one row built from its own
								// ticket lines. Because products come from mydetprod, only
								// products sold in this journal appear.
								foreach (produit art in mydetprod.Where(e => e.sousfamilleid == sfam.sousfamilleid))
								{
									IQueryable<detcticket> myinfocalc = myProdInfo.Where(x => x.produitid == art.produitid);
									decimal mytotacht = myinfocalc.Sum(x => x.ttcachat * x.qte), mytotalmarg = myinfocalc.Sum(x => x.margettc);
									
									// The margin rate is margin over purchase total in percent, so
									// 30 on 120 gives 25. When the purchase total is 0 or
									// negative, the rate is shown as 100.
									decimal percentmarg = mytotacht > 0 ? mytotalmarg / mytotacht * 100 : 100;
									decimal myttc = 0;
									if (myinfocalc.Sum(x => x.remise) > 0)
									{
										myttc = myinfocalc.Sum(x => x.ttc * x.qte);
									}
									else
									{
										myttc = myinfocalc.Sum(x => x.totalttcnet);
									}

									Body += "<tr><td>" + art.produitcode + " </td>";
									Body += "<td>" + art.produitlibelle + " </td>";
									Body += "<td>" + art.reference + " </td>";
									Body += "<td><center>" + myinfocalc.Sum(x => x.qte).ToString("0.###") + "</center> </td>";
									Body += "<td><p align=right>" + myttc.ToString("### ### ##0.000") + "</p></td>";
									Body += "<td><center>" + myinfocalc.Sum(x => x.remise).ToString("0.###") + "</center> </td>";
									Body += "<td><p align=right>" + myinfocalc.Sum(x => x.totalttcnet).ToString("### ### ##0.000") + " </p></td>";
									Body += "<td><p align=right>" + mytotalmarg.ToString("### ### ##0.000") + " </p></td>";
									Body += "<td><p align=right>" + percentmarg.ToString("### ### ##0.###") + " </p></td>";
									Body += "<td><p align=right>" + mytotacht.ToString("### ### ##0.000") + " </p></td></tr>";
									qte = qte + myinfocalc.Sum(x => x.qte);
									ach = ach + myttc;
									remise = remise + myinfocalc.Sum(x => x.remise);
									ven = ven + myinfocalc.Sum(x => x.totalttcnet);
									pm = pm + mytotalmarg;
									txmarg = txmarg + percentmarg;
									tot = tot + mytotacht;
								}
								// The sub-total rate is recomputed from the summed margin and
								// purchase totals, replacing the per-article rates added into
								// txmarg in the loop. For example, articles at 10/100 and 20/20
								// give 30/120 = 25, not the average of 10 and 100.
								txmarg = (tot>0) ? pm / tot * 100 : 100;
								Body += "<tr  bgcolor=LightSkyBlue><td> Sous Total </td>";
								Body += "<td>  </td>";
								Body += "<td>  </td>";
								Body += "<td><p align=center>" + qte.ToString("0.###") + "</p> </td>";
								Body += "<td> <p align=right>" + ach.ToString("### ### ##0.000") + " </p></td>";
								Body += "<td><p align=center>" + remise.ToString("0.###") + " </p></td>";
								Body += "<td><p align=right>" + ven.ToString("### ### ##0.000") + "</p> </td>";
								Body += "<td><p align=right>" + pm.ToString("### ### ##0.000") + " </p></td>";
								Body += "<td><p align=right>" + txmarg.ToString("### ### ##0.###") + " </p></td>";
								Body += "<td><p align=right>" + tot.ToString("### ### ##0.000") + " </p></td></tr>";
								vvqte = vvqte + qte;
								vvach = vvach + ach;
								vvremise = vvremise + remise;
								vvven = vvven + ven;
								vvmarg = vvmarg + pm;
								vvpm = vvpm + txmarg;
								vvtot = vvtot + tot;
							}
							// The grand total rate is likewise recomputed from all margins over
							// all purchases, so the per-sub-family rates added into vvpm are
							// replaced.
							vvpm = (vvtot > 0) ? vvmarg / vvtot * 100 : 100; 
							Body += "<tr bgcolor=DarkOrange><td>  Total </td>";
							Body += "<td>  </td>";
							Body += "<td>  </td>";
							Body += "<td><p align=center>" + vvqte.ToString("0.###") + " </p></td>";
							Body += "<td><p align=right>" + vvach.ToString("### ### ##0.000") + "</p> </td>";
							Body += "<td><p align=center>" + vvremise.ToString("0.###") + " </p></td>";
							Body += "<td><p align=right>" + vvven.ToString("### ### ##0.000") + "</p> </td>";
							Body += "<td><p align=right>" + vvmarg.ToString("### ### ##0.000") + " </p></td>";
							Body += "<td><p align=right>" + vvpm.ToString("### ### ##0.###") + "</p> </td>";
							Body += "<td><p align=right>" + vvtot.ToString("### ### ##0.000") + " </p></td></tr>";
							Body += "</table>";
							Body += "</tr>";
							Body += "</tr>";
						}
						// Closes the outer layout table opened at the start of the body.
						Body += "</table>";
					}

					#endregion

					// The SMTP client is created on both paths but sends only on the HTML path.
					// The PDF path hands the transfer to FastReport's email export.
					var msg = new SmtpClient(Hostcloture);
					MailMessage mail = new MailMessage();
					mail.From = new MailAddress(MailClotureFrom.Trim());
					// MailClotureTo is a comma-separated list. Empty entries are skipped, and each
					// address is trimmed before it is added.
					string[] destinaire = MailClotureTo.Split(',');
					foreach (string ds in destinaire)
					{
						if (!string.IsNullOrEmpty(ds))
						{
							mail.To.Add(ds.Trim());
						}
					}

					if (SendCloturePDF == false)
					{
						mail.Subject = Subject;
						mail.Body = Body;
						mail.IsBodyHtml = true;
						msg.Port = Portcloture;
						// The HTML mail authenticates with the sender address and MailCloturePwd
						// over SSL on Portcloture. A send failure throws to the outer catch.
						msg.Credentials = new NetworkCredential(MailClotureFrom.Trim(), MailCloturePwd);  
						msg.EnableSsl = true;
						msg.Send(mail);
					}

					if (SendCloturePDF == true)
					{
						try
						{
							// The report for this journal comes from
							// mycalcul.PrintMyjournalcloture. Prepare below builds its pages,
							// which email.SendEmail then exports through expo.
							FastReport.Report TecReport = global::Galvalia.mycalcul.PrintMyjournalcloture(mycloture, true, true);
							FastReport.Utils.Config.ReportSettings.ShowProgress = false;

							FastReport.Export.Pdf.PDFExport expo = new FastReport.Export.Pdf.PDFExport();
							expo.JpegCompression = true;
							expo.PrintOptimized = false;

							FastReport.Export.Email.EmailExport email = new FastReport.Export.Email.EmailExport();

							// The same sender, host, port, credentials and SSL flag are written
							// both to FastReport's global email settings and to this export's
							// account.
							FastReport.Utils.Config.EmailSettings.Address = MailClotureFrom.Trim();
							FastReport.Utils.Config.EmailSettings.Name = mysociete.raison;
							FastReport.Utils.Config.EmailSettings.Host = Hostcloture;
							FastReport.Utils.Config.EmailSettings.Port = Portcloture;
							FastReport.Utils.Config.EmailSettings.UserName = MailClotureFrom.Trim();
							FastReport.Utils.Config.EmailSettings.Password = MailCloturePwd;
							FastReport.Utils.Config.EmailSettings.EnableSSL = true;

							email.Account.Address = MailClotureFrom.Trim();
							email.Account.Name = mysociete.raison;
							email.Account.Host = Hostcloture;
							email.Account.Port = Portcloture;
							email.Account.UserName = MailClotureFrom.Trim();
							email.Account.Password = MailCloturePwd;
							email.Account.MessageTemplate = "Test";
							email.Account.EnableSSL = true;

							// The first entry of the split recipient list, untrimmed, becomes the
							// main address, and the whole array is also passed as CC.
							email.Address = destinaire[0];
							email.CC = destinaire;
							email.Subject = Subject;
							email.Export = expo;

							// The journal id names the report, so journal 42 gives "Cloture 42".
							TecReport.BaseName = "Cloture " + mycloture.journalcaisseid.ToString();
							TecReport.FileName = "Cloture " + mycloture.journalcaisseid.ToString();

							TecReport.Prepare();
							email.SendEmail(TecReport);
							TecReport.Dispose();
						}
						catch (Exception)
						{
							// Rethrowing hands PDF failures to the outer catch, so the journal is
							// not flagged and false is returned.
							throw;
						}
					}
				}
				// This line is reached only when the send step completed without an exception,
				// because the PDF block passes its own exceptions on to the outer handler.
				auSend = true;
				// The flag is written only when the journal is not already marked as sent. It uses
				// a fresh context because the first one has been disposed.
				if (auSend == true && mycloture.envoyee == false)
				{
					using (departmentContext db = new departmentContext())
					{
						try
						{
							db.Database.BeginTransaction();
							// ExecuteSqlRaw turns the {0} placeholder into a parameter holding the
							// journal id. The mycloture object in memory keeps envoyee false.
							db.Database.ExecuteSqlRaw("update journalcaisses set envoyee=true where journalcaisseid={0}", mycloture.journalcaisseid);
							db.Database.CommitTransaction();
						}
						catch (Exception)
						{
							// A failed update is rolled back and swallowed, so the method still
							// returns true even though the journal stays unflagged.
							db.Database.RollbackTransaction();
						}
					}
				}
			}
			catch (Exception)
			{
				// Any failure before or during the send leaves auSend false.
				auSend = false;
			}
			
			return auSend;
		}	// fin fonction envoyer mail

	}
}
