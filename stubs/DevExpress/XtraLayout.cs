// Stand-in for the DevExpress WinForms layout control (not served by any registry): it places
// each item's control and caption where the item's Location and Size say, with only the members
// that Welralix calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum Locations
    {
        Default,
        Top,
        Bottom,
        Left,
        Right
    }
}

namespace DevExpress.XtraLayout.Utils
{
    public enum LayoutVisibility
    {
        Always,
        Never,
        OnlyInCustomization,
        OnlyInRuntime
    }

    public struct Padding
    {
        public Padding(int left, int right, int top, int bottom) : this()
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Right { get; set; }
        public int Top { get; set; }
        public int Bottom { get; set; }
    }
}

namespace DevExpress.XtraLayout
{
    using DevExpress.XtraLayout.Utils;

    public enum TextAlignModeItem
    {
        UseParentOptions,
        AutoSize,
        CustomSize
    }

    /// <summary>A panel whose child controls are placed by the items of its Root group.</summary>
    public class LayoutControl : Panel, ISupportInitialize
    {
        private LayoutControlGroup root;

        public bool AllowCustomizationMenu { get; set; }

        public LayoutControlGroup Root
        {
            get { return root; }
            set
            {
                root = value;
                root.Owner = this;
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            // In this stub only EndInit places items, and changing Location or Size later moves
            // nothing; DevExpress lays items out again when they change.
            if (root != null) root.Arrange();
        }
    }

    /// <summary>A cell of the layout: its bounds, and a caption of TextSize beside its content.</summary>
    public abstract class BaseLayoutItem : Component, ISupportInitialize
    {
        private Label caption;
        private string text = string.Empty;
        private LayoutVisibility visibility = LayoutVisibility.Always;

        protected BaseLayoutItem()
        {
            TextVisible = true;
            TextToControlDistance = 5;
            TextLocation = DevExpress.Utils.Locations.Left;
        }

        public string Name { get; set; }
        public Point Location { get; set; }
        public Size Size { get; set; }
        public Size TextSize { get; set; }
        public bool TextVisible { get; set; }
        public int TextToControlDistance { get; set; }
        public DevExpress.Utils.Locations TextLocation { get; set; }

        public string Text
        {
            get { return text; }
            set
            {
                text = value ?? string.Empty;
                Arrange();
            }
        }

        public LayoutVisibility Visibility
        {
            get { return visibility; }
            set
            {
                visibility = value;
                Arrange();
            }
        }

        internal LayoutControl Owner { get; set; }

        internal bool Shown
        {
            get { return visibility == LayoutVisibility.Always || visibility == LayoutVisibility.OnlyInRuntime; }
        }

        /// <summary>Shows the caption at the item's left, TextSize wide.</summary>
        internal virtual void Arrange()
        {
            if (Owner == null) return;
            bool showCaption = Shown && TextVisible && text.Length > 0;
            if (caption == null && showCaption)
            {
                caption = new Label();
                caption.TextAlign = ContentAlignment.MiddleLeft;
                Owner.Controls.Add(caption);
            }
            if (caption != null)
            {
                caption.Text = text;
                caption.Visible = showCaption;
                caption.SetBounds(Location.X + 2, Location.Y + 2, CaptionWidth, Size.Height - 4);
            }
        }

        internal virtual int CaptionWidth
        {
            get { return Math.Max(TextSize.Width, 0); }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class LayoutControlItem : BaseLayoutItem
    {
        public Control Control { get; set; }

        internal override void Arrange()
        {
            base.Arrange();
            if (Owner == null || Control == null) return;
            // In this stub the caption always sits at the left; DevExpress honours TextLocation
            // and can put it at the top, bottom or right.
            int textWidth = TextVisible && Text.Length > 0 ? CaptionWidth + TextToControlDistance : 0;
            Control.Visible = Shown;
            Control.SetBounds(Location.X + 2 + textWidth, Location.Y + 2, Size.Width - 4 - textWidth, Size.Height - 4);
        }
    }

    public class EmptySpaceItem : BaseLayoutItem
    {
    }

    /// <summary>A caption alone; with AutoSize it takes the item's whole width.</summary>
    public class SimpleLabelItem : BaseLayoutItem
    {
        public TextAlignModeItem TextAlignMode { get; set; }
        public bool TrimClientAreaToControl { get; set; }

        internal override int CaptionWidth
        {
            get { return TextAlignMode == TextAlignModeItem.AutoSize ? Size.Width - 4 : base.CaptionWidth; }
        }
    }

    public class LayoutControlGroup : BaseLayoutItem
    {
        private readonly LayoutItemCollection items = new LayoutItemCollection();

        public LayoutControlGroup()
        {
            TextVisible = false;
        }

        public LayoutItemCollection Items
        {
            get { return items; }
        }

        /// <summary>
        /// Stored but not applied in this stub; DevExpress adds this spacing around the group's
        /// items.
        /// </summary>
        public Padding Spacing { get; set; }

        internal override void Arrange()
        {
            // In this stub, items of a nested group are placed at their own Location in the
            // LayoutControl, not inside the group, and the group draws no caption or border;
            // DevExpress lays them out within the group.
            foreach (BaseLayoutItem item in items)
            {
                item.Owner = Owner;
                item.Arrange();
            }
        }
    }

    public class LayoutItemCollection : List<BaseLayoutItem>
    {
    }
}
