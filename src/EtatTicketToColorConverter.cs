/*
 * Value converter that turns a ticket number into a brush. It loads the ticket through a database
 * context created on first use and kept for the converter's lifetime. It then tests a series of
 * conditions in order, and each later match overwrites the brush set by an earlier one. A null
 * value yields null, and so does any exception, a missing ticket included.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Linq;
using System.Windows.Controls;

namespace Galvalia
{
    public class EtatTicketToColorConverter : MarkupExtension, IValueConverter
    {
        private Model.departmentContext _context;
        protected Model.departmentContext mycontext
        {
            get
            {
                // Created on first access and reused by every later Convert call on this instance.
                return _context ?? (_context = new Model.departmentContext());
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Windows.Media.Brush cbGater = null;

            try
            {


                if (value != null)
                {
                    // value is unboxed to long, so a boxed int or any other type throws and the
                    // converter returns null.
                    IQueryable<Model.cticket> IQtickt = Model.cticket.GetblInfo(mycontext.ctickets.Where(x => x.cticketnumero == ((long)(value))));

                    Model.cticket tickt = IQtickt.FirstOrDefault();

                    if (tickt.totalqte == 0)
                    {
                        // Brown is set only when the ticket has neither quantity nor detail lines,
                        // and any later rule that matches replaces it.
                        if (mycontext.detctickets.Where(x => x.cticketid == tickt.cticketid).Count() == 0)
                        {
                            cbGater = System.Windows.Media.Brushes.Brown;
                        }

                    }


                    // Amounts are rounded to three decimals before being compared with zero, so
                    // 0.0004 counts as 0.
                    if (decimal.Round(tickt.acompte, 3) == 0 && decimal.Round(tickt.netapayer, 3) > 0)
                    {
                        cbGater = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#ff0000");
                    }

                    if (decimal.Round(tickt.acompte, 3) > 0 && decimal.Round(tickt.netapayer, 3) > 0)
                    {
                        cbGater = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#FF8C00");
                    }

                    if (decimal.Round(tickt.acompte, 3) > 0 && decimal.Round(tickt.netapayer, 3) == 0)
                    {
                        cbGater = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#008000");
                    }
                    if (tickt.retour || (decimal.Round(tickt.totalttc, 3) == 0 && mycontext.detctickets.Where(x => x.cticketid == tickt.cticketid).Count() > 0))
                    {
                        cbGater = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#E854BE");

                    }

                    // Checked last, so it overrides every earlier brush: acompte 0, netapayer 12.5
                    // and bloquercredit false give #FA8072 even when retour is set.
                    if (tickt.client.bloquercredit == false)
                    {
                        if (decimal.Round(tickt.acompte, 3) == 0 && decimal.Round(tickt.netapayer, 3) > 0)
                        {
                            cbGater = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#FA8072");
                        }
                    }


                }
            }
            catch (Exception ex) { }


            return cbGater;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        { throw new InvalidOperationException("The method or operation is not implemented."); }
        public override object ProvideValue(IServiceProvider serviceProvider) { return this; }


    }
}
