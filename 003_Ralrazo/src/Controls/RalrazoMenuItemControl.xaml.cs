/*
 * Menu item that, on each header change, measures the text with the item's own font and shortens
 * it with "..." when it is wider than the host content width less twice the larger horizontal
 * padding.
 */
using System;
using Microsoft.Phone.Controls;
using System.Windows;

namespace Ralrazo.Controls
{
  public partial class RalrazoMenuItemControl : MenuItem
  {
    public RalrazoMenuItemControl()
    {
      InitializeComponent();
    }

    protected override void OnHeaderChanged(object oldHeader, object newHeader)
    {
      base.OnHeaderChanged(oldHeader, newHeader);

      // The header is cast to string, so only string headers are expected.
      var text = (string)newHeader;
      var containerWidth = Application.Current.Host.Content.ActualWidth;
      var textBlock = new System.Windows.Controls.TextBlock
      {
        FontSize = FontSize,
        FontFamily = FontFamily,
        FontStyle = FontStyle,
        FontStretch = FontStretch,
        FontWeight = FontWeight,
        Text = (string)newHeader
      };

      var textWidth = textBlock.ActualWidth;
      // For example, a width of 480 with left and right padding of 12 and 24 leaves 432.
      var adjustedWidth = containerWidth - 2 * Math.Max(Padding.Left,Padding.Right);
      if (textWidth > adjustedWidth)
      {
        // Removes characters in proportion to the overflow plus 2 for the ellipsis; e.g. 480 text width,
        // 100 overflow, 48 chars gives 12, leaving 36 chars and "...".
        var ratio = ((textWidth - adjustedWidth) / textWidth) * text.Length + 2;
        // Math.Max stops the substring length from going negative when the ratio is larger than
        // the text length.
        Header = text.Substring(0, Math.Max(0, text.Length - (int)ratio)) + "...";
      }
    }
  }
}
