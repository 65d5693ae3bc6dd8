/*
 * Hosts one item of a button group and shows it in either the FirstContainer or the
 * DefaultContainer visual state of its template, according to a flag that only the assembly can
 * set through SetIsFirstContainer. The state is reapplied both when the template is applied and
 * whenever the flag is set, so the template always reflects whichever happens first and stays
 * current afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    [TemplateVisualState(Name = "FirstContainer", GroupName = "CollectionOrderStates")]
    [TemplateVisualState(Name = "DefaultContainer", GroupName = "CollectionOrderStates")]
    public class RadButtonGroupItem : ContentControl
    {
        static RadButtonGroupItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadButtonGroupItem), new FrameworkPropertyMetadata(typeof(RadButtonGroupItem)));
        }

        /// <summary>
        /// Chooses the visual state; it is false until SetIsFirstContainer is called, so items
        /// start in DefaultContainer.
        /// </summary>
        private bool isFirstContainer;

        public RadButtonGroupItem()
            : base()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.ChangeVisualState(true);
        }

        public void ResetTheme()
        {
            StyleManager.SetDefaultStyleKey(this, typeof(RadButtonGroupItem));
        }

        internal void SetIsFirstContainer(bool value)
        {
            this.isFirstContainer = value;

            this.ChangeVisualState(true); 
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            StyleManager.SetDefaultStyleKey(this, typeof(RadButtonGroupItem));
        } 

        private void ChangeVisualState(bool useTransitions)
        {
            if (this.isFirstContainer)
            {
                VisualStateManager.GoToState(this, "FirstContainer", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, "DefaultContainer", useTransitions); 
            } 
        }
    }
}
