/*
 * Splits a collection of produit2 into pages around a current PageIndex. Next, Previous, First and
 * Last move and clamp the index, then SetPaging takes that page's slice. Each item is rebuilt
 * through a DataTable, so the returned page holds new produit2 objects copied by property name,
 * not the originals. The index persists between calls, so the clamping only holds when the same
 * list and page size are passed each time.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Reflection;
using System.Data;
using Galvalia.Model;

namespace Galvalia
{
   internal  class Paging 
    {

        ObservableCollection<produit2> PagedList = new ObservableCollection<produit2>();
        public int PageIndex { get; set; }

        public ObservableCollection<produit2> Next(ObservableCollection<produit2> ListToPage, int RecordsPerPage)
        {
            PageIndex++;

            // The last page index is (Count - 1) / RecordsPerPage: 25 items at 10 per page give 2,
            // which holds items 20 to 24. For an empty list, -1 / 10 truncates to 0. A
            // RecordsPerPage of 0 throws DivideByZeroException.
            if (PageIndex >= (ListToPage.Count - 1) / RecordsPerPage)
                PageIndex = (ListToPage.Count - 1) / RecordsPerPage;

            PagedList = SetPaging(ListToPage, RecordsPerPage);

            return PagedList;

        }

        public ObservableCollection<produit2> Previous(ObservableCollection<produit2> ListToPage, int RecordsPerPage)
        {
            PageIndex--;

            if (PageIndex <= 0)
                PageIndex = 0;

            PagedList = SetPaging(ListToPage, RecordsPerPage);

            return PagedList;

        }

        public ObservableCollection<produit2> First(ObservableCollection<produit2> ListToPage, int RecordsPerPage)
        {
            PageIndex = 0;

            PagedList = SetPaging(ListToPage, RecordsPerPage);

            return PagedList;

        }

        public ObservableCollection<produit2> Last(ObservableCollection<produit2> ListToPage, int RecordsPerPage)
        {
            PageIndex = (ListToPage.Count - 1) / RecordsPerPage;

            PagedList = SetPaging(ListToPage, RecordsPerPage);

            return PagedList;

        }

        public  ObservableCollection<produit2> SetPaging(ObservableCollection<produit2> ListToPage, int RecordsPerPage)
        {
            // PageIndex is used as it stands, so an index past the end gives an empty page.
            int SkipRecords = PageIndex * RecordsPerPage;

            IList<produit2> sortlist = new List<produit2>();

            sortlist = ListToPage.Skip(SkipRecords).Take(RecordsPerPage).ToList();

            return new ObservableCollection<produit2>(PagedTable(sortlist));

        }

        /// <summary>
        /// Columns follow the properties of T, with Nullable types unwrapped because DataColumn
        /// rejects them, and null values become DBNull. If anything fails, a message box shows the
        /// error and an empty list is returned.
        /// </summary>
        private List<produit2> PagedTable<T>(IList<T> SourceList)
        {
            List<produit2> myorder= new List<produit2>();
            try
            {


                Type myclass = typeof(T);
                DataTable dataTable = new DataTable();
                foreach (PropertyInfo prop in myclass.GetProperties())
                {
                    if (prop != null)
                    {
                        dataTable.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                    }
                }

                foreach (T item in SourceList)
                {
                    object data = item;
                    DataRow row = dataTable.NewRow();
                    foreach (PropertyInfo prop in myclass.GetProperties())
                    {
                        row[prop.Name] = prop.GetValue(data) ?? DBNull.Value;
                    }


                    dataTable.Rows.Add(row);

                }
                 myorder = ConvertDataTable<produit2>(dataTable);
                return  myorder;

            }
            catch (Exception ex)
            {
                // On any failure the caller receives an empty list, so the page is shown empty.
                myorder = new List<produit2>();

               DXMessageBox.Show(ex.Message);

            }

            return  myorder;

        }

        private static List<T> ConvertDataTable<T>(DataTable dt)
        {
                List<T> data = new List<T>();
            try
            {


                foreach (DataRow row in dt.Rows)
                {
                    if (row != null)
                    {
                        T item = GetItem<T>(row);
                        data.Add(item);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure while reading the rows yields null rather than a partial list.
                data = null;

            }
            return data;
        }

        /// <summary>
        /// Requires a public parameterless constructor. Each column is copied into the property of
        /// the same name. A DBNull cell has an empty ToString, so an empty string is assigned
        /// instead. Where the property's type rejects a value, the inner catch swallows the error
        /// and the property keeps its default.
        /// </summary>
        private static T GetItem<T>(DataRow dr)
        {
            Type temp = typeof(T);
            T obj = Activator.CreateInstance<T>();


            try
            {

                foreach (DataColumn column in dr.Table.Columns)
                {
                    try
                    {


                        foreach (PropertyInfo pro in temp.GetProperties())
                        {
                            try
                            {
                                if (pro.Name == column.ColumnName)
                                {
                                    object value = dr[column.ColumnName];
                                    if (string.IsNullOrEmpty(value.ToString()))
                                    {
                                        value = dr[column.ColumnName].ToString();
                                    }
                                    pro.SetValue(obj, value, null);
                                }
                                else
                                    continue;
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                }
            }
            catch (Exception ex)
            {

            }
            return obj;




        }


    }
}
