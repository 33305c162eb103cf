/*
 * Links a user to a masterview, with isaffected and isdefault switches and a classename string.
 * GetmasterviewuserInfo projects a query to copies of every property, including both the view and
 * the user references.
 */
using System.Linq;

namespace Galvalia.Model
{
    public class masterviewuser
    {

        public static IQueryable<masterviewuser> GetmasterviewuserInfo(IQueryable<masterviewuser> query)
        {
            return query.Select(x => new masterviewuser
            {
                masterviewuserid = x.masterviewuserid,
                masterviewid = x.masterviewid,
                masterview = x.masterview,
                userid = x.userid,
                user = x.user,
                isaffected = x.isaffected,
                isdefault = x.isdefault,
                classename = x.classename



            });




        }

        public int masterviewuserid { get; set; }
        public int masterviewid { get; set; }
        public masterview masterview { get; set; }

        /// <summary>
        /// Stored on each link, apart from masterview.classename; nothing here keeps the two equal.
        /// </summary>
        public string classename { get; set; }
        public int userid { get; set; }
      
        public user user { get; set; }

        public bool isaffected { get; set; }

        public bool isdefault { get; set; }






    }
}
