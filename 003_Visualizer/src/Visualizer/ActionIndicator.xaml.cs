/*
 * Shows which mouse and keyboard inputs are in use. Update reads the live keyboard modifiers and
 * mouse button states, sets the label texts from localized resources, and shows or hides a fill
 * for Ctrl and for each mouse button. FlashWheel briefly fades a fill over the wheel. Nothing here
 * polls, so the display changes only when a caller invokes Update.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Visualizer
{
	public partial class ActionIndicator : System.Windows.Controls.UserControl
	{
      /// <summary>
      /// Update(false) gives the idle state at creation: default labels and every fill hidden.
      /// </summary>
      public ActionIndicator()
      {
         this.InitializeComponent();
         this.Update(false);
      }

      public void Update(bool isActive)
      {
         this.UpdateTextValues(isActive);
         this.UpdateIndicatorFills(isActive);
      }

      /// <summary>
      /// Fades mouseFill opacity from 0.5 to 0 over one second; the new clock from each call
      /// replaces any fade still running.
      /// </summary>
      public void FlashWheel()
      {
         var animation = new DoubleAnimation(0.5, 0, new Duration(TimeSpan.FromSeconds(1)));
         var clock = animation.CreateClock();
         mouseFill.ApplyAnimationClock(OpacityProperty, clock);
      }

      private void UpdateTextValues(bool isActive)
      {
         // The equality test matches Ctrl pressed alone. In that case only the wheel label
         // changes, and the two button labels keep whatever text they had before.
         if (isActive && Keyboard.Modifiers == ModifierKeys.Control)
         {
            wheelText.Text = Properties.Resources.Zoom;
            return;
         }

         leftButtonText.Text = Properties.Resources.SelectText;
         wheelText.Text = Properties.Resources.Move;
         rightButtonText.Text = Properties.Resources.Menu;
      }

      private void UpdateIndicatorFills(bool isActive)
      {
         // This bitwise test, unlike the text check, also matches Ctrl held together with other
         // modifiers.
         if (isActive && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
         {
            controlBorder.Visibility = Visibility.Visible;
         }
         else
         {
            controlBorder.Visibility = Visibility.Hidden;
         }

         if (isActive && Mouse.LeftButton == MouseButtonState.Pressed)
         {
            leftButtonFill.Visibility = Visibility.Visible;
         }
         else
         {
            leftButtonFill.Visibility = Visibility.Hidden;
         }

         if (isActive && Mouse.MiddleButton == MouseButtonState.Pressed)
         {
            mouseButtonFill.Visibility = Visibility.Visible;
         }
         else
         {
            mouseButtonFill.Visibility = Visibility.Hidden;
         }

         if (isActive && Mouse.RightButton == MouseButtonState.Pressed)
         {
            rightButtonFill.Visibility = Visibility.Visible;
         }
         else
         {
            rightButtonFill.Visibility = Visibility.Hidden;
         }
      }
   }
}
