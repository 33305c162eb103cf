

/*
 * Represents one logged row change. It stores the transaction, table and schema, the application
 * and user name, the client address, port and name, the before and after data, the query text and
 * the changed fields. Apart from the numeric ids and the date, all of these are kept as strings.
 * GetloggedInfo narrows a query to a new loggedaction per row holding those values.
 */
using System;
using System.Linq;


namespace Galvalia.Model
{
    public class loggedaction
    {




        public loggedaction()
        {

        }


        public static IQueryable<loggedaction> GetloggedInfo(IQueryable<loggedaction> query)
        {

            IQueryable<loggedaction> gg = null;
            try
            {

              // The projection copies every property except keyname, so every projected row has
              // keyname null.
              gg =   query.Select(x => new loggedaction
                {
                    loggedactionid = x.loggedactionid,
                    transactionid=x.transactionid,
                    tablename=x.tablename,
                    schemaname=x.schemaname,
                  applicationname=x.applicationname,
                 username=x.username,
                  actiondate=x.actiondate,
                  keyid=x.keyid,
                  originaldata=x.originaldata,
                   newdata=x.newdata,
                  querydata=x.querydata,
                   changedfields=x.changedfields,
                  modeaction=x.modeaction,
                   clientadresse=x.clientadresse,
                   clientport=x.clientport,
                   clientname=x.clientname,
                   parentkeyid = x.parentkeyid,
                   modelibelle = x.modelibelle


                });
                return gg;



            }
            catch (Exception)
            {
                // Reached only if composing the query throws. Because Select is deferred, errors
                // raised while the query runs are not caught here; they surface where the caller
                // enumerates the result.
                return null;
            }


        }

        public long loggedactionid { get; set; }
        public long transactionid { get; set; }

        public string tablename { get; set; }
        public string schemaname { get; set; }
        public string applicationname { get; set; }

        public string username { get; set; }

        public DateTime actiondate { get; set; }
        /// <summary>
        /// keyid and parentkeyid are strings, so key values are held as text rather than as
        /// numbers.
        /// </summary>
        public string keyid { get; set; }
        public string keyname { get; set; }
        public string parentkeyid { get; set; }

        public string originaldata { get; set; }
        public string newdata { get; set; }
        public string querydata { get; set; }
        public string changedfields { get; set; }
        public string modeaction { get; set; }
        public string modelibelle { get; set; }

        public string clientadresse { get; set; }
        public string clientport { get; set; }
        public string clientname { get; set; }

        





    }
}
