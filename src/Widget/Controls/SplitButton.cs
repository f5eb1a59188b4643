/*
 * A WPF button whose context menu doubles as a drop-down list; items declared as content go into a
 * ContextMenu that is created on first need. In Split mode, a click on the body raises the normal
 * click, while the template part PART_DropDown toggles the menu. In Dropdown mode, any click
 * toggles it. Placement and offset properties borrowed from ContextMenuService are pushed into the
 * menu when they change. IsContextMenuOpen is kept in step with the menu in both directions,
 * through its change callback and the menu's Opened and Closed events.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Talrotro.EMSX.ControlPanel.Widget.Controls
{
    /// <summary>
    ///     Represents a button that has functionality as a drop-down button and a context menu.
    /// </summary>
    [TemplatePart(Name = "PART_DropDown", Type = typeof(Button))]
    [ContentProperty("Items")]
    [DefaultProperty("Items")]
    public class SplitButton : Button
    {
        public static readonly DependencyProperty HorizontalOffsetProperty;

        public static readonly DependencyProperty IsContextMenuOpenProperty;

        public static readonly DependencyProperty ModeProperty;

        public static readonly DependencyProperty PlacementProperty;

        public static readonly DependencyProperty PlacementRectangleProperty;

        public static readonly DependencyProperty VerticalOffsetProperty;

        static SplitButton()
        {
            // Makes the control look up its default style by the SplitButton type rather than by
            // Button.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitButton),
                new FrameworkPropertyMetadata(typeof(SplitButton)));

            IsContextMenuOpenProperty = DependencyProperty.Register(
                "IsContextMenuOpen", typeof(bool), typeof(SplitButton), new FrameworkPropertyMetadata(false,
                    OnIsContextMenuOpenChanged));
            ModeProperty = DependencyProperty.Register(
                "Mode", typeof(SplitButtonMode), typeof(SplitButton), new FrameworkPropertyMetadata(
                    SplitButtonMode.Split));
            // AddOwner reuses the ContextMenuService property identity. The callback copies each
            // new value onto the menu itself.
            PlacementProperty = ContextMenuService.PlacementProperty.AddOwner(
                typeof(SplitButton), new FrameworkPropertyMetadata(PlacementMode.Bottom,
                    OnPlacementChanged));
            PlacementRectangleProperty = ContextMenuService.PlacementRectangleProperty.AddOwner(
                typeof(SplitButton), new FrameworkPropertyMetadata(Rect.Empty, OnPlacementRectangleChanged));
            HorizontalOffsetProperty = ContextMenuService.HorizontalOffsetProperty.AddOwner(
                typeof(SplitButton), new FrameworkPropertyMetadata(0d, OnHorizontalOffsetChanged));
            VerticalOffsetProperty = ContextMenuService.VerticalOffsetProperty.AddOwner(
                typeof(SplitButton), new FrameworkPropertyMetadata(0d, OnVerticalOffsetChanged));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Cast to ButtonBase, so any button type in the template works. Without the part, the
            // template offers no toggle click in Split mode.
            var btn = Template.FindName("PART_DropDown", this) as ButtonBase;
            if (btn != null)
            {
                // The handler is attached again each time a template is applied.
                btn.Click += Dropdown_Click;
            }
        }

        protected override void OnClick()
        {
            // Dropdown mode bypasses base.OnClick, so Click and Command are not raised at all.
            if (Mode == SplitButtonMode.Dropdown)
            {
                OnDropdown();
            }
            else
            {
                base.OnClick();
            }
        }

        /// <summary>
        ///     Gets the System.Windows.Controls.ItemsControl.ItemCollection used to display
        ///     the user interface (UI) of the control.
        /// </summary>
        public ItemCollection Items
        {
            get
            {
                // Reading Items creates the menu if needed. Because Items is the content property,
                // XAML children are added through here.
                EnsureContextMenuIsValid();
                return ContextMenu.Items;
            }
        }

        /// <summary>
        ///     Gets a value that indicates whether the context menu for a
        ///     <see cref="SplitButton" /> is displayed.
        /// </summary>
        public bool IsContextMenuOpen
        {
            get { return (bool)GetValue(IsContextMenuOpenProperty); }
            set { SetValue(IsContextMenuOpenProperty, value); }
        }

        /// <summary>
        ///     Gets or sets position of the context menu with respect to the
        ///     <see cref="SplitButton" /> control.
        /// </summary>
        public PlacementMode Placement
        {
            get { return (PlacementMode)GetValue(PlacementProperty); }
            set { SetValue(PlacementProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the rectangle region relative to which the context menu
        ///     is positioned.
        /// </summary>
        public Rect PlacementRectangle
        {
            get { return (Rect)GetValue(PlacementRectangleProperty); }
            set { SetValue(PlacementRectangleProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the horizontal distance between the target origin and the
        ///     popup alignment point.
        /// </summary>
        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the vertical distance between the target origin and the
        ///     popup alignment point.
        /// </summary>
        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        /// <summary>
        ///     Gets or sets a value that enables you to switch between a
        ///     "split" presentation in which the <see cref="SplitButton" />
        ///     is functional like a combination of a button and a combobox,
        ///     and a "dropdown" mode in which the entire <see cref="SplitButton" />
        ///     acts as a combobox.
        /// </summary>
        public SplitButtonMode Mode
        {
            get { return (SplitButtonMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        private static void OnIsContextMenuOpenChanged(DependencyObject d,
                                                       DependencyPropertyChangedEventArgs e)
        {
            var splitButton = (SplitButton)d;
            splitButton.EnsureContextMenuIsValid();
            // With no items the request is ignored, so IsContextMenuOpen can read true while no
            // menu is shown.
            if (splitButton.ContextMenu.HasItems == false)
            {
                return;
            }

            var isOpen = (bool)e.NewValue;

            // Comparing with the menu's own state breaks the loop: Opened sets IsContextMenuOpen
            // to true, and this callback then finds the menu already open and does nothing.
            if (isOpen == true && splitButton.ContextMenu.IsOpen == false)
            {
                splitButton.ContextMenu.IsOpen = true;
                return;
            }

            if (isOpen == false && splitButton.ContextMenu.IsOpen == true)
            {
                splitButton.ContextMenu.IsOpen = false;
            }
        }

        private static void OnPlacementChanged(DependencyObject d,
                                               DependencyPropertyChangedEventArgs e)
        {
            var splitButton = d as SplitButton;
            if (splitButton == null)
            {
                return;
            }

            splitButton.EnsureContextMenuIsValid();
            // Each callback creates the menu if it is absent, so a value set before any item
            // exists is still applied.
            splitButton.ContextMenu.Placement = (PlacementMode)e.NewValue;
        }

        private static void OnPlacementRectangleChanged(DependencyObject d,
                                                        DependencyPropertyChangedEventArgs e)
        {
            var splitButton = d as SplitButton;
            if (splitButton == null)
            {
                return;
            }

            splitButton.EnsureContextMenuIsValid();
            splitButton.ContextMenu.PlacementRectangle = (Rect)e.NewValue;
        }

        private static void OnHorizontalOffsetChanged(DependencyObject d,
                                                      DependencyPropertyChangedEventArgs e)
        {
            var splitButton = d as SplitButton;
            if (splitButton == null)
            {
                return;
            }

            splitButton.EnsureContextMenuIsValid();
            splitButton.ContextMenu.HorizontalOffset = (double)e.NewValue;
        }

        private static void OnVerticalOffsetChanged(DependencyObject d,
                                                    DependencyPropertyChangedEventArgs e)
        {
            var splitButton = d as SplitButton;
            if (splitButton == null)
            {
                return;
            }

            splitButton.EnsureContextMenuIsValid();
            splitButton.ContextMenu.VerticalOffset = (double)e.NewValue;
        }

        private void EnsureContextMenuIsValid()
        {
            if (ContextMenu == null)
            {
                // Placement is copied at creation because its default, Bottom, never raises
                // OnPlacementChanged. A menu assigned from outside is kept as is and gets no
                // Opened or Closed handlers, so IsContextMenuOpen would not follow it.
                ContextMenu = new ContextMenu
                {
                    PlacementTarget = this,
                    Placement = Placement
                };
                ContextMenu.Opened += (sender, routedEventArgs) =>
                {
                    IsContextMenuOpen = true;
                };
                ContextMenu.Closed += (sender, routedEventArgs) =>
                {
                    IsContextMenuOpen = false;
                };
            }
        }

        private void OnDropdown()
        {
            EnsureContextMenuIsValid();
            if (ContextMenu.HasItems == false)
            {
                return;
            }

            // Toggles from the tracked flag rather than from the menu. Opening fires Opened, which
            // brings the flag back in step.
            ContextMenu.IsOpen = !IsContextMenuOpen;
        }

        private void Dropdown_Click(object sender, RoutedEventArgs e)
        {
            OnDropdown();
            // Marking the event handled stops the bubbling Click from reaching Click handlers on
            // the SplitButton itself, so the arrow does not also trigger the main action.
            e.Handled = true;
        }
    }
}
