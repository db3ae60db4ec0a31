/*
 * Defines the box shown by WPFMessageBox. WPFMessageBoxControl only redirects its default style
 * key to its own type. WPFMessageBoxWindow is a dialog whose DataContext is itself, so its markup
 * can read Message and MessageImage; Show sets up the buttons and runs the dialog, and cmd_Click
 * stores the clicked button's Tag as the result and closes.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Resources;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PokerGame
{
   public class WPFMessageBoxControl : System.Windows.Controls.Control
   {
      static WPFMessageBoxControl()
      {
         DefaultStyleKeyProperty.OverrideMetadata(typeof(WPFMessageBoxControl), new FrameworkPropertyMetadata(typeof(WPFMessageBoxControl)));
      }
   }

   /// <summary>
   /// The message box window of WPFMessageBox: the text with its icon (WPFMessageBoxControl) and
   /// the buttons asked for.
   /// </summary>
   public partial class WPFMessageBoxWindow : Window
   {
      private MessageBoxResult _result;

      private WPFMessageBoxWindow()
      {
         InitializeComponent();
      }

      public string Message { get; private set; }
      public ImageSource MessageImage { get; private set; }

      /// <summary>
      /// Shows the box modal and returns the button clicked. Labels, when given, rename the shown
      /// buttons in order (e.g. Yes and No of YesNoCancel). Closing the box gives OK for an OK box,
      /// Cancel otherwise. The options are not used.
      /// </summary>
      public static MessageBoxResult Show(Action<Window> setOwner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options, string[] labels)
      {
         var window = new WPFMessageBoxWindow { Title = caption, Message = messageBoxText, MessageImage = GetImage(icon) };
         window.DataContext = window;
         setOwner(window);

         // Buttons are collected in the fixed order OK, Yes, No, Cancel, which is the order labels
         // apply in. Each Tag must hold a MessageBoxResult, since it is cast both here and in
         // cmd_Click.
         var buttons = new List<Button>();
         if (button == MessageBoxButton.OK || button == MessageBoxButton.OKCancel)
            buttons.Add(window.cmdOk);
         if (button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel)
            buttons.AddRange(new[] { window.cmdYes, window.cmdNo });
         if (button == MessageBoxButton.OKCancel || button == MessageBoxButton.YesNoCancel)
            buttons.Add(window.cmdCancel);
         for (int i = 0; i < buttons.Count; i++)
         {
            buttons[i].Visibility = Visibility.Visible;
            if (labels != null && i < labels.Length)
               buttons[i].Content = labels[i];
            // Only the button whose Tag equals defaultResult becomes the default, so None leaves
            // no default button.
            buttons[i].IsDefault = (MessageBoxResult)buttons[i].Tag == defaultResult;
         }

         window._result = button == MessageBoxButton.OK ? MessageBoxResult.OK : MessageBoxResult.Cancel;
         window.ShowDialog();
         return window._result;
      }

      /// <summary>
      /// Stop and Hand share their value with Error, Exclamation with Warning, and Asterisk with
      /// Information, so they take those cases. None gives null.
      /// </summary>
      private static ImageSource GetImage(MessageBoxImage icon)
      {
         System.Drawing.Icon systemIcon;
         switch (icon)
         {
            case MessageBoxImage.Error: systemIcon = System.Drawing.SystemIcons.Error; break;
            case MessageBoxImage.Question: systemIcon = System.Drawing.SystemIcons.Question; break;
            case MessageBoxImage.Warning: systemIcon = System.Drawing.SystemIcons.Warning; break;
            case MessageBoxImage.Information: systemIcon = System.Drawing.SystemIcons.Information; break;
            default: return null;
         }
         return Imaging.CreateBitmapSourceFromHIcon(systemIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
      }

      private void cmd_Click(object sender, RoutedEventArgs e)
      {
         _result = (MessageBoxResult)((Button)sender).Tag;
         Close();
      }
   }
}
