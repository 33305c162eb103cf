/*
 * Holds one detail row of data as a bindable object. Each public property stores into its backing
 * field and then calls RaisePropertyChanged with its own name, so any subscriber to
 * PropertyChanged re-reads that value. No property is derived from another. Amounts such as
 * totalttc, espece, cheque, traite and ins are kept exactly as assigned. The client and employee
 * references sit beside clientid and employeeid, and nothing in this class keeps each pair in
 * step.
 */
using System;
using System.ComponentModel;
using Galvalia.Model;



namespace Galvalia.Model
{
    /// <summary>
    /// Implements INotifyPropertyChanged by hand, so the string each setter passes must match the
    /// property name exactly; renaming a property without changing its literal leaves bound views
    /// unaware of changes.
    /// </summary>
    public class MydetbordereauLivraison : INotifyPropertyChanged
    {


        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns at once when no handler is attached. Any exception thrown by a handler is caught
        /// and dropped, so a failing subscriber never reaches the setter that triggered it.
        /// </summary>
        private void RaisePropertyChanged(string fieldName)
        {
            try
            {
                if (PropertyChanged == null) return;

                PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
            }
            catch (Exception ex)
            {


            }
        }
        #endregion

       


        /// <summary>
        /// _ordree and _id are private, while every other backing field is public. Writing a public
        /// field directly changes the value without raising PropertyChanged, so bound views show
        /// the old value until that property's setter runs.
        /// </summary>
        int _ordree;

        long _id;
        public DateTime _date;
        public string _typepiece;
        public string _zoneclient;
        public employee _employee;
        /// <summary>
        /// Nullable, so a row may carry no employee id, unlike _clientid, which is a plain long and
        /// starts at 0.
        /// </summary>
        public int? _employeeid;
      
        public long _numeropiece;
        public long _clientid;

        public client _client;
      
        public decimal _nbrcolis;
        public decimal _totalttc;
        public decimal _espece;
        public decimal _cheque;
        public decimal _traite;
        public decimal _ins;

        public string _description;



        /// <summary>
        /// The equality test only guards the store. The notification below sits outside it, so
        /// assigning the same id again still raises PropertyChanged for id. Every property in this
        /// class follows this pattern.
        /// </summary>
        public long id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;

                }



                RaisePropertyChanged("id");

            }
        }

        public int ordree
        {
            get { return _ordree; }
            set
            {
                if (_ordree != value)
                {
                    _ordree = value;

                }



                RaisePropertyChanged("ordree");

            }
        }

        public DateTime date
        {
            get { return _date; }
            set
            {
                if (_date != value)
                {
                    _date = value;

                }



                RaisePropertyChanged("date");

            }
        }


        public string typepiece
        {
            get { return _typepiece; }
            set
            {
                // String != compares contents, so assigning an equal string skips the store but
                // still notifies.
                if (_typepiece != value)
                {
                    _typepiece = value;

                }



                RaisePropertyChanged("typepiece");

            }
        }

        public long numeropiece
        {
            get { return _numeropiece; }
            set
            {
                if (_numeropiece != value)
                {
                    _numeropiece = value;

                }



                RaisePropertyChanged("numeropiece");

            }
        }

        public long clientid
        {
            get { return _clientid; }
            set
            {
                if (_clientid != value)
                {
                    _clientid = value;

                }



                RaisePropertyChanged("clientid");

            }
        }


        public client client
        {
            get { return _client; }
            set
            {
                if (_client != value)
                {
                    _client = value;

                }



                RaisePropertyChanged("client");

            }
        }


        public string zoneclient
        {
            get { return _zoneclient; }
            set
            {
                if (_zoneclient != value)
                {
                    _zoneclient = value;

                }



                RaisePropertyChanged("zoneclient");

            }
        }

        /// <summary>
        /// Lifted comparison on int?: null against null counts as equal, while null against 5
        /// counts as different and stores 5.
        /// </summary>
        public int? employeeid
        {
            get { return _employeeid; }
            set
            {
                if (_employeeid != value)
                {
                    _employeeid = value;

                }



                RaisePropertyChanged("employeeid");

            }
        }
      

        public employee employee
        {
            get { return _employee; }
            set
            {
                if (_employee != value)
                {
                    _employee = value;

                }



                RaisePropertyChanged("employee");

            }
        }


        /// <summary>
        /// Stored as decimal, so fractional values such as 2.5 are accepted as they stand.
        /// </summary>
        public decimal nbrcolis
        {
            get { return _nbrcolis; }
            set
            {
                if (_nbrcolis != value)
                {
                    _nbrcolis = value;

                }



                RaisePropertyChanged("nbrcolis");

            }
        }


        public decimal totalttc
        {
            get { return _totalttc; }
            set
            {
                if (_totalttc != value)
                {
                    _totalttc = value;

                }



                RaisePropertyChanged("totalttc");

            }
        }

        public decimal espece
        {
            get { return _espece; }
            set
            {
                if (_espece != value)
                {
                    _espece = value;

                }



                RaisePropertyChanged("espece");

            }
        }


        public decimal cheque
        {
            get { return _cheque; }
            set
            {
                if (_cheque != value)
                {
                    _cheque = value;

                }



                RaisePropertyChanged("cheque");

            }
        }

        public decimal traite
        {
            get { return _traite; }
            set
            {
                if (_traite != value)
                {
                    _traite = value;

                }



                RaisePropertyChanged("traite");

            }
        }


        public decimal ins
        {
            get { return _ins; }
            set
            {
                if (_ins != value)
                {
                    _ins = value;

                }



                RaisePropertyChanged("ins");

            }
        }

        public string description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;

                }



                RaisePropertyChanged("description");

            }
        }



    }
}
