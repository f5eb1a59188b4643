#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

#endregion

namespace Talrotro.EMSX.ControlPanel.Widget.Controls
{
    /// <summary>
    /// This control moves no items itself. It raises ItemsReordered on release, and
    /// OriginalItemIndex holds the index selected when the drag began.
    /// </summary>
    public class ReorderableListBox : ListBox {
        #region Events

        public static readonly RoutedEvent ItemsReorderedEvent;

        /// <summary>
        /// The event bubbles, so ancestors can handle it without a direct reference.
        /// </summary>
        static ReorderableListBox() {
            ItemsReorderedEvent = EventManager.RegisterRoutedEvent("ItemsReordered", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(ReorderableListBox));
        }

        public event RoutedEventHandler ItemsReordered {
            add { AddHandler(ItemsReorderedEvent, value); }
            remove { RemoveHandler(ItemsReorderedEvent, value); }
        }

        #endregion

        #region Properties

        protected Point dragStartPoint; //the beginning Point for the drag operation
        protected bool dragging;
        protected bool dragItemSelected;
        protected AdornerLayer adorner_layer;
        protected DropPreviewAdorner overlayElement;

        protected int originalItemIndex;

        public int OriginalItemIndex {
            get { return originalItemIndex; }
            set { originalItemIndex = value; }
        }

        /// <summary>
        /// A null result is not cached, so a lookup made before the control has an adorner layer is
        /// retried on the next access.
        /// </summary>
        public AdornerLayer Adorner_Layer {
            get {
                if (adorner_layer != null) return adorner_layer;
                else {
                    adorner_layer = AdornerLayer.GetAdornerLayer(this);
                    return adorner_layer;
                }
            }
        }

        #endregion

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);

            PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
            SelectionChanged += OnSelectionChanged;
            PreviewMouseMove += OnPreviewMouseMove;
        }

        /// <summary>
        /// The preview is created only when a press selects an item. Pressing an already
        /// selected item raises no SelectionChanged, and a Ctrl+press on it clears the selection,
        /// so that press produces no preview and no event.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (dragging && !dragItemSelected && SelectedIndex >= 0) {
                dragItemSelected = true;
                originalItemIndex = SelectedIndex;
                var overlayContainer = (ListBoxItem)ItemContainerGenerator.ContainerFromIndex(SelectedIndex);
                overlayElement = new DropPreviewAdorner(this, overlayContainer);
                Adorner_Layer.Add(overlayElement);
            }
        }

        /// <summary>
        /// The preview event fires before the item handles the press and changes selection, so
        /// dragging is already true when OnSelectionChanged runs.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {
                dragStartPoint = e.GetPosition(this);
                dragging = true;
            }
        }

        /// <summary>
        /// Every release ends the drag. The preview is removed and the event raised only when a
        /// selection happened during this press.
        /// </summary>
        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (dragging && dragItemSelected) {
                dragging = false;
                dragItemSelected = false;
                Adorner_Layer.Remove(overlayElement);
                RaiseEvent(new RoutedEventArgs(ItemsReorderedEvent, this));
            }
            dragging = false;
        }

        /// <summary>
        /// Offsets are in list box coordinates, measured from the list box's top-left corner.
        /// </summary>
        private void OnPreviewMouseMove(object sender, MouseEventArgs e) {
            // Get the current mouse position
            if (e.LeftButton == MouseButtonState.Pressed && dragging && overlayElement != null) {
                Point pt = e.GetPosition(this);
                overlayElement.LeftOffset = pt.X;
                overlayElement.TopOffset = pt.Y;
            }
        }
    }
}
