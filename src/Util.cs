/*
 * Static WPF helpers. They search the visual tree for children of a given type, defer logical or
 * keyboard focus through the dispatcher, show a DevExpress message box from any thread, test a
 * string for content, and put a DevExpress GridControl's rows back the next time it loads.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Galvalia
{
    public static class Util
    {
        /// <summary>
        /// Puts the grid's ItemsSource back on its next Loaded, as the binding it has now or, with
        /// none, as its current value, and hands the grid to restore. Called from an Unloaded
        /// handler before it clears ItemsSource, so a tab shown again gets its rows back.
        /// </summary>
        public static void RestoreOnNextLoad(DevExpress.Xpf.Grid.GridControl grid, Action<DevExpress.Xpf.Grid.GridControl> restore)
        {
            // Must be read before the caller clears ItemsSource. The plain value is used only when
            // there is no binding.
            var binding = System.Windows.Data.BindingOperations.GetBindingBase(grid, DevExpress.Xpf.Grid.GridControl.ItemsSourceProperty);
            var source = grid.ItemsSource;
            RoutedEventHandler onLoaded = null;
            onLoaded = (s, a) =>
            {
                // The handler removes itself first, so it acts on a single Loaded event; a later
                // unload needs another call. restore runs before the rows are attached again.
                grid.Loaded -= onLoaded;
                restore(grid);
                if (binding != null) grid.SetBinding(DevExpress.Xpf.Grid.GridControl.ItemsSourceProperty, binding);
                else grid.ItemsSource = source;
            };
            grid.Loaded += onLoaded;
        }

        /// <summary>
        /// Lazy depth-first search. Each match is yielded before its own descendants, and the
        /// search continues inside matches, so nested matches are returned too. A null start yields
        /// nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        public static bool HasValue(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }
        /// <summary>
        /// Queues the Focus call at Render priority and returns at once, so focus moves only when
        /// the dispatcher reaches that work item.
        /// </summary>
        public static void FocusThatWorks(this UIElement element)
        {
            element.Dispatcher.BeginInvoke(new Action(() => element.Focus()), DispatcherPriority.Render);
        }

        /// <summary>
        /// Uses the same deferral, but sets keyboard focus through Keyboard.Focus instead of
        /// UIElement.Focus.
        /// </summary>
        public static void keybordFocusThatWorks(this UIElement element)
        {
            element.Dispatcher.BeginInvoke(new Action(() => Keyboard.Focus(element)), DispatcherPriority.Render);
        }
        /// <summary>
        /// Shows the message box on the UI thread and waits until it is closed.
        /// </summary>
        public static void ShowOnUi(string text)
        {
            // Invoke blocks the calling thread until the box closes. It works from both background
            // threads and the UI thread.
            Application.Current.Dispatcher.Invoke(() => DevExpress.Xpf.Core.DXMessageBox.Show(text));
        }
        /// <summary>
        /// Depth-first search that returns the first match, checking a child's whole subtree before
        /// its later siblings. Returns null when nothing matches.
        /// </summary>
        public static childItem FindVisualChild<childItem>(DependencyObject obj)
     where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }
        /// <summary>
        /// Looks only at direct children, not deeper levels. Returns null rather than an empty list
        /// when none match, so callers must check for null.
        /// </summary>
        public static List<childItem> GetVisualChildren<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            List<childItem> lst = new List<childItem>();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    lst.Add(child as childItem);
               

            }
            if (lst.Count > 0)
            {
                return lst;
            }
            return null;
        }
    }
}
