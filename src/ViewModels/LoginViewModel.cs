/*
 * Lets a user pick an account from the list of users loaded from the database context, type a
 * password and log in. The connect command's can-execute check and its execute step each query the
 * context's users for a row matching the selected user's login and the typed password. On a match,
 * the execute step stores the user in mydbinit, runs initetatname only on the first connection,
 * sets the connected flag and removes the login view from the default menu. MyGo runs the same
 * check before connecting, so a mismatch does nothing.
 */
using DevExpress.Mvvm.POCO;
using Galvalia.Common;
using Galvalia.Model;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using DevExpress.Mvvm.DataAnnotations;


namespace Galvalia.ViewModels
{
    public class LoginViewModel : DevExpress.Mvvm.ViewModelBase
    {
        departmentContext mycontext;
        private societe selectedSociete;
        private int myuserid;
        private user selectedUser;
        private user _Entity;
        public virtual string Password { get; set; }
        public ObservableCollection<user> myusers { get; set; }
        public ObservableCollection<societe> mysocietes { get; set; }
        protected LoginViewModel()
        {
            mycontext = new departmentContext();
            // The collection is filled once from the context's users, so users added to the
            // database later do not appear until a new view model is built.
            myusers = new ObservableCollection<user>(mycontext.users);
            ConnectCommand = new RelayCommand(ExecuteConnect, ConnectCanExecute);
            selectedUser = null;
            Password = "";
        }

        [DevExpress.Mvvm.DataAnnotations.Command]
        public void MyGo(object obj)
        {
            try
            {
                // The check runs first so that a null user or an empty password never reaches the
                // connect query.
                if (ConnectCanExecute(null))
                {
                    ExecuteConnect(null);
                }
            }
            catch (Exception)
            {
               
            }
        }
        public RelayCommand ConnectCommand { get; set; }

        public societe SelectedSociete
        {
            get => selectedSociete;
            set
            {
                // The change notification is raised even when the value is unchanged.
                if (!Equals(selectedSociete, value))
                {
                    selectedSociete = value;
                }

                RaisePropertyChanged("SelectedSociete");
            }
        }
        public int Myuserid
        {
            get => myuserid;
            set
            {
                if (myuserid == value)
                {
                    return;
                }

                myuserid = value;
                RaisePropertyChanged("Myuserid");
            }
        }
        public user SelectedUser
        {
            get => selectedUser;
            set
            {
                if (!Equals(selectedUser, value))
                {
                    selectedUser = value;
                }

                RaisePropertyChanged("SelectedUser");
            }
        }

        private void ExecuteConnect(object obj)
        {
            try
            {
                // The match is queried again instead of relying on an earlier can-execute result,
                // so a password edited in between is still checked.
                if (mycontext.users.Where(u => u.login == SelectedUser.login && u.password == Password).FirstOrDefault() != null)
                {
                    mydbinit.CurrentUser = SelectedUser;
                    // initetatname runs only when no connection exists yet, so a later login only
                    // replaces CurrentUser.
                    if (!mydbinit.Isconnect)
                    {
                        mydbinit.initetatname();
                    }
                    mydbinit.Isconnect = true;
                    DevAVDbViewModel.DefaultMenu.RemoveByid("LoginView");
                }
            }
            catch (Exception)
            {
               
            }
            
        }

        private bool ConnectCanExecute(object obj)
        {
            bool result = false;
            try
            {
                // This branch stops the query from running with a null SelectedUser, where reading
                // SelectedUser.login would throw.
                if (SelectedUser == null || string.IsNullOrEmpty(Password))
                {
                    result = false;
                }
                else
                if (mycontext != null && mycontext.users.Where(u => u.login == SelectedUser.login && u.password == Password).FirstOrDefault() != null)
                {
                    result = true;
                }
            }
            catch (Exception)
            {
               
            }

            // Any exception raised by the query leaves result false, so the command stays
            // disabled.
            return result;
        }

        public user Entity { get => _Entity; set => _Entity = value; }


    }
}
