/*
 * Event-data classes made only of public fields, for shift gestures, item selection, header mouse
 * events, and owner-drawn list items, empty space and headers.
 */
using System;

namespace ZalviMex
{
    public class ShiftArgs: EventArgs
    {
        public bool right = false;
        public bool left = false;
    }
   public class ItemSelectedArgs : EventArgs
   {
      public int ItemNum = 0;
   }
   public class HeaderMouseDownArgs : EventArgs
   {
      public System.Drawing.Point point;
   }
   public class HeaderMouseMoveArgs : EventArgs
   {
      public System.Drawing.Point point;
   }
   public class HeaderMouseUpArgs : EventArgs
   {
      public System.Drawing.Point point;
   }
   /// <summary>
   /// Carries the Graphics to draw with, the item index and whether it is selected, plus a size and
   /// a target rectangle.
   /// </summary>
   public class DrawListItem : EventArgs
   {
      public System.Drawing.Graphics g;
      public int ItemNum = 0;
      public System.Drawing.Size size;
      public bool selected = false;
      public System.Drawing.Rectangle dstRect;
   }
   public class DrawEmptySpace : EventArgs
   {
      public System.Drawing.Graphics g;
      public System.Drawing.Size size;
   }

   public class DrawHeader : EventArgs
   {
      public System.Drawing.Graphics g;
      public System.Drawing.Size size;
   }
}
