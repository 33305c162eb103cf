/*
 * Holds one group type's libelle and raises PropertyChanged for it so bound lists can show the
 * text.
 */
using System;
using System.ComponentModel;

namespace Galvalia.ViewModels;

public class mylistGroup : INotifyPropertyChanged
{
    private string _libelle;
    public event PropertyChangedEventHandler PropertyChanged;

    private void RaisePropertyChanged(string fieldName)
    {
        try
        {
            PropertyChanged?.Invoke(this,
             new PropertyChangedEventArgs(fieldName));
        }
        catch (Exception) { }
    }

    public string libelle
    {
        get
        {
            return _libelle;
        }
        set
        {
            if (_libelle != value)
                _libelle = value;

            // The notification fires on every set, even when the value is unchanged.
            RaisePropertyChanged("libelle");

        }
    }

}
