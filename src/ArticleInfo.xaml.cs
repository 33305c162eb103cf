/*
 * User control that holds three bindable values, CurrentArticle, Qte_article and
 * Fournisseur_article. Each is registered as a dependency property of type object with a null
 * default, so XAML can bind to it. Setters write through SetValue and getters read back the stored
 * value. A mouse press on a SpinEdit broadcasts the string "setfocus" through the DevExpress MVVM
 * messenger, and any recipient registered for string messages decides what to do with it.
 */
using DevExpress.Data;
using DevExpress.Mvvm;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Galvalia
{
    /// <summary>
    /// Interaction logic for ArticleInfo.xaml
    /// </summary>
    public partial class ArticleInfo : UserControl
    {
        /// <summary>
        /// If loading the XAML throws, the exception message is shown in a message box and
        /// construction still completes.
        /// </summary>
        public ArticleInfo()
        {
            try
            {
                this.InitializeComponent();
            }
                catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        public static readonly DependencyProperty CurrentArticleProperty = DependencyProperty.Register(
        "CurrentArticle", typeof(object), typeof(Galvalia.ArticleInfo), new PropertyMetadata(null));
        public object CurrentArticle
        {
            get
            {
                // The stored value is cast to Model.detcticket, so reads work for null or for that
                // type. Any other object throws InvalidCastException here, even though the
                // property accepts object.
                return (Model.detcticket)GetValue(CurrentArticleProperty);
            }

            set
            {
                try
                {
                    SetValue(CurrentArticleProperty, value);
                    
                }
                catch (Exception ex)
                {
                   
                }
            }
        }
        public static readonly DependencyProperty Qte_articleProperty = DependencyProperty.Register(
        "Qte_article", typeof(object), typeof(Galvalia.ArticleInfo), new PropertyMetadata(null));
        public object Qte_article
        {
            get
            {
                // The stored value is returned as is; the default is null.
                return GetValue(Qte_articleProperty);
            }

            set
            {
                try
                {
                    SetValue(Qte_articleProperty, value);

                }
                catch (Exception ex)
                {

                }
            }
        }
        public static readonly DependencyProperty Fournisseur_articleProperty = DependencyProperty.Register(
        "Fournisseur_article", typeof(object), typeof(Galvalia.ArticleInfo), new PropertyMetadata(null));
        public object Fournisseur_article
        {
            get
            {
                // Same rule as Qte_article: the stored value is returned as is.
                return GetValue(Fournisseur_articleProperty);
            }

            set
            {
                try
                {
                    SetValue(Fournisseur_articleProperty, value);

                }
                catch (Exception ex)
                {

                }
            }
        }

        private void SpinEdit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Every recipient registered for string messages on the default messenger receives
                // this. The handler does not set e.Handled.
                Messenger.Default.Send<String>("setfocus");
            }
            catch (Exception ex)
            {
               
            }
        }
    }
}
