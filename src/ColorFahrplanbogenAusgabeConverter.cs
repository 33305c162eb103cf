/*
 * Supplies WPF brushes for grid rows and cells from the bound object, usually a whole row item,
 * and the ConverterParameter key. Convert walks a fixed sequence of checks, each pairing one key
 * with one model type, and the first check whose key and runtime type both match decides the
 * result. A brush means highlight, and null leaves the default background. Color codes stored on
 * related status or type objects are parsed with BrushConverter, while the stock, balance and
 * amount checks use fixed Brushes members. ProvideValue gives XAML one shared instance, so the
 * converter can be written directly as a markup extension without a resource entry.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Galvalia.Model;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Media;
using Galvalia.ViewModels;
using Galvalia.Views.Journal;

namespace Galvalia
{
	public class ColorFahrplanbogenAusgabeConverter : MarkupExtension, IValueConverter
	{
		/// <summary>
		/// Created lazily by ProvideValue and reused by every XAML use; it holds no per-use state,
		/// so one instance serves all bindings.
		/// </summary>
		static ColorFahrplanbogenAusgabeConverter _converter;
		/// <summary>
		/// Returns a SolidColorBrush, a Brushes member or null. An exception thrown while reading
		/// the model or parsing a color ends in the outer catch and yields null, so a bad color
		/// code shows as no highlight rather than a failed binding.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            // A null item has no state to color, so it gets no brush.
            if (value == null)
			{
				return null;
			}

			try
			{
				// For production rows, only the state label text picks the color, using an exact,
				// case-sensitive match; any other label, including null, gets the pink fallback.
				if (parameter != null && parameter.ToString() == "etatlibelle")
				{
					if (value is suiviecmdprod)
					{
                        try
                        {
							string myetatlibelle = (value as suiviecmdprod).etatlibelle;
							string myahexa = "";

							if (myetatlibelle == "Production terminé")
							{
								myahexa = "#ADD8E6";
							}
							else if (myetatlibelle == "Production en cours")
							{
								myahexa = "#FFD777";
							}
							else
							{
								// Fallback for every label not matched above.
								myahexa = "#ffb6c1";
							}

							if ((!string.IsNullOrEmpty(myahexa)) && (myahexa != "0"))
							{
								// BrushConverter parses the hex string into a SolidColorBrush; a
								// malformed string throws and is caught.
								return (SolidColorBrush)new BrushConverter().ConvertFrom(myahexa);
							}


							return null;

                        }
                        catch (Exception ex)
                        {
						}
					}
				}


                if (parameter != null)
                {
                    // Journal rows compare the new and old value of one field; the same rule is
                    // applied to the newolditem types of two different journal screens.
                    if (parameter.ToString() == "newdata" || parameter.ToString() == "olddata")
                    {



						if (value is journaltransactionsviewModel.newolditem)
						{
							try
							{
								var zitem = value as journaltransactionsviewModel.newolditem;
								// Any mode other than "U" returns null at once, so only update
								// entries can be highlighted.
								if (zitem.modeaction != "U")
								{
									return null;
								}

								// An update whose new and old values differ gets the amber
								// highlight; equal values return null.
								if (zitem.newdata != zitem.olddata)
								{

									return (SolidColorBrush)new BrushConverter().ConvertFrom("#FFD777");
								}
								else
								{
									return null;
								}
							}
							catch
							{

							}
						}

                        if (value is journaltransactionbytableView.newolditem)
                        {
                            try
                            {
                                var zitem = value as journaltransactionbytableView.newolditem;
                                if (zitem.modeaction != "U")
                                {
                                    return null;
                                }

                                if (zitem.newdata != zitem.olddata)
                                {

                                    return (SolidColorBrush)new BrushConverter().ConvertFrom("#FFD777");
                                }
                                else
                                {
                                    return null;
                                }
                            }
                            catch
                            {

                            }
                        }

                    }
                }



                // Order rows take their color from the code stored on their state; an empty code
                // or "0" means no color, so null is returned.
                if (parameter != null && parameter.ToString() == "etatcommande.libelle")
				{
					if (value is ccommande)
					{

						string myahexa = (value as ccommande).etatcommande.couleurcode;
						if ((!string.IsNullOrEmpty(myahexa)) && (myahexa != "0"))
						{
							return (SolidColorBrush)new BrushConverter().ConvertFrom(myahexa);
						}
						else
						{
							return null;
						}
					}
				}
                // Tasks can be colored by type or by status, chosen by the key; both read the
                // couleur code of the related object.
                if (parameter != null && parameter.ToString() == "typetache.libelle")
                {
                    if (value is tache)
                    {

                        string myahexa = (value as tache).typetache.couleur;
                        if ((!string.IsNullOrEmpty(myahexa)) && (myahexa != "0"))
                        {
                            return (SolidColorBrush)new BrushConverter().ConvertFrom(myahexa);
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                if (parameter != null && parameter.ToString() == "statustache.libelle")
                {
                    if (value is tache)
                    {

                        string myahexa = (value as tache).statustache.couleur;
                        if ((!string.IsNullOrEmpty(myahexa)) && (myahexa != "0"))
                        {
                            return (SolidColorBrush)new BrushConverter().ConvertFrom(myahexa);
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                // This block returns only for creglement, so a freglement with the same key falls
                // through to the later block that handles it.
                if (parameter != null && parameter.ToString() == "statusreglement.libelle")
                {
                    if (value is creglement)
                    {

                        string myahexa = (value as creglement).statusreglement.couleur;
                        if ((!string.IsNullOrEmpty(myahexa)) && (myahexa != "0"))
                        {
                            return (SolidColorBrush)new BrushConverter().ConvertFrom(myahexa);
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                // Both invoice types check statusfacture for null first, so an invoice without a
                // status gets no color instead of reaching the outer catch.
                if (parameter != null && parameter.ToString() == "statusfacture.libelle")
                {
					
                    if (value is cfacture)
                    {
						var cf = (value as cfacture);
						if(cf.statusfacture != null)
						{
								string myahexa = cf.statusfacture.couleur;
                            if ((!string.IsNullOrEmpty(myahexa)) && (myahexa != "0"))
                            {
                                return (SolidColorBrush)new BrushConverter().ConvertFrom(myahexa);
                            }
                            else
                            {
                                return null;
                            }

                        }
						else
						{
                            return null;
                        }
                       
                    }
                    if (value is ffacture)
                    {
                        var cf = (value as ffacture);
                        if (cf.statusfacture != null)
                        {
                            string myahexa = cf.statusfacture.couleur;
                            if ((!string.IsNullOrEmpty(myahexa)) && (myahexa != "0"))
                            {
                                return (SolidColorBrush)new BrushConverter().ConvertFrom(myahexa);
                            }
                            else
                            {
                                return null;
                            }

                        }
                        else
                        {
                            return null;
                        }

                    }
                }
                if (parameter != null && parameter.ToString() == "statusreglement.libelle")
                {
                    if (value is freglement)
                    {

                        string myahexa = (value as freglement).statusreglement.couleur;
                        if ((!string.IsNullOrEmpty(myahexa)) && (myahexa != "0"))
                        {
                            return (SolidColorBrush)new BrushConverter().ConvertFrom(myahexa);
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                // Outstanding amount check, repeated in separate blocks for several document
                // types: anything from 0.009 upward counts as still owed. Example: netapayer 0.01
                // gives LightPink, 0.005 gives null, so sub-cent leftovers are not flagged.
                if (parameter != null && parameter.ToString() == "netapayer")
				{
					if (value is cfacture)
					{
						if ((value as cfacture).netapayer >= 0.009M)
						{
							return Brushes.LightPink;
						}
						return null;
					}
				}

				// The key is totalttcnet but margettc is tested: a margin of 0.009 or less,
				// including zero or negative, is red, and 0.01 or more is green. A synthesevente
				// therefore never gets null here.
				if (parameter != null && parameter.ToString() == "totalttcnet")
				{
					if (value is synthesevente)
					{
						if ((value as synthesevente).margettc <= 0.009M)
						{
							return Brushes.Red;
						}
						return Brushes.LimeGreen;
					}
				}

				if (parameter != null && parameter.ToString() == "netapayer")
				{
					if (value is ffacture)
					{
						if ((value as ffacture).netapayer >= 0.009M)
						{
							return Brushes.LightPink;
						}
						return null;
					}
				}

				if (parameter != null && parameter.ToString() == "netapayer")
				{
					if (value is cbl)
					{
						if ((value as cbl).netapayer >= 0.009M)
						{
							return Brushes.LightPink;
						}
						return null;
					}
				}

				if (parameter != null && parameter.ToString() == "netapayer")
				{
					if (value is cticket)
					{
						if ((value as cticket).netapayer >= 0.009M)
						{
							return Brushes.LightPink;
						}
						return null;
					}
				}
			    
				if (parameter != null && parameter.ToString() == "netapayer")
				{
					if (value is ccommande)
					{
						if ((value as ccommande).netapayer >= 0.009M)
						{
							return Brushes.LightPink;
						}
						return null;
					}
				}

				// Stock with a product minimum: zero or less is red, otherwise a quantity at or
				// below produit.stock_min is pink. Example with stock_min 5: qtestock 0 is red, 3
				// is pink, 6 gets null.
				if (parameter != null && parameter.ToString() == "qtestock")
				{
					if (value is fichesuiveusedet)
					{
                        var zv = value as fichesuiveusedet;
                        decimal zqtestock = zv.qtestock;
                        var zstockmin = zv.produit.stock_min;

						if (zqtestock <= 0)
						{
							return Brushes.Red;
						}

						if (zqtestock <= zstockmin)
						{
							return Brushes.LightPink;
						}

						return null;
                    }
				}

				if (parameter != null && parameter.ToString() == "qtestock")
				{
					if (value is nomenclaturedet)
					{
						var zv = value as nomenclaturedet;
						decimal zqtestock = zv.qtestock;
						var zstockmin = zv.produit.stock_min;

						if (zqtestock <= 0)
						{
							return Brushes.Red;
						}

						if (zqtestock <= zstockmin)
						{
							return Brushes.LightPink;
						}

						return null;
					}
				}

				// For stock rows only a negative quantity is red, and zero falls to the minimum
				// test. With stock_min 5, qtestock 0 is pink here but red for fichesuiveusedet.
				// The qtestock2 key below applies the same rule.
				if (parameter != null && parameter.ToString() == "qtestock")
				{
					if (value is stock)
					{
						var zv = value as stock;
						decimal zqtestock = zv.qtestock;
						var zstockmin = zv.produit.stock_min;

						if (zqtestock < 0)
						{
							return Brushes.Red;
						}

						if (zqtestock <= zstockmin)
						{
							return Brushes.LightPink;
						}

						return null;
					}
				}

				// Rows with no product minimum: negative is red, exactly zero is pink, and any
				// positive quantity gets null.
				if (parameter != null && parameter.ToString() == "qtestock")
				{
					if (value is vproduitstock )
					{
						decimal zqtestock = (value as vproduitstock).qtestock;

						if (zqtestock < 0)
						{
							return Brushes.Red;
						}

						if (zqtestock == 0)
						{
							return Brushes.LightPink;
						}

						return null;
					}
				}

				if (parameter != null && parameter.ToString() == "qtestock2")
				{
					if (value is stock)
					{
						var zv = value as stock;
						decimal zqtestock = zv.qtestock;
						var zstockmin = zv.produit.stock_min;

						if (zqtestock < 0)
						{
							return Brushes.Red;
						}

						if (zqtestock <= zstockmin)
						{
							return Brushes.LightPink;
						}

						return null;
                    }
				}

				// Only two outcomes here: zero or below is red, and anything positive gets null.
				if (parameter != null && parameter.ToString() == "qtestock")
				{
					if (value is stockstcview)
					{
						if ((value as stockstcview).qtestock <= 0)
						{
							return Brushes.Red;
						}
						return null;
                    }
                }



				// Same three-way rule as vproduitstock: below zero red, zero pink, above zero no
				// brush.
				if (parameter != null && parameter.ToString() == "qtestock")
				{
					if (value is vstockgeneralct)
					{
						decimal zqtestock = (value as vstockgeneralct).qtestock;

						if (zqtestock < 0)
						{
							return Brushes.Red;
						}

						if (zqtestock == 0)
						{
							return Brushes.LightPink;
						}

						return null;
					}
				}

				// Verification rows, clients and suppliers share one balance rule with a 0.1
				// tolerance band: above 0.1 is red, below -0.1 is pink, and anything from -0.1 to
				// 0.1 inclusive, such as 0.05, gets null.
				if (parameter != null && parameter.ToString() == "solde")
				{
					if (value is verifsoldeclt)
					{
						var zsolde = (value as verifsoldeclt).solde;

						if (zsolde > 0.1M)
						{
							return Brushes.Red;
						}
						else if (zsolde < -0.1M)
						{
							return Brushes.LightPink;
						}
						return null;
					}
				}

				if (parameter != null && parameter.ToString() == "solde")
				{
					if (value is client)
					{
						var zsolde = (value as client).solde;

						if (zsolde > 0.1M)
						{
							return Brushes.Red;
						}
						else if (zsolde < -0.1M)
						{
							return Brushes.LightPink;
						}
						return null;
					}
				}

				if (parameter != null && parameter.ToString() == "solde")
				{
					if (value is fournisseur)
					{
						var zsolde = (value as fournisseur).solde;

						if (zsolde > 0.1M)
						{
							return Brushes.Red;
						}
						else if (zsolde < -0.1M)
						{
							return Brushes.LightPink;
						}
						return null;
					}
				}
			}
			catch (Exception ex)
			{
			

			}

            // Reached when no key and type pair matched, or after a caught exception.
            return null;

		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Brushes cannot be turned back into model objects, so the converter works one way
			// only.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Returning the shared instance lets XAML use the converter as a markup extension, and
		/// every use gets the same object.
		/// </summary>
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			if (_converter == null)
			{
				_converter = new ColorFahrplanbogenAusgabeConverter();
			}

			return _converter;
		}
	}
}
