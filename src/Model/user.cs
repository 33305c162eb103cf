/*
 * Models a user account row with its rights profile, company, agency, client, employee and site
 * links, a discount ceiling and two unmapped flags. Getinfo narrows a user query by who is signed
 * in through mydbinit.CurrentUser: user id 1 sees every row, and anyone else sees only their own,
 * with both paths copying the same column list. Each set of IsLoggedIn raises PropertyChanged.
 * isaccorde is a plain unmapped flag that the constructor starts at false.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace Galvalia.Model
{
    public class user
    {

        public user()
        {
            isaccorde = false;
        }

        /// <summary>
        /// Both branches build the same projection, so a column added to one must be added to the
        /// other. Any exception while composing the query returns null, and callers must check for
        /// it.
        /// </summary>
        public static IQueryable<user> Getinfo(IQueryable<user> query)
        {
            try
            {
                // Example: with CurrentUser.userid 1 the whole query is projected unfiltered; with
                // 7, only the row whose userid is 7 remains.
                if (mydbinit.CurrentUser.userid == 1)
                {
                    return query.Select(x => new user
                    {
                        userid = x.userid,
                        _IsLoggedIn = x._IsLoggedIn,
                        login = x.login,
                        password = x.password,
                        userdroitid = x.userdroitid,
                        userdroit = x.userdroit,
                        societeid = x.societeid,
                        agencebid = x.agencebid,
                        agenceb = x.agenceb,
                        clientid = x.clientid,
                        client = x.client,
                        employeeid = x.employeeid,
                        employee = x.employee,
                        siteid = x.siteid,
                        site = x.site,
                        plafonremise = x.plafonremise
                    });
                }
                // The projection assigns the backing field _IsLoggedIn rather than IsLoggedIn,
                // which fills the flag without raising PropertyChanged. isaccorde is left out, so
                // it keeps the constructor's false.
                return query
                    .Where(x => x.userid == mydbinit.CurrentUser.userid)
                    .Select(x => new user
                    {
                        userid = x.userid,
                        _IsLoggedIn = x._IsLoggedIn,
                        login = x.login,
                        password = x.password,
                        userdroitid = x.userdroitid,
                        userdroit = x.userdroit,
                        societeid = x.societeid,
                        agencebid = x.agencebid,
                        agenceb = x.agenceb,
                        clientid = x.clientid,
                        client = x.client,
                        employeeid = x.employeeid,
                        employee = x.employee,
                        siteid = x.siteid,
                        site = x.site,
                        plafonremise = x.plafonremise

                    });
            }
            catch (Exception ex)
            {
                return (null);
            }
        }


        public string login { get; set; }

        public string password { get; set; }

        public int userdroitid { get; set; }
        public userdroit userdroit { get; set; }

        public int societeid { get; set; }

        public int? agencebid { get; set; }
        public virtual agenceb agenceb { get; set; }

        public long? clientid { get; set; }
        public virtual client client { get; set; }

        public int? employeeid { get; set; }
        public virtual employee employee { get; set; }

        public int? siteid { get; set; }
        public virtual site site { get; set; }

        public decimal plafonremise { get; set; }


        [NotMapped]
        public bool isaccorde { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is subscribed; the null test keeps the invoke from
        /// throwing.
        /// </summary>
        private void RaisePropertyChanged(string fieldName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(fieldName));
        }



        public int userid { get; set; }

        #region "IsLoggedIn"
        /// <summary>
        /// Holds the login state behind IsLoggedIn; Getinfo writes it directly.
        /// </summary>
        bool _IsLoggedIn;
        [NotMapped]
        public bool IsLoggedIn
        {
            get { return _IsLoggedIn; }
            set
            {
                _IsLoggedIn = value;
                RaisePropertyChanged("IsLoggedIn");
            }
        }
        #endregion

    }
}
