/*
 * Shared static helpers: reading INI settings through the Windows API, passing a grid's visible
 * columns to an export window, and checking the current user's rights. The rights checks read
 * isroot and currenttypedroits, which are held elsewhere in this partial class, and may open a
 * badge login dialog before allowing an action. complementdroit adds two fixed rights rows to the
 * database when they are missing.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Color = System.Drawing.Color;

namespace Galvalia;

public static partial class mydbinit
{
	/// <summary>
	/// Win32 call that reads one key from an INI-style file, copying at most size minus one
	/// characters plus a terminator into the buffer.
	/// </summary>
	[DllImport("kernel32", CharSet = CharSet.Unicode)]
	private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder value, int size, string filePath);

	public const string defaultpassword = "CHANGE_ME_DEFAULT_PASSWORD";

	private static bool showrecapcloture;

	private static bool _showarticlesvendus;

	public static bool isbackoffice = false;

	public static string menubackground;

	private static ObservableCollection<TabItem> tabItems;

	public static string mailinterventionto;

	public static string mailadminto;

	private static departmentContext _context;

	/// <summary>
	/// Returns the value of key in section, or defaultValue when the key or file is absent. A value
	/// longer than 511 characters comes back cut to the buffer's size, and an exception from the
	/// call yields an empty string.
	/// </summary>
	public static string ReadValue(string section, string key, string filePath, string defaultValue = "")
	{
		try
		{
			StringBuilder stringBuilder = new StringBuilder(512);
			int num = GetPrivateProfileString(section, key, defaultValue, stringBuilder, stringBuilder.Capacity, filePath);
			return stringBuilder.ToString();
		}
		catch (Exception)
		{
			return "";
		}
	}

	/// <summary>
	/// Puts each visible column's field name and header text into the export window's own grid and
	/// hands that window the source grid, then shows it without waiting. A null grid does nothing;
	/// a view that is not a TableView leaves the cast null, so the error ends in a message box.
	/// </summary>
	public static void exportgridtoxls(GridControl gridControl, string filename)
	{
		try
		{
			if (gridControl == null)
			{
				return;
			}
			exportinfo exportinfo2 = new exportinfo(filename);
			GridControl gridcontrolfinal = gridControl;
			IList<GridColumn> visibleColumns = (gridControl.View as TableView).VisibleColumns;
			List<exportdata> list = new List<exportdata>();
			foreach (GridColumn item in visibleColumns)
			{
				list.Add(new exportdata
				{
					colonne = item.FieldName,
					libelle = item.Header.ToString()
				});
			}
			exportinfo2.gridControl2.ItemsSource = list;
			exportinfo2.gridcontrolfinal = gridcontrolfinal;
			exportinfo2.Show();
		}
		catch (Exception ex)
		{
			DXMessageBox.Show(ex.Message);
		}
	}

	/// <summary>
	/// Allows by default: root users, no loaded rights (a null or empty list) and codes with no
	/// matching right all pass. A matched right denies when bloque is set; otherwise, if badge is
	/// set, a modal login_badge dialog must return true. For example, a right with bloque false and
	/// badge true passes only when the dialog is confirmed, while a cancel gives false and shows
	/// the right's message if it has one.
	/// </summary>
	public static bool verifdroitbycode(string libelle)
	{
		bool result = true;
		try
		{
			if (isroot)
			{
				return true;
			}
			if (currenttypedroits == null || currenttypedroits.Count == 0)
			{
				return true;
			}
			typedroit typedroit = currenttypedroits.Where((typedroit x) => x.code == libelle).FirstOrDefault();
			if (typedroit == null)
			{
				return true;
			}
			if (typedroit != null)
			{
				result = !typedroit.bloque;
			}
			if (result && typedroit.badge)
			{
				bool? flag = new login_badge
				{
					WindowStartupLocation = WindowStartupLocation.CenterOwner,
					WindowState = WindowState.Normal
				}.ShowDialog();
				if (flag == true)
				{
					result = true;
				}
				else
				{
					result = false;
				}
			}
			if (!result && !string.IsNullOrEmpty(typedroit.message))
			{
				DXMessageBox.Show("Information", typedroit.message);
			}
			return result;
		}
		catch (Exception ex)
		{
			Exception ex2 = ex;
			DXMessageBox.Show(ex2.Message);
		}
		return result;
	}

	/// <summary>
	/// Same steps as verifdroitbycode but matches on abreviation, and only a null list
	/// short-circuits. An empty list still finds no match and so allows.
	/// </summary>
	public static bool verifdroitbyname(string libelle)
	{
		bool result = true;
		try
		{
			if (isroot)
			{
				return true;
			}
			if (currenttypedroits == null)
			{
				return true;
			}
			typedroit typedroit = currenttypedroits.Where((typedroit x) => x.abreviation == libelle).FirstOrDefault();
			if (typedroit == null)
			{
				return true;
			}
			if (typedroit != null)
			{
				result = !typedroit.bloque;
			}
			if (result && typedroit.badge)
			{
				bool? flag = new login_badge
				{
					WindowStartupLocation = WindowStartupLocation.CenterOwner,
					WindowState = WindowState.Normal
				}.ShowDialog();
				if (flag == true)
				{
					result = true;
				}
				else
				{
					result = false;
				}
			}
			if (!result && !string.IsNullOrEmpty(typedroit.message))
			{
				DXMessageBox.Show("Information", typedroit.message);
			}
			return result;
		}
		catch (Exception ex)
		{
			Exception ex2 = ex;
			DXMessageBox.Show(ex2.Message);
		}
		return result;
	}

	/// <summary>
	/// Inserts the two rights below through a fresh context, skipping each one whose abreviation
	/// already exists, so repeated calls add nothing. It does nothing when uudroit or
	/// currenttypedroits is null, and any database error is swallowed.
	/// </summary>
	private static void complementdroit(userdroit? uudroit = null)
	{
		try
		{
			if (uudroit == null)
			{
				return;
			}
			if (currenttypedroits == null)
			{
				return;
			}
			int num = 200085;
			typedroit item = new typedroit
			{
				typedroitid = num,
				moduleid = 2,
				code = "085",
				abreviation = "autorise.stock.négatif",
				libelle = "autoriser stock négatif",
				message = "Opération non autorisée",
				bloque = false,
				badge = false
			};
			num = 200086;
			typedroit item2 = new typedroit
			{
				typedroitid = num,
				moduleid = 2,
				code = "086",
				abreviation = "cons.commission.vendeur",
				libelle = "Consulter commission vendeurs",
				message = "Opération non autorisée",
				bloque = false,
				badge = false
			};
			using departmentContext departmentContext2 = new departmentContext();
			try
			{
				foreach (typedroit item3 in new ObservableCollection<typedroit> { item, item2 })
				{
					if (departmentContext2.typedroits.Where((typedroit x) => x.abreviation == item3.abreviation).FirstOrDefault() == null)
					{
						departmentContext2.typedroits.Add(new typedroit
						{
							typedroitid = item3.typedroitid,
							moduleid = item3.moduleid,
							code = item3.code,
							abreviation = item3.abreviation,
							libelle = item3.libelle,
							message = item3.message
						});
					}
				}
				departmentContext2.SaveChanges();
				return;
			}
			catch (Exception dre)
			{
				Exception ex = dre;
				return;
			}
		}
		catch (Exception dre2)
		{
			Exception ex2 = dre2;
		}
	}

	/// <summary>
	/// Ids of the modereglements rows that the till closing totals by mode (ekart and
	/// bonconvention are the same mode: the gap of a voucher payment is kept in montantecart).
	/// </summary>
	public enum modereglement
	{
		espece = 1,
		cheque = 2,
		posmagizon = 4,
		ticketresto = 5,
		offres = 7,
		ekart = 8,
		bonconvention = 8,
		coupon = 9
	}

	/// <summary>
	/// Ids of the familledepenses rows that the till closing totals apart from other expenses.
	/// </summary>
	public enum familledep
	{
		acomptepersonnel = 7,
		commissioncredit = 12,
		commission = 13
	}

	/// <summary>
	/// Document kinds of a payment's typeid (as Common.Typereglement numbers them).
	/// </summary>
	public enum documentype
	{
		ticket = 1
	}
}
