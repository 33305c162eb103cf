/*
 * Holds the private state of a WPF window: a department context, a dynamically typed view model,
 * and a type and document identifier.
 */
using FastReport.Utils;
using Galvalia.Model;
using Galvalia.Services;
using Microsoft.Win32;
using MimeKit.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Net.Http;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour complementcfacture.xaml
    /// </summary>
    public partial class complementcfacture : Window
    {
        private departmentContext mycontext { get; set; }

        /// <summary>
        /// Typed dynamic, so member access on it is resolved at run time and errors only appear
        /// then, not at compile time.
        /// </summary>
        private dynamic Myviewmodel;
        private int Mytypeid;
        /// <summary>
        /// Held as a 64-bit long, unlike the int type id.
        /// </summary>
        private long Mydocumentid;


    }
}
