/*
 * Watches the attached IsFlowBreak property of the element it is attached to and, whenever that
 * value changes, recounts the flow breaks among the parent FlowLayoutControl's logical children
 * after the first. AllowAddFlowBreaksDuringItemMoving is then true only while that count is below
 * MaxColCount - 1: with MaxColCount 3, one break leaves it true and two make it false. Nothing is
 * computed at attach time, only on a change.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Mvvm.UI.Interactivity;


using Galvalia.Model;
using Galvalia.Services;
using Microsoft.EntityFrameworkCore;


using MailKit.Net.Smtp;

using MimeKit;


using DevExpress.Data.Filtering;
using Syncfusion.Windows.Shared;
using System.Windows.Media.Animation;

namespace Galvalia
{
    public class TileBehavior : Behavior<FrameworkElement> {
        /// <summary>
        /// One static descriptor serves every instance; each behavior registers its own element
        /// with it on attach.
        /// </summary>
        static DependencyPropertyDescriptor Descriptor = DependencyPropertyDescriptor.FromProperty(FlowLayoutControl.IsFlowBreakProperty, typeof(FlowLayoutControl));

        public int MaxColCount { get;  set; }

        public FlowLayoutControl Control { get { return AssociatedObject.Parent as FlowLayoutControl; } }

        protected override void OnAttached() {
            base.OnAttached();
            Descriptor.AddValueChanged(AssociatedObject, Handler);
        }

        /// <summary>
        /// Unregisters before detaching so the shared descriptor stops calling back into this
        /// behavior.
        /// </summary>
        protected override void OnDetaching() {
            Descriptor.RemoveValueChanged(AssociatedObject, Handler);
            base.OnDetaching();
        }

        void Handler(object sender, EventArgs e) {
            UpdateAllowAddFlowBreaksDuringItemMoving();
        }

        /// <summary>
        /// Nothing changes when the element's parent is not a FlowLayoutControl or has fewer than
        /// two children. Left at 0, MaxColCount makes the limit -1, so adding breaks is never
        /// allowed.
        /// </summary>
        void UpdateAllowAddFlowBreaksDuringItemMoving() {
            if(Control == null)
                return;

            var children = Control.GetLogicalChildren(true).ToList();
            if(children.Count < 2)
                return;

            Control.AllowAddFlowBreaksDuringItemMoving = children.GetRange(1, children.Count - 1).Count(x => FlowLayoutControl.GetIsFlowBreak(x)) < MaxColCount -1;
        }
    }
}
