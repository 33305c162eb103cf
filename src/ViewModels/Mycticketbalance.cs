/*
 * Mycticketbalance is a bindable holder for an integer Id and four separate cticketbalance slots.
 * Each setter stores the value only when it differs, but raises PropertyChanged on every
 * assignment, so re-assigning the same object still makes bound views refresh. All notifications
 * go through RaisePropertyChanged, which swallows any exception thrown by a subscriber, so a
 * failing handler never breaks the assignment itself.
 */
using System;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using Syncfusion.Windows.Shared;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm;
using System.Windows;
using System.ComponentModel;
using Galvalia.Model;
using DevExpress.Xpf.Grid;
using System.Windows.Media.Animation;
using DevExpress.Mvvm.Native;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Editors;
namespace Galvalia.ViewModels
{
    public class Mycticketbalance : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached. Any exception from a handler is caught and
        /// dropped, so later subscribers in the invocation list may not run after one throws.
        /// </summary>
        void RaisePropertyChanged(string fieldName)
        {

            try
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
            }

            catch (Exception ex) { }
        }

        int _id;
        public int Id
        {

            get { return _id; }
            set
            {
                // The value is stored only when it changes, but the notification below runs either
                // way, so setting Id to its current value still notifies.
                if (_id != value)
                {
                    _id = value;


                }
                RaisePropertyChanged("Id");
            }
        }

        cticketbalance _cticketbalance1;
  
        /// <summary>
        /// The four slots are independent: each setter touches only its own field and raises its
        /// own property name, so views can bind to each slot by name.
        /// </summary>
        public cticketbalance cticketbalance1
        {

            get { return _cticketbalance1; }
            set
            {
                if (_cticketbalance1 != value)
                {
                    _cticketbalance1 = value;


                }
                // Raised even when the reference is unchanged, which forces bindings on this slot
                // to re-read it.
                RaisePropertyChanged("cticketbalance1");
            }
        }
        cticketbalance _cticketbalance2;
   
        public cticketbalance cticketbalance2
        {

            get { return _cticketbalance2; }
            set
            {
                if (_cticketbalance2 != value)
                {
                    _cticketbalance2 = value;


                }
                RaisePropertyChanged("cticketbalance2");
            }
        }
        cticketbalance _cticketbalance3;
  
        public cticketbalance cticketbalance3
        {

            get { return _cticketbalance3; }
            set
            {
                if (_cticketbalance3 != value)
                {
                    _cticketbalance3 = value;


                }
                RaisePropertyChanged("cticketbalance3");
            }
        }
        cticketbalance _cticketbalance4;
  
        public cticketbalance cticketbalance4
        {

            get { return _cticketbalance4; }
            set
            {
                if (_cticketbalance4 != value)
                {
                    _cticketbalance4 = value;


                }
                RaisePropertyChanged("cticketbalance4");
            }
        }
     
    }
}
